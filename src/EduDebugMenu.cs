/*
 * Debug panel whose UI callbacks write AI difficulty settings straight into the
 * AIDifficultyManager singleton and echo each value into a text label. OnEnable passes the
 * manager's current values through the same handlers, so the labels match them whenever the panel
 * opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class EduDebugMenu : MonoBehaviour
{

    public UISlider aheadPlayerBonus;

    public Text dificultyValue;
    public Text aheadOfPlayerBonus;
    public Text behindOfPlayerBonus;
    public Text maxDistanceFromPlayer;
	// Use this for initialization
	void Start () {
	
	}

    public void Deactivate()
    {
        this.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        OnDificultyChanged(AIDifficultyManager.instance.m_overrideDifficultyValue);
        OnMaxDistanceFromPlayerChanged(AIDifficultyManager.instance.m_maxDistanceFromPlayer);
    }
    public void OnDificultyChanged( float value )
    {
        // The UI float is cast to int, which truncates toward zero, so a slider value of 2.7
        // stores 2.
        AIDifficultyManager.instance.m_overrideDifficultyValue = ( int )value;
        dificultyValue.text = "Difculty: " + ((int)value).ToString();
    }

    public void OnAheadPlayerBonusChanged(float value)
    {
    }

    public void OnBehindPlayerBonusChanged(float value)
    {
    }

    public void OnMaxDistanceFromPlayerChanged(float value)
    {
        AIDifficultyManager.instance.m_maxDistanceFromPlayer = value;
        maxDistanceFromPlayer.text = "MaxDist: " + value.ToString();
    }
}

/*
 * Shows the player's tokens and tickets in labels that count toward their real values, plus an
 * optional badge counter. Start seeds the shown values from the pocket, and each LateUpdate moves
 * them toward the current amounts with g_Misc.InterpolPoints, treating negative amounts as zero.
 */
using UnityEngine;

public class UICurrency : MonoBehaviour
{
    [Header("Elements:")]
    public UILabel m_ticketsLabel;
	public UILabel m_tokensLabel;
	public UILabel m_counterLabel;
	public UIWidget m_counterSet;
	public ButtonBase m_storeButton;

	private float m_ticketsValue;
	private float m_tokensValue;

	[ContextMenu("SetCounter()")]
	private void SetCounter()
	{
		// The badge is hidden whenever the counter is zero.
		if (m_counterSet != null)
			NGUITools.SetActive(m_counterSet.gameObject, m_counter != 0);

		if (m_counterLabel != null)
			m_counterLabel.text = m_counter.ToString();
	}

	[SerializeField] private int m_counter;
	public int counter
	{
	    get
	    {
	        return m_counter;
	    }
        set
	    {
			m_counter = value;
			SetCounter();
		}
	}

	void OnEnable() 
	{
		SetCounter();
	}

	void Start() 
	{
		m_tokensValue = Mathf.Max(0, PlayerProfile.gameData.pocket.tokens);
		m_ticketsValue = Mathf.Max(0, PlayerProfile.gameData.pocket.tickets);
	}

	void LateUpdate()
	{
		int tokensTarget = Mathf.Max(0, PlayerProfile.gameData.pocket.tokens);
		// Only a mismatch in whole numbers keeps the count moving; the cast drops the fraction, so
		// a shown 99.6 against a target of 99 counts as settled.
		if (tokensTarget != (int)m_tokensValue)
			m_tokensValue = g_Misc.InterpolPoints(m_tokensValue, tokensTarget, 8f, ManagerTime.GetRealTime());
		m_tokensLabel.text = g_Misc.PointsToString((int)m_tokensValue);
		
		int ticketTarget = Mathf.Max(0, PlayerProfile.gameData.pocket.tickets);
		if (ticketTarget != (int)m_ticketsValue)
			m_ticketsValue = g_Misc.InterpolPoints(m_ticketsValue, ticketTarget, 8f, ManagerTime.GetRealTime());
		m_ticketsLabel.text = g_Misc.PointsToString((int)m_ticketsValue);
	}
}

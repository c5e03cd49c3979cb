/*
 * Fills the season panel once on start with the points and the season name. After that, only the
 * remaining-time label is refreshed each frame, so the countdown keeps moving.
 */
using UnityEngine;

public class UISeasonContainer : MonoBehaviour
{
    public UILabel m_pointsLabel;
    public UILabel m_seasonNameLabel;
    public UILabel m_timeLabel;

    private void Start()
    {
        // Pads to six digits; for example, 1234 shows as "001234".
        m_pointsLabel.text = PlayerProfile.gameData.season.curPoints.ToString("000000");
        m_seasonNameLabel.text = PlayerProfile.gameData.season.name;

        m_timeLabel.text = Localization.Get("Season_EndsIn") + " " + g_Misc.GetRemainingTimeString(PlayerProfile.gameData.season.GetRemainingSeconds());
    }

    private void Update()
    {
        m_timeLabel.text = Localization.Get("Season_EndsIn") + " " + g_Misc.GetRemainingTimeString(PlayerProfile.gameData.season.GetRemainingSeconds());
    }

    public void OnPressSeasonButton()
    {
        // Presses are ignored while the current screen's window is not interactable.
        if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
        {
            return;
        }

        ScreenDialogSeason.instance.SetupDialogSeason();
    }
}

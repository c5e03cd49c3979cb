/*
 * Decides when to prompt the player to rate the game and stores the outcome in a PlayerPrefs
 * counter. A counter of 1 means show now, above 1 means frames of waiting remain, and 0 or below
 * means never show. A prompt becomes eligible once the configured level is unlocked, or at once
 * after ForceAskForReview. The user's answer then resets the counter.
 */
using UnityEngine;

public static class AskForReview
{
    /// <summary>
    /// Start the Ask For Review dialog immediately
    /// </summary>
    public static void ForceAskForReview()
    {
        m_forceAskForReview = true;
        // A counter of 1 makes the next check return true.
        PlayerPrefs.SetInt(m_PromptReviewCount, 1); // Set Current Attempt to Try Immediately
    }

    /// <summary>
    /// Return if the game will show the rate dialog now. If it does show the dialog may have to be closed by code
    /// </summary>
    /// <returns></returns>
    public static bool TestIfMustShowDialogNow()
    {
        // Forcing bypasses only the level gate. The counter still decides whether the dialog
        // shows.
        if (!m_forceAskForReview)
        {
            if (PlayerProfile.gameData.gameVars.askForReviewLevel <= 0 || !PlayerProfile.gameData.storyMode.IsLevelUnlocked(PlayerProfile.gameData.gameVars.askForReviewLevel))
            {
                return false;
            }
        }

        // A missing key defaults to 1, so the first eligible check shows the dialog.
        var tries = PlayerPrefs.GetInt(m_PromptReviewCount, 1);

        if (tries < 0)
            return false;

        // After 0 retry, it should no longer prompt
        if (tries == 1)
        {
            // The counter is left at 1, so checks keep returning true until a user choice changes
            // it.
            return true;
        }
        else if (tries > 1)
        {
            // Each check counts down one step. For example, after Remind Me Later sets 10, nine
            // checks return false and the tenth returns true.
            PlayerPrefs.SetInt(m_PromptReviewCount, tries - 1);
        }

        return false;
    }

    public static void UserSelected_Yes()
    {
        // Never Ask Again
        PlayerPrefs.SetInt(m_PromptReviewCount, 0);
        // Goto Store Page
        GoToStorePage(true);
        ManagerAnalytics.LogRateUs(ManagerAnalytics.RateState.Yes);
    }

    public static void UserSelected_RemindMeLaterEvent()
    {
        PlayerPrefs.SetInt(m_PromptReviewCount, m_askForReviewLaterTries);
        ManagerAnalytics.LogRateUs(ManagerAnalytics.RateState.Later);
    }

    public static void UserSelected_DontAskAgain()
    {
        // Never Ask Again
        PlayerPrefs.SetInt(m_PromptReviewCount, -1);
        ManagerAnalytics.LogRateUs(ManagerAnalytics.RateState.No);
    }

    public static void GoToStorePage(bool userRatingsPage = false)
    {
        // Opens the app's details page through Android's market URI scheme. The userRatingsPage
        // argument is not read.
        Application.OpenURL("market://details?id=com.dratalor.starlit.onwheels");
    }

    #region Private Section
    private static bool m_forceAskForReview = false;
    private const string m_PromptReviewCount = "afrc";
    private const int m_askForReviewLaterTries = 10;
    private const int m_askForReviewNewVersionTries = 10;
    #endregion
}

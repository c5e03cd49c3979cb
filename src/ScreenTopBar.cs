/*
 * Controls the shared top bar. SetupTopBar applies a mode and a hub state and then opens the bar,
 * and HideBar closes it. SetBarMode decides which widgets show from the mode, the state and the
 * tutorial unlocks. After the StoryMap tutorial step, it may also point the player at one button
 * with a tutorial highlight, when the current screen is one of the four hub screens and no modal
 * is open. The button handlers ignore input while the current screen is not interactable, then
 * open the matching screen.
 */
using UnityEngine;

public class ScreenTopBar : ScreenBase
{
    [Header("Elements:", order = 1)]
    public ButtonPlayerProfile m_buttonPlayerProfile;
    public UICurrency m_currency;
    public UIStoryContainer m_storyContainer;
    public UICupContainer m_cupsContainer;
    public Transform m_radioButtons;
    public ButtonNotification m_buttonHome;
    public ButtonGarage m_buttonGarage;
    public ButtonChests m_buttonChests;
    public ButtonBase m_buttonSettings;

    public static ScreenTopBar instance
    {
        get;
        private set;
    }

    public override void InitScreen()
    {
        instance = this;
    }

    public void SetupTopBar(TopBarMode mode, TopBarState state, bool checkTutorials = true)
    {
        // The widgets are set before the screen opens, so the bar first appears already in the
        // right layout.
        SetBarMode(mode, state, checkTutorials);
        ScreenManager.OpenScreen(typeof(ScreenTopBar));
    }

    public void SetBarMode(TopBarMode mode, TopBarState state, bool checkTutorials)
    {
        bool showHomebutton = false; // currently we have no home button!
        bool showGarage = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonGarage);
        bool showChests = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonChests);

        NGUITools.SetActive(m_buttonHome.gameObject, showHomebutton);
        NGUITools.SetActive(m_buttonGarage.gameObject, showGarage);
        NGUITools.SetActive(m_buttonChests.gameObject, showChests);
        // The radio group shows only in AllButtons mode with at least one of its buttons visible.
        // Since the home button is always off, that means garage or chests must be unlocked.
        NGUITools.SetActive(m_radioButtons.gameObject, (mode == TopBarMode.AllButtons) && (showHomebutton || showGarage || showChests));
        NGUITools.SetActive(m_buttonSettings.gameObject, (mode == TopBarMode.AllButtons));
        NGUITools.SetActive(m_storyContainer.gameObject, (mode == TopBarMode.AllButtons) && (state == TopBarState.Story));
        // The cups container needs three things: the championship unlock, AllButtons mode and the
        // Cups state.
        NGUITools.SetActive(m_cupsContainer.gameObject, ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ScreenChampionship) && (mode == TopBarMode.AllButtons) && (state == TopBarState.Cups));
        NGUITools.SetActive(m_buttonPlayerProfile.gameObject, ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonProfile) && ((mode == TopBarMode.AllButtons) || (mode == TopBarMode.OnlyProfile)));
        // Currency stays hidden until the StoryMap tutorial step is checked, even in OnlyCurrency
        // mode.
        NGUITools.SetActive(m_currency.gameObject, ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.StoryMap) && ((mode == TopBarMode.AllButtons) || (mode == TopBarMode.OnlyCurrency)));


        // Prompts run only when requested, after the StoryMap step, with no modal open and with a
        // current screen set. The null check comes before the type tests on current.
        if (checkTutorials && ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.StoryMap) && !ScreenManager.IsModalOpen() && ScreenManager.instance.current != null)
        {
            if (ScreenManager.instance.current is ScreenStory ||
                ScreenManager.instance.current is ScreenRaceHUB ||
                ScreenManager.instance.current is ScreenChampionship ||
                ScreenManager.instance.current is ScreenMyTrackSelector)
            {
                // The checks are tried in order (ready chests, then new garage items, then a
                // default player name), so each call shows at most one highlight.
                if (ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonChests) && !ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.ChestsOpen) && PlayerProfile.gameData.slots.GetReadySlotChests() > 0)
                {
                    ManagerTutorial.instance.ShowTutorialHighlight(m_buttonChests.transform.parent,
                        Vector3.one * 1.7f, true,
                        new Vector3(0f, 0f, 180f), new Vector3(0f, -0.08f, 0f), Localization.Get("Tutorial_ButtonChests"),
                        ScreenWiseyDialog.WideyPosition.Center);
                }
                else if (ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonGarage) && !ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.GarageEquip) && PlayerProfile.gameData.garage.GetTotalNewItemsCount() > 0)
                {
                    ManagerTutorial.instance.ShowTutorialHighlight(m_buttonGarage.transform.parent,
                       Vector3.one * 1.7f, true,
                       new Vector3(0f, 0f, 180f), new Vector3(0f, -0.08f, 0f), Localization.Get("Tutorial_ButtonGarage"),
                       ScreenWiseyDialog.WideyPosition.Center);
                }
                else if (ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonProfile) && PlayerProfile.gameData.info.IsPlayerNameDefault())
                {
                    ManagerTutorial.instance.ShowTutorialHighlight(m_buttonPlayerProfile.transform,
                    new Vector3(6f, 3f, 1f), true,
                    new Vector3(0f, 0f, 180f), new Vector3(0f, -0.08f, 0f), Localization.Get("Tutorial_ButtonProfile"),
                    ScreenWiseyDialog.WideyPosition.Center);
                }
            }
        }
    }

    public void HideBar()
    {
        ScreenManager.CloseScreen(typeof(ScreenTopBar));
    }

    /// <summary>
    /// The Enable methods only change whether a button can be clicked. Whether it is visible is
    /// still decided by SetBarMode.
    /// </summary>
    public void EnableButtonHome(bool enable)
    {
        m_buttonHome.m_button.isEnabled = enable;
    }

    public void EnableButtonGarage(bool enable)
    {
        m_buttonGarage.m_button.isEnabled = enable;
    }

    public void EnableButtonChests(bool enable)
    {
        m_buttonChests.m_button.isEnabled = enable;
    }

    public void OnPressButtonHome()
    {
        // Every handler first checks that the current screen is interactable, so presses during
        // transitions or with a modal open do nothing.
        if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
            return;

        // When leaving the garage, the highlight is hidden if CheckTutorialStep for GarageEquip
        // returns true.
        if (ScreenManager.instance.current is ScreenGarage)
            if (ManagerTutorial.instance.CheckTutorialStep(TutorialSteps.GarageEquip))
                ManagerTutorial.instance.HideHighlight(true);

        ScreenGameModeBar.instance.BackToHome();
    }

    public void OnPressButtonGarage()
    {
        if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
            return;

        // The garage unlock is checked with the tutorial manager before navigating. The chests
        // button does the same before opening its screen.
        ManagerTutorial.instance.CheckUnlockUI(UnlockUI.ButtonGarage);

        ScreenManager.NextScreen(typeof(ScreenGarage));
    }

    public void OnPressButtonChests()
    {
        if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
            return;

        ManagerTutorial.instance.CheckUnlockUI(UnlockUI.ButtonChests);
        ScreenManager.NextScreen(typeof(ScreenMyChests));
    }

    public void OnPressButtonProfile()
    {
        if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
            return;

        // Pressing the profile button while already on the profile screen does nothing, so the
        // screen is not set up again.
        if (ScreenManager.instance.current is ScreenPlayerProfile)
            return;

        ManagerTutorial.instance.HideHighlight(true);
        ScreenPlayerProfile.instance.SetupPlayerProfile();
    }

    public void OnPressButtonSettings()
    {
        if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
            return;

        ScreenSettings.instance.SetupSettings();
    }
}

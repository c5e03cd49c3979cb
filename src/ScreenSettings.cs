/*
 * Runs the settings screen. InitScreen wires each SettingsTab button to a handler that toggles or
 * cycles one option in PlayerProfile.gameData.config and rewrites that tab's label from the new
 * value. SetupSettings refreshes every label from the stored config before opening the screen, so
 * the labels match the config when the screen appears. The Facebook handler logs in or out under a
 * loading modal. After a login it may offer to swap the game name for the Facebook name, save it
 * through ManagerNetwork, and restore the old name on error. The Google, haptic and credits tabs
 * are hidden when the screen is initialised.
 */
using UnityEngine;

public class ScreenSettings : ScreenBase
{
    #region VARS
    [Header("Elements:", order = 1)]
    public SettingsTab m_musicTab;
    public SettingsTab m_soundTab;
    public SettingsTab m_hapticTab;
    public SettingsTab m_languageTab;
    public SettingsTab m_controlsTab;
    public SettingsTab m_controlsOriTab;
    public SettingsTab m_facebookTab;
    public SettingsTab m_googleTab;
    public SettingsTab m_creditsTab;

    public UIGrid m_tabsGrid;

    public UIScrollView m_scrollview;

    /// <summary>
    /// Range limits the inspector value to between 0 and 1, the valid alpha range.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float m_tabBackgroundAlphaPair = 0.15f;

    [Range(0.0f, 1.0f)]
    public float m_tabBackgroundAlphaOdd = 0.05f;

    bool m_refreshPanelsNextFrame = false;
    #endregion

    #region SINGLETON
    internal static ScreenSettings instance
    {
        get;
        private set;
    }
    #endregion

    #region CALLS
    public override void InitScreen()
    {
        instance = this;

        // Each anonymous delegate forwards a click to its handler, and each handler checks
        // interactability itself.
        EventDelegate.Add(m_musicTab.m_button.onClick, delegate {
               OnPressMusic();
           }
          );

        EventDelegate.Add(m_soundTab.m_button.onClick, delegate {
               OnPressSound();
           }
         );

        EventDelegate.Add(m_hapticTab.m_button.onClick, delegate {
               OnPressHaptic();
           }
        );

        EventDelegate.Add(m_languageTab.m_button.onClick, delegate {
               OnPressLanguage();
           }
        );

        EventDelegate.Add(m_controlsTab.m_button.onClick, delegate {
               OnPressControls();
           }
        );

        EventDelegate.Add(m_controlsOriTab.m_button.onClick, delegate {
               OnPressControlsOri();
           }
        );

        EventDelegate.Add(m_facebookTab.m_button.onClick, delegate {
               OnPressFacebook();
           }
        );

        EventDelegate.Add(m_googleTab.m_button.onClick, delegate {
               OnPressGoogle();
           }
        );

        EventDelegate.Add(m_creditsTab.m_button.onClick, delegate {
               OnPressCredits();
           }
        );

        //hide the google, haptic and credits tabs
        NGUITools.SetActive(m_googleTab.gameObject, false);
        // These tabs are hidden before the background pass below, so that pass skips them.
        NGUITools.SetActive(m_hapticTab.gameObject, false);
        NGUITools.SetActive(m_creditsTab.gameObject, false);

        //setta o BG das tabs
        int i = 0;

        // GetComponentsInChildren without includeInactive returns only active tabs, so the hidden
        // tabs above take no slot in the alternation.
        foreach (SettingsTab tab in m_tabsGrid.transform.GetComponentsInChildren<SettingsTab>())
        {
            if (tab != null)
            {
                // The counter only advances for tabs it paints, so shading alternates across
                // visible tabs: 0 gets the pair alpha (0.15 by default), 1 the odd alpha (0.05), 2
                // the pair alpha again.
                tab.SetBGAlpha(i % 2 == 0 ? m_tabBackgroundAlphaPair : m_tabBackgroundAlphaOdd);
                i++;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();        
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();
    }

    /// <summary>
    /// setups the settings screen data
    /// </summary>
    internal void SetupSettings()
    {
        m_soundTab.m_buttonBase.SetLabel(Localization.Get(PlayerProfile.gameData.config.IsSoundOn() ? "General_on" : "General_off"));
        m_musicTab.m_buttonBase.SetLabel(Localization.Get(PlayerProfile.gameData.config.IsMusicOn() ? "General_on" : "General_off"));
        m_hapticTab.m_buttonBase.SetLabel(Localization.Get(PlayerProfile.gameData.config.IsHapticOn() ? "General_on" : "General_off"));
        // The label key is built from the language name: "General_Language_" plus
        // GetLanguageName().
        m_languageTab.m_buttonBase.SetLabel(Localization.Get("General_Language_" + PlayerProfile.gameData.config.GetLanguageName()));
        m_controlsTab.m_buttonBase.SetLabel(Localization.Get(PlayerProfile.gameData.config.GetControlMode() == InputMode.DirectionButtons ? "Settings_Item_Control_Mode_Buttons" : "Settings_Item_Control_Mode_Joystick"));
        // The key uses the orientation enum's ToString, so each InputOrientation member needs a
        // matching localization entry.
        m_controlsOriTab.m_buttonBase.SetLabel(Localization.Get("Settings_Item_Control_Orientation_" + PlayerProfile.gameData.config.GetInputOrientation().ToString()));
        m_facebookTab.m_buttonBase.SetLabel(ManagerFacebook.IsLoggedIn() ? Localization.Get("Settings_Option_Disconnect") : Localization.Get("Settings_Option_Connect"));

        // The labels are filled before the screen is opened.
        ScreenManager.OpenScreen(typeof(ScreenSettings), true);
    }
    #endregion

    #region BUTTONS
    public void OnPressMusic()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // The setting is toggled, and then the state is read back, so the label shows what the
        // config reports rather than the requested value.
        PlayerProfile.gameData.config.SetMusicState(!PlayerProfile.gameData.config.IsMusicOn());
        m_musicTab.m_buttonBase.SetLabel(Localization.Get(PlayerProfile.gameData.config.IsMusicOn() ? "General_on" : "General_off"));
    }

    public void OnPressSound()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        PlayerProfile.gameData.config.SetSoundState(!PlayerProfile.gameData.config.IsSoundOn());
        m_soundTab.m_buttonBase.SetLabel(Localization.Get(PlayerProfile.gameData.config.IsSoundOn() ? "General_on" : "General_off"));
    }

    public void OnPressHaptic()
    {
    }

    public void OnPressLanguage()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // The index advances by one and wraps back to 0 once it passes 1, so presses alternate
        // between indices 0 and 1: 0 becomes 1, and 1 becomes 2, then 0.
        int languageIndex = PlayerProfile.gameData.config.GetLanguageIndex() + 1;

        if (languageIndex > 1)
        {
            languageIndex = 0;
        }

        PlayerProfile.gameData.config.SetLanguageIndex(languageIndex);
        m_languageTab.m_buttonBase.SetLabel(Localization.Get("General_Language_" + PlayerProfile.gameData.config.GetLanguageName()));
    }

    public void OnPressControls()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // Cycles through every InputMode member: with N names, the last index N-1 plus 1 equals N,
        // which exceeds N-1 and wraps to 0. The cast back relies on InputMode values running from
        // 0 to N-1.
        int controlMode = (int)PlayerProfile.gameData.config.GetControlMode() + 1;

        if (controlMode > System.Enum.GetNames(typeof(InputMode)).Length - 1)
        {
            controlMode = 0;
        }

        PlayerProfile.gameData.config.SetControlMode((InputMode)controlMode);

        // The label is chosen by the numeric mode: 1 gets the buttons text and every other value
        // gets the joystick text.
        string controlModeContent = controlMode == 1 ? "Settings_Item_Control_Mode_Buttons" : "Settings_Item_Control_Mode_Joystick";
        m_controlsTab.m_buttonBase.SetLabel(Localization.Get(controlModeContent));
    }

    public void OnPressControlsOri()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        int controlOriMode = (int)PlayerProfile.gameData.config.GetInputOrientation() + 1;

        // Uses the same wrap as the control mode, over the InputOrientation members.
        if (controlOriMode > System.Enum.GetNames(typeof(InputOrientation)).Length - 1)
        {
            controlOriMode = 0;
        }

        PlayerProfile.gameData.config.SetInputOrientation((InputOrientation)controlOriMode);

        // The label comes from the new orientation's enum name, matching the key format used in
        // SetupSettings.
        string controlOriModeContent = "Settings_Item_Control_Orientation_" + ((InputOrientation)controlOriMode).ToString();
        m_controlsOriTab.m_buttonBase.SetLabel(Localization.Get(controlOriModeContent));
    }

    public void OnPressFacebook()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // Each branch below hides this modal again: the login callbacks or the logout branch.
        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

        //sem conectar no facebook
        if (!ManagerFacebook.IsLoggedIn() && !ManagerFacebook.IsLoggingIn())
        {
            // Login runs only when the player is neither logged in nor mid-login; any other state
            // logs out.
            ManagerFacebook.LogIn(delegate
           {
               ScreenLoadingModal.instance.HideLoadingModal(false);

               m_facebookTab.m_buttonBase.SetLabel(Localization.Get("Settings_Option_Disconnect"));

               // The rename offer appears only once the profile button is unlocked and the player
               // already has a non-default name.
               if (ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonProfile) && !PlayerProfile.gameData.info.IsPlayerNameDefault())
               {
                   DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("Facebook_SwapGameName"), (bool op) =>
                   {
                       if (op)
                       {
                           ManagerFacebook.User user = PlayerProfile.gameData.info.GetFbUser();

                           if (user != null)
                           {
                               // A missing or empty Facebook name leaves the current game name
                               // untouched.
                               if (!string.IsNullOrEmpty(user.m_name))
                               {
                                   string previousName = PlayerProfile.gameData.info.gameName;
                                   // The new name is applied locally first, and previousName keeps
                                   // the old one for rollback if the server call fails.
                                   PlayerProfile.gameData.info.gameName = user.m_name;

                                   ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

                                   // Success only hides the modal. Failure also restores the
                                   // previous name and shows the server's error text.
                                   ManagerNetwork.instance.SetPlayerInfo(delegate
                                   {
                                       ScreenLoadingModal.instance.HideLoadingModal(false);
                                   }
                                   , delegate (string error)
                                   {
                                       ScreenLoadingModal.instance.HideLoadingModal(false);
                                       PlayerProfile.gameData.info.gameName = previousName;
                                       DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, error, null);
                                   }
                                   );
                               }
                           }
                       }
                   }
                   );
               }
           }
          , delegate
          {
              //Ocorreu um erro ao conectar com o facebook
              DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Facebook_ConnectionError") + g_Misc.GetLastErrorMsg(), null);

              // After a failed login the label always returns to "connect".
              ScreenLoadingModal.instance.HideLoadingModal(false);

              //Status das labels de conexão do Facebook ok
              m_facebookTab.m_buttonBase.SetLabel(Localization.Get("Settings_Option_Connect"));
          }
          );
        }
        else
        {
            //desconecta do facebook
            ManagerFacebook.LogOut();

            // Logout is not waited on, so the modal is hidden right away.
            ScreenLoadingModal.instance.HideLoadingModal(false);

            //Status das labels de conexão do Facebook ok
            m_facebookTab.m_buttonBase.SetLabel(Localization.Get("Settings_Option_Connect"));
        }
    }

    public void OnPressGoogle()
    {
    }

    public void OnPressCredits()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        Console.Log("CREDITS PRESSED!");
        DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, "TODO", null);
    }

    /// <summary>
    /// Closes the screen
    /// </summary>
    public void OnPressClose()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // The screen closes with the same true flag that SetupSettings passes when opening it.
        ScreenManager.CloseScreen(typeof(ScreenSettings), true);
    }
    #endregion    
}     

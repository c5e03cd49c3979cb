/*
 * Runs the player profile screen. It shows the profile card, the season container, the Facebook
 * connect state and the player id, and it lets the player edit their in-game name.
 * SetupPlayerProfile fills these widgets from PlayerProfile.gameData and then hands the screen to
 * ScreenManager.NextScreen. The button handlers read the static instance, so InitScreen must have
 * run first. Saving a name trims it and checks it against the gameVars length limits. It then
 * writes the name into gameData, sends it with ManagerNetwork.SetPlayerInfo, and puts the previous
 * name back if the request fails.
 */
using UnityEngine;

public class ScreenPlayerProfile : ScreenMain
{
    [Header("Elements:", order = 1)]
    public UIInput m_inputName;
    public PlayerProfileCard m_myCard;
    public ButtonBase m_editButton;
    public ButtonBase m_confirmButton;
    public ButtonBase m_cancelButton;
    public ButtonBase m_facebookButton;
    public ButtonBase m_exitButton;
    public UISeasonContainer m_seasonContainer;
    public UILabel m_PIDLabel;

    public float m_connectedMyCardPos = -1196;

    /// <summary>
    /// Set in InitScreen. Every handler checks instance.m_uiWindow, so it stays null and unusable
    /// until InitScreen has run.
    /// </summary>
    internal static ScreenPlayerProfile instance
    {
        get;
        private set;
    }

    public override void InitScreen()
    {
        base.InitScreen();

        instance = this;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The blue background is set up on every enable and hidden again in ScreenDisable.
        ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Blue);
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();

        ScreenBackground.instance.HideBackground();
    }

    internal void SetupPlayerProfile()
    {
        // The season container is shown only once the tutorial has unlocked the season button.
        NGUITools.SetActive(m_seasonContainer.gameObject, ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ButtonSeason));
        
        // The label names the action a press will take: disconnect while logged in, connect
        // otherwise.
        m_facebookButton.SetLabel(ManagerFacebook.IsLoggedIn() ? Localization.Get("Settings_Option_Disconnect") : Localization.Get("Settings_Option_Connect"));

        m_myCard.SetupPlayerProfileCard(PlayerProfile.gameData.info);

        // A player still on the default name opens straight into edit mode; anyone else sees the
        // read-only card with the edit button.
        EnableEditorNameInput(PlayerProfile.gameData.info.IsPlayerNameDefault());

        m_PIDLabel.text = "Ver.1.0 Android / PID " + PlayerProfile.gameData.login.id;

        // All widgets are filled before the screen becomes the next screen.
        ScreenManager.NextScreen(typeof(ScreenPlayerProfile));
    }

    /// <summary>
    /// Enables the editor name input.
    /// </summary>
    /// <param name="enable">Whether the name input is editable.</param>
    void EnableEditorNameInput(bool enable)
    {
        // The input, confirm and cancel buttons share one state, and the edit button always gets
        // the opposite one.
        NGUITools.SetActive(m_inputName.gameObject, enable);
        NGUITools.SetActive(m_confirmButton.gameObject, enable);
        NGUITools.SetActive(m_cancelButton.gameObject, enable);
        NGUITools.SetActive(m_editButton.gameObject, !enable);

        // The input is reset from the stored name on every call, so leaving edit mode discards
        // unsaved text, and a default name shows as an empty field.
        m_inputName.value = PlayerProfile.gameData.info.IsPlayerNameDefault() ? string.Empty : PlayerProfile.gameData.info.gameName;

        // Passing enable to OnSelect gives the field focus when editing starts and removes it when
        // editing ends.
        m_inputName.OnSelect(enable);
    }

    /// <summary>
    /// On pressing facebook iconne
    /// </summary>
    public void OnPressFacebook()
    {
        // Presses are ignored while the window is not interactable, for example during a
        // transition or under a dialog.
        if (!instance.m_uiWindow.IsInteractable) return;

        // Every branch below hides this modal again: the login success or failure callback, or the
        // logout branch right away.
        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

        //sem conectar no facebook
        if (!ManagerFacebook.IsLoggedIn() && !ManagerFacebook.IsLoggingIn())
        {
            // Login is attempted only when the player is neither logged in nor mid-login; any
            // other state takes the logout branch.
            ManagerFacebook.LogIn(delegate
           {
               ScreenLoadingModal.instance.HideLoadingModal(false);

               m_facebookButton.SetLabel(Localization.Get("Settings_Option_Disconnect"));

               // After a successful login, the player is asked whether to replace the game name
               // with the Facebook name.
               DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("Facebook_SwapGameName"), (bool op) =>
               {
                   if (op)
                   {
                       ManagerFacebook.User user = PlayerProfile.gameData.info.GetFbUser();

                       if (user != null)
                       {
                           // The Facebook name goes into the input and then through OnPressSave,
                           // so it gets the same trimming, length checks, network save and
                           // rollback as a typed name.
                           m_inputName.value = user.m_name;

                           //salva o nome novo
                           OnPressSave();
                       }
                   }
               }
               );
           }
          , delegate
          {
              //Ocorreu um erro ao conectar com o facebook
              DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Facebook_ConnectionError") + g_Misc.GetLastErrorMsg(), null);

              ScreenLoadingModal.instance.HideLoadingModal(false);

              // The label is recomputed from the real login state instead of being assumed to be
              // "connect".
              m_facebookButton.SetLabel(ManagerFacebook.IsLoggedIn() ? Localization.Get("Settings_Option_Disconnect") : Localization.Get("Settings_Option_Connect"));
          }
          );
        }
        else
        {
            //desconecta do facebook
            ManagerFacebook.LogOut();

            // Logout is not waited on, so the modal is hidden right after the call.
            ScreenLoadingModal.instance.HideLoadingModal(false);

            m_facebookButton.SetLabel(Localization.Get("Settings_Option_Connect"));
        }
    }

    /// <summary>
    /// On pressing the edition of user name
    /// </summary>
    public void OnPressEditName()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        EnableEditorNameInput(true);
    }

    /// <summary>
    /// On pressing save of user name
    /// </summary>
    public void OnPressSave()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // A null value counts as empty, and the length checks use the trimmed text: "  Ana  "
        // counts as 3 characters.
        string trimmedName = (m_inputName.value ?? string.Empty).Trim();

        if (!string.IsNullOrEmpty(trimmedName))
        {
            // Both limits are inclusive. With a minimum of 3 and a maximum of 12, lengths 3 to 12
            // are saved and anything else shows an error.
            if (trimmedName.Length < PlayerProfile.gameData.gameVars.playerNameMinLen)
            {
                // Each error dialog's callback reopens editing, so the player can correct the name
                // instead of losing the input.
                DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Profile_Error_MinName"), (bool op) =>
                {
                    //volta a editar
                    EnableEditorNameInput(true);
                }
                );
            }
            else if (trimmedName.Length > PlayerProfile.gameData.gameVars.playerNameMaxLen)
            {
                DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Profile_Error_MaxName"), (bool op) =>
                {
                    //volta a editar
                    EnableEditorNameInput(true);
                }
                );
            }
            else
            {
                //remove espaços desnecessários
                string previousName = PlayerProfile.gameData.info.gameName;
                // The name is written locally before the request is sent, and previousName keeps
                // the old value so a failure can roll it back.
                PlayerProfile.gameData.info.gameName = trimmedName;

                ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

                // On success, the modal closes and the screen leaves edit mode. On failure, the
                // old name is restored, the server error is shown, and editing reopens.
                ManagerNetwork.instance.SetPlayerInfo(delegate
               {
                   ScreenLoadingModal.instance.HideLoadingModal(false);
                   EnableEditorNameInput(false);
               }
              , delegate (string error)
              {
                  ScreenLoadingModal.instance.HideLoadingModal(false);
                  PlayerProfile.gameData.info.gameName = previousName;
                  DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, error, (bool op) =>
                  {
                      //volta a editar
                      EnableEditorNameInput(true);
                  }
                  );
              }
              );
            }
        }
        else
        {
            // Reached for an empty or whitespace-only name.
            DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Profile_Error_EmptyName"), (bool op) =>
            {
                //volta a editar
                EnableEditorNameInput(true);
            }
            );
        }
    }

    /// <summary>
    /// On pressing cancel of user name
    /// </summary>
    public void OnPressCancel()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // Leaving edit mode resets the input to the stored name, which throws away whatever was
        // typed.
        EnableEditorNameInput(false);
    }

    /// <summary>
    /// Call the dialog with info of the profile
    /// </summary>
    public void OnPressInfo()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // The detailed profile dialog is opened through its own static instance.
        ScreenPlayerProfileDialog.instance.SetupPlayerProfile();
    }

    /// <summary>
    /// On pressing exit icone
    /// </summary>
    public void OnPressExit()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        // Exit goes back to the home screen through the game mode bar.
        ScreenGameModeBar.instance.BackToHome();
    }
}

/*
 * Shared overlay of the track editor. It shows the track name, camera controls, a usage counter
 * and a short-lived message, and hosts the exit, test and help buttons. Opening it also opens
 * ScreenSwitchEditorMode; closing it closes that screen and commits a pending name edit. Most
 * button handlers return early while the window is not interactable. Before test play it records
 * which editor screen was current, so ReopenEditorScreen can return to it afterwards.
 */
using System;
using UnityEngine;

class ScreenCommonEditor : ScreenBase
{
    /// <summary>
    /// Set in InitScreen; null until this screen is initialised.
    /// </summary>
    internal static ScreenCommonEditor instance { get; private set; }

    // Components
    public GameObject m_container;

    /// <summary>
    /// Editor screen type recorded when test play starts. While it is null, ReopenEditorScreen
    /// falls back to ScreenRoadEditor.
    /// </summary>
    private System.Type lastEditorScreen;
    public GameObject cameraDebugButton;
    public VirtualJoystickFixed cameraRotJoystick;
    public UISlider cameraHeightSlider;

    // Debug Message
    public GameObject messageBackground;
    private UILabel messageText;

    // UI Elements
    public UIButton m_buttonBack;
    public UIButton m_buttonTestPlay;
    public UIButton m_buttonSaveTrack;
    public UIInput m_trackNameInput;
    public UILabel m_trackNameLabel;

    public UILabel limitUsedLabel;

    public override void InitScreen()
    {
        instance = this;

        // The label must be cached here, because SetMessage writes to it without looking it up.
        messageText = messageBackground.GetComponentInChildren<UILabel>();
        messageBackground.SetActive(false);

        EventDelegate.Add(cameraHeightSlider.onChange, () => OnHeightValueChange());
    }

    internal override void ScreenEnable()
    {
        ManagerAnalytics.ScreenStarted("Editor");

        base.ScreenEnable();

        // Copies the stored name into both the editable input and the display label so that they
        // start in sync.
        if (TrackBehaviour.instance != null && TrackBehaviour.instance.entity != null)
        {
            m_trackNameInput.value = TrackBehaviour.instance.entity.name;
            m_trackNameLabel.text = TrackBehaviour.instance.entity.name;
        }

        ScreenManager.OpenScreen(typeof(ScreenSwitchEditorMode));
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();

        // A name that was typed but not confirmed is committed on close, but only once the track
        // builder is ready. OnUpdateTrackName still refuses blank names.
        if (m_trackNameInput.value != TrackBehaviour.instance.entity.name && TrackBuilderBehaviour.IsReady)
        {
            OnUpdateTrackName();
        }

        ScreenManager.CloseScreen(typeof(ScreenSwitchEditorMode));
    }

    void Update()
    {
        if (cameraRotJoystick != null && cameraRotJoystick.isAtUsing)
        {
            // The joystick vector is used as is on the road editor screen and negated on every
            // other screen, so the same drag turns the camera the opposite way there.
            Vector2 inputNavigation = ScreenManager.instance.current is ScreenRoadEditor ? cameraRotJoystick.inputVector : -cameraRotJoystick.inputVector;
            TrackBuilderBehaviour.Instance.editCamera.AddRotationInput(inputNavigation);
        }
    }

    // Buttons
    public void OnUpdateTrackName()
    {
        if (TrackBehaviour.instance == null || TrackBehaviour.instance.entity == null) { return; }
        // Blank or whitespace-only names such as "   " are refused with a dialog, and the stored
        // name stays unchanged.
        if (string.IsNullOrEmpty(m_trackNameInput.value) || m_trackNameInput.value.Trim().Length == 0)
        {
            DialogGeneric.instance.SetupDialogGeneric(DialogType.Information, string.Empty, Localization.Get("Editor_Empty_Name"));
            return;
        }
        // The stored name is trimmed, while the label below takes the input text as typed.
        // SavePlayerTracks then persists the change.
        TrackBehaviour.instance.entity.name = m_trackNameInput.value.Trim();
        StorageManager.SavePlayerTracks();
        m_trackNameLabel.text = m_trackNameInput.value;
    }

    public void OnTrackNameChanged()
    {
        // Truncates to the configured maximum. For example, with a maximum of 20, a 25-character
        // entry keeps its first 20 characters.
        if (m_trackNameInput.value.Length > PlayerProfile.gameData.gameVars.trackNameMaxLen)
        {
            m_trackNameInput.value = m_trackNameInput.value.Substring(0, PlayerProfile.gameData.gameVars.trackNameMaxLen);
        }
    }

    public void OnExitButtonClicked()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        if (string.IsNullOrEmpty(TrackBehaviour.instance.entity.name))
        {
            DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Editor_Empty_Name"), (bool op) => { });
        }
        else
        {
            // The track is saved before the confirmation appears, so it is written whether or not
            // the player then confirms.
            TrackSaver.SaveTrack(TrackBehaviour.instance);

            DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("Editor_ExitMsg"),
            (bool op) =>
            {
                if (op)
                {
                    // Smart exit based on which screen came from.
                    if (ScreenManager.fallbackScreen is ScreenMyTrackSelector)
                    {
                        ScreenManager.SetStartScreen(typeof(ScreenMyTrackSelector));
                    }

                    // Update track name if dirty.
                    if (m_trackNameInput.value != TrackBehaviour.instance.entity.name)
                    {
                        OnUpdateTrackName();
                    }
                    // Loads the scene at build index 2.
                    UnityEngine.SceneManagement.SceneManager.LoadScene(2);
                }
            });
        }
    }

    public void OnTestButtonClicked()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        // The track is saved even when it turns out to be invalid and testing is refused.
        TrackSaver.SaveTrack(TrackBehaviour.instance);

        if (TrackBehaviour.instance.IsInvalid)
        {
            DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, "ERROR: " + TrackBehaviour.instance.InvalidType, null);
        }
        else
        {
            ScreenResults.SetupResults(null);

            // Recorded so that ReopenEditorScreen returns the player to the editor screen they
            // tested from.
            lastEditorScreen = ScreenManager.instance.current.GetType();

            // Clears the UI selection before handing control to the testing game mode. The cast
            // expects the current game mode to be a TestingController.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            (GameModeBase.Instance as TestingController).TryStartTesting();
        }
    }

    public void OnTrackNameClicked()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        m_trackNameInput.OnSelect(true);
    }

    public void OnSaveTrackButtonClicked()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }
    }

    public void OnHelpButtonClicked()
    {
        if (!m_uiWindow.IsInteractable) { return; }

        if (ScreenHelp.instance.IsVisible())
        {
            ScreenManager.CloseScreen(typeof(ScreenHelp));
        }
        else
        {
            ScreenManager.OpenScreen(typeof(ScreenHelp));
        }
    }

    public void ReopenEditorScreen()
    {
        // Resets the start line screen and reopens this overlay, then moves on to the last editor
        // screen.
        ScreenStartLine.instance.ResetScreenLine();

        ScreenManager.OpenScreen(typeof(ScreenCommonEditor));
        ScreenManager.NextScreen(lastEditorScreen ?? typeof(ScreenRoadEditor));
    }

    public void OnResetNavigationClicked()
    {
        if (!m_uiWindow.IsInteractable) { return; }

        if (ScreenManager.instance.current is ScreenRoadEditor)
        {
            TrackBuilderBehaviour.Instance.ResetNavigation();
        }
        else
        {
            TrackBuilderBehaviour.Instance.editCamera.ForceReset();
        }
    }

    public void SetLimitUsed(int used, int limit)
    {
        // The label starts hidden on every call and is only shown again when usage is above half.
        limitUsedLabel.gameObject.SetActive(false);

        // A limit of zero leaves the label hidden and avoids dividing by zero.
        if (limit == 0)
        {
            return;
        }
        limitUsedLabel.text = string.Format("{0}/{1}", used, limit);
        // For example, 75 of 100 gives 0.75. InverseLerp maps 0.5 to 1 onto 0 to 1, giving 0.5, so
        // the colour is halfway from white to red. At 50 or below the label stays hidden, although
        // its text is still updated.
        float diff = (float)used / limit;
        if (diff > .5f)
        {
            limitUsedLabel.gameObject.SetActive(true);
            limitUsedLabel.color = Color.Lerp(Color.white, Color.red, Mathf.InverseLerp(0.5f, 1.0f, diff));
        }
    }

    // Debug Message
    public void SetMessage(string message, bool autoclose = true)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        // Cancelling first means a new message replaces the old one and gets its own full second.
        // With autoclose false the message stays until CloseMessage is called.
        CancelInvoke("CloseMessage");
        if (autoclose)
            Invoke("CloseMessage", 1f);


        messageBackground.SetActive(true);
        messageText.text = message;
    }

    public void CloseMessage()
    {
        messageBackground.SetActive(false);
    }

    internal void EnableCameraNavigationMode(bool enable,bool enableTrackCulling = true)
    {
        // The camera mode is switched only when it differs from the requested one. Road culling
        // and control visibility are applied on every call.
        if (TrackBuilderBehaviour.Instance.editCamera.IsTrackNavigation != enable)
        {
            TrackBuilderBehaviour.Instance.editCamera.EnableCameraNavigationMode(enable);
        }

        TrackBuilderBehaviour.Instance.editCamera.EnableRoadCulling = enableTrackCulling;

        // The debug camera button shows outside navigation mode and the height slider only inside
        // it. The slider's current value is pushed to the camera straight away.
        cameraDebugButton.SetActive(!enable);
        cameraHeightSlider.gameObject.SetActive(enable);
        TrackBuilderBehaviour.Instance.editCamera.SetTrackNavigationHeight(cameraHeightSlider.value, true);
    }

    public void DebugCamera()
    {
        // Toggles the shared camera lock and then resets the view. The reset does nothing while
        // the window is not interactable.
        TrackEditorCamera.IsLocked = !TrackEditorCamera.IsLocked;
        OnResetNavigationClicked();
    }

    public void OnHeightValueChange()
    {
        // Called from the slider's onChange hook registered in InitScreen.
        TrackBuilderBehaviour.Instance.editCamera.SetTrackNavigationHeight(cameraHeightSlider.value, false);
    }
}

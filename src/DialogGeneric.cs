/*
 * Shared dialog for a yes/no confirmation or an information message. InitScreen registers the
 * screen as the static instance, and SetupDialogGenericStatic depends on that having happened.
 * Setup fills the title and description, stores the callback, shows the container that matches the
 * dialog type and opens the screen. The confirm and cancel handlers close the screen and report
 * the choice to the stored callback once.
 */
using UnityEngine;

public class DialogGeneric : ScreenBase 
{

    public delegate void OnButtonClicked(bool yes);
    internal DialogType m_type;

    internal static DialogGeneric instance { get; private set; }

    [Header("Elements:", order = 1)]
    public UILabel m_title;
    public UILabel m_description;
    public GameObject m_confirmContainer;
    public GameObject m_informContainer;
    OnButtonClicked m_onButtonClicked;
    public UILabel m_buttonYesLabel;
    public UILabel m_buttonNoLabel;

    
    public override void InitScreen()
    {
        instance = this;
    }

    public static void SetupDialogGenericStatic(DialogType type, string title, string desc, OnButtonClicked callbackOnButtonClicked = null)
    {
        instance.SetupDialogGeneric(type, title, desc, callbackOnButtonClicked);
    }

    public void SetupDialogGeneric(DialogType type, string title, string desc, OnButtonClicked callbackOnButtonClicked = null)
    {
        m_type = type;
        m_title.text = title;
        m_description.text = desc;
        m_onButtonClicked = callbackOnButtonClicked;

        // One container is active for Confirmation or Information; any other type hides both.
        NGUITools.SetActive(m_confirmContainer, type == DialogType.Confirmation);
        NGUITools.SetActive(m_informContainer, type == DialogType.Information);

        m_buttonYesLabel.text = Localization.Get("General_Yes");
        m_buttonNoLabel.text = Localization.Get("General_No");
        
		ScreenManager.OpenScreen(typeof(DialogGeneric), true);
    }

    public void OnClickConfirm()
    {
        // The callback is taken and cleared before closing, so it fires at most once, and a
        // callback that sets up a new dialog keeps the callback it registers.
        OnButtonClicked cb = m_onButtonClicked;
        m_onButtonClicked = null;
        ScreenManager.CloseScreen(typeof(DialogGeneric), true);
        if (cb != null)
            cb(true);
    }

    public void OnClickCancel()
    {
        // Same sequence as OnClickConfirm, reporting false.
        OnButtonClicked cb = m_onButtonClicked;
        m_onButtonClicked = null;
        ScreenManager.CloseScreen(typeof(DialogGeneric), true);
        if (cb != null)
            cb(false);
    }
}

/*
 * Shows a car viewer before a race. InitScreen stores the static instance and initialises the
 * viewer once, ScreenEnable refreshes the viewer each time the screen is shown, and OnPressClose
 * closes the screen through ScreenManager.
 */
using UnityEngine;

public class ScreenRaceCarSelector : ScreenBase
{
    public UICarViewer m_carsViewer;

    #region SINGLETON
    internal static ScreenRaceCarSelector instance
    {
        get;
        private set;
    }
    #endregion

    #region CALLS
    public override void InitScreen()
    {
        instance = this;

        m_carsViewer.Init();
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();

        // The viewer is set up after base.ScreenEnable on every enable, so it reflects the current
        // car data.
        m_carsViewer.SetupCarViewer();
    }
    #endregion  
    
    #region BUTTONS
    public void OnPressPlay()
    {
        if (!m_uiWindow.IsInteractable) return;
    }


    public void OnPressClose()
    {
        if (!m_uiWindow.IsInteractable) return;

        ScreenManager.CloseScreen(typeof(ScreenRaceCarSelector), false);
    }
    #endregion    
}

/*
 * Shows or hides the on-screen kart control groups. SetInputMode records which steering style is
 * in use and then reveals every group. SetVisibility toggles the groups one by one and sends the
 * steer flag to whichever steering control matches the recorded mode.
 */
using UnityEngine;

public class KartControllerSetup : MonoBehaviour
{
    public UISprite m_velocimeterFill;
    public Transform m_joystickContainer;
    public VirtualJoystick m_joystick;
    public Transform m_driftContainer;
    public TouchInputButton m_driftButton;
    public Transform m_directionButtonsContainer;
    public TouchInputButton m_directionLeftButton;
    public TouchInputButton m_directionRightButton;
    public Transform m_dashContainer;
    public TouchInputButton m_dashButton;
    public UISprite m_dashFill;
    public Transform m_shieldContainer;
    public UISprite m_shieldFill;
    public Transform m_superDriftContainer;
    public UISprite m_superDriftFill;

    /// <summary>
    /// Read by SetVisibility. It keeps the enum's default value until SetInputMode is called.
    /// </summary>
    InputMode m_currInputMode;

    public void SetInputMode(InputMode currInputMode)
    {
        m_currInputMode = currInputMode;
        SetVisibility(true, true, true, true, true);
    }

    public void SetVisibility(bool steer, bool drift, bool dash, bool shield, bool superDrift)
    {
        // At most one steering control is active: the one that does not match the mode is hidden
        // even when steer is true. For example, joystick mode with steer false hides both.
        if (m_currInputMode == InputMode.DirectionButtons)
        {
            m_joystickContainer.gameObject.SetActive(false);
            m_directionButtonsContainer.gameObject.SetActive(steer);
        }
        else
        {
            m_joystickContainer.gameObject.SetActive(steer);
            m_directionButtonsContainer.gameObject.SetActive(false);
        }

        m_driftContainer.gameObject.SetActive(drift);
        m_dashContainer.gameObject.SetActive(dash);
        m_shieldContainer.gameObject.SetActive(shield);
        m_superDriftContainer.gameObject.SetActive(superDrift);
    }
}

/*
 * Floating on-screen joystick. A press places the joystick centre where the finger lands. While
 * the press is held, each frame follows that same touch to move the handle and compute
 * inputVector, whose components run from -1 to 1. Releasing hides the centre and zeroes the input.
 * With horizontalOnly, the vertical component is always zero.
 */
using UnityEngine;
public class VirtualJoystick : KartMonoBehaviour
{
    public UIWidget rectTransf;
    public UIWidget joystickCenter;
    public UIWidget joystickHander;
    public UIWidget areaBackground;

    public UILabel m_touchLabel;

    public bool horizontalOnly = true;

    internal Vector2 inputVector { get; private set; }

    /// <summary>
    /// Radius of travel, set to half the centre widget's width; a width of 200 gives 100.
    /// </summary>
    private float ray = 0;
    private bool isAtUsing = false;

    private int currentTouchID;
    private bool showAreaBackground = true;

    void Awake()
    {
        ray = joystickCenter.localSize.x / 2;
        ClearJoystick();
    }

    void OnPress(bool isDown)
    {
        if (!isDown)
        {
            ClearJoystick();
            return;
        }
        // Storing the touch ID lets ManageTouch keep following this finger when other fingers
        // touch the screen.
        currentTouchID = UICamera.currentTouchID;
        Vector3 pos = UICamera.currentTouch.pos;
        // The depth for ScreenToWorldPoint is the negated camera z, so a camera at z = -10
        // projects the touch 10 units ahead of it.
        pos.z = UICamera.mainCamera.transform.position.z * -1;
        Vector3 local = UICamera.mainCamera.ScreenToWorldPoint(pos);
        Vector3 cicer = transform.InverseTransformPoint(local);

        ActiveVirtualJoystick(cicer);
    }

    void Update()
    {
        // Cleared each frame, so the input is zero whenever no touch is being followed.
        inputVector = Vector3.zero;

        if (isAtUsing)
        {
            ManageTouch();
        }

        if (inputVector.sqrMagnitude > 1e-3f)
        {
            inputVector.Normalize();
        }
    }

    void DebugInputs()
    {
        inputVector += new Vector2(Input.GetAxisRaw("Horizontal"), 0);
    }


    private void ActiveVirtualJoystick(Vector2 pos)
    {
        areaBackground.gameObject.SetActive(false);
        joystickCenter.gameObject.SetActive(true);

        joystickCenter.transform.localPosition = new Vector3(pos.x, pos.y);
        isAtUsing = true;
    }

    private void ManageTouch()
    {
        UICamera.MouseOrTouch touch = UICamera.GetTouch(currentTouchID, false);

        Vector3 pos = touch.pos;
        pos.z = UICamera.mainCamera.transform.position.z * -1;
        Vector3 local = UICamera.mainCamera.ScreenToWorldPoint(pos);
        // Measured relative to the placed centre rather than this object, so the handle offset
        // starts at zero at the press point.
        Vector3 socket = joystickCenter.transform.InverseTransformPoint(local);
        UpdateVirtualAnalog(socket);
    }

    private void ClearJoystick()
    {

        if (showAreaBackground)
        {
            // Once a clear happens while the player level is above 10, the flag becomes false.
            // After that, the area background, which is hidden on every press, is not shown again
            // on later releases.
            showAreaBackground = PlayerProfile.gameData.info.level <= 10;
            areaBackground.gameObject.SetActive(true);
        }
        joystickCenter.gameObject.SetActive(false);

        joystickHander.transform.localPosition = Vector3.zero;

        isAtUsing = false;
        inputVector = Vector3.zero;
    }

    public virtual void UpdateVirtualAnalog(Vector2 pos)
    {
        if (horizontalOnly)
        {
            pos.x = Mathf.Clamp(pos.x, -ray, ray);
            pos.y = 0;
        }
        else
        {
            // In two-axis mode the offset is pulled back onto the circle of radius ray; for
            // example, (300, 400) with ray 100 becomes (60, 80).
            if (pos.sqrMagnitude > ray * ray)
            {
                pos = pos.normalized * ray;
            }

            pos.x = Mathf.Clamp(pos.x, -ray, ray);
            pos.y = Mathf.Clamp(pos.y, -ray, ray);
        }

        // Raising to the power 1 leaves the value unchanged, so each component is simply pos
        // divided by ray. With ray 100, a drag to x = 150 clamps to 100 and gives 1, and x = -40
        // gives -0.4.
        inputVector = new Vector2(Mathf.Sign(pos.x) * Mathf.Abs(Mathf.Pow(pos.x / ray, 1.0f)), Mathf.Sign(pos.y) * Mathf.Abs(Mathf.Pow(pos.y / ray, 1.0f)));

        joystickHander.transform.localPosition = new Vector3(pos.x, pos.y);
    }
}

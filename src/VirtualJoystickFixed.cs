/*
 * Fixed on-screen joystick. While a press is held, it follows that touch each frame, moves the
 * handle and sets inputVector inside the unit circle. Releasing resets the handle and input and
 * raises OnLeaveJoystickEvent. isAtUsing tells polling code whether a drag is active.
 */
using UnityEngine;
class VirtualJoystickFixed : KartMonoBehaviour
{
    public delegate void LeaveJoystickEvent();
    public event LeaveJoystickEvent OnLeaveJoystickEvent;

    UIWidget rectTransf;
    UIWidget joystickHander;

    internal bool isAtUsing { get; private set; }
    internal Vector2 inputVector { get; private set; }

    public string HorizontalAxis = "Horizontal";
    public string VerticalAxis = "Vertical";

    private float ray = 0;

    private int currentTouchID;

    void Awake()
    {
        rectTransf = gameObject.GetComponent<UIWidget>();
        // The handle is taken from the first child, so the child order under this object matters.
        joystickHander = transform.GetChild(0).GetComponent<UIWidget>();

        // Travel radius is 85% of the half width; for example, a width of 200 gives 85.
        ray = (rectTransf.localSize.x / 2) * .85f;
        ClearJoystick();
    }


    void OnPress(bool isDown)
    {
        if (!isDown)
        {
            OnLeaveJoystick();
            return;
        }

        currentTouchID = UICamera.currentTouchID;
        Vector3 pos = UICamera.currentTouch.pos;
        pos.z = UICamera.mainCamera.transform.position.z * -1;

        // No position is applied on press. The handle first moves in the next Update, through
        // ManageTouch.
        isAtUsing = true;
    }

    void Update()
    {
        if (isAtUsing)
        {
            ManageTouch();
        }
    }

    void OnLeaveJoystick()
    {
        ClearJoystick();

        // Subscribers are notified after the state is cleared, so they read a zero inputVector.
        if (OnLeaveJoystickEvent != null)
        {
            OnLeaveJoystickEvent();
        }
    }

    void DebugInputs()
    {
        // Both axes are negated, and readings under 0.1 on both axes count as a release.
        float x = -Input.GetAxisRaw(HorizontalAxis);
        float y = -Input.GetAxisRaw(VerticalAxis);

        if (Mathf.Abs(x) < .1f && Mathf.Abs(y) < .1f)
        {
            OnLeaveJoystick();
            return;
        }

        UpdateVirtualAnalog(new Vector2(x, y) * ray);
    }

    private void ManageTouch()
    {
        UICamera.MouseOrTouch touch = UICamera.GetTouch(currentTouchID, false);
        Vector3 pos = touch.pos;
        pos.z = UICamera.mainCamera.transform.position.z * -1;
        Vector3 local = UICamera.mainCamera.ScreenToWorldPoint(pos);
        // Measured relative to this object, so the widget's own centre is the neutral point.
        Vector3 socket = transform.InverseTransformPoint(local);
        UpdateVirtualAnalog(socket);
    }

    private void ClearJoystick()
    {
        joystickHander.transform.localPosition = Vector3.zero;

        isAtUsing = false;
        inputVector = Vector3.zero;
    }

    public virtual void UpdateVirtualAnalog(Vector2 pos)
    {
        isAtUsing = true;

        if (pos.sqrMagnitude > ray * ray)
        {
            pos = pos.normalized * ray;
        }

        pos.x = Mathf.Clamp(pos.x, -ray, ray);
        pos.y = Mathf.Clamp(pos.y, -ray, ray);

        // For example, with ray 85 a touch at (170, 0) is pulled back to (85, 0), giving (1, 0).
        inputVector = new Vector2(pos.x / ray, pos.y / ray);

        joystickHander.transform.localPosition = new Vector3(pos.x, pos.y);
    }
}

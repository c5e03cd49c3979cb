/*
 * Packs one frame of kart input for ghost recording. Steering is stored as a byte, up to eight
 * buttons fit in one byte and further buttons in an extra byte, and two external force vectors and
 * the distance to track are kept alongside. The copy constructor snapshots a state, and IsEqual
 * compares two snapshots and logs which packed field differs.
 */
using Screens.Gameplay;
using Stats;
using UnityEngine;

public class KartInputState
{
    public KartInputState()
    {
        // A zero axis is stored as 127, the centre byte.
        this._axis = KartInputState.AxisToByte(0);
        this._buttons = 0;
        this._extraButtons = 0;

        m_currInnerExternalForce = Vector3.zero;
        m_currOuterExternalForce = Vector3.zero;

        m_currDistanceToTrack = 0;
    }

    public KartInputState(KartInputState other)
    {
        this._axis = other._axis;
        this._buttons = other._buttons;
        this._extraButtons = other._extraButtons;

        this.m_currInnerExternalForce = other.m_currInnerExternalForce;
        this.m_currOuterExternalForce = other.m_currOuterExternalForce;

        m_currDistanceToTrack = other.m_currDistanceToTrack;
    }

    private byte _buttons;

    private byte _axis;

    private byte _extraButtons;

    public Vector3 m_currInnerExternalForce { get; private set; }

    public Vector3 m_currOuterExternalForce { get; private set; }

    /// <summary>
    /// Copied with the rest of the state but not used by IsEqual.
    /// </summary>
    public float m_currDistanceToTrack;

    public void SetButtons(byte buttons)
    {
        this._buttons = buttons;
    }

    public void SetExtraButtons(byte extraButtons)
    {
        this._extraButtons = extraButtons;
    }

    public byte GetButtons()
    {
        return this._buttons;
    }

    public byte GetExtraButtons()
    {
        return this._extraButtons;
    }

    /// <summary>
    /// Values 0–7 set a bit in _buttons; higher values use their low three bits in _extraButtons
    /// and also raise the ExtraByte flag, so value 10 sets bit 2 of the extra byte. Clearing an
    /// extra button leaves the ExtraByte flag as it was.
    /// </summary>
    public void SetButton(InputButtonType button, bool status)
    {
        if ((int)button <= 7)
        {
            if (status)
            {
                this._buttons |= (byte)(1 << (int)button);
            }
            else
            {
                this._buttons &= (byte)(~(1 << (int)button));
            }
        }
        else
        {
            int extraBit = (int)button & 7;
            if (status)
            {
                this.SetButton(InputButtonType.ExtraByte, true);
                this._extraButtons |= (byte)(1 << extraBit);
            }
            else
            {
                this._extraButtons &= (byte)(~(1 << extraBit));
            }
        }
    }

    public bool GetButton(InputButtonType button)
    {
        if ((int)button <= 7)
        {
            return (this._buttons & (1 << (int)button)) != 0;
        }
        int extraBit = (int)button & 7;
        return (this._extraButtons & (1 << extraBit)) != 0;
    }

    public void SetAxis(float axis)
    {
        this._axis = KartInputState.AxisToByte(axis);
    }

    public float GetAxis()
    {
        return KartInputState.ByteToAxis(this._axis);
    }

    public void SetAxisByte(byte axis)
    {
        this._axis = axis;
    }

    public byte GetAxisByte()
    {
        return this._axis;
    }

    /// <summary>
    /// Maps −1..1 onto 0..254 with 127 as the centre, clamping first; 0.5 gives 63.5 + 127 = 190.5,
    /// which truncates to 190.
    /// </summary>
    public static byte AxisToByte(float axis)
    {
        return (byte)(Mathf.Clamp(axis, -1f, 1f) * 127f + 127f);
    }

    /// <summary>
    /// Reverses AxisToByte up to truncation: 190 gives 63/127 ≈ 0.496, and 255 gives just over 1.
    /// </summary>
    public static float ByteToAxis(byte axis)
    {
        return (axis - 127) / 127f;
    }

    /// <summary>
    /// Any non-zero force also sets its button bit, so the packed bytes show that a force was
    /// present.
    /// </summary>
    public void SetInnerExternalForce(Vector3 force)
    {
        SetButton(InputButtonType.InnerExternalForce, force.magnitude > 0);
        this.m_currInnerExternalForce = force;
    }

    public void SetOuterExternalForce(Vector3 force)
    {
        SetButton(InputButtonType.OuterExternalForce, force.magnitude > 0);
        this.m_currOuterExternalForce = force;
    }

    public bool IsEqual(KartInputState other)
    {
        if (this._buttons != other._buttons)
        {
            Debug.Log("Different button input!");
        }

        if (this._axis != other._axis)
        {
            Debug.Log("Different axis input! a = " + this._axis + " - b = " + other._axis);
        }

        if (this._extraButtons != other._extraButtons)
        {
            Debug.Log("Different extraButton input!");
        }

        // The force vectors are compared with Unity's approximate Vector3 equality.
        return (
            this._buttons == other._buttons &&
            this._extraButtons == other._extraButtons &&
            this._axis == other._axis && 
            this.m_currInnerExternalForce == other.m_currInnerExternalForce &&
            this.m_currOuterExternalForce == other.m_currOuterExternalForce);
    }
}

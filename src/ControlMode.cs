// Control scheme as the control tutorial reads it from the saved InputMode number (0 slides, 1 presses).
public enum ControlMode
{
	Touchscreen = 0,
	Buttons = 1,
}

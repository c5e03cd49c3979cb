/*
 * Turns player input into a kart input state while a human-driven kart is active, and mirrors the
 * kart's dash, super-drift, shield and speed values onto the on-screen controls. InitScreen picks
 * the normal or inverted control layout from the saved config, and ScreenEnable clears the kart
 * reference. FixedUpdate then finds the current kart again and sets which buttons are shown. Each
 * Update builds a fresh KartInputState from touch controls and keyboard or joystick keys, and the
 * next FixedUpdate hands that state to the kart's physics. The static turning, drifting and
 * dashing flags expose the same per-frame input to other code.
 */
using UnityEngine;

public class ScreenKartController : ScreenBase
{
	internal static ScreenKartController instance { get; private set; }
	
	public KartBehaviour kart;
	
	public KartControllerSetup normalControllerSetup;
	public KartControllerSetup invertedControllerSetup;
	/// <summary>
	/// Whichever of the two layouts InitScreen activated; every later read goes through this field.
	/// </summary>
	[HideInInspector] public KartControllerSetup currControllerSetup;
	
	public InputMode currInputMode;
	public InputOrientation currOrientation;
	public KartInputState currInputState;
	
	private bool isPaused;
	
	/// <summary>
	/// Keyboard and joystick bindings are read alongside the touch controls, so either source can
	/// drive the kart.
	/// </summary>
	private bool kartInputTurnLeft			{ get { return (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)); } }
	private bool kartInputTurnRight			{ get { return (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)); } }
	private bool kartInputDrift				{ get { return (Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.JoystickButton0)); } }
	private bool kartInputDash				{ get { return (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.JoystickButton1)); } }
	private bool kartInputShooting			{ get { return (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.JoystickButton2)); } }
	private bool pause						{ get { return (Input.GetKeyDown(KeyCode.K) || Input.GetKeyDown(KeyCode.JoystickButton7)); } }

	/// <summary>
	/// Rewritten on every Update that builds input, so they always reflect the latest frame.
	/// </summary>
	public static bool m_isTurningL = false;
	public static bool m_isTurningR = false;
	public static bool m_isDrifting = false;
	public static bool m_isDashing = false;

	private bool m_isTutorialControlsChecked;

	/// <summary>
	/// Cached once in InitScreen so Update can swap the joystick hint text without a localization
	/// lookup each frame.
	/// </summary>
	private string m_localizationSlideSteer = string.Empty;
	private string m_localizationSlideDrift = string.Empty;

	public override void InitScreen()
	{
		instance = this;

		m_localizationSlideSteer = Localization.Get("VirtualJoystick_Help_Steer");
		m_localizationSlideDrift = Localization.Get("VirtualJoystick_Help_Drift");

		currInputMode = PlayerProfile.gameData.config.GetControlMode();
		currOrientation = PlayerProfile.gameData.config.GetInputOrientation();
		// Only one layout stays active, so only one set of controls is visible and read.
		if(currOrientation == InputOrientation.Normal)
		{
			NGUITools.SetActive(normalControllerSetup.gameObject, true);
			NGUITools.SetActive(invertedControllerSetup.gameObject, false);
			currControllerSetup = normalControllerSetup;
		}
		else
		{
			NGUITools.SetActive(normalControllerSetup.gameObject, false);
			NGUITools.SetActive(invertedControllerSetup.gameObject, true);
			currControllerSetup = invertedControllerSetup;
		}

		// Update eases the velocimeter from its current fill, so it starts at zero rather than at
		// a stale value.
		currControllerSetup.m_velocimeterFill.fillAmount = 0.0f;
		currControllerSetup.SetInputMode(currInputMode);
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();

		// Clearing the kart makes FixedUpdate pick up the new KartBehaviour.instance and recompute
		// which buttons are shown.
		kart = null;
		m_isTutorialControlsChecked = ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.Controls);
		// The last three flags are the dash, shield and super-drift buttons; they stay hidden
		// until FixedUpdate has a kart and knows its slot counts.
		currControllerSetup.SetVisibility(m_isTutorialControlsChecked, m_isTutorialControlsChecked, false, false, false);
		ScreenTutorialControls.instance.ResetStuff();
	}
	
	void Update()
	{
		// AI karts and the time before FixedUpdate has found a kart produce no input.
		if(kart==null || kart is KartBehaviourAI) return;
		
		// On a frame where pause is pressed, no new input state is built, so FixedUpdate keeps
		// sending the previous one.
		if(pause)
		{
			isPaused = !isPaused;
			Time.timeScale = isPaused ? 0 : 1;
		}
		else
		{
			currInputState = new KartInputState();

			float axis = 0.0f;
			// Pressing both direction buttons, or neither, leaves the axis at 0.
			if(currInputMode == InputMode.DirectionButtons)
			{
				if(currControllerSetup.m_directionLeftButton.isPressed && !currControllerSetup.m_directionRightButton.isPressed)
				{
					axis = -1.0f;
				}
				else if(!currControllerSetup.m_directionLeftButton.isPressed && currControllerSetup.m_directionRightButton.isPressed)
				{
					axis = 1.0f;
				}
			
				currInputState.SetAxis(axis);
			}
			else
			{
				currInputState.SetAxis(currControllerSetup.m_joystick.inputVector.x);
			}
			
			currInputState.SetButton(InputButtonType.Drift, currControllerSetup.m_driftButton.isPressed || kartInputDrift);
			currInputState.SetButton(InputButtonType.Dash, currControllerSetup.m_dashButton.isPressed || kartInputDash);
			// Acceleration is always on; the player only steers, drifts and dashes.
			currInputState.SetButton(InputButtonType.Accelerate, true);

			// Scaled by 0.1, so 5 remaining gives a half-full bar and 10 a full one.
			currControllerSetup.m_dashFill.fillAmount = (0.1f) * kart.kartPhysics.GetDashRemaining();
			currControllerSetup.m_superDriftFill.fillAmount = (0.1f) * kart.kartPhysics.GetSuperDriftRemaining();
			currControllerSetup.m_shieldFill.fillAmount = (0.1f) * kart.kartPhysics.GetShieldRemaining();
			// Each frame closes a fixed share of the gap to the kart speed. With a fixed step of
			// 0.02, that share is 0.3: a fill of 0 heading to 1 reads 0.3, then 0.51.
			currControllerSetup.m_velocimeterFill.fillAmount = Mathf.Lerp(currControllerSetup.m_velocimeterFill.fillAmount, kart.GetKartSpeed(), Time.fixedDeltaTime * 15);

			// The direction is taken from either the joystick or the button axis, whichever mode
			// is in use.
			m_isTurningR = currControllerSetup.m_joystick.inputVector.x > 0 || axis > 0;
			m_isTurningL = currControllerSetup.m_joystick.inputVector.x < 0 || axis < 0;
			m_isDrifting = currControllerSetup.m_driftButton.isPressed || kartInputDrift;
			m_isDashing = currControllerSetup.m_dashButton.isPressed || kartInputDash;

			currControllerSetup.m_joystick.m_touchLabel.text = m_isDrifting ? m_localizationSlideDrift : m_localizationSlideSteer;
		}
	}

	private void FixedUpdate()
	{

		// Runs once per screen activation, because ScreenEnable nulls the kart.
		if(kart == null)
		{
			kart = KartBehaviour.instance;
			if(kart == null || (kart is KartBehaviourAI)) return;

			// Each ability button appears only after the controls tutorial step is checked and the
			// kart has at least one slot for it.
			bool isDash = m_isTutorialControlsChecked && kart.kartPhysics.GetDashSlots() > 0;
			bool isSuperDrift = m_isTutorialControlsChecked && kart.kartPhysics.GetSuperDriftSlots() > 0;
			bool isShield = m_isTutorialControlsChecked && kart.kartPhysics.GetShieldSlots() > 0;
			currControllerSetup.SetVisibility(m_isTutorialControlsChecked, m_isTutorialControlsChecked, isDash, isShield, isSuperDrift);
		}

		if(kart==null || (kart is KartBehaviourAI)) return;
					
		// currInputState stays null until the first Update has run, and autoplay karts are left to
		// drive themselves.
		if(currInputState != null && !kart.isAutoPlayEnabled)
		{
			// The external force vectors are read back from the physics each step and sent along
			// with the input.
			currInputState.SetInnerExternalForce(kart.kartPhysics.m_externalInnerSpeedVector);
			currInputState.SetOuterExternalForce(kart.kartPhysics.m_externalOuterSpeedVector);
			kart.kartPhysics.SetInputState(currInputState);	
		}
	}
}

/*
 * Drives a window through off-screen, fade-in, on-screen and fade-out states using a show counter.
 * ShowWindow and HideWindow only change the counter. UpdateState runs every Update, notices the
 * change, enters the matching state, and moves a transition value from -1 (off) through 0 (on
 * screen) to 1 (faded out). ApplyTransition turns that value into position, rotation, scale and
 * panel alpha using the fade curves. While a modal window shows, it turns off input on every other
 * registered window, restores it on hide, and raises the shared blur amount.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIWindow : MonoBehaviour
{
	/// <summary>
	/// Pose and alpha the window rests at when fully shown. Both fades interpolate to or from these
	/// values.
	/// </summary>
	[System.Serializable]
	public class OnScreen
	{
		public Vector3 m_position = Vector3.zero;
		public Vector3 m_rotation = Vector3.zero;
		public Vector3 m_scale = Vector3.one;
		[Range(-1.0f, 1.0f)]
		public float m_alpha = 1.0f;
	}

	/// <summary>
	/// Starting pose, alpha, duration in seconds and per-channel curves, used while the transition
	/// value climbs from -1 to 0.
	/// </summary>
	[System.Serializable]
	public class FadeIn
	{
		[Range(0.0f, 1.0f)]
		public float m_alpha = 0.0f;
		public float m_time = 0.15f;
		public Vector3 m_position = Vector3.zero;
		public AnimationCurve m_positionCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
		public Vector3 m_rotation = Vector3.zero;
		public AnimationCurve m_rotationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
		public Vector3 m_scale = Vector3.one * 0.85f;
		public AnimationCurve m_scaleCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
		public AnimationCurve m_alphaCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
	}

	/// <summary>
	/// Ending pose, alpha, duration and curves, used while the transition value climbs from 0 to 1.
	/// </summary>
	[System.Serializable]
	public class FadeOut
	{
		[Range(0.0f, 1.0f)]
		public float m_alpha = 0.0f;
		public float m_time = 0.25f;
		public Vector3 m_position = Vector3.zero;
		public AnimationCurve m_positionCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
		public Vector3 m_rotation = Vector3.zero;
		public AnimationCurve m_rotationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
		public Vector3 m_scale = Vector3.one * 0.85f;
		public AnimationCurve m_scaleCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
		public AnimationCurve m_alphaCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(1.0f, 1.0f)
		);
	}

    /// <summary>
    /// Receives true when OnScreen is reached, and false when OffScreen is reached with no re-show
    /// pending.
    /// </summary>
    internal OnFadeFinished		m_onFadeFinished;		// makes it easy to watch open and close finished events.
	public OnScreen				m_onScreen;
	public FadeIn				m_fadeIn;
	public FadeOut				m_fadeOut;

	[Range(-1.0f, 1.0f)]
	public float				m_testTransitionFX = 0.0f;
	
	public UIWidget				m_modalBlockerWidget;

	enum WindowState
	{
		Null,
		OffScreen,
		FadeIn,
		OnScreen,
		FadeOut
	};

	UIPanel						m_uiPanel;
	/// <summary>
	/// -1 means fully off, 0 means on screen, and 1 means faded out.
	/// </summary>
	float						m_transitionFX = 0.0f;
	WindowState					m_windowState = WindowState.OffScreen;
	/// <summary>
	/// Input counts as on while this is positive. LeaveState, EnterState and modal windows
	/// increment and decrement it in pairs.
	/// </summary>
	int							m_inputEnabled = 0;
	bool						m_openAsModal = false;
	bool						m_onTop = false;
	/// <summary>
	/// When set, reaching OffScreen calls ShowWindow again instead of firing the finished callback.
	/// </summary>
	bool						m_showAgain = false;
	/// <summary>
	/// Windows whose input this window turned off while modal, so the same ones can be turned back
	/// on later.
	/// </summary>
	List<UIWindow>				m_deactivatedWindows = new List<UIWindow>();
	/// <summary>
	/// The show counter as UpdateState last saw it. Any difference from the current counter
	/// triggers show or hide handling.
	/// </summary>
	int							m_prevShowCounter = 0;

	/// <summary>
	/// Every started window is added in Start and removed in OnDestroy. Modal windows iterate this
	/// list.
	/// </summary>
	private static List<UIWindow> m_allWindows = new List<UIWindow>();

    public bool isShowInStart;
    /// <summary>
    /// Net ShowWindow calls not matched by HideWindow. HideWindow never takes it below zero.
    /// </summary>
    public int m_currShowCounter = 0;

    public bool IsVisible()
    {
        return m_currShowCounter > 0 ? true : false;
    }

    public bool IsInteractable
    {
        get
        {
            return gameObject.activeInHierarchy && IsVisible() && m_windowState == WindowState.OnScreen;
        }
    }

    public bool IsOnScreen
    {
        get
        {
            return m_windowState == WindowState.OnScreen;
        }
    }

	/// <summary>
	/// Returns false without counting when Awake found no UIPanel. A modal window is always on top.
	/// On the first show the panel object is hidden, and ApplyTransition reactivates it once the
	/// fade-in starts moving.
	/// </summary>
	public bool ShowWindow(bool isModal = false, bool isOnTop = false)
	{
		if (!gameObject.activeSelf)
		{
			NGUITools.SetActive(gameObject, true);
		}
		
		if (!m_uiPanel)
		{
			return false;
		}

		m_openAsModal = isModal;
		m_onTop = isOnTop || isModal;
	
		++m_currShowCounter;
        if (m_currShowCounter > 0)
        {
			NGUITools.SetActive(gameObject, true);
			if(m_prevShowCounter <= 0)
				m_uiPanel.gameObject.SetActive(false);
        }
        return true;
    }

    /// <summary>
    /// Only decrements the counter. UpdateState starts the fade-out once the counter reaches zero.
    /// </summary>
    public bool HideWindow(bool showAgain = false)
    {
		if(!m_uiPanel)
		{
			return false;
		}
		
		m_showAgain = showAgain;
		if (m_currShowCounter > 0)
        {
            --m_currShowCounter;
        }
        return true;
    }

	void SetInputEnabled(bool enabled, GameObject caller)
	{
		if (enabled)
		{
			++m_inputEnabled;
		}
		else
		{
			--m_inputEnabled;
		}
	}

	protected virtual void Start()
	{
		m_allWindows.Add(this);
	}

	protected virtual void Awake()
	{
        if ( !isActiveAndEnabled )
            return;

		m_uiPanel = gameObject.GetComponentInChildren<UIPanel>(true);
	}

	void UpdateState()
	{
		// on top
		bool onTop = m_onTop && (
			m_windowState != WindowState.OnScreen ||
			(m_windowState == WindowState.OnScreen && (
				!m_openAsModal ||
				(m_openAsModal && m_inputEnabled > 0)
			))
		);

		// Switches the hierarchy between layer 5 and layer 17 as onTop changes, acting only when
		// the window is already on one of those two layers.
		if (gameObject.layer == 5 && onTop)
		{
			g_Misc.SetLayer(transform, 17);
		}
		else if (gameObject.layer == 17 && !onTop)
		{
			g_Misc.SetLayer(transform, 5);
		}

		// handle show/hide
		if (m_currShowCounter != m_prevShowCounter)
		{
			// activation
			if (m_prevShowCounter <= 0 && m_currShowCounter > 0)
			{
				// are we coming on?
				if (m_windowState != WindowState.OnScreen &&
					m_windowState != WindowState.FadeIn)
				{
					// A window already fading in or shown is left alone. A window caught mid
					// fade-out restarts its fade-in from -1.
					EnterState(WindowState.FadeIn);
				}

				// deal with the modal
				if (m_openAsModal)
				{
					// reactivate any windows that we disabled due to a previous modal one
					foreach (UIWindow window in m_deactivatedWindows)
					{
						// Any windows left disabled by an earlier modal show are re-enabled first,
						// so their counters stay balanced.
						window.SetInputEnabled(true, gameObject);
					}
					m_deactivatedWindows.Clear();

					// deactive all other windows
					foreach (UIWindow window in m_allWindows)
					{
						// Only windows that currently accept input are disabled and recorded, so
						// the later re-enable loop balances them exactly.
						if (window != this && window.m_inputEnabled > 0)
						{
							window.SetInputEnabled(false, gameObject);
							m_deactivatedWindows.Add(window);
						}
					}

					// do blur FX
					UpdateBlur(m_lastTransitionFX);
				}
			}
			// deactivation
			if (m_prevShowCounter > 0 && m_currShowCounter <= 0)
			{
				// are we going?
				if (m_windowState != WindowState.OffScreen &&
					m_windowState != WindowState.FadeOut)
				{
					// A window caught mid fade-in jumps to transition 0 and fades out from there.
					EnterState(WindowState.FadeOut);
				}

				// deal with the modal
				if (m_deactivatedWindows.Count > 0)
				{
					// reactivate any windows that we disabled due to a previous modal one
					foreach (UIWindow window in m_deactivatedWindows)
					{
						window.SetInputEnabled(true, gameObject);
					}
					m_deactivatedWindows.Clear();

					// update blur
					UpdateBlur(m_lastTransitionFX);
				}
			}

			// track show values
			m_prevShowCounter = m_currShowCounter;
		}

		// work out delta time
		float delta = 0.0f;
		// The stored time starts at 1, so the first frame measures from there. The cap of 0.05
		// bounds that first delta and any frame hitch. Real time keeps fades running even when
		// Time.timeScale is 0.
		if (m_lastRealtime > 0.0f)
		{
			delta = Time.realtimeSinceStartup - m_lastRealtime;
		}
		m_lastRealtime = Time.realtimeSinceStartup;

		// limit delta to .05 seconds per frame
		float minDelta = Mathf.Min(delta, 0.05f);

		switch (m_windowState)
		{
			case WindowState.OffScreen:		m_transitionFX = -1.0f;											break;
			case WindowState.FadeIn: 		ApplyTransition(m_transitionFX);
											// With m_time 0.15 and the capped delta of 0.05, each
											// frame adds about 0.33, so fade-in takes about three
											// frames. m_time is floored at 0.01 to avoid dividing
											// by zero.
											m_transitionFX += minDelta / Mathf.Max(0.01f, m_fadeIn.m_time);
											if (m_transitionFX >= 0.0f)
											{
												m_transitionFX = 0.0f;
												ApplyTransition(0.0f);
												EnterState(WindowState.OnScreen);
											}													break;
			case WindowState.OnScreen: 		m_transitionFX = 0.0f;											break;
			case WindowState.FadeOut:		ApplyTransition(m_transitionFX);
											m_transitionFX += minDelta / Mathf.Max(0.01f, m_fadeOut.m_time);
											if (m_transitionFX >= 1.0f)
											{
												m_transitionFX = 1.0f;
												ApplyTransition(1.0f);
												EnterState(WindowState.OffScreen);
											}													break;
		}
		
		// Blur is raised each frame from the last applied transition value, not the one just
		// advanced.
		UpdateBlur(m_lastTransitionFX);
	}

	/// <summary>
	/// LeaveState runs first, so leaving OnScreen disables input and leaving OffScreen activates
	/// the object before the new state's entry actions.
	/// </summary>
	void EnterState(WindowState newState)
	{
		// leave current state in any required way
		LeaveState();

		// set new state
		m_windowState = newState;

		// "enter" new state
		switch (m_windowState)
		{
			// Reaching OffScreen deactivates the object. A pending re-show calls ShowWindow, which
			// reactivates it.
			case WindowState.OffScreen: 	NGUITools.SetActive(gameObject, false);
											if (m_showAgain)
											{
												m_showAgain = false;
												ShowWindow();
											}
                                            else if (m_onFadeFinished != null)
                                            {
                                                m_onFadeFinished(false);
                                            }											break;
			case WindowState.FadeIn: 		m_transitionFX = -1.0f;
											ApplyTransition(-1.0f);				break;
			// Input is on only while the window is OnScreen. Leaving that state turns it off
			// again.
			case WindowState.OnScreen:		SetInputEnabled(true, gameObject);
											ApplyTransition(0.0f);
                                            if (m_onFadeFinished != null)
                                            {
                                                m_onFadeFinished(true);
                                            }										break;
			case WindowState.FadeOut: 		m_transitionFX = 0.0f;				break;
		}
	}

	void LeaveState()
	{
		// leave current state in any required way
		switch (m_windowState)
		{
			case WindowState.OffScreen: 	NGUITools.SetActive(gameObject, true);	break;
			case WindowState.FadeIn: 													break;
			case WindowState.OnScreen: 		SetInputEnabled(false, gameObject);		break;
			case WindowState.FadeOut: 													break;
		}
	}

	protected virtual void OnDestroy()
	{
		m_allWindows.Remove(this);
	}
	
	/// <summary>
	/// Modal windows raise the shared blur but never lower it. A t of -1 or 1 gives 0, a t of 0
	/// gives 1, and a t of -0.5 gives 0.5.
	/// </summary>
	void UpdateBlur(float t)
	{
		if (m_openAsModal && m_windowState != WindowState.OffScreen)
		{
			UIBlurFX.blitFX = Mathf.Max(UIBlurFX.blitFX, (t <= 0.0f) ? 1.0f + Mathf.Max(-1.0f, t) : 1.0f - Mathf.Min(1.0f, t));
		}
	}

	/// <summary>
	/// Starts above zero so that the first UpdateState computes a delta.
	/// </summary>
	float m_lastRealtime = 1;
	/// <summary>
	/// A sentinel that forces the first ApplyTransition call to apply. Before that call, UpdateBlur
	/// reads it as zero blur.
	/// </summary>
	float m_lastTransitionFX = -9999;

	/// <summary>
	/// A negative t maps -1..0 onto the fade-in curves, from the FadeIn pose to the OnScreen pose.
	/// A positive t maps 0..1 onto the fade-out curves, from OnScreen to FadeOut. A repeated t
	/// returns early. Pose channels use unclamped lerp so curves can overshoot, but alpha lerp is
	/// clamped.
	/// </summary>
	protected virtual void ApplyTransition(float t)
	{
		if (m_onScreen == null || m_uiPanel == null)
		{
			return;
		}

		if (m_lastTransitionFX == t)
		{
			return;
		}
		
		m_lastTransitionFX = t;

		if (t <= 0.0f)
		{
			// For example, t = -0.25 becomes 0.75 on the fade-in curves.
			t = 1.0f + Mathf.Max(-1.0f, t);

			transform.localPosition = Vector3.LerpUnclamped(m_fadeIn.m_position, m_onScreen.m_position, m_fadeIn.m_positionCurve.Evaluate(t));
			transform.localRotation = Quaternion.LerpUnclamped(Quaternion.Euler(m_fadeIn.m_rotation), Quaternion.Euler(m_onScreen.m_rotation), m_fadeIn.m_rotationCurve.Evaluate(t));
			transform.localScale = Vector3.LerpUnclamped(m_fadeIn.m_scale, m_onScreen.m_scale, m_fadeIn.m_scaleCurve.Evaluate(t));
			m_uiPanel.alpha = Mathf.Lerp(m_fadeIn.m_alpha, m_onScreen.m_alpha, m_fadeIn.m_alphaCurve.Evaluate(t));

		} else
		{
			t = Mathf.Min(1.0f, t);
			
			transform.localPosition = Vector3.LerpUnclamped(m_onScreen.m_position, m_fadeOut.m_position, m_fadeOut.m_positionCurve.Evaluate(t));
			transform.localRotation = Quaternion.LerpUnclamped(Quaternion.Euler(m_onScreen.m_rotation), Quaternion.Euler(m_fadeOut.m_rotation), m_fadeOut.m_rotationCurve.Evaluate(t));
			transform.localScale = Vector3.LerpUnclamped(m_onScreen.m_scale, m_fadeOut.m_scale, m_fadeOut.m_scaleCurve.Evaluate(t));
			m_uiPanel.alpha = Mathf.Lerp(m_onScreen.m_alpha, m_fadeOut.m_alpha, m_fadeOut.m_alphaCurve.Evaluate(t));
		}
		
		// The panel stays active only strictly between -1 and 1, so it is hidden when the window
		// is fully off or fully faded out.
		m_uiPanel.gameObject.SetActive(m_lastTransitionFX > -1.0f && m_lastTransitionFX < 1.0f);
	}

	protected virtual void Update()
	{
		UpdateState();
	}

	#region Util

	public static bool WidgetInsidePanel(UIWidget w, UIPanel p)
	{
		// Passes the widget's four world corners to the panel's IsVisible test.
		return p.IsVisible(w.worldCorners[0], w.worldCorners[1], w.worldCorners[2], w.worldCorners[3]);
	}

	#endregion
}

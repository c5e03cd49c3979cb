/*
 * Shared base for reward popups. m_isModal picks one of two looks. In modal mode the screen shows
 * a darkening layer and the modal label and leaves the background alone. Otherwise it shows the
 * normal label and sets and later hides the purple background. Subclasses fill in OnPressContinue,
 * which the blocker widget triggers.
 */
using UnityEngine;

public class ScreenRaceRewardsBase : ScreenMain
{
	[Header("Elements:", order = 1)]
	public UILabel m_title;
	public TweenScale m_containerTween;
	public Transform m_darkenModal;
	public UILabel m_tapToContinueLabel;
	public UILabel m_tapToContinueModalLabel;

	// Member
	internal bool m_isModal;

	// Awake ---------------------------
	public override void InitScreen()
	{
		if (m_blockerWidget != null)
		{
			// A click anywhere on the blocker acts as "continue" and calls the subclass's
			// OnPressContinue.
			m_blockerWidget.onButtonClick += OnPressContinue;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// The container starts at zero scale so a subclass's PlayForward on m_containerTween grows
		// it into view.
		m_containerTween.transform.localScale = Vector3.zero;

		if (m_darkenModal != null)
		{
			NGUITools.SetActive(m_darkenModal.gameObject, m_isModal);
		}

		if (m_tapToContinueLabel != null)
		{
			NGUITools.SetActive(m_tapToContinueLabel.gameObject, !m_isModal);
		}

		if (m_tapToContinueModalLabel != null)
		{
			NGUITools.SetActive(m_tapToContinueModalLabel.gameObject, m_isModal);
		}

		if (!m_isModal)
		{
			ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);
		}
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();

		if (!m_isModal)
		{
			ScreenBackground.instance.HideBackground();
		}

		// The tween is rewound and stopped so the next showing starts from its first frame.
		m_containerTween.ResetToBeginning();
		m_containerTween.enabled = false;
	}

	// Events ---------------------------
	public virtual void OnPressContinue()
	{
	}
}

/*
 * Shows a tutorial overlay with a highlight and an optional arrow that glide each frame toward a
 * target UI element, plus a copy of that target placed in a container. ShowTutorialHighlight with
 * arguments configures both items, clones the target, stores a click callback and opens the screen
 * through ScreenManager. HideTutorialHighlight can reset all of that and closes the screen. Update
 * toggles the two items, moves them, and keeps the clone on the followed target's position.
 * OnPressHighlight forwards presses to the stored callback only while the window is interactable.
 */
using UnityEngine;

public class ScreenTutorialHighlight : ScreenBase 
{

	#region Classes

	[System.Serializable]
	public class TutorialHighlightItem
	{
		#region Variables

		public Transform self;
		public Transform follow;
		
		public Vector3 scale = Vector3.one;
		public Color color = new Color(0, 0, 0, 0.5f);
		public Vector3 m_rotation;
		public Vector3 m_radius;

		public float speed = 3;
		public bool centerIfNull = true;

		#endregion

		#region Properties

		public UIWidget widgetSelf
		{
			get
			{
				return self == null ? null : self.GetComponent<UIWidget>();
			}
			set
			{
				self = value.transform == null ? null : value.transform;
			}
		}

		public UIWidget widgetFollow
		{
			get
			{
				return follow == null ? null : follow.GetComponent<UIWidget>();
			}
			set
			{
				follow = value.transform == null ? null : value.transform;
			}
		}
		#endregion

		#region Methods

		public void PlayTweens()
		{
			// Includes inactive children and restarts every tweener from its beginning.
			var tweeners = self.GetComponentsInChildren<UITweener>(true);
			for (int i = 0; i < tweeners.Length; i++)
			{
				tweeners[i].enabled = true;
				tweeners[i].ResetToBeginning();
				tweeners[i].PlayForward();
			}
		}

		public void CenterOnTarget()
		{
			// Nothing moves while follow is null, whatever centerIfNull is set to.
			if (follow != null || centerIfNull)
			{
				//Center on position
                if(follow != null)
                {
				    // Aims at the followed widget's world centre plus m_radius, or at the followed
				    // transform's position plus m_radius when the target has no UIWidget.
				    var tgtPos = widgetFollow != null ? 
						widgetFollow.worldCenter + m_radius: 
						(follow != null ? follow.position + m_radius : -self.position);
				    if (self != null)
				    {
					    // Each frame covers speed × deltaTime of the remaining gap. Example: speed
					    // 3 at 60 fps moves 5% of the way each frame, an ease that approaches the
					    // target without landing exactly on it.
					    self.position += (tgtPos - self.position) * speed * Time.deltaTime;

					    //Scale...
					    self.localScale += (scale - self.localScale) * speed * Time.deltaTime;

					    //Rotation...
					    self.localRotation = Quaternion.Euler(m_rotation);

					    //Color...
					    if (widgetSelf != null)
					    {
						    widgetSelf.color = Color.Lerp(widgetSelf.color, color, speed * Time.deltaTime);
						    widgetSelf.SetDirty();
					    }
				    }
                }
			}
		}
		#endregion
	}

	#endregion

	#region Widget Variables

	[Header("ScreenTutorialHighlight")]
	public GameObject m_targetContainer;

	public TutorialHighlightItem m_highlight;
	public TutorialHighlightItem m_arrow;

	public bool m_showHighlight = false;
	public bool m_showArrow = false;

	#endregion

	#region Delegates

	public delegate void OnClickHighlight();

	#endregion

	#region Variables

	private Transform m_targetClone;
	private OnClickHighlight m_onClickHighlight;
	public float m_speed = 4f;

	#endregion

	#region Properties

	internal static ScreenTutorialHighlight instance { get; private set; }

	#endregion

	#region Screen Methods

	public override void InitScreen()
	{
		instance = this;
	}

	public void ShowTutorialHighlight()
	{
		// Opens the screen only while the window's show counter is zero.
		if (m_uiWindow.m_currShowCounter == 0)
		{
            ScreenManager.OpenScreen(typeof(ScreenTutorialHighlight));
		}
	}

	public void ShowTutorialHighlight(Transform target, Vector3 targetPosition, Vector3 highlightScale, bool showArrow, Vector3 arrowRotation, Vector3 arrowRadius, OnClickHighlight onClickHighlight)
	{
		// Any earlier clone is destroyed before a new one is made, so at most one copy exists.
		if (m_targetClone != null)
		{
			GameObject.Destroy(m_targetClone.gameObject);
		}

		m_highlight.follow = target;
		m_arrow.follow = target;
		m_highlight.scale = highlightScale;
		m_arrow.m_rotation = arrowRotation;
		m_arrow.m_radius = arrowRadius;
		m_showHighlight = true;
		m_showArrow = showArrow;

		// The clone is parented under the container and starts at targetPosition; Update then
		// moves it onto the followed target each frame.
		m_targetClone = NGUITools.AddChild(m_targetContainer.gameObject, target.gameObject).transform;
		m_targetClone.position = targetPosition;
		m_targetClone.gameObject.SetActive(true);

		m_onClickHighlight = onClickHighlight;

		ShowTutorialHighlight();
	}

	public void HideTutorialHighlight(bool reset = true)
	{
		// With reset false, the settings, clone and callback are kept and the screen is only
		// closed.
		if (reset)
		{
			if (m_targetClone != null)
			{
				GameObject.Destroy(m_targetClone.gameObject);
			}

			m_targetClone = null;
			m_showHighlight = false;
			m_showArrow = false;

			m_highlight.follow = null;
			m_arrow.follow = null;

			m_highlight.scale = Vector3.one;
			m_arrow.m_rotation = Vector3.zero;
			m_arrow.m_radius = Vector3.zero;

			m_onClickHighlight = null;
		}

		if (m_uiWindow.m_currShowCounter > 0)
			ScreenManager.CloseScreen(typeof(ScreenTutorialHighlight));
	}

	private void Update()
	{
		//UpdateArrow
		NGUITools.SetActive(m_arrow.widgetSelf.gameObject, m_showArrow);
		m_arrow.CenterOnTarget();

		//UpdateHighlight
		NGUITools.SetActive(m_highlight.widgetSelf.gameObject, m_showHighlight);
		m_highlight.CenterOnTarget();

		if (m_targetClone != null)
		{
			if (m_highlight.follow != null)
			{
				// Keeps the clone's world position on the followed target every frame.
				m_targetClone.position = m_highlight.follow.position;
			}
		}
	}

	#endregion

	#region Event Methods

	public void TweenerNotification()
	{
		Console.Log("ScreenTutorialHighlight '" + this.name + "'.TweenerNotification() called by" + UITweener.current.name);
	}

	public void OnPressHighlight()
	{
		if (!m_uiWindow.IsInteractable)
			return;

		if (m_onClickHighlight != null)
		{
			m_onClickHighlight();
		}
	}

	#endregion
}

/*
 * One page of a horizontally paged help screen whose content can also scroll vertically. Each
 * frame LateUpdate checks whether the page container sits at the centre of its clipping panel and
 * reports m_pageIndex through the callback passed to SetupHelpPage. Drag events decide whether a
 * drag moves the shared page scroller on ScreenHelp or this page's own scroll view.
 */
using UnityEngine;


public class HelpPageElement : MonoBehaviour
{
	[Header("Elements:")]
	public UIWidget			m_masterContainer;
	public UIScrollView 	m_scrollContent;
	public UIDragScrollView	m_dragScrollContent;
    public UIEventTrigger   m_eventTrigger;

	public int 				m_pageIndex;
    public UILabel          m_contentLabel;

	public bool             m_youtubeLink;

	//-----------------------------------------------
	// INTERNAL METHODS
	//-----------------------------------------------
	private bool 				m_onCenter;
	private OnChangeHelpPage	m_onCenterPage;

	private void Start()
	{
		// Drag routing is wired only when all three components are assigned; otherwise drags are
		// never redirected.
		if(m_eventTrigger != null && m_dragScrollContent != null && m_scrollContent != null)
		{
			EventDelegate.Set(m_eventTrigger.onDragStart, delegate()
			    {
			        OnDragStarted();
			    });
			    
			EventDelegate.Set(m_eventTrigger.onRelease, delegate()
			    {
			        OnDragFinished();
			    });
		}
	}
	public void SetupHelpPage(OnChangeHelpPage onCenterPage)
	{
		m_onCenterPage = onCenterPage;

       	if(m_youtubeLink) m_contentLabel.text = Localization.Get("Editor_Help_Youtube_Page");
	}
	
	private void LateUpdate ()
	{
		if(m_masterContainer.panel != null)
		{
			Vector3 panelUpperLeft	= m_masterContainer.panel.worldCorners[0];
			// The average of the four corners is the panel centre; horizontalDelta is zero while
			// the panel has no width, and the check is skipped.
			Vector3 panelCenter		= 0.25f * (m_masterContainer.panel.worldCorners[0] + m_masterContainer.panel.worldCorners[1] + m_masterContainer.panel.worldCorners[2] + m_masterContainer.panel.worldCorners[3]);
			float horizontalDelta 	= Mathf.Abs(panelUpperLeft.x - panelCenter.x);
				
			if(horizontalDelta > 0)
			{
				Vector3 containerCenter	= 0.25f * (m_masterContainer.worldCorners[0] + m_masterContainer.worldCorners[1] + m_masterContainer.worldCorners[2] + m_masterContainer.worldCorners[3]);
				float distance				= (containerCenter - panelCenter).sqrMagnitude;
				
				// The callback fires only when the page moves into the centre, not on every frame
				// that it stays there.
				if(!m_onCenter && distance < 0.010000001f)
				{
					if(m_onCenterPage != null) m_onCenterPage(m_pageIndex);
				}
				m_onCenter = distance < 0.010000001f;
			}
		}
	}
	public void OnDragStarted()
	{
		Vector2 delta 	= UICamera.currentTouch.delta;
		float dragX 	= Mathf.Abs(delta.x);
		float dragY 	= Mathf.Abs(delta.y);
		
		// More than one unit of sideways movement hands the drag to the page scroller and presses
		// it so it takes over the current drag; otherwise any vertical movement keeps the page's
		// own view.
		if(dragX > 1)
		{
			//drag horizontal
			m_dragScrollContent.scrollView = ScreenHelp.instance.m_scrollPages;
			m_dragScrollContent.OnPress(true);
		}
		else if(dragY > 0)
		{
			//drag vertical
			m_dragScrollContent.scrollView = m_scrollContent;	
		}
	}
	public void OnDragFinished()
	{
		// Restores the page's own scroll view so the next drag starts from the default.
		m_dragScrollContent.scrollView = m_scrollContent;
	}

	public void OnPressYoutubeLink()
	{
		Application.OpenURL(PlayerProfile.gameData.gameVars.youTubeHelpEditorURL);
	}
}

/*
 * Base class for a UI screen that wraps a UIWindow, a UIPanel and a UIWidget. Any of these left
 * unassigned is filled from the screen's own or child components, on Start or on the first
 * visibility call. Showing and hiding go through SetVisible, which forwards to the window's
 * ShowWindow or HideWindow. Subclasses override the virtual hooks to add their own setup.
 */
using UnityEngine;

public class ScreenBase : KartMonoBehaviour 
{
	[Header("General:", order = 1)]
	public UIWidget m_widget;
	public UIPanel m_panel;
	public UIWindow m_uiWindow;
	public UIBlockerWidget m_blockerWidget;

	UIRoot _root;
	/// <summary>
	/// Finds the nearest UIRoot among the parents on first access and caches it. If none is found,
	/// the search repeats on every access.
	/// </summary>
	internal UIRoot root {
		get {
			if(_root == null)
			{
				_root = gameObject.GetComponentInParent<UIRoot>();
			}
			return _root;
		}
	}
	
	void Start () 
	{
		// Init only fills references that are null, so references set in the Inspector are kept.
		if(!m_uiWindow || !m_panel || !m_widget)
			Init();
	}
	
	public virtual void InitScreen()
	{
		if(m_widget != null)
		{
			var adjust = m_widget.GetComponent<AdjustHeight>();
			if(adjust != null)
			{
				adjust.Adjust();
			}
		}
	}
	
	protected virtual void OnEnable()
	{
		if(m_panel)
			NGUITools.SetActive(m_panel.gameObject, true);
	}
	
	void Init()
	{
		if(m_uiWindow == null)
			m_uiWindow = GetComponent<UIWindow>();
		if(m_panel == null)
			m_panel = GetComponentInChildren<UIPanel>();
		if(m_widget == null)
			m_widget = GetComponentInChildren<UIWidget>();
	}
	
	internal virtual void ScreenEnable()
	{
		SetVisible(true);
	}
	
	internal virtual void ScreenDisable()
	{
		SetVisible(false);
	}
	
	internal virtual void OnStartBeingInteractable()
	{
		
	}
	
	public bool IsVisible()
	{
		if(!m_uiWindow)
			Init();
		
		if( m_uiWindow )
			return m_uiWindow.IsVisible();
		
		Console.LogError("No UIWindow!");
		return false;
	}
	
	public virtual void SetVisible(bool vis, bool isModal = false, bool isOnTop = false, bool showAgain = false)
	{
		//Init if needed
		if(!m_uiWindow)
			Init();
		
		//Set UIWindow Visibility
		if( m_uiWindow )
		{
			if(vis)
				m_uiWindow.ShowWindow(isModal, isOnTop);
			else
				m_uiWindow.HideWindow(showAgain);		
		}
		else
			Console.LogError("No UIWindow!");
	}
}

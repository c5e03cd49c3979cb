/*
 * Base for scrollable grid cells. Start caches the button's UIDragScrollView and the nearest
 * parent UIScrollView. Every frame, LateUpdate checks whether the master widget lies inside its
 * panel, optionally toggles the inner container, optionally calls CheckCenter, and always passes
 * the result to CheckVisibility. Subclasses override the virtual hooks to react.
 */
using UnityEngine;

public class GridElementBase : EndlessBaseItem {

    [Header("Base General:", order = 1)]
    public UIWidget m_masterContainer;
    public UIWidget m_container;
    public UIButton m_button;
    
    /// <summary>
    /// When set, elements outside the panel deactivate m_container; Unity does not serialize
    /// internal fields, so this is set from code.
    /// </summary>
    internal bool m_setVisibity;
    public bool m_setScaleCenter = true;
    
    internal UIDragScrollView m_dragScrollView;
    internal UIScrollView m_scrollView;
    protected bool m_onCenter = false;
    protected float m_lastDist = 0;
	public bool IsCentered{get{return m_onCenter;}}

	void Start()
	{
        if (m_dragScrollView == null && m_button != null)
        {
            m_dragScrollView = m_button.GetComponent<UIDragScrollView>();
        }
        if (m_scrollView == null)
        {
            m_scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
	}

    public virtual void LateUpdate()
    {
		if(m_container != null && m_masterContainer != null && m_masterContainer.panel != null)
		{
			// Visibility is measured on m_masterContainer, which this code never deactivates, so
			// the test keeps running while m_container is hidden and can switch it back on.
			bool visibity = UIWindow.WidgetInsidePanel(m_masterContainer, m_masterContainer.panel);
			if(m_setVisibity)
			{
				m_container.gameObject.SetActive(visibity);
			}
			if(m_setScaleCenter)
			{
                CheckCenter();
			}
			CheckVisibility(visibity);
		}
    }
    public virtual void CheckVisibility(bool vis){}
    public virtual void CheckCenter(){}
    public virtual void SetSelectedItem(bool sel){}
    public virtual void SetEquipedItem(bool sel){}
}

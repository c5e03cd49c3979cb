/*
 * Builds a row of TabFilterElement children from a list of TabFilter, splitting the widget's width
 * evenly, and tracks the selection by filter id. Enabling schedules width adjustment for the next
 * two LateUpdate frames, which run only once setup is done, so later width changes are picked up.
 * Lookups match tabs by filter id in creation order, and the first match wins.
 */
using UnityEngine;

using System.Collections.Generic;


public class TabSystem : MonoBehaviour {

	/// <summary>
	/// -1 means no tab is selected yet, so the first SetupTab call with any other id always
	/// applies.
	/// </summary>
	internal int m_curTabId = -1;
	
	[Header("Elements:")]
	public UISprite m_backgroundSprite;
	public UIGrid m_tabsGrid;
	public Material m_bgMaterial;
	public Material m_tabsMaterial;

	UIWidget m_widget;
	List<TabFilterElement> m_tabs = new List<TabFilterElement>();

	bool m_isSetup;

	int m_adjustNext;
	void AdjustNext(){
		m_adjustNext = 2;
	}

	/// <summary>
	/// Recomputes the cell width from the current widget width and resizes every tab, marking each
	/// dirty and rebuilding its panel's draw calls. The division is integer, so a width of 610 with
	/// 4 tabs gives 152. The grid is repositioned even before setup.
	/// </summary>
	void AdjustTabsWidth(){
		if(m_isSetup && m_widget!=null && m_tabs!=null && m_tabs.Count>0){
			m_tabsGrid.cellWidth = m_widget.width / m_tabs.Count;
			int width = (int) (m_tabsGrid.cellWidth);
			for(int i=0;i<m_tabs.Count;i++){
				m_tabs[i].m_masterContainer.width = width;
				m_tabs[i].m_masterContainer.SetDirty();
				if(m_tabs[i].m_masterContainer.panel != null){
					m_tabs[i].m_masterContainer.panel.RebuildAllDrawCalls();
				}
			}
		}
		m_tabsGrid.Reposition();
	}

	public void SetupTabSystem(List<TabFilter> tabs){
		if(m_bgMaterial != null){
			m_backgroundSprite.material=m_bgMaterial;
		}

		if(m_widget == null){
			m_widget = GetComponent<UIWidget>();
		}

		// tabs must hold at least one entry, since its count divides the width.
		m_tabsGrid.cellWidth = m_widget.width / tabs.Count;

		foreach (Transform child in m_tabsGrid.transform) {
			GameObject.Destroy(child.gameObject);
		}
		m_tabs.Clear();

		for(int i=0; i<tabs.Count; i++){
			// The first tab is Left, the last is Right and the rest are Center; a single tab
			// counts as Left.
			TabFilterSide side = i == 0 ? TabFilterSide.Left : i == tabs.Count - 1 ? TabFilterSide.Right : TabFilterSide.Center;
			Transform pb_tab = NGUITools.AddChild(m_tabsGrid.gameObject, PrefabManager.PrefabEntity.tabFilterElement).transform;
			// Children are named 001_Tab, 002_Tab and so on.
			pb_tab.name = (i+1).ToString ("D3") + "_Tab";
			TabFilterElement element = pb_tab.GetComponent<TabFilterElement>();
			element.SetupTabFilterElement(side, tabs[i].name, tabs[i].filterId, tabs[i].callback);
			element.m_masterContainer.width = ((int)m_tabsGrid.cellWidth);

			if(m_tabsMaterial != null){
				element.m_background.material = m_tabsMaterial;
			}

			m_tabs.Add(pb_tab.GetComponent<TabFilterElement>());
		}
		
		m_tabsGrid.Reposition();

		m_isSetup = true;
	}

	internal void SetupTab(int tabFilterId){
		if (m_curTabId == tabFilterId)
			return;
			
		m_curTabId = tabFilterId;
			
		// Walks the grid's children and marks only the tab whose id matches as selected.
		for (int i = 0; i < m_tabsGrid.transform.childCount; i++)
		{
			TabFilterElement tab = m_tabsGrid.GetChild(i).GetComponent<TabFilterElement>();
			tab.SetSelectedItem(tab.m_filterId==m_curTabId);
		}
	}

	internal Transform GetTabTransform(int tabFilterId){
		for(int i=0; i<m_tabs.Count; i++){
			if(m_tabs[i].m_filterId == tabFilterId){
				return m_tabs[i].m_container.transform;
			}
		}
		return null;
	}

	internal List<int> GetTabIdList(){
		List<int> tabIdList = new List<int>();
		
		for(int i=0; i<m_tabs.Count; i++){
			tabIdList.Add(m_tabs[i].m_filterId);
		}

		return tabIdList;
	}

	internal void SetTabCount(int tabFilterId, int count){
		for(int i=0; i<m_tabs.Count; i++){
			if(m_tabs[i].m_filterId == tabFilterId){
				m_tabs[i].SetTabCount(count);
				break;
			}
		}
	}

	void Start () {
		m_widget = GetComponent<UIWidget>();
	}
	
	void OnEnable () {
		// Requests two frames of width adjustment in LateUpdate.
		AdjustNext();
	}
	
	void LateUpdate () {
		if(m_adjustNext>0 && m_isSetup){
			AdjustTabsWidth();
			m_adjustNext--;
		}
	}
}

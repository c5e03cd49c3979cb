/*
 * Sizes a spacer widget placed among a scroll view's items so that the items plus the spacer fill
 * at least the panel's view. Each Update, AdjustNow sums the other items' extent along the scroll
 * axis and sets the spacer to the view size minus that sum, never below 1. The sum comes from
 * table children bounds or from grid cell size times child count. When the size changes it flags
 * the table refresher, or else marks the grid for a reposition in LateUpdate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIScrollViewEnder : MonoBehaviour 
{
	public UIWidget m_self;
	public UIScrollView m_scrollview;
	public UITableRefreshOnNext m_refresher;
	public UITable m_table;
	public UIGrid m_grid;
	int m_last;
	int m_curr;
	bool m_gridChanged;
	public float m_offset;
	public float m_multiply = 1;
	public bool m_discountPanelSoftness;
	public bool m_excludeOtherEnders;

	/// <summary>
	/// Start this instance.
	/// </summary>
	[ContextMenu("Start()")]
	void Start()
	{
		if (m_self == null)
			m_self = GetComponent<UIWidget>();
		if (m_scrollview == null)
			m_scrollview = NGUITools.FindInParents<UIScrollView>(gameObject);

		if (m_refresher == null)
			m_refresher = NGUITools.FindInParents<UITableRefreshOnNext>(gameObject);

		if (m_table == null)
			m_table = NGUITools.FindInParents<UITable>(gameObject);
	}	

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () 
	{
		if (m_table != null || m_grid != null)
		{
			if (m_scrollview != null && m_self != null)
			AdjustNow();
		}
	}

	void LateUpdate()
	{
		// The grid is repositioned at most once per size change, and m_last is recorded here in
		// grid mode.
		if (m_gridChanged)
		{
			m_gridChanged = false;
			if (m_curr != m_last)
			{
				m_last = m_curr;
				m_grid.Reposition();
				m_grid.repositionNow = true;
			}
		}
	}
	/// <summary>
	/// Adjusts the now.
	/// </summary>
	[ContextMenu("Adjust Now")]
	public void AdjustNow()
	{
		if (m_scrollview == null)
			return;

		float val = 0;
		if (m_table != null)
		{
			foreach (var item in m_table.GetChildList())
			{
				if (m_excludeOtherEnders && item.GetComponentInChildren<UIScrollViewEnder>())
					continue;

				// The ender itself adds nothing; each other child adds its measured size plus the
				// table padding on the scroll axis.
				if (m_scrollview.movement == UIScrollView.Movement.Vertical)
					val += !ReferenceEquals(item, transform) ? NGUIMath.CalculateRelativeWidgetBounds(item).size.y + m_table.padding.y : 0;
				else
					val += !ReferenceEquals(item, transform) ? NGUIMath.CalculateRelativeWidgetBounds(item).size.x + m_table.padding.x : 0;
			}
		}
		else
		{
			// In grid mode the ender counts as one of the grid's children, so one cell is
			// subtracted, or every ender found when exclusion is on; 10 children, 2 enders and
			// cellHeight 100 give 800.
			int excludeCount = 1;
			int childrenCount = m_grid.GetChildList(true).Count;

			if (m_excludeOtherEnders)
				excludeCount = Mathf.Max(1, m_grid.GetComponentsInChildren<UIScrollViewEnder>().Length);

			if (m_grid != null)
			{
				if (m_scrollview.movement == UIScrollView.Movement.Vertical)
					val = m_grid.cellHeight * Mathf.Max(childrenCount - excludeCount, 0);
				else
					val = m_grid.cellWidth * Mathf.Max(childrenCount - excludeCount, 0);
			}
		}
		// Clip softness is taken off the content size, which leaves that much more room for the
		// spacer.
		if (m_discountPanelSoftness && m_scrollview.panel != null)
			val -= (m_scrollview.movement == UIScrollView.Movement.Vertical) ? m_scrollview.panel.clipSoftness.y : m_scrollview.panel.clipSoftness.x;

		val *= m_multiply;
		val += m_offset;

		// With a view height of 600, a sum of 450 gives a 150 spacer, while a sum of 700 or any
		// sum of zero or less gives 1.
		if (val > 0 && m_scrollview.panel != null)
			m_curr = (m_scrollview.movement == UIScrollView.Movement.Vertical) ?  Mathf.RoundToInt(Mathf.Max(m_scrollview.panel.GetViewSize().y - val, 1)) : Mathf.RoundToInt(Mathf.Max(m_scrollview.panel.GetViewSize().x - val, 1));
		else
			m_curr = 1;

		if (m_scrollview.movement == UIScrollView.Movement.Vertical)
			m_self.height = m_curr;
		else
			m_self.width = m_curr;

		// Only a changed size asks for a relayout, so a stable spacer does not reposition the
		// container every frame.
		if (m_curr != m_last)
		{
			if (m_refresher != null)
			{
				m_last = m_curr;
				m_refresher.m_reposition = true;
			}
			else if (m_grid != null)
			{
				m_gridChanged = true;
			}
		}
	}
}

/*
 * A scroll list of any length shown with a few recycled item views. The list data is m_itemDatas
 * (any objects); each view (a GridElementBase under the items container: the ones already there,
 * plus clones of m_itemPrefab) shows the data at one index, is placed in that index's cell along
 * the scroll view's axis, and gets the data through UpdateData when its index changes. As the
 * panel scrolls, views that leave the clipped area are moved to the cells coming in. An invisible
 * widget spans all the cells, so the scroll view can be dragged over the whole list. When the
 * views reach the end of the loaded data and m_totalItemsData says more exist, the near-end
 * callback gets the count loaded so far (to load the next page).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EndlessScrollView : MonoBehaviour
{
	private const float DEFAULT_ITEM_SIZE = 200f;

	public GameObject m_itemPrefab;
	public Transform m_itemsContainer;
	public int m_poolSize = 8;
	public float m_itemSize = 0f;
	public int m_nearEndMargin = 2;

	internal List<object> m_itemDatas = new List<object>();
	internal int m_totalItemsData;
	internal List<GridElementBase> mChildren = new List<GridElementBase>();
	internal UIPanel mPanel;

	private UIScrollView mScrollView;
	private Transform mContainer;
	private UIWidget mExtent;
	private bool mVertical;
	private float mSize;
	private int[] mShownIndex = new int[0];
	private int mFirstIndex = -1;
	private int mNearEndNotifiedCount = -1;
	private Action<int> mOnNearEnd;
	private bool mInitialized;
	private Vector3 mStartScrollPos;
	private Vector2 mStartClipOffset;

	void Awake()
	{
		EnsureInit();
	}

	internal void InitEndlessScroll(Action<int> onNearEnd)
	{
		EnsureInit();
		mOnNearEnd = onNearEnd;
		mNearEndNotifiedCount = -1;
	}

	/// <summary>
	/// Empties the list for totalItems new entries (added to m_itemDatas next) and scrolls back to
	/// the start.
	/// </summary>
	internal void BuildScroll(int totalItems)
	{
		EnsureInit();
		m_itemDatas.Clear();
		m_totalItemsData = totalItems;
		mNearEndNotifiedCount = -1;
		mFirstIndex = -1;
		for (int i = 0; i < mShownIndex.Length; i++)
		{
			mShownIndex[i] = -1;
		}
		ResetScrollPosition();
	}

	/// <summary>
	/// Shows m_itemDatas again: every visible view gets its data anew.
	/// </summary>
	internal void RefreshLoopScrollView()
	{
		EnsureInit();
		if (m_totalItemsData < m_itemDatas.Count)
		{
			m_totalItemsData = m_itemDatas.Count;
		}
		Refresh(true);
	}

	/// <summary>
	/// Scrolls so the item at index is in the middle of the panel, springing there or at once.
	/// </summary>
	internal void CenterOnItem(int index, bool animated = true)
	{
		EnsureInit();
		if (mPanel == null || m_itemDatas.Count == 0)
		{
			return;
		}
		index = Mathf.Clamp(index, 0, m_itemDatas.Count - 1);

		Transform panelTrans = mPanel.transform;
		Vector3[] corners = mPanel.worldCorners;
		Vector3 center = panelTrans.InverseTransformPoint((corners[0] + corners[2]) * 0.5f);
		Vector3 item = panelTrans.InverseTransformPoint(mContainer.TransformPoint(CellPosition(index)));
		Vector3 offset = item - center;
		offset = mVertical ? new Vector3(0f, offset.y, 0f) : new Vector3(offset.x, 0f, 0f);

		if (mScrollView != null)
		{
			mScrollView.DisableSpring();
			mScrollView.currentMomentum = Vector3.zero;
			if (animated)
			{
				SpringPanel.Begin(mPanel.gameObject, panelTrans.localPosition - offset, 8f);
				return;
			}
			mScrollView.MoveRelative(-offset);
		}
		else
		{
			panelTrans.localPosition -= offset;
			Vector2 clip = mPanel.clipOffset;
			clip.x += offset.x;
			clip.y += offset.y;
			mPanel.clipOffset = clip;
		}
		Refresh(false);
	}

	/// <summary>
	/// The view showing the data at index, or null when that item is not on show.
	/// </summary>
	internal GridElementBase GetItemAt(int index)
	{
		EnsureInit();
		for (int i = 0; i < mChildren.Count; i++)
		{
			if (mShownIndex[i] == index && index >= 0 && mChildren[i] != null)
			{
				return mChildren[i];
			}
		}
		return null;
	}

	internal void RemoveItemAt(int index)
	{
		EnsureInit();
		if (index < 0 || index >= m_itemDatas.Count)
		{
			return;
		}
		m_itemDatas.RemoveAt(index);
		m_totalItemsData = Mathf.Max(m_itemDatas.Count, m_totalItemsData - 1);
		Refresh(true);
	}

	void LateUpdate()
	{
		if (!mInitialized || mChildren.Count == 0)
		{
			return;
		}
		if (FirstVisibleIndex() != mFirstIndex)
		{
			Refresh(false);
		}
	}

	private void EnsureInit()
	{
		if (mInitialized)
		{
			if (mChildren.Count == 0 && m_itemPrefab != null)
			{
				// The prefab was given after Awake.
				CreatePool();
			}
			return;
		}
		mInitialized = true;

		mScrollView = GetComponent<UIScrollView>();
		if (mScrollView == null)
		{
			mScrollView = GetComponentInChildren<UIScrollView>(true);
		}
		if (mScrollView == null)
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}

		mPanel = mScrollView != null ? mScrollView.GetComponent<UIPanel>() : GetComponent<UIPanel>();
		if (mPanel == null)
		{
			mPanel = GetComponentInChildren<UIPanel>(true);
		}
		if (mPanel == null)
		{
			mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		}

		UIGrid grid = m_itemsContainer != null ? m_itemsContainer.GetComponent<UIGrid>() : GetComponentInChildren<UIGrid>(true);
		mContainer = m_itemsContainer;
		if (mContainer == null)
		{
			mContainer = grid != null ? grid.transform : (mScrollView != null ? mScrollView.transform : transform);
		}

		if (mScrollView != null)
		{
			mVertical = mScrollView.movement == UIScrollView.Movement.Vertical;
		}
		else
		{
			mVertical = grid != null && grid.arrangement == UIGrid.Arrangement.Vertical;
		}

		mSize = m_itemSize;
		if (grid != null)
		{
			if (mSize <= 0f)
			{
				mSize = mVertical ? grid.cellHeight : grid.cellWidth;
			}
			// The views are placed here, not by the grid.
			grid.enabled = false;
		}
		if (mSize <= 0f)
		{
			mSize = DEFAULT_ITEM_SIZE;
		}

		if (mPanel != null)
		{
			Transform scrollTrans = mPanel.transform;
			mStartScrollPos = scrollTrans.localPosition;
			mStartClipOffset = mPanel.clipOffset;
		}

		CreatePool();
		CreateExtent();
	}

	private void CreatePool()
	{
		mChildren.Clear();
		for (int i = 0; i < mContainer.childCount; i++)
		{
			GridElementBase element = mContainer.GetChild(i).GetComponent<GridElementBase>();
			if (element != null)
			{
				mChildren.Add(element);
			}
		}

		if (m_itemPrefab != null)
		{
			int needed = Mathf.Max(m_poolSize, Mathf.CeilToInt(ViewLength() / mSize) + 2);
			while (mChildren.Count < needed)
			{
				GameObject go = NGUITools.AddChild(mContainer.gameObject, m_itemPrefab);
				go.name = m_itemPrefab.name + mChildren.Count;
				GridElementBase element = go.GetComponent<GridElementBase>();
				if (element == null)
				{
					Destroy(go);
					break;
				}
				mChildren.Add(element);
			}
		}

		mShownIndex = new int[mChildren.Count];
		for (int i = 0; i < mChildren.Count; i++)
		{
			mShownIndex[i] = -1;
			mChildren[i].m_scrollView = mScrollView;
			mChildren[i].m_isEmpty = true;
			NGUITools.SetActive(mChildren[i].gameObject, false);
		}
	}

	private void CreateExtent()
	{
		GameObject go = new GameObject("EndlessExtent");
		go.layer = mContainer.gameObject.layer;
		go.transform.SetParent(mContainer, false);
		mExtent = go.AddComponent<UIWidget>();
		mExtent.pivot = mVertical ? UIWidget.Pivot.Top : UIWidget.Pivot.Left;
		UpdateExtent();
	}

	private void UpdateExtent()
	{
		if (mExtent == null)
		{
			return;
		}
		int length = Mathf.Max(2, Mathf.RoundToInt(Mathf.Max(1, m_itemDatas.Count) * mSize));
		if (mVertical)
		{
			mExtent.transform.localPosition = new Vector3(0f, mSize * 0.5f, 0f);
			mExtent.width = 2;
			mExtent.height = length;
		}
		else
		{
			mExtent.transform.localPosition = new Vector3(-mSize * 0.5f, 0f, 0f);
			mExtent.width = length;
			mExtent.height = 2;
		}
	}

	private void ResetScrollPosition()
	{
		if (mPanel == null)
		{
			return;
		}
		if (mScrollView != null)
		{
			mScrollView.DisableSpring();
			mScrollView.currentMomentum = Vector3.zero;
		}
		mPanel.transform.localPosition = mStartScrollPos;
		mPanel.clipOffset = mStartClipOffset;
	}

	private Vector3 CellPosition(int index)
	{
		return mVertical ? new Vector3(0f, -index * mSize, 0f) : new Vector3(index * mSize, 0f, 0f);
	}

	private float ViewLength()
	{
		if (mPanel == null)
		{
			return mSize * m_poolSize;
		}
		Vector2 size = mPanel.GetViewSize();
		return mVertical ? size.y : size.x;
	}

	/// <summary>
	/// The first index whose cell reaches into the panel's area, kept so the views fill the end.
	/// </summary>
	private int FirstVisibleIndex()
	{
		int count = m_itemDatas.Count;
		int pool = mChildren.Count;
		if (count <= pool || mPanel == null)
		{
			return 0;
		}

		Vector3[] corners = mPanel.worldCorners;
		Vector3 a = mContainer.InverseTransformPoint(corners[0]);
		Vector3 b = mContainer.InverseTransformPoint(corners[2]);
		float start = mVertical ? -Mathf.Max(a.y, b.y) : Mathf.Min(a.x, b.x);
		int first = Mathf.FloorToInt((start + mSize * 0.5f) / mSize);
		return Mathf.Clamp(first, 0, count - pool);
	}

	private void Refresh(bool force)
	{
		int count = m_itemDatas.Count;
		int pool = mChildren.Count;
		mFirstIndex = FirstVisibleIndex();

		for (int k = 0; k < pool; k++)
		{
			GridElementBase child = mChildren[k];
			if (child == null)
			{
				continue;
			}

			// Index first + j goes to view (first + j) % pool, so a scroll by one cell moves one view.
			int index = mFirstIndex + ((k - mFirstIndex % pool) + pool) % pool;

			if (index < count)
			{
				if (!child.gameObject.activeSelf)
				{
					NGUITools.SetActive(child.gameObject, true);
				}
				Vector3 cell = CellPosition(index);
				cell.z = child.transform.localPosition.z;
				child.transform.localPosition = cell;

				if (force || mShownIndex[k] != index)
				{
					mShownIndex[k] = index;
					child.CurItemIndex = index;
					child.CurItemPage = 0;
					child.m_isEmpty = false;
					child.UpdateData(m_itemDatas[index]);
				}
			}
			else
			{
				mShownIndex[k] = -1;
				child.m_isEmpty = true;
				NGUITools.SetActive(child.gameObject, false);
			}
		}

		UpdateExtent();
		CheckNearEnd();
	}

	private void CheckNearEnd()
	{
		int count = m_itemDatas.Count;
		if (mOnNearEnd == null || count >= m_totalItemsData || mNearEndNotifiedCount == count)
		{
			return;
		}
		int lastShown = Mathf.Min(count, mFirstIndex + mChildren.Count) - 1;
		if (lastShown >= count - 1 - m_nearEndMargin)
		{
			mNearEndNotifiedCount = count;
			mOnNearEnd(count);
		}
	}
}

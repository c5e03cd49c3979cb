/*
 * Shows a row of page markers and fills only the one for the current page.
 */
using UnityEngine;

public class PageMarker : MonoBehaviour
{
	[System.Serializable]
	public class PageMarkerElement
	{
		public UISprite m_bg;
		public UISprite m_fill;

		public void SetFill(bool vis)
		{
			NGUITools.SetActive(m_fill.gameObject, vis);
		}
	}

	public PageMarkerElement[] m_elements;

	/// <summary>
	/// Starts at -1 so that a first assignment of page 0 is not ignored as unchanged.
	/// </summary>
	private int _currPage = -1;

	internal int Page
	{
		get
		{
			return _currPage;
		}
		set
		{
			// Values past the end keep the old page; with 4 elements, setting 4 does nothing.
			if (value >= m_elements.Length) return;
			if (value == _currPage) return;

			_currPage = value;
			SetSelected(_currPage);
		}
	}

	private void SetSelected(int pageNum)
	{
		for (int i = 0; i < m_elements.Length; i++)
		{
			m_elements[i].SetFill((i == pageNum));
		}
	}
}

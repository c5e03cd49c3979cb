/*
 * Base component for an item in an endlessly scrolling list. It stores the item's page and its
 * index within that page, and subclasses receive data through UpdateData.
 */
using UnityEngine;

public class EndlessBaseItem : MonoBehaviour
{
	[Header("Endless General:", order = 1)]
	public bool m_ignoreMe = false;
	internal bool m_isEmpty = false;
    
	private int _curItemIndex = 0;
	private int _curItemPage = 0;

	public int CurItemIndex
	{
		get { return _curItemIndex; }
		set { _curItemIndex = value; }
	}

	public int CurItemPage
	{
		get { return _curItemPage; }
		set { _curItemPage = value; }
	}

    // to receive call back when item data is being assigned
    public virtual void UpdateData(object updateData)
    {
        
    }

    // for easy use
    public int GetItemIndex(int totalItems)
    {
        // Flattens page and index using totalItems as the page size. For example, page 2, index 3
        // and 10 items per page give 23.
        return _curItemPage * totalItems + _curItemIndex;
    }
}

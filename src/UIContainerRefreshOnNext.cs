/*
 * Defers a layout refresh by one frame. Setting m_reposition is turned into m_trigger in
 * LateUpdate, and the next Update repositions whichever UITable and UIGrid are present. Start
 * fills in either of them from this object when it is not assigned.
 */
using UnityEngine;

public class UIContainerRefreshOnNext : MonoBehaviour 
{
	public bool m_reposition;
	bool m_trigger;
	public UITable m_table;
	public UIGrid m_grid;

	// Use this for initialization
	void Start () 
	{
		if (m_table == null)
			m_table = this.GetComponent<UITable>();
		if (m_grid == null)
			m_grid = this.GetComponent<UIGrid>();
	}

	void LateUpdate()
	{
		if (m_reposition)
		{
			m_trigger = true;
			m_reposition = false;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (m_trigger)
		{
			if (m_table)
			{
				m_table.Reposition();
				m_table.repositionNow = true;
			}

			if (m_grid)
			{
				m_grid.Reposition();
				m_grid.repositionNow = true;
			}

			// If m_reposition was set again before this Update, the trigger stays on and the
			// refresh repeats next frame.
			if (!m_reposition)
				m_trigger = false;
		}
	}
}

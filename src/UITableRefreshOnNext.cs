/*
 * Defers a table reposition by one frame. Setting m_reposition is turned into a trigger in
 * LateUpdate, and the next Update calls Reposition and also sets repositionNow.
 */
using UnityEngine;


public class UITableRefreshOnNext : MonoBehaviour
{
    /// <summary>
    /// Callbacks can be displatched repositioning
    /// </summary>
    public bool m_reposition = false;

    private bool m_trigger = false;
    public UITable m_table;

    // Use this for initialization
    void Start()
    {
        // Falls back to a UITable on the same object when none is assigned.
        if (m_table == null)
        {
            m_table = GetComponent<UITable>();
        }
    }

    void LateUpdate()
    {
        if (m_reposition)
        {
            m_trigger = true;
            m_reposition = false;
        }
    }

    void Update()
    {
        if (m_trigger)
        {
            if (m_table)
            {
                m_table.Reposition();
                m_table.repositionNow = true;
            }

            // The trigger stays on while m_reposition has been set again, so a new request also
            // repositions on the next frame.
            if (!m_reposition)
            {
                m_trigger = false;
            }
        }
    }
}

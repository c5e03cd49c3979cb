/*
 * Button with a counter badge. Setting Count updates the label and shows the counter container
 * only while the count is positive. Subclasses assign Count every frame; the setter does nothing
 * when the value is unchanged.
 */
using UnityEngine;

public class ButtonNotification : ButtonBase {
    public Transform m_counterContainer;
    public UILabel m_counterLabel;
    /// <summary>
    /// Starts at -1, so the first assignment, even of 0, differs and runs the label and visibility
    /// update.
    /// </summary>
    int _count = -1;
    internal int Count
    {
        get
        {
            return _count;
        }
        set
        {
            if (_count != value)
            {
                _count = value;
                UpdateLabel(_count.ToString());
                SetVisible(_count > 0);
            }
        }
    }

	public void UpdateLabel(string text)
	{
        m_counterLabel.text = text;
	}

	public void SetVisible(bool vis)
	{
        NGUITools.SetActive(m_counterContainer.gameObject, vis);
	}
}

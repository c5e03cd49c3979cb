/*
 * Button with extra XP labels; SetXpLabel writes the same number into the XP label and into the
 * centered XP label.
 */
using UnityEngine;

public class ButtonCollectXp : ButtonBase
{
    public UILabel m_collectNowLabel;
    public UILabel m_xpLabel;
    public UILabel m_xpCenterLabel;

    public void SetXpLabel(int xp)
    {
        m_xpLabel.text = xp.ToString();
        m_xpCenterLabel.text = xp.ToString();
    }
}

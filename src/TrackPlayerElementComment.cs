/*
 * Comment row adding an icon, a date and text; its setup does nothing.
 */
using UnityEngine;

public class TrackPlayerElementComment : TrackPlayerElementBase {
    public UISprite m_iconComment;
    public UILabel m_date;
    public UILabel m_comment;

    public override void SetupElement() {

    }
}

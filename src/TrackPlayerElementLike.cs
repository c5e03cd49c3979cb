/*
 * Like row adding an icon and a date; its setup override does nothing.
 */
using UnityEngine;

public class TrackPlayerElementLike : TrackPlayerElementBase {
    public UISprite m_iconLike;
    public UILabel m_date;

    public override void SetupElement() {

    }
}

/*
 * Base for player list rows with a portrait, a name and an overridable setup.
 */
using UnityEngine;

public class TrackPlayerElementBase : MonoBehaviour {
    public UITexture m_portrait;
    public UILabel m_name;

    public virtual void SetupElement() {
    }
}

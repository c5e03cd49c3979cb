/*
 * Fills one record row with a player's position, name, time and portrait, and highlights the
 * current player's row.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrackPlayerElementRecord : GridElementBase {
    [Header("Elements:", order = 1)]
    public UILabel m_name;
    public UILabel m_position;
    public UILabel m_level;
    public UILabel m_time;
    public UISprite m_iconWinner;
    public UISprite m_visible;
    public UISprite m_background;
    public UISprite m_side;

    public UIPortrait m_uiPortrait;
    public Transform m_xpContainer;
    public UILabel m_xpLabel;

    public Material[] m_selfMaterial;
    public Material[] m_normalMaterial;

    UIGrid m_parentGrid;

    /// <summary>
    /// The current player's row spans the full grid cell width, with self materials and white text.
    /// Other rows get 95% of the width, normal materials and black text.
    /// </summary>
    public void SetupTrackPlayerElementRecord(int index, PlayerInfo info, int pos, float timeMilliseconds) {
        NGUITools.SetActive(m_xpContainer.gameObject, false);

        // Requires the row's parent to carry a UIGrid, whose cell width sets the row width.
        m_parentGrid = base.transform.parent.GetComponent<UIGrid>();

        bool isCurPlayer = info.token == PlayerProfile.gameData.info.token;
        m_masterContainer.width = isCurPlayer ? (int)m_parentGrid.cellWidth : (int)(m_parentGrid.cellWidth * 0.95f);

        // Index 0 of each material array is for the background and index 1 for the side.
        m_background.material = isCurPlayer ? m_selfMaterial[0] : m_normalMaterial[0];
        m_side.material = isCurPlayer ? m_selfMaterial[1] : m_normalMaterial[1];

        m_name.color = isCurPlayer ? Color.white : Color.black;
        m_position.color = isCurPlayer ? Color.white : Color.black;
        m_time.color = isCurPlayer ? Color.white : Color.black;

        // Shows the localized "You" text when the current player still has the default name.
        m_name.text = isCurPlayer && PlayerProfile.gameData.info.IsPlayerNameDefault() ? Localization.Get("General_You") : info.gameName;
        m_position.text = pos.ToString();
        var timeSpan = System.TimeSpan.FromMilliseconds(timeMilliseconds);
        // Formats minutes:seconds.hundredths; for example, 83456 ms gives 01:23.45.
        // TimeSpan.Minutes leaves out whole hours.
        m_time.text = string.Format("{0:D2}:{1:D2}.{2:D2}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds / 10);

        m_uiPortrait.SetupUIPortrait(info);
    }

    public override void LateUpdate() {
        base.LateUpdate();
    }
}

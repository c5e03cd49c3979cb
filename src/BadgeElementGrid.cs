/*
 * Carousel item for one season league tier that scales itself by distance from the scroll panel's
 * centre and reports when it becomes centred. SetupBadgeElement stores the callback and tier index
 * and fills the name, portrait and minimum-points label. CheckCenter reads the panel and container
 * corners, fires the callback on entering the centre, and plays haptic and sound feedback when the
 * item crosses into the central band.
 */
using UnityEngine;

public class BadgeElementGrid : GridElementBase
{
    protected OnCenterBadgeLeague onCenterBadge;

    [Header("Elements")]
    public UILabel      m_nameLabel;                // Nome da liga.
    public UIPortrait   m_portrait;
    public Transform    m_pointsContainer;          // Container do label de pontuação.
    public UILabel      m_pointsLabel;              // Pontos minimos pra chegar nessa tier.

    private int m_leagueLevel = 0;
    //-------------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// Tira uma screenshot da liga.
    /// </summary>
    public void SetupBadgeElement(PlayerInfo playerInfo, int leagueLevel, Season.League league, OnCenterBadgeLeague callbackCenter)
    {
        onCenterBadge       = callbackCenter;
        // The tier key is one-based and zero-padded: leagueLevel 0 looks up Season_Tier_01.
        m_nameLabel.text    = "[b]" + Localization.Get("Season_Tier_" + (leagueLevel + 1).ToString("D2")); 
        m_leagueLevel       = leagueLevel;

        m_portrait.SetupUIPortrait(playerInfo, leagueLevel);

        // adiciona os pontos.
        m_pointsLabel.text  = league.minPoints.ToString();
        // A minPoints of 0 hides the points container.
        NGUITools.SetActive(m_pointsContainer.gameObject, league.minPoints > 0);
    }
    
    /// <summary>
    /// Checa se ta no centro.
    /// </summary>
    public override void CheckCenter()
    {
        if (m_masterContainer.panel != null)
        {
            // Any active touch or mouse input skips the whole update, so scale and centre state
            // freeze while the player drags.
            bool pressed = (UICamera.CountInputSources() > 0);

            // verifica se algum botão está precionado.
            if (pressed)
                return;

            Vector3 dragCornerCenter = m_masterContainer.panel.worldCorners[0]; //panel center is corners position zero
            Vector3 dragcenter = 0.25f * (m_masterContainer.panel.worldCorners[0] + m_masterContainer.panel.worldCorners[1] +
                m_masterContainer.panel.worldCorners[2] + m_masterContainer.panel.worldCorners[3]);

            // Horizontal half-width of the panel, used below to normalise distance; a zero width
            // would divide by zero.
            float panelRange = Mathf.Abs(dragCornerCenter.x - dragcenter.x);

            if (panelRange > 0) //prevent 0 divisions
            {
                float MinScale = .75f, MaxScale = 1, pow = .75f;

                Vector3 scalecenter = 0.25f * (m_masterContainer.worldCorners[0] + m_masterContainer.worldCorners[1] +
                    m_masterContainer.worldCorners[2] + m_masterContainer.worldCorners[3]);
                float sqrDist = (scalecenter - dragcenter).sqrMagnitude;

                if (!pressed && !m_onCenter && sqrDist < 0.01f)
                {
                    if (onCenterBadge != null)
                        onCenterBadge.Invoke(m_leagueLevel);
                }

                // m_onCenter is set after the callback, so it fires only on the first frame the
                // item comes within 0.1 world units (squared distance 0.01).
                m_onCenter = !pressed && sqrDist < 0.01f;
                float distanceFactor = Mathf.Clamp((Mathf.Abs(scalecenter.x - dragcenter.x) / Mathf.Abs(dragCornerCenter.x - dragcenter.x)), 0, 1);
                float powFactor = Mathf.Pow(1 - distanceFactor, pow);

                m_masterContainer.transform.localScale = Vector3.Lerp(new Vector3(MinScale, MinScale, 1f), new Vector3(MaxScale, MaxScale, 1f),
                    (powFactor > 0.9f ? (powFactor - 0.9f) * 10 : 0));

                // Feedback fires on the crossing below distanceFactor 0.3, not on every frame
                // inside it, and only for items near y 0.
                if (distanceFactor < 0.3f && m_lastDist >= 0.3f)
                {
                    if (Mathf.Abs(transform.position.y) < 0.3f)
                    {
                        g_Misc.HapticFeedback(HapticFeedbackType.Tiny);
                        ManagerSounds.Play("Selected change");
                    }
                }
                m_lastDist = distanceFactor;
            }
        }
    }
}

/*
 * Carousel item that holds a 3D kart model, scales by its distance from the scroll panel centre
 * and reports its index when centred. SetupCarUI3DElement builds the kart under the container,
 * sizes, centres and turns it, and moves it to the kart visual layer. CheckCenter repeats the
 * centre, scale and feedback logic of the badge carousel with a smaller minimum scale.
 */
using UnityEngine;

public class CarUI3DElement : GridElementBase
{
    private CallbackOnCenterCar onCenterCar;

    private int m_carIndex = -1;

    /// <summary>
    /// Setup Button Part.
    /// </summary>
    public void SetupCarUI3DElement(int index, KartBuild kb, CallbackOnCenterCar callbackCenter)
    {
        m_setVisibity   = true; // seta pra true.
        onCenterCar     = callbackCenter;
        m_carIndex      = index;
        
        // The kart is created under the container before it is scaled, centred and reset, and the
        // container gets its 145-degree Y turn last.
        kb.InitKart(m_container.transform, true);
        kb.SetKartScale(300);
        kb.CentralizeKartPosition();
        kb.ResetContainerRotation();
        m_container.transform.localRotation = Quaternion.Euler(0f, 145, 0f);

        g_Misc.SetLayer(transform, LayerManager.KartVisual);

        m_setScaleCenter = true;
    }
    
    /// <summary>
    /// Checa se o Button ta centro.
    /// </summary>
    public override void CheckCenter()
    {
        if (m_masterContainer.panel != null)
        {
            // pressed is fixed at false here, so held input never skips this update.
            bool pressed = false;

            // verifica se algum botão está precionado.
            if (pressed) { return; }

            Vector3 dragCornerCenter = m_masterContainer.panel.worldCorners[0]; //panel center is corners position zero
            Vector3 dragcenter = 0.25f * (m_masterContainer.panel.worldCorners[0] + m_masterContainer.panel.worldCorners[1] +
                m_masterContainer.panel.worldCorners[2] + m_masterContainer.panel.worldCorners[3]);

            float panelRange = Mathf.Abs(dragCornerCenter.x - dragcenter.x);

            if (panelRange > 0) //prevent 0 divisions
            {
                float MinScale = 0.65f, MaxScale = 1, pow = 0.75f;

                Vector3 scalecenter = 0.25f * (m_masterContainer.worldCorners[0] + m_masterContainer.worldCorners[1] +
                    m_masterContainer.worldCorners[2] + m_masterContainer.worldCorners[3]);
                float sqrDist = (scalecenter - dragcenter).sqrMagnitude;

                // The callback runs once per arrival at the centre; m_onCenter, set just after,
                // blocks repeats until the item leaves.
                if (!pressed && !m_onCenter && sqrDist < 0.01f)
                {
                    if(onCenterCar != null)
                        onCenterCar(m_carIndex);
                }

                m_onCenter = !pressed && sqrDist < 0.01f;
                float distanceFactor = Mathf.Clamp((Mathf.Abs(scalecenter.x - dragcenter.x) / 
                    Mathf.Abs(dragCornerCenter.x - dragcenter.x)), 0, 1);
                float powFactor = Mathf.Pow(1 - distanceFactor, pow);

                m_masterContainer.transform.localScale = Vector3.Lerp(new Vector3(MinScale, MinScale, 1f), new Vector3(MaxScale, MaxScale, 1f),
                    (powFactor > 0.9f ? (powFactor - 0.9f) * 10 : 0));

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

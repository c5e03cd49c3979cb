/*
 * Sets the height of the attached NGUI texture, widget or grid cell to a fraction of the nearest
 * UIRoot's active height plus an offset, both in the editor and at runtime. Start picks the camera
 * and the parent UITable, then calls Adjust. Update asks that table to reposition once, skipping
 * the first eligible frame. LateUpdate reruns Adjust whenever m_readjustNow is set. Adjust can
 * also be run from the component's context menu.
 */
using UnityEngine;

/// <summary>
/// Adjust the dimensions of the widget on Y axe (screen height) script!
/// </summary>

[ExecuteInEditMode]
public class AdjustHeight : MonoBehaviour
{
    /* UI height taken from the nearest UIRoot */
    private float m_UIHeight;

    // the vertical offset from the screen's height
    public int m_screenOffsetH;
    /// <summary>
    /// Divides the UI height before the offset is added. It must not be zero.
    /// </summary>
    public float m_screenDivisions = 1;
    public int m_maxHeight;
    public int m_defaultTextureHeight;
    public bool m_enableReposition = true;
    public bool m_DoCollider;
    public Camera m_UICameraObject;

    /* Set Auto Camera preferences */
    public bool m_AutoSetUICameraToMainCamera = true;

    /* Automatically find nearest UITable */
    public bool m_AutoFindUITableToNotify = true;
    public UITable m_NotifyTable;


    /// <summary>
    /// Together with m_DidntNotifyTable, this makes Update skip one frame, send a single reposition
    /// request to the table, and then do nothing more.
    /// </summary>
    private bool m_NotifiedAll = false;
    private bool m_DidntNotifyTable = true;

    public bool m_readjustNow = false;

    /* Texture uvRect and height as they were before the first Adjust */
    private Rect m_baseUVRect;
    private float m_baseTextureHeight;
    private bool m_hasBaseTexture = false;




    [ContextMenu("Adjust height now")]
    void AdjustEditor()
    {
        Adjust();
    }

    // Use this for initialization
    void Start()
    {
        if (m_AutoSetUICameraToMainCamera)
        {
            m_UICameraObject = Camera.main;
        }

        if (m_AutoFindUITableToNotify)
        {
            // The search starts at the parent, so a UITable on this object itself is never picked.
            m_NotifyTable = NGUITools.FindInParents<UITable>(this.transform.parent);
        }

        Adjust();
    }

    public int GetScreenHeight()
    {
        // get the nearest UIRoot, and the real screen, then calculate the UI height
        UIRoot rootObj = NGUITools.FindInParents<UIRoot>(this.gameObject);
        // Falls back to 2048 when no UIRoot is above this object. It also caches the value in
        // m_UIHeight, which the texture scale in Adjust reads, so this call must come before that
        // read.
        m_UIHeight = (rootObj) ? (float)NGUITools.FindInParents<UIRoot>(this.gameObject).activeHeight : 2048;
        return (int)m_UIHeight;
    }

    public int GetHeight()
    {
        // A widget's height takes precedence over a grid's cell height. Returns 0 when neither
        // component is present.
        UIWidget myWidget = GetComponent<UIWidget>();
        if (myWidget != null)
        {
            return myWidget.height;            
        }

        UIGrid myTable = GetComponent<UIGrid>();
        if (myTable != null)
        {
            return (int)myTable.cellHeight;
        }

        return 0;
    }

    public void Adjust()
    {
        if (m_AutoFindUITableToNotify)
        {
            m_NotifyTable = NGUITools.FindInParents<UITable>(this.transform.parent);
        }

        // For example, an active height of 1536 with 2 divisions and an offset of -40 gives 768 -
        // 40 = 728.
        int height = (int)(GetScreenHeight() / m_screenDivisions) + m_screenOffsetH;

        UITexture myTexture = GetComponent<UITexture>();
        if (myTexture != null)
        {
            if (!m_hasBaseTexture)
            {
                m_baseUVRect = myTexture.uvRect;
                m_baseTextureHeight = myTexture.height;
                m_hasBaseTexture = true;
            }

            // Taken from the height before the first adjust. For example, 1536 plus an offset of 0
            // over a 768-tall texture gives 2.
            float scale = (m_UIHeight + m_screenOffsetH) / m_baseTextureHeight;

            // set new height
            myTexture.height = height;

            if (m_defaultTextureHeight > 0)
            {
                // Builds on the uvRect stored before the first adjust, so repeated calls give the
                // same result.
                myTexture.uvRect = new Rect(m_baseUVRect.x + (1 - scale) / 2, m_baseUVRect.y, m_baseUVRect.width, m_baseUVRect.height * (scale));
                Console.Log((scale));
            }

        }

        // A UITexture is also a UIWidget, so a texture has its height assigned here a second time,
        // to the same value.
        UIWidget myWidget = GetComponent<UIWidget>();
        if (myWidget != null)
        {
            // set new height
            myWidget.height = height;
        }

        UIGrid myTable = GetComponent<UIGrid>();
        if (myTable != null)
        {
            // set new height
            myTable.cellHeight = height;
            // reposition
            myTable.repositionNow = true;
        }

        // The collider is resized only when opted in and when a collider exists.
        if (m_DoCollider && this.gameObject.GetComponent<Collider>() != null)
        {
            NGUITools.UpdateWidgetCollider(this.gameObject);
        }
    }

    void Update()
    {
        if (m_enableReposition == false)
            return;
        
        if (m_NotifiedAll == true)
            return;

        // Spends the first eligible frame doing nothing, so the reposition request comes one frame
        // later.
        if (m_DidntNotifyTable == true)
        {
            m_DidntNotifyTable = false;
            return;
        }
        
        if (m_NotifyTable)
        {
            m_NotifyTable.repositionNow = true;
        }

        m_NotifiedAll = true;
    }

    void LateUpdate()
    {
        // The flag can be set from the inspector or from code. It triggers one Adjust after this
        // frame's updates and then clears itself.
        if (m_readjustNow == true)
        {
            m_readjustNow = false;
            Adjust();
        }
    }
}

/*
 * Sets the width of the attached NGUI texture, widget or grid cell and broadcasts the result as
 * OnAdjustWidth. The width is either a sampled widget's width or the UIRoot's active height times
 * the camera aspect, then divided, offset and capped. The camera comes from a static fallback
 * chain that the static screen-width helper also uses. Adjust runs on Start, optionally on enable
 * or on every Update, from the context menu, and in LateUpdate when m_readjustNow or
 * m_triggerOnEnable is set. Update also requests one reposition of the parent UITable, skipping
 * the first eligible frame.
 */
using UnityEngine;

/// <summary>
/// Adjust the dimensions of the widget on X axe (screen width) script!
/// </summary>

[ExecuteInEditMode]
public class AdjustWidth : MonoBehaviour
{
    /* the horizontal offset from the screen's width */
    public int m_screenOffsetH = 0;
    public float m_screenDivisions = 1.0f;
    /// <summary>
    /// Caps the computed width. A value of 0 or less disables the cap.
    /// </summary>
    public int m_maxWidth = 3640;
    public int m_defaultTextureWidth;
    /// <summary>
    /// The base UV rect from which the cropped rect is rebuilt on each Adjust, so repeated calls
    /// give the same result for the same width.
    /// </summary>
    public Rect m_defaultTextureRect = new Rect() { x = 0, y = 0, width = 1, height = 1 };
    public bool m_enableReposition = true;
    public bool m_DoCollider;
    public Camera m_UICameraObject;

    /* Set Auto Camera preferences */
    public bool m_AutoSetUICameraToMainCamera = true;

    /* Automatically find nearest UITable */
    public bool m_AutoFindUITableToNotify = true;
    public UITable m_NotifyTable;

    /// <summary>
    /// When m_sampleFromUse is on and this is set, this widget's width replaces the
    /// height-times-aspect calculation.
    /// </summary>
    public UIWidget m_sampleFrom;
    public bool m_sampleFromUse;

    private bool m_NotifiedAll = false;
    private bool m_DidntNotifyTable = true;

    public bool m_readjustNow = false;
    public bool m_adjustOnUpdate = false;
    public bool m_adjustOnEnable = false;
    /// <summary>
    /// While this is true, LateUpdate calls Adjust on every frame, because nothing clears this
    /// flag.
    /// </summary>
    public bool m_triggerOnEnable = false;

    /// <summary>
    /// Every read re-runs the camera lookup and overwrites m_UICameraObject.
    /// </summary>
    public Camera m_camera
    {
        get
        {            
            GetCurrentCamera();
            return m_UICameraObject;
        }
    }

    [ContextMenu("Adjust width now")]
    public void AdjustEditor()
    {
        Adjust();
    }

    // Use this for initialization
    void Start()
    {
        // Replaces the assigned camera only when m_AutoSetUICameraToMainCamera is on. GetNGUIWidth
        // and the m_camera getter overwrite it regardless of that setting.
        CheckForceCamera();

        if (m_AutoFindUITableToNotify)
        {
            m_NotifyTable = NGUITools.FindInParents<UITable>(this.transform.parent);
        }

        Adjust();
    }

    public void CheckForceCamera()
    {
        if (m_AutoSetUICameraToMainCamera)
        {
            GetCurrentCamera();
        }
    }

    public void GetCurrentCamera()
    {
        m_UICameraObject = GetCamera();
    }

    static public Camera GetCamera()
    {
        // Tries NGUI's main UI camera, then the current event camera, then the current UICamera's
        // own camera, and finally Camera.main. Returns null only when all of these are missing.
        Camera cam = UICamera.mainCamera;
        if (cam == null)
        {
            cam = UICamera.currentCamera;
        }

        if (cam == null && UICamera.current != null)
        {
            cam = UICamera.current.cachedCamera;
        }

        if (cam == null)
        {
            cam = UnityEngine.Camera.main;
        }

        return cam;
    }

    public static int GetScreenWidth()
    {
        Camera cam = GetCamera();
        if (cam == null)
        {
            // -1 means no camera was found.
            return -1;
        }
        return cam.pixelWidth;
    }

    public int GetCurrentScreenWidth()
    {
        if (m_camera == null)
        {
            return -1;
        }

        // Reading m_camera above has already refreshed m_UICameraObject, so this is the width of
        // the camera just looked up.
        return m_UICameraObject.pixelWidth;
    }


    public int GetNGUIWidth()
    {
        if (m_sampleFromUse == true && m_sampleFrom != null)
        {
            return m_sampleFrom.width;
        }

        // get the nearest UIRoot, and the real screen, then calculate the UI height
        UIRoot rootObj = NGUITools.FindInParents<UIRoot>(this.gameObject);
        // Falls back to 2048 when no UIRoot is above this object.
        float m_UIHeight = (rootObj) ? (float)NGUITools.FindInParents<UIRoot>(this.gameObject).activeHeight : 2048;

        GetCurrentCamera();
        // For example, 1536 at a 16:9 aspect gives 2730.67, which rounds to 2731. Without a
        // camera, the screen's width over height is used instead.
        return Mathf.RoundToInt(m_UIHeight * (m_UICameraObject != null ? m_UICameraObject.aspect : (float)Screen.width / Screen.height));
    }
    
    public int GetWidgetWidth()
    {
        UIWidget myWidget = GetComponent<UIWidget>();
        if (myWidget != null)
        {
            return myWidget.width;
        }

        UIGrid myTable = GetComponent<UIGrid>();
        if (myTable != null)
        {
            return (int)myTable.cellWidth;
        }

        return 0;
    }

    public int GetWidth()
    {
        // For example, 2731 with 2 divisions and an offset of 20 gives 1365 + 20 = 1385, which is
        // then held to m_maxWidth if that is positive.
        int width = (int)(GetNGUIWidth() / m_screenDivisions) + m_screenOffsetH;
        width = m_maxWidth > 0 ? Mathf.Min(width, m_maxWidth) : width;

        return width;
    }

    public void Adjust()
    {
        if (m_AutoFindUITableToNotify)
        {
            m_NotifyTable = NGUITools.FindInParents<UITable>(this.transform.parent);
        }

        int width = GetWidth();

        UITexture myTexture = GetComponent<UITexture>();
        if (myTexture != null)
        {
            float scale = (width + m_screenOffsetH) / (float)myTexture.width;

            // set new width
            myTexture.width = width;

            if (m_defaultTextureWidth > 0)
            {
                // For example, a default width of 2048 and a width of 1385 give about 0.676, so
                // the UV width shrinks to that fraction and x moves right by about 0.162 to stay
                // centred. Any width of 2048 or more restores the default rect.
                scale = (float)Mathf.Min(m_defaultTextureWidth, width) / (float)m_defaultTextureWidth;
                myTexture.uvRect = new Rect(m_defaultTextureRect.x + (1 - scale) * 0.5f, m_defaultTextureRect.y, m_defaultTextureRect.width * scale, m_defaultTextureRect.height);
            }

            if (myTexture.panel != null)
            {
                // Rebuilding the panel's draw calls makes the new size and UVs show without
                // waiting for NGUI's own refresh.
                myTexture.panel.RebuildAllDrawCalls();
            }
        }

        UIWidget myWidget = GetComponent<UIWidget>();
        if (myWidget != null)
        {
            // set new width
            myWidget.width = width;

            if(myWidget.panel != null)
            {
                myWidget.panel.RebuildAllDrawCalls();
            }
        }

        UIGrid myTable = GetComponent<UIGrid>();
        if (myTable != null)
        {
            // set new width
            myTable.cellWidth = width;
            myTable.repositionNow = true;

            // Calling Reposition directly, as well as setting the flag, moves the cells within
            // this call.
            myTable.Reposition();
        }

        if (m_DoCollider && this.gameObject.GetComponent<Collider>() != null)
        {
            NGUITools.UpdateWidgetCollider(this.gameObject);
        }

        // Every component on this object and its children receives the new width. A receiver is
        // not required.
        this.gameObject.BroadcastMessage("OnAdjustWidth", width, SendMessageOptions.DontRequireReceiver);
    }

    void OnEnable()
    {
        if (m_adjustOnEnable == true)
        {
            Adjust();
        }

        if (m_triggerOnEnable == true)
        {
            m_readjustNow = true;
        }
    }

    void Update()
    {
        if (m_adjustOnUpdate == true)
        {
            Adjust();
        }

        if (m_enableReposition == false)
            return;

        if (m_NotifiedAll == true)
            return;

        if (m_DidntNotifyTable == true)
        {
            // Spends the first eligible frame doing nothing, so the table reposition comes one
            // frame later.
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
        // m_triggerOnEnable is never cleared here, so once it is set Adjust repeats on every
        // frame.
        if (m_readjustNow == true || m_triggerOnEnable == true)
        {
            m_readjustNow = false;
            Adjust();
        }
    }
}

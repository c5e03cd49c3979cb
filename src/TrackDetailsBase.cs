using UnityEngine;

/// <summary>
/// Tela de detalhes dos tracks.
/// </summary>
public class TrackDetailsBase : ScreenBase
{
    [Header("Labels:")]
    public UILabel m_trackTitle;
    public UILabel m_trackWorld;
    public UILabel m_trackDesc;
    public UILabel m_trackRating;

    [Header("Thumbnail:")]
    public UITexture m_texture;

    [Header("Buttons:")]
    public UIButton m_buttonPlay;
    
    public UIButton m_buttonPlayTickets;                // botão para abrir a telinha de jogar com tickets.
    public UILabel m_buttonPlayTicketsLabel;
    
    public Transform m_loading;

    internal TrackEntity m_trackSelected;
    internal bool m_getScreenshot = false;
    internal bool m_dataLoaded = false;

    private void Awake()
    {
        this.m_blockerWidget.onButtonClick += OnPressButtonClose;
    }

    //----------------------------------------------------------------------------------------

    /// <summary>
    /// Da update nos dados dessa tela.
    /// </summary>
    public virtual void SetupTrackDetails(TrackEntity track)
    {
        TrackStatus status = (TrackStatus)track.status;

        // verifica se eh privado.
        NGUITools.SetActive(this.m_buttonPlay.gameObject, status == TrackStatus.Private);
        NGUITools.SetActive(this.m_loading.gameObject, status != TrackStatus.Private);

        // desativa o botão de tickets (eh ativado com base no level).
        if (m_buttonPlayTickets != null)
            NGUITools.SetActive(m_buttonPlayTickets.gameObject, false);

        m_trackSelected = track;
        m_trackTitle.text = "[b]" + track.name;

        if (status == TrackStatus.Private)
        {
            m_getScreenshot = false;

            // pega a thumbnail e seta.
            Texture2D screenshot = track.GetScreenshotTexture();
            if (screenshot != null) 
            {
                m_texture.mainTexture = screenshot;
            }
            else 
            {
                m_texture.mainTexture = (Resources.Load("Textures/track_ss_default", typeof(Texture2D)) as Texture2D);
            }
        }
        else 
        {
            m_getScreenshot = true;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }
    
    /// <summary>
    /// When the Screen is enabled.
    /// </summary>
    internal override void ScreenEnable()
    {
        base.ScreenEnable();

        if (ManagerTrack.m_lastSelectedTrack != null)
        {
            SetupTrackDetails(ManagerTrack.m_lastSelectedTrack);
        }
        else
        {
            Debug.LogError("XI MANO, DEU ZICA! ManagerTrack.m_lastSelectedTrack ta null");
        }
    }

    protected virtual void Update()
    {
        if (m_getScreenshot)
        {
            // carrega o próprio arquivo se estiver pronto.
            Texture2D tex2D = ManagerScreenshot.GetScreenshotTex2D(m_trackSelected.id);
            if (tex2D != null)
            {
                m_getScreenshot = false;
                m_texture.mainTexture = tex2D;
            }
            else
            {
                m_texture.mainTexture = (Resources.Load("Textures/track_ss_default", typeof(Texture2D)) as Texture2D);
            }
        }
    }

    /// <summary>
    /// Quando presiona play track
    /// </summary>
    public virtual void OnPressPlayTrack()
    {
    }

    /// <summary>
    /// Quando presiona o botão de jogar com tickets
    /// </summary>
    public virtual void OnPressPlayTrackTickets()
    {
    }

    /// <summary>
    /// Quando o botão de fechar a screen é apertado.
    /// </summary>
    public virtual void OnPressButtonClose()
    {
    }
}

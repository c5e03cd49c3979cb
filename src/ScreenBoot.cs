/*
 * Plays the intro video on the near plane of a given camera, routing its audio through an added
 * AudioSource. Update computes one fade value each frame from two sources, a touch on the blocker
 * widget and the approach of the video's end, and applies the lower value to both picture and
 * volume. When the fade reaches zero, the next scene is loaded only once.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class ScreenBoot : ScreenMain
{
    public Camera m_videoCamera;

    private VideoPlayer m_videoPlayer;
    private AudioSource m_audioSource;
    public float m_videoLengthSeconds = 53f;
    public float m_videoFadeoutSeconds = 1.0f;
    private float m_videoAuxTotalTime;
    private float m_autoFadeoutStart = -1;
    private bool m_loadNextScreen = true;

    void Awake()
    {
        Localization.language = PlayerProfile.gameData.config.GetLanguageName();
    }

    public override void InitScreen()
    {
        if (m_blockerWidget != null)
            m_blockerWidget.onButtonClick += TouchToContinue;
        ManagerAnalytics.ScreenStarted("Intro");
    }

    void Start()
    {
        m_videoPlayer = m_videoCamera.gameObject.AddComponent<VideoPlayer>();
        m_audioSource = m_videoCamera.gameObject.AddComponent<AudioSource>();

        //Audio
        m_videoPlayer.playOnAwake = true;
        m_videoPlayer.waitForFirstFrame = true;
        m_videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        m_videoPlayer.EnableAudioTrack(0, true);
        m_videoPlayer.SetTargetAudioSource(0, m_audioSource);

        //Video
        m_videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
        m_videoPlayer.targetCameraAlpha = 1.0F;

        m_videoPlayer.url = Application.streamingAssetsPath + "/OnWheels_Intro.mp4";

        m_videoPlayer.isLooping = false;
        m_videoPlayer.loopPointReached += EndReached;
        m_videoPlayer.Play();
        // The length comes from frameCount / frameRate when the frame rate is positive, and
        // otherwise from m_videoLengthSeconds.
        m_videoAuxTotalTime = m_videoPlayer.frameRate > 0 ? (float)m_videoPlayer.frameCount / m_videoPlayer.frameRate :
            m_videoLengthSeconds;
    }

    void Update()
    {
        // The touch fade falls from 1 to 0 over m_videoFadeoutSeconds after the touch. The end
        // fade does the same over the last m_videoFadeoutSeconds of the video. With a 53 s video
        // and a 1 s fade, video time 52.5 gives 0.5.
        float fadeout = Mathf.Max(0f, Mathf.Min(m_autoFadeoutStart >= 0 ? 1f - ((Time.time - m_autoFadeoutStart)
            / m_videoFadeoutSeconds) : 1f, 1f - (((float)m_videoPlayer.time > (m_videoAuxTotalTime -
            m_videoFadeoutSeconds)) ? (((float)m_videoPlayer.time - (m_videoAuxTotalTime -
            m_videoFadeoutSeconds)) / m_videoFadeoutSeconds) : 0f)));
        m_videoPlayer.targetCameraAlpha = fadeout;
        m_audioSource.volume = fadeout;
        if (fadeout == 0f && m_loadNextScreen)
        {
            m_loadNextScreen = false;
            NextScreen();
        }
    }

    void EndReached(UnityEngine.Video.VideoPlayer vp)
    {
    }

    void TouchToContinue()
    {
        // Only the first touch starts the fade; later touches are ignored.
        if (m_autoFadeoutStart < 0)
        {
            ManagerSounds.Play("Button appear");
            m_autoFadeoutStart = Time.time;
        }
    }

    public void NextScreen()
    {
        SceneManager.LoadScene(2);
    }
}

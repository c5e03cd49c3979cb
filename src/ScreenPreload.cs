/*
 * Boots the game from the preload scene through a BootState machine that Update drives. Off
 * Android, or in a debug build, it goes straight to loading scene index 1. On a release Android
 * device it looks for the main expansion (OBB) file. If the file is not there yet it asks the
 * downloader to fetch it and polls until it appears, then loads it through a coroutine and retries
 * every 5 seconds after an error. States set by the coroutine go through m_nextBootState and are
 * applied at the start of the next Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class ScreenPreload : ScreenMain
{
    private enum BootState
    {
        Null,
        CheckAndroidPack,
        GetAndroidPackInfo,
        DownloadAndroidPack,
        ErrorAndroidPack,
        LoadMainMenu
    }

    /// <summary>
    /// Null is both the starting state and the value that makes Update choose between the Android
    /// path and loading the main menu directly.
    /// </summary>
    private BootState m_bootState = BootState.Null;
    private AsyncOperation m_asyncOp;

    public UIWidget m_fader;
    public UILabel m_version;

    private bool m_startCoroutineLoadMainMenu = false;
    /// <summary>
    /// Handoff from the DownloadAndroidPack coroutine; Update applies it once and resets it to
    /// Null.
    /// </summary>
    private BootState m_nextBootState = BootState.Null;

    private void Start()
    {
        // High priority makes background loading, such as async scene loads, take more of each
        // frame.
        Application.backgroundLoadingPriority = ThreadPriority.High;
        
        m_version.text = "V.1.0Android";
        m_fader.alpha = 0.0f;
    }

    /// <summary>
    /// Loads build index 1 asynchronously and yields until the load completes.
    /// </summary>
    IEnumerator LoadMainMenu()
    {
        Debug.Log("LoadMainMenu: BEGIN");
        m_asyncOp = SceneManager.LoadSceneAsync(1);
        yield return m_asyncOp;
        Debug.Log("LoadMainMenu: END");
    }

    private bool m_firstUpdate = true;
    private bool m_startCoroutineDownloadAndroidPack = false;
    private float m_androidRetryDownloadTimer = 0.0f;
    private bool m_androidPackDownloadActivated = false;

    /// <summary>
    /// Loads the main OBB through the WWW cache API with version 0 and records the next state
    /// rather than entering it. A load error or a missing expansion path leads to the retry state;
    /// a missing main OBB goes back to waiting for it; success loads the main menu.
    /// </summary>
    IEnumerator DownloadAndroidPack()
    {
        Debug.Log(">>> AndroidDownload #1");
        string expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath != null)
        {
            Debug.Log(">>> AndroidDownload #2");
            string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            if (mainPath != null)
            {
                Debug.Log(">>> AndroidDownload #3");
                string uri = "file://" + mainPath;
                Debug.Log(">>> AndroidDownload #4 " + uri);
                WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
                Debug.Log(">>> AndroidDownload #5");
                yield return www;
                Debug.Log(">>> AndroidDownload #6");
                if (www.error != null)
                {
                    Debug.Log(">>> AndroidDownload #7");
                    Debug.LogError(">>> AndroidDownload Error: " + www.error);
                    m_nextBootState = BootState.ErrorAndroidPack;
                }
                else
                {
                    Debug.Log(">>> AndroidDownload #8");
                    m_nextBootState = BootState.LoadMainMenu;
                }
            }
            else
            {
                Debug.Log(">>> AndroidDownload #9");
                m_nextBootState = BootState.GetAndroidPackInfo;
            }
        }
        else
        {
            Debug.Log(">>> AndroidDownload #10");
            m_nextBootState = BootState.ErrorAndroidPack;
        }        
    }

    /// <summary>
    /// Runs the one-time entry actions for a state. CheckAndroidPack immediately chains into
    /// another state, while DownloadAndroidPack and LoadMainMenu only raise flags that Update acts
    /// on.
    /// </summary>
    private void EnterBootState(BootState newBootState)
    {
        m_bootState = newBootState;
        Debug.Log(">>> EnterBootState: " + m_bootState);

        switch (m_bootState)
        {
            case BootState.Null:
                break;

            case BootState.CheckAndroidPack:
                {
                    string expPath = GooglePlayDownloader.GetExpansionFilePath();
                    if (expPath != null)
                    {
                        string mainOBB = GooglePlayDownloader.GetMainOBBPath(expPath);
                        string patchOBB = GooglePlayDownloader.GetPatchOBBPath(expPath);

                        if (mainOBB == null)
                        {
                            EnterBootState(BootState.GetAndroidPackInfo);
                        }
                        else
                        {
                            EnterBootState(BootState.DownloadAndroidPack);
                        }
                    }
                    else
                    {
                        EnterBootState(BootState.ErrorAndroidPack);
                    }
                }
                break;

            case BootState.GetAndroidPackInfo:
                GooglePlayDownloader.FetchOBB();
                break;

            case BootState.DownloadAndroidPack:
                m_startCoroutineDownloadAndroidPack = true;
                break;

            case BootState.ErrorAndroidPack:
                // Start of the 5 second countdown that Update runs before checking the pack again.
                m_androidRetryDownloadTimer = 5.0f;
                break;

            case BootState.LoadMainMenu:
                m_startCoroutineLoadMainMenu = true;
                break;

            default:
                break;
        }
    }

    private void Update()
    {
        float delta = Time.deltaTime;

        // The fader fades in over 0.5 s (2 units per second) while the pack downloads and fades
        // back out in every other state.
        if (m_bootState == BootState.DownloadAndroidPack)
        {
            if (m_fader.alpha < 1.0f)
            {
                m_fader.alpha = Mathf.Min(1.0f, m_fader.alpha + delta * 2);
            }
        }
        else
        {
            if (m_fader.alpha > 0.0f)
            {
                m_fader.alpha = Mathf.Max(0.0f, m_fader.alpha - delta * 2);
            }
        }

        // Applied before the state switch, so a state set by the coroutine is entered and
        // processed in the same frame.
        if (m_nextBootState != BootState.Null)
        {
            BootState newBootState = m_nextBootState;
            m_nextBootState = BootState.Null;
            EnterBootState(newBootState);
        }

        switch (m_bootState)
        {
            case BootState.Null:
                // Only release builds on Android go through the expansion file checks; every other
                // case loads the main menu at once.
                if (GooglePlayDownloader.RunningOnAndroid() && !Debug.isDebugBuild)
                {
                    EnterBootState(BootState.CheckAndroidPack);
                }
                else
                {
                    Debug.LogWarning("GooglePlayDownloader: Not an Android device / Debug Build!");

                    EnterBootState(BootState.LoadMainMenu);
                }
                break;

            case BootState.CheckAndroidPack:
                break;

            case BootState.GetAndroidPackInfo:
                {
                    // Polls every frame after FetchOBB until the main OBB path appears.
                    string expPath = GooglePlayDownloader.GetExpansionFilePath();
                    if (expPath != null)
                    {
                        string mainOBB = GooglePlayDownloader.GetMainOBBPath(expPath);
                        if (mainOBB != null)
                        {
                            EnterBootState(BootState.DownloadAndroidPack);
                        }
                    }
                }
                break;

            case BootState.DownloadAndroidPack:
                // Consuming the flag starts the coroutine only once per entry into the state.
                if (m_startCoroutineDownloadAndroidPack)
                {
                    m_startCoroutineDownloadAndroidPack = false;
                    StartCoroutine(DownloadAndroidPack());
                }
                break;

            case BootState.ErrorAndroidPack:
                m_androidRetryDownloadTimer -= delta;
                if (m_androidRetryDownloadTimer <= 0.0f)
                {
                    EnterBootState(BootState.CheckAndroidPack);
                }
                break;

            case BootState.LoadMainMenu:
                if (m_startCoroutineLoadMainMenu)
                {
                    m_startCoroutineLoadMainMenu = false;
                    // Loads build index 1 synchronously, once.
                    SceneManager.LoadScene(1);
                }
                break;

            default:
                break;
        }
    }
}

/*
 * Samples the displayed frame rate once per physics step for 400 steps. Sampling begins once at
 * least 30 steps have passed and the game mode is Playing; the samples are then logged as JSON and
 * the object destroys itself. fixedTimesCount serves as both the warm-up counter and the sample
 * index, so TryToStart resets it to zero before sampling.
 */
using UnityEngine;

class TestPerformance : KartMonoBehaviour
{


    public struct TestResult
    {
        public int[] fpsArray;
    }

    #region Manual Debug Settings

    public string trackData;
    public float viewDistance;

    public bool noUI;
    public bool noBatchs;
    public bool noScenery;
    public bool onlyDebugKartKit;
    public bool kartInvisible;

    static int testIndex = 0;

    TestResult result;
    bool testStarted;
    int fixedTimesCount = 0;
    
    #endregion

    private void Awake()
    {
        result = new TestResult();
        result.fpsArray = new int[400];
        testStarted = false;
    }

    private void Start()
    {

    }

    private void FixedUpdate()
    {
        if (!testStarted)
        {
            TryToStart();
            return;
        }
        result.fpsArray[fixedTimesCount] = FPSDisplay.fps;
        fixedTimesCount++;
        if (fixedTimesCount >= 400)
        {
            StopTest();
        }
    }

    private void TryToStart()
    {
        fixedTimesCount++;
        if (fixedTimesCount < 30 || (GameModeBase.GameModeStatus != GameModeState.Playing))
        {
            return;
        }

        // Logging is switched on only for this message and left off while sampling runs.
        Debug.logger.logEnabled = true;
        Debug.Log("testStarted");
        Debug.logger.logEnabled = false;

        testStarted = true;
        fixedTimesCount = 0;
    }

    private void StopTest()
    {
        // Logging stays enabled after the result is printed.
        Debug.logger.logEnabled = true;
        string json = JsonUtility.ToJson(result);
        Debug.Log(json);
        
        Destroy(gameObject);
    }
    
    private void GoNextOrCloseTests()
    {
        string json = JsonUtility.ToJson(result);
        Debug.Log(json);

        testIndex++;
        Application.Quit();
        

        Destroy(gameObject);

    }
}

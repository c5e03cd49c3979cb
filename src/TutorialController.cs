/*
 * Ends the tutorial race. EndRace logs that the first game finished and schedules ShowResults,
 * which completes the Controls tutorial step and sets the car-reward screen, with garage car 0, as
 * the start screen. It then fades out, destroys the karts and loads the scene at build index 2.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


class TutorialController : GameModeBase
{
    public string[] currentPlacesNames;

    void FixedUpdate()
    {
        currentPlacesNames = PlacementsController.placements;
        if (GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            PlacementsController.UpdateKartsPlaces(KartsPlaying);
        }
    }

    public override void EndRace(bool isPortal)
    {
        base.EndRace(isPortal);
        // Cancelling first keeps ShowResults, and with it the reward setup, from being scheduled
        // twice.
        CancelInvoke();
        Invoke(ShowResults, 5);

        ManagerAnalytics.LogTutorialEvent("FirstGameFinished", string.Empty);

        ScreenManager.CloseScreen(typeof(ScreenRaceHUD));
    }

    internal void ShowResults()
    {
        ManagerTutorial.instance.CheckTutorialStep(TutorialSteps.Controls, true);
        ScreenCarReward.m_tutorialNewCar = PlayerProfile.gameData.garage.cars[0];
        ScreenManager.SetStartScreen(typeof(ScreenCarReward));
        LeaveGame();
    }

    internal void LeaveGame()
    {
        ScreenGameplayFade.instance.FadeOut(0.5f, delegate ()
        {
            StopTutorial();
            SceneManager.LoadScene(2);
        });
    }

    internal void StopTutorial()
    {
        OurAutoCam.Instance.gameObject.SetActive(false);
        for (int i = 0; i < KartsPlaying.Length; i++)
        {
            if (KartsPlaying[i] != null)
            {
                GameObject.Destroy(KartsPlaying[i].transform.parent.gameObject);
            }
        }
    }


}

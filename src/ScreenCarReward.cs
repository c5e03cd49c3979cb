/*
 * Shows a newly won kart on the reward screen and, when asked, offers to put it in the garage's
 * selected slot. SetupCarReward must run before the screen shows, because it rebuilds the kart
 * model and sets its name before pushing this screen itself. A tap on the blocker goes through
 * OnPressContinue, which may first ask for confirmation. ExitScreen then returns to whichever
 * reward flow is on the screen stack.
 */
using UnityEngine;

public class ScreenCarReward : ScreenRaceRewardsBase
{
    // instance to the screen
    internal static ScreenCarReward instance { get; private set; }

    // UI
    public UILabel m_carNameLabel;

    // car
    public Transform m_carRot;
    public Transform m_carContainer;
    private KartBuild m_carBuild;
    /// <summary>
    /// Display pose, applied only after the kart is built, scaled and centred at a neutral
    /// transform.
    /// </summary>
    private Vector3 m_carPosition = new Vector3(12f, -192f, -550f);
    private float m_carSize = 350;
    private float m_carRotY = 150;

    private KartStatsPlayer m_newCar;
    private bool m_askForEquip;

    // tutorial
    public static KartStatsPlayer m_tutorialNewCar = null;

    public override void InitScreen()
    {
        instance = this;

        // Event listeners
        m_blockerWidget.onButtonClick += OnPressContinue;
    }

    // Needs to setup before show the screen
    internal void SetupCarReward(bool askForEquip, KartStatsPlayer stats)
    {
        m_newCar = stats;
        m_askForEquip = askForEquip;

        // Reset car build
        if (m_carBuild != null)
            m_carBuild.DestroyBuild();
        // The old kart is destroyed and the transforms are reset before building, so scaling and
        // centring start from a neutral pose and only one kart remains.
        m_carRot.localPosition = Vector3.zero;
        m_carContainer.localRotation = Quaternion.Euler(0,0,0);

        // Build new car
        m_carBuild = new KartBuild(stats);
        m_carBuild.InitKart(m_carContainer, true);
		m_carBuild.SetKartScale(m_carSize);
		m_carBuild.CentralizeKartPosition();

		g_Misc.SetLayer(m_carContainer, LayerManager.UI);

        m_carRot.localPosition = m_carPosition;
        m_carContainer.localRotation = Quaternion.Euler(0, m_carRotY, 0);

        m_carBuild.ResetContainerRotation();

        // Set text
        m_carNameLabel.text = Localization.Get("Car_Name_" + stats.GetCockpit().car);

        // Finished setup now show the screen
        ScreenManager.NextScreen(typeof(ScreenCarReward));
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();

        // Tutorial
        if (m_tutorialNewCar != null)
        {
            SetupCarReward(false, m_tutorialNewCar);
            m_tutorialNewCar = null;
        }

        // Play anim
        m_containerTween.enabled = true;
        m_containerTween.PlayForward();
    }

    // Exit race rewards screen
    private void ExitScreen()
    {
        // Race Rewards
        if (ScreenManager.ContainsScreenInStack(typeof(ScreenLeagueRewards)))
        {
            ScreenLeagueRewards.instance.SetupLeagueRewardsFallback();
            ScreenManager.RemoveScreen(typeof(ScreenOpenChest));
        }
        else if (ScreenManager.ContainsScreenInStack(typeof(ScreenSeasonRewards)))
        {
            ScreenSeasonRewards.instance.SetupSeasonRewardsFallback();
            ScreenManager.RemoveScreen(typeof(ScreenOpenChest));
        }
        else if (ScreenManager.ContainsScreenInStack(typeof(ScreenOpenChest)))
        {
            ScreenManager.NextScreen(typeof(ScreenGarage));
        }
        else  // Just gather a car reward in garage
        {
            // When BackToHome returns false, the game mode bar continues its setup.
            if (!ScreenGameModeBar.instance.BackToHome())
                ScreenGameModeBar.instance.SetupGameModeBar(); // Continue setup screens
        }
    }

    // Clicked on dialog
    public override void OnPressContinue()
    {
        // Taps are ignored while the window is not interactable.
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        // Ask for car replace?
        if (m_askForEquip)
        {
            DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty,
                Localization.Get("CarReward_AskToEquip"), (bool op) =>
                {
                    // Equip
                    if (op)
                    {
                        // Accepting replaces the kart in the selected garage slot and saves the garage;
                        // either answer leaves the screen.
                        PlayerProfile.gameData.garage.SetCarAt(m_newCar, PlayerProfile.gameData.garage.GetSelCarIndex());
                        ManagerNetwork.instance.SavePlayerGarage(PlayerProfile.gameData.garage.selCarId, PlayerProfile.gameData.garage.GetGarageString(),
                            delegate(MsgReturnPlayerSaveGarage result) { }, delegate(string error) { });
                        m_newCar = null;
                    }
                    ExitScreen();
                });
        }
        else
        {
            ExitScreen();
        }
    }
}

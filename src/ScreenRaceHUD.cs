/*
 * Drives the in-race HUD: current, last and total times, turbo fill, lap counter, race place, a
 * progress bar with one tag per kart, the next track sign and the start countdown. Enabling it
 * opens the kart controller screen and resets the countdown and tags, and disabling it closes that
 * screen. Update refreshes everything from m_kartTarget once it is set. The first refresh after
 * each enable rebuilds the progress-bar tags, because OnEnable clears karts and playerTags.
 * SetCountToStart shows one countdown step per call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class ScreenRaceHUD : ScreenMain {
   public UIWidget m_turboBar;
   public UISprite m_turboFill;
   public GameObject placeLabelPrefab;

   /// <summary>
   /// Kart whose data is shown; the HUD does not update while this is null.
   /// </summary>
   internal KartBehaviour m_kartTarget;

   public UILabel recordText;
   public UIMonospacedLabel m_recordText;

   public UILabel bestText;
   public UIMonospacedLabel m_bestText;

   public UILabel lastText;
   public UILabel currentText;

   public Transform m_timesContainer;

   public Transform m_lapContainer;
   public UILabel lapLabel;
   public UILabel lapText;

   public UILabel positionText;
   private Transform placesContainer;

   public UILabel startCounter;

   public UITexture trackSign;
   /// <summary>
   /// Id of the sign now shown, so the texture is only swapped when the upcoming part changes.
   /// </summary>
   private int lastTrackSignId;

   public Transform progressBarTagContainer;

   public Transform progressBarStart;
   public Transform progressBarEnd;
   public UISprite progressBarFill;
   public float progressBarMaxWidth;

   public GameObject PlayerTagPrefab;

   /// <summary>
   /// Parallel arrays, where playerTags[i] shows the progress of karts[i]. Both are null until the
   /// first progress-bar update after enabling.
   /// </summary>
   private RacePlayerTag[] playerTags;
   private KartBehaviour[] karts;

   public TweenScale CountInScaleAnim;
   public TweenScale CountInScaleAnim2;
   public TweenAlpha CountInAlphaAnim;

   internal static ScreenRaceHUD instance { get; private set; }

   public override void InitScreen() {
      instance = this;
   }

   void Awake() {
      // Created at runtime as a child named "Places", keeping the parent's local space.
      placesContainer = new GameObject("Places").transform;
      placesContainer.SetParent(transform, false);
   }

   internal override void ScreenDisable()
   {
      base.ScreenDisable();

      ScreenManager.CloseScreen(typeof(ScreenKartController));
   }

   protected override void OnEnable() {
      ManagerAnalytics.ScreenStarted("InGame");
      base.OnEnable();

      ScreenManager.OpenScreen(typeof(ScreenKartController));

      karts = null;
      startCounter.text = string.Empty;
      // Near-zero scale keeps the empty counter out of sight until the countdown starts.
      startCounter.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

      // Destroys tags from the previous race; fresh ones are built lazily by InitProgressBar.
      if (playerTags != null) {
         for (int i = 0; i < playerTags.Length; i++) {
            if (playerTags[i] != null && playerTags[i].gameObject != null) {
               Destroy(playerTags[i].gameObject);
            }
         }
      }
      playerTags = null;

      // Shows the static m_recordTime through SetTextMilli.
      m_recordText.SetTextMilli(m_recordTime);
      m_timesContainer.gameObject.SetActive(GameModeBase.GameModeSelected != GameModesEnum.Tutorial);
      m_lapContainer.gameObject.SetActive(TrackBehaviour.instance.IsCircuit);
      if (TrackBehaviour.instance.IsCircuit) {
         // Picks the singular or plural localization key from the total lap count; for example, 1
         // lap uses "General_Lap_Singular".
         lapLabel.text = Localization.Get("General_Lap_" + (GameModeBase.Instance.LapsTotal > 1 ? "Plural" : "Singular"));
      }
   }

   private void OnDisable() {
      DeactivateStartCounter();
   }

   public void OnStopTestClicked() {
      if (!m_uiWindow.IsInteractable)
      {
         return;
      }

      EventSystem.current.SetSelectedGameObject(null);

      // Testing mode hands control back to its controller; any other mode loads scene build index
      // 2 directly.
      if (GameModeBase.GameModeSelected == GameModesEnum.Testing) {
         (GameModeBase.Instance as TestingController).StopTesting();
      }
      else {
         SceneManager.LoadScene(2);
      }
   }

   void Update() {
      if (m_kartTarget != null) {
         UpdateCarInfo();
      }
   }

   private void LateUpdate() {
      ShowKartsPositions();
   }

   void UpdateCarInfo() {

      // Skips the frame when there is no recorder to read times from.
      if (m_kartTarget.kartPhysics == null || m_kartTarget.kartPhysics.m_recorder == null) { return; }

      float currentLapTime = m_kartTarget.kartPhysics.m_recorder.GetCurrentLapTimeInSeconds();
      currentText.text = TimeToStringSeconds(currentLapTime);

      float lastLapTime = m_kartTarget.kartPhysics.m_recorder.GetLastLapTimeInSeconds();

      // A last lap of zero or less means none has finished yet, so the placeholder shows.
      if (lastLapTime > 0) {
         lastText.text = TimeToStringSeconds(lastLapTime);
      }
      else {
         lastText.text = ResetTimeString();
      }

      m_turboFill.fillAmount = m_kartTarget.kartPhysics.m_statsFuelFactor;

      // With no lap total the counter is hidden. Otherwise the lap is clamped into 1..total, so on
      // a 3-lap race lap 0 shows "1/3" and lap 4 shows "3/3".
      if(GameModeBase.Instance.LapsTotal == 0)
      {
         lapText.gameObject.SetActive(false);
      }
      else {
         lapText.gameObject.SetActive(true);
         int lapShow = Mathf.Clamp(m_kartTarget.entity.lap, 1, (GameModeBase.Instance.LapsTotal));
         lapText.text = string.Format("{0}/{1}", lapShow, GameModeBase.Instance.LapsTotal);
      }

      // The place shows only outside the tutorial and once the kart's place is above 0. The key is
      // chosen by place (place 2 uses "General_Pos_Second"), and the place number is passed as {0}
      // to the format.
      positionText.enabled = (GameModeBase.GameModeSelected != GameModesEnum.Tutorial) && m_kartTarget.entity.place > 0;
      string pos = Localization.Get("General_Pos_" + (m_kartTarget.entity.place == 1 ? "First" : m_kartTarget.entity.place == 2 ? "Second" : m_kartTarget.entity.place == 3 ? "Third" : "Other"));
      positionText.text = string.Format(pos,m_kartTarget.entity.place);

      m_bestText.SetTextSec(m_kartTarget.kartPhysics.m_recorder.GetTotalTime());

      UpdateProgressBar();
      // UpdateTrackSign reads positionText.enabled set above, so the sign is hidden whenever the
      // place is hidden.
      UpdateTrackSign();

   }

   void ShowKartsPositions() {
   }

   void CreateKartsPlaceLabels(List<KartBehaviourGhost> ghosts, Camera camera) {
   }

   void InitProgressBar() {
      foreach(Transform child in progressBarTagContainer){
         Destroy(child.gameObject);
      }

      karts = TrackBehaviour.instance.karts.GetComponentsInChildren<KartBehaviour>();
      playerTags = new RacePlayerTag[karts.Length];

      for (int i = 0; i < karts.Length; i++) {
         playerTags[i] = Instantiate(PlayerTagPrefab, progressBarTagContainer).GetComponent<RacePlayerTag>();

         // Player tags use the profile info, ghost tags use the player info of the ghost record
         // with a matching id, and AI tags use the kart's cockpit name. A ghost with no matching
         // record keeps its prefab state.
         switch (karts[i].behaviourType)
         {
            case KartBehaviourType.Player:
               playerTags[i].SetupRacePlayerTag(PlayerProfile.gameData.info);
               break;
            case KartBehaviourType.Ghost:
               foreach (var g in TrackBehaviour.instance.entity.ghosts.ghostRecords)
               {
                  if (g.id == (karts[i] as KartBehaviourGhost).record.GetGhostId())
                  {
                     playerTags[i].SetupRacePlayerTag(g.playerInfo);
                  }
               }
               break;
            case KartBehaviourType.AI:
               playerTags[i].SetupStoryTag(false, karts[i].entity.build.cockpit.kartName.ToString(), true);
               break;

         }
      }

      // Resets the fill and shows only the start cap until the player's tag moves.
      progressBarFill.width = 0;
      progressBarStart.GetComponent<UISprite>().alpha = 1;
      progressBarEnd.GetComponent<UISprite>().alpha = 0;
   }

   void UpdateProgressBar() {
      if (karts == null || playerTags == null) {
         InitProgressBar();
      }

      // Runs after initialisation, so karts and playerTags have matching lengths.
      for (int i = 0; i < karts.Length; i++) {
         UpdateTagPosition(playerTags[i], karts[i].entity.place, karts[i].GetTotalTrackProgress());
      }
   }

   void UpdateTrackSign() {
      trackSign.enabled = false;
      // Looks one segment ahead; the sign belongs to the first part following that segment's track
      // part, and it stays hidden when either is missing.
      var nextSign = m_kartTarget.trackable.m_currWaypointSegment.next;
      if (nextSign.trackPart == null || positionText.enabled == false)
         return;

      var nextPart = nextSign.trackPart.nexts[0];

      if (nextPart == null || nextPart.Entity.sign == null)
         return;

      trackSign.enabled = true;

      if (lastTrackSignId == nextPart.Entity.id)
         return;

      lastTrackSignId = nextPart.Entity.id;

      trackSign.mainTexture = nextPart.Entity.sign;

      // Ids above 0 draw the sign as is; any other id mirrors it horizontally.
      trackSign.flip = lastTrackSignId > 0 ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
   }

   void UpdateTagPosition(RacePlayerTag tag, int pos, float amount) {

      Vector3 GAP = Vector3.right * 0;
      // Places the tag between the start and end markers by the clamped progress, keeping its own
      // height; progress 0.5 puts it halfway.
      Vector3 tagPosition = Vector3.Lerp(progressBarStart.position + GAP, progressBarEnd.position - GAP, Mathf.Clamp01(amount));
      tagPosition.y = tag.transform.position.y;
      tag.transform.position = tagPosition;

      if (tag.m_isPlayer) {
         // Only the player's tag drives the fill, which is its fraction of the bar times
         // progressBarMaxWidth (0.25 of 400 gives 100). The integer cast makes the end marker's
         // alpha 1 only when the fraction reaches 1.
         float width = (tagPosition.x - progressBarStart.position.x) / (progressBarEnd.position.x - progressBarStart.position.x);
         progressBarFill.width = (int)(progressBarMaxWidth * width);
         progressBarEnd.GetComponent<UISprite>().alpha = (int)width;
      }

      // Depth drops by 10 per place: 90 for first, 70 for third.
      tag.SetTagDepth(100 - pos * 10);
   }

   /// <summary>
   /// Formats as minutes:seconds.hundredths using the TimeSpan minutes component, so 75.456 s gives
   /// "01:15.45". Infinity gives the placeholder.
   /// </summary>
   internal static string TimeToStringSeconds(float seconds) {
      if (float.IsInfinity(seconds)) {
         return ResetTimeString();
      }
      TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
      return String.Format("{0:00}:{1:00}.{2:00}", timeSpan.Minutes, timeSpan.Seconds, (timeSpan.Milliseconds / 10));
   }

   /// <summary>
   /// Same format from milliseconds, so 75456 gives "01:15.45".
   /// </summary>
   internal static string TimeToStringMilli(float milliseconds) {
      if (float.IsInfinity(milliseconds)) {
         return ResetTimeString();
      }
      TimeSpan timeSpan = TimeSpan.FromMilliseconds(milliseconds);
      return String.Format("{0:00}:{1:00}.{2:00}", timeSpan.Minutes, timeSpan.Seconds, (timeSpan.Milliseconds / 10));
   }

   private static string ResetTimeString() {
      return "--:--:--";
   }

   /// <summary>
   /// Passed to SetTextMilli for the record label each time the HUD is enabled.
   /// </summary>
   public static int m_recordTime;

   internal void SetCountToStart(int time) {
      // Each call restarts all three countdown tweens from the beginning.
      CountInAlphaAnim.enabled = true;
      CountInAlphaAnim.ResetToBeginning();
      CountInAlphaAnim.PlayForward();
      CountInScaleAnim.enabled = true;
      CountInScaleAnim.ResetToBeginning();
      CountInScaleAnim.PlayForward();
      CountInScaleAnim2.enabled = true;
      CountInScaleAnim2.ResetToBeginning();
      CountInScaleAnim2.PlayForward();
      // Step 0 plays the go sound and hides the counter one second later. Other steps below 3,
      // such as 1 and 2, play the count sound, and higher ones are silent.
      if (time == 0) {
         Invoke(DeactivateStartCounter, 1f);
         ManagerSounds.Play("Start go", 0f, 1f, 0f, 1f, -1, string.Empty, null, null, null, 0f);

      } else {
         startCounter.enabled = true;
         if (time < 3)
            ManagerSounds.Play("Start count", 0f, 1f, 0f, 1f, -1, string.Empty, null, null, null, 0f);
      }
      startCounter.enabled = true;
      startCounter.text = GetStartCounterText(time);
   }

   private string GetStartCounterText(int time) {
      // Values 2, 1 and 0 map to the Ready, Set and Go keys; any other value, such as 3, shows
      // empty text.
      switch (time) {
         case 2:
            return Localization.Get("Grid_Ready");
         case 1:
            return Localization.Get("Grid_Set");
         case 0:
            return Localization.Get("Grid_Go");
      }
      return string.Empty;
   }

   /// <summary>
   /// Called one second after "Go" and on disable; hides the label and stops the tweens without
   /// resetting them.
   /// </summary>
   private void DeactivateStartCounter() {
      startCounter.enabled = false;
      CountInScaleAnim.enabled = false;
      CountInScaleAnim2.enabled = false;
      CountInAlphaAnim.enabled = false;
   }
}

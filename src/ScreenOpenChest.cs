/*
 * Runs the chest-opening sequence as a state machine driven each frame by Update. SetupOpenChest
 * loads the chest prefab for the chest's type, copies the reward lists and enters EnterChest;
 * UpdateOpenChestState then polls the chest animator to move through TapToOpen, ChestAnim,
 * ShowItem and ScrollSnap. Each reward is built under m_itemAnimTrans, grown into place and
 * reparented into m_gridItems, and ScrollSnap slides the grid before the next reward; tickets come
 * after all items. Taps reach OnPressContinue through the blocker widget: they open the chest,
 * skip the animations straight to the full grid, and in TapToContinue pick the screen to return
 * to.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenOpenChest : ScreenMain
{
    /// <summary>
    /// Assigned in InitScreen; other screens reach this one through it.
    /// </summary>
    public static ScreenOpenChest instance { get; private set; }

    /// <summary>
    /// Internal so other code can read it. ScreenDisable sets it back to Null, and in Null neither
    /// the entry switch nor the per-frame switch does anything.
    /// </summary>
    internal OpenChestState m_state = OpenChestState.Null;

    [Header("Elements:", order = 1)]
    public UILabel m_tapLabel;
    public UIChest m_chest;
    public GameObject m_chestContainer;

    //New Item Anim
    [Header("New Item Anim:", order = 1)]
    public Transform m_itemAnimTrans;
    /// <summary>
    /// Progress of the grow animation in ShowItem, from 0 to 1; reset to 0 each time ShowItem is
    /// entered.
    /// </summary>
    private float m_itemAnimAmount = 0f;
    public Vector3 m_itemStartPos = Vector3.zero;
    public Vector3 m_itemTargetPos = Vector3.zero;
    /// <summary>
    /// Starts at zero, so each reward grows out of nothing toward m_itemTargetScale.
    /// </summary>
    private Vector2 m_itemStartScale = Vector3.zero;
    public Vector2 m_itemTargetScale = Vector3.one * 1.3f;

    //Scrolling
    public UIScrollView m_scrollItems;
    public UIGrid m_gridItems;
    public UIDragScrollView m_scrollDrag;

    /// <summary>
    /// Number of tickets won; shown as its own card once every item has been revealed.
    /// </summary>
    private int m_totalTickets = 0;
    /// <summary>
    /// True while the card being revealed is the ticket card. It is set at setup only when there
    /// are tickets and no items, otherwise in ShowItem after the last item.
    /// </summary>
    private bool m_showTickets = false;
    private bool m_askForEquip = false;

    /// <summary>
    /// Queue of items still to reveal; AddItemToGrid removes its head after each reveal, and
    /// SetupItemAnim always reads index 0.
    /// </summary>
    private List<NewItemData> m_newItemsList = new List<NewItemData>();
    /// <summary>
    /// Full copy kept so AddAllItemsToGrid can rebuild the whole grid when the player skips.
    /// </summary>
    private List<NewItemData> m_allNewItemsList = new List<NewItemData>();

    /// <summary>
    /// Read only in TapToContinue: a non-empty id, together with m_newCarStats, sends the player to
    /// the car reward screen.
    /// </summary>
    private string m_newCarId = string.Empty;

    private KartStatsPlayer m_newCarStats;

    private void Awake()
    {
        // Taps anywhere on the blocker widget are routed to OnPressContinue, which advances the
        // state machine.
        m_blockerWidget.onButtonClick += OnPressContinue;            // set unblocker of screen transitions
    }

    public override void InitScreen()
    {
        instance = this;
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();

        ScreenBackground.instance.HideBackground();
        // Leaving the screen stops all state work until SetupOpenChest starts a new sequence.
        m_state = OpenChestState.Null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);
    }

    Chest m_chestInfo;

    public void SetupOpenChest(Chest chest, int newTickets, List<NewItemData> newItems, string newCarId, bool askForEquip, KartStatsPlayer newCarStats = null)
    {
        m_newCarId = newCarId;
        m_askForEquip = askForEquip;
        m_newCarStats = newCarStats;

        // A missing chest becomes a default of type T1 with theme "*", so the prefab path and the
        // sound names built from the type still resolve.
        if (chest == null)
        {
            chest = new Chest();
            chest.readyOn = 0;
            chest.theme = "*";
            chest.type = "T1";
        }
        
        m_chestInfo = chest;
        // Set to -1 so the first loop of the Ready animation (index 0) differs from it and plays
        // the shake sound.
        m_readyCycleCount = -1;

        if (newItems == null)
        {
            newItems = new List<NewItemData>();
        }

        // Nothing to reveal: the screen jumps straight to TapToContinue without building a chest
        // or calling NextScreen.
        if (newItems.Count == 0 && newTickets <= 0)
        {
            Debug.LogError("ERROR NEW ITEM CHEST: COLOR AND PART ARE NULL!");

            EnterOpenChestState(OpenChestState.TapToContinue);
            return;
        }

        if (ManagerTutorial.instance.CheckTutorialStep(TutorialSteps.ChestsOpen, true))
        {
            ManagerTutorial.instance.HideHighlight(true);
        }

        // Rewards from a previous opening are removed and the scroll view is reset to the origin
        // before new cards are added.
        foreach (Transform child in m_gridItems.transform)
        {
            Destroy(child.gameObject);
        }
        m_scrollItems.transform.localPosition = Vector3.zero;
        m_scrollItems.GetComponent<UIPanel>().clipOffset = Vector2.zero;
        SpringPanel.Begin(m_scrollItems.gameObject, Vector3.zero, 8f);

        m_totalTickets = newTickets;
        // Both lists are copies, so the RemoveAt and Clear calls later in this class do not touch
        // the caller's list.
        m_newItemsList = new List<NewItemData>(newItems);
        m_allNewItemsList = new List<NewItemData>(newItems);
        // A tickets-only chest reveals the ticket card first; with items, the tickets are flagged
        // later in ShowItem after the last item.
        m_showTickets = (newTickets > 0 && (newItems == null || newItems.Count == 0));

        NGUITools.SetActive(m_itemAnimTrans.gameObject, false);
        NGUITools.SetActive(m_chestContainer.gameObject, true);

        //Instantiate Chest & Clear existing children if any (debug toggle)
        m_chestContainer.transform.localPosition = new Vector3(m_chestContainer.transform.localPosition.x, 3236.0f, m_chestContainer.transform.localPosition.z);
        // The container was just raised to a high y position; EnterChest moves it to its resting y
        // once the Enter animation starts. Old chest children are destroyed so only the new chest
        // remains.
        foreach (Transform child in m_chestContainer.transform)
        {
            Destroy(child.gameObject);
        }

        string type = chest != null ? chest.type : "T1";
        string theme = chest != null ? chest.theme : string.Empty;

        // The prefab path comes from the chest type, for example "Chests/T1/Chest".
        GameObject objPrefab = Resources.Load("Chests/" + type + "/Chest") as GameObject;
        g_Misc.SetLayer(objPrefab.transform, LayerManager.UI);
        m_chest = NGUITools.AddChild(m_chestContainer, objPrefab).GetComponent<UIChest>();
        m_chest.transform.localPosition = Vector3.zero;
        m_chest.ChangeTheme(theme);
        m_chest.ResetAnim();

        // Entering EnterChest starts the chest animation before NextScreen brings this screen up.
        EnterOpenChestState(OpenChestState.EnterChest);

        ScreenManager.NextScreen(typeof(ScreenOpenChest));
    }

    private void Update()
    {
        UpdateOpenChestState();
    }

    /// <summary>
    /// Runs the one-time actions on entering a state; UpdateOpenChestState holds the per-frame
    /// polling for the same states.
    /// </summary>
    private void EnterOpenChestState(OpenChestState newState)
    {
        m_state = newState;

        switch (m_state)
        {
            case OpenChestState.EnterChest:
                NGUITools.SetActive(m_tapLabel.gameObject, false);

                // Sound names are built from the chest type, for example "Chest T1 land" and
                // "Chest T1 shake".
                ManagerSounds.Play("Chest " + m_chestInfo.type + " land", 0.4f);
                ManagerSounds.Play("Chest " + m_chestInfo.type + " shake", 1.5f);

                m_chest.Enter();
                break;

            case OpenChestState.TapToOpen:
                m_tapLabel.text = Localization.Get("Chests_TapToOpen");
                NGUITools.SetActive(m_tapLabel.gameObject, true);
                // Dragging stays off during the reveal; TapToContinue turns it back on only when
                // the grid holds more than one card.
                m_scrollDrag.enabled = false;
                break;

            case OpenChestState.ChestAnim:
                ManagerSounds.Play("Button appear");
                ManagerSounds.Play("Chest " + m_chestInfo.type + " open", 1.25f, 1f, 0, 1);

                NGUITools.SetActive(m_tapLabel.gameObject, false);
                m_chest.Open();
                break;

            case OpenChestState.ShowItem:
                // SetupItemAnim reads m_showTickets to build either the next item card or the
                // ticket card; the card is then reset to its start position and zero scale so
                // ShowItem can grow it.
                SetupItemAnim(m_showTickets);
                m_itemAnimAmount = 0.0f;
                m_itemAnimTrans.localPosition = m_itemStartPos;
                m_itemAnimTrans.localScale = m_itemStartScale;
                NGUITools.SetActive(m_tapLabel.gameObject, false);
                NGUITools.SetActive(m_itemAnimTrans.gameObject, true);
                m_chest.ShowItem();
                break;

            case OpenChestState.ScrollSnap:
                // Slides the grid left by one scaled cell per card already placed. With 2 cards,
                // cellWidth 200 and target scale x 1.3, the target is 2 × -260 = -520.
                SpringPanel.Begin(m_scrollItems.gameObject, new Vector3(m_gridItems.transform.childCount * (-m_gridItems.cellWidth * m_itemTargetScale.x), 0, 0), 16, () =>
                {
                    // The spring can finish after a tap has already moved to TapToContinue; the
                    // check stops that late callback from restarting the reveal.
                    if (m_state == OpenChestState.ScrollSnap)
                    {
                        EnterOpenChestState(OpenChestState.ShowItem);
                    }
                });
                break;

            case OpenChestState.TapToContinue:
                ManagerSounds.Play("Chest " + m_chestInfo.type + " open", 1.25f, 1f, 0, 0.75f);
                m_chest.LeaveScreen();
                m_tapLabel.text = Localization.Get("General_TapToContinue");
                NGUITools.SetActive(m_tapLabel.gameObject, true);

                // Centers the finished grid on the cards. With 3 cards, cellWidth 200 and scale x
                // 1.3: 0.5 × 2 × -260 = -260.
                float centerTo = 0.5f * Mathf.Max(0, m_gridItems.transform.childCount - 1) * -m_gridItems.cellWidth * m_itemTargetScale.x;
                SpringPanel.Begin(m_scrollItems.gameObject, new Vector3(centerTo, 0, 0), 16, () =>
                {
                    // Only a grid of several cards becomes scrollable; their block colliders are
                    // turned off so drags reach the scroll view.
                    if (m_gridItems.transform.childCount > 1)
                    {
                        foreach (Transform child in m_gridItems.transform)
                        {
                            child.GetComponent<ItemChestGridElement>().m_blockCollider.enabled = false;
                        }

                        m_scrollDrag.enabled = true;
                    }
                });
                break;

            default:
                break;
        }
    }

    private int m_readyCycleCount = -1;

    /// <summary>
    /// Polls each frame for the condition that ends the current state and calls EnterOpenChestState
    /// to move on.
    /// </summary>
    private void UpdateOpenChestState()
    {
        float delta = Time.deltaTime;
        switch (m_state)
        {
            case OpenChestState.EnterChest:
                AnimatorStateInfo eInfo = m_chest.GetCurAnimInfo();
                // Moving the container as soon as the Enter animation passes 1% hides the raised
                // start position. At 100%, ReadyToOpen switches the chest to its Ready animation,
                // and once one full Ready loop has played the player is asked to tap.
                if (eInfo.IsName("Enter"))
                {
                    if (eInfo.normalizedTime > 0.01f)
                    {
                        m_chestContainer.transform.localPosition = new Vector3(m_chestContainer.transform.localPosition.x, 236.0f, m_chestContainer.transform.localPosition.z);
                    }

                    if (eInfo.normalizedTime >= 1.0f)
                    {
                        m_chest.ReadyToOpen();
                    }
                }
                else if (eInfo.IsName("Ready") && eInfo.normalizedTime >= 1.0f)
                {
                    EnterOpenChestState(OpenChestState.TapToOpen);
                }
                break;

            case OpenChestState.TapToOpen:
                AnimatorStateInfo toInfo = m_chest.GetCurAnimInfo();
                if (toInfo.IsName("Ready"))
                {
                    // In a looping state normalizedTime counts loops, so its floor changes once
                    // per loop. For example, 2.3 gives loop 2, and the shake sound plays once each
                    // time that number changes.
                    if (Mathf.FloorToInt(toInfo.normalizedTime) != m_readyCycleCount)
                    {
                        m_readyCycleCount = Mathf.FloorToInt(toInfo.normalizedTime);
                        ManagerSounds.Play("Chest " + m_chestInfo.type + " shake");
                    }
                }
                break;

            case OpenChestState.ChestAnim:
                AnimatorStateInfo caInfo = m_chest.GetCurAnimInfo();
                // The reward starts appearing at 70% of the Open animation, before the lid
                // animation has finished.
                if (caInfo.IsName("Open") && caInfo.normalizedTime >= 0.70f)
                {
                    EnterOpenChestState(OpenChestState.ShowItem);
                }
                break;

            case OpenChestState.ShowItem:
                m_itemAnimTrans.localPosition = Vector3.Lerp(m_itemStartPos, m_itemTargetPos, m_itemAnimAmount);
                m_itemAnimTrans.localScale = Vector3.Lerp(m_itemStartScale, m_itemTargetScale, m_itemAnimAmount);
                // Advances 6 units per second, so the grow takes about 1/6 s; at 60 fps that is
                // about 0.1 per frame, or roughly 10 frames.
                m_itemAnimAmount += Time.deltaTime * 6;
                if (m_itemAnimAmount >= 1.0f)
                {
                    // The card just grown is moved into the grid before choosing what comes next.
                    // Items still queued lead to another snap, then the ticket card if there are
                    // tickets not yet shown, and finally TapToContinue. For example, 2 items and
                    // 50 tickets give item, snap, item, snap, tickets, continue.
                    AddItemToGrid();

                    if (m_newItemsList.Count > 0)
                    {
                        EnterOpenChestState(OpenChestState.ScrollSnap);
                    }
                    else
                    {
                        if (m_totalTickets > 0 && !m_showTickets)
                        {
                            m_showTickets = true;
                            EnterOpenChestState(OpenChestState.ScrollSnap);
                        }
                        else
                        {
                            EnterOpenChestState(OpenChestState.TapToContinue);
                        }
                    }
                }
                break;

            case OpenChestState.TapToContinue:
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Builds one card under m_itemAnimTrans for either the head of the item queue or the ticket
    /// total, then plays an unlock sound chosen by rarity.
    /// </summary>
    private void SetupItemAnim(bool showTickets)
    {
        //Clear existing children if any (debug toggle)
        foreach (Transform child in m_itemAnimTrans.transform)
        {
            Destroy(child.gameObject);
        }

        ItemChestGridElement itemChestGridElement = NGUITools.AddChild(m_itemAnimTrans.gameObject, PrefabManager.PrefabEntity.itemChestGridElement).GetComponent<ItemChestGridElement>();
        itemChestGridElement.transform.name = "newItem";
        itemChestGridElement.transform.localPosition = Vector3.zero;

        if (!showTickets)
        {
            itemChestGridElement.SetupItemChest(m_newItemsList[0].ItemType, m_newItemsList[0].NewPart, m_newItemsList[0].NewColor);
        }
        else
        {
            itemChestGridElement.SetupItemChest(m_totalTickets);
        }

        if (showTickets)
        {
            ManagerSounds.Play("Part unlock tickets");
        }
        else
        {
            // Rarity defaults to "Normal" when the color or part data is missing, giving the sound
            // "Part unlock normal".
            string rarity = "Normal";
            if (itemChestGridElement.m_itemType == "Color")
            {
                if (itemChestGridElement.m_itemElement.m_kartColor != null)
                {
                    rarity = itemChestGridElement.m_itemElement.m_kartColor.rarity; 
                }
            }
            else
            {
                if (itemChestGridElement.m_itemElement.m_kartPart != null)
                {
                    rarity = itemChestGridElement.m_itemElement.m_kartPart.rarity;

                    // Analytics are logged only for parts, with the chest type converted to its
                    // analytics name; colors are not logged.
                    ManagerAnalytics.LogPieceReceived(rarity, PieceSourceType.TimedChest, ManagerAnalytics.ChestTypeNameConverter(m_chestInfo.type), itemChestGridElement.m_itemElement.m_kartPart.car);
                }
            }

            ManagerSounds.Play("Part unlock " + rarity.ToLower());
        }
    }

    /// <summary>
    /// Moves the single card under m_itemAnimTrans into the grid, places it one cell further left
    /// for each card already there, and dequeues the item it came from.
    /// </summary>
    private void AddItemToGrid()
    {
        NGUITools.SetActive(m_itemAnimTrans.gameObject, false);

        ItemChestGridElement itemChestGridElement = m_itemAnimTrans.GetChild(0).GetComponent<ItemChestGridElement>();
        itemChestGridElement.transform.parent = m_gridItems.transform;
        // The name is prefixed with the new child count, for example "01_newItem" for the first
        // card.
        itemChestGridElement.transform.name = m_gridItems.transform.childCount.ToString("D2") + "_newItem";
        itemChestGridElement.transform.localPosition = new Vector3(((m_gridItems.transform.childCount - 1) * (-m_gridItems.cellWidth)), 0, 0);
        itemChestGridElement.transform.localScale = Vector3.one;
        itemChestGridElement.m_blockCollider.enabled = true;

        // The ticket card reaches this point with the queue already empty, so the count check
        // stops RemoveAt from throwing.
        if (m_newItemsList.Count > 0)
        {
            m_newItemsList.RemoveAt(0);
        }

        m_gridItems.Reposition();
    }

    /// <summary>
    /// Skip path: destroys the cards placed so far and creates one card per item in
    /// m_allNewItemsList. It then empties both lists so ShowItem has nothing left to reveal, and
    /// hides the chest.
    /// </summary>
    private void AddAllItemsToGrid()
    {
        NGUITools.SetActive(m_itemAnimTrans.gameObject, false);

        // clean our previous party
        foreach (Transform child in m_gridItems.transform)
        {
            Destroy(child.gameObject);
        }
        
        for (int i = 0; i < m_allNewItemsList.Count; ++i)
        {
            ItemChestGridElement itemChestGridElement = NGUITools.AddChild(m_gridItems.gameObject, PrefabManager.PrefabEntity.itemChestGridElement).GetComponent<ItemChestGridElement>();
            itemChestGridElement.transform.name = i.ToString("D2") + "_newItem";
            itemChestGridElement.transform.localScale = Vector3.one;
            itemChestGridElement.m_blockCollider.enabled = true;
            itemChestGridElement.SetupItemChest(m_allNewItemsList[i].ItemType, m_allNewItemsList[i].NewPart, m_allNewItemsList[i].NewColor);
        }

        m_newItemsList.Clear();
        m_allNewItemsList.Clear();

        m_gridItems.Reposition();
        NGUITools.SetActive(m_chestContainer.gameObject, false);
    }

    /// <summary>
    /// Handles every tap, but only while the window is interactable, so taps during screen
    /// transitions are ignored.
    /// </summary>
    public void OnPressContinue()
    {
        if (!m_uiWindow.IsInteractable) return;

        switch (m_state)
        {
            case OpenChestState.TapToOpen:
                EnterOpenChestState(OpenChestState.ChestAnim);
                break;

            case OpenChestState.ChestAnim:
            // Any tap during the animations skips to the full grid and the final state.
            case OpenChestState.ShowItem:
            case OpenChestState.ScrollSnap:
                AddAllItemsToGrid();
                EnterOpenChestState(OpenChestState.TapToContinue);
                break;

            case OpenChestState.TapToContinue:
                {
                    // Until the GarageEquip tutorial step is done, continuing always returns home,
                    // before any of the checks below.
                    if (!ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.GarageEquip))
                    {
                        ScreenGameModeBar.instance.BackToHome();

                        return;
                    }

                    // resets My Chests cached state when showing rewards (it's a new instance returning from a Chest opening)
                    if (ScreenMyChests.instance.m_state == MyChestsState.TapToContinue && PlayerProfile.gameData.slots.GetTotalSlotChests() == 0)
                    {
                        ScreenMyChests.instance.m_state = MyChestsState.Null;
                    }

                    // A car reward takes priority over the fallback screens below.
                    if (m_newCarStats != null)
                    {
                        if (m_newCarId.Length > 0 || m_askForEquip) // It's New! or PleaseEquip!
                        {
                            ScreenCarReward.instance.SetupCarReward(m_askForEquip, m_newCarStats);
                            ScreenMyChests.instance.m_state = MyChestsState.Null;
                            // We need to set the chest state to Null to avoid it setting up twice login
                            return;
                        }
                    }
                   
                    // Fallback navigate to either Garage or MyChests
                    if (ScreenManager.ContainsScreenInStack(typeof(ScreenGarage)))
                    {
                        // pops stack back to the Garage and waits there
                        ScreenManager.NextScreen(typeof(ScreenGarage));
                    }
                    else if (ScreenManager.ContainsScreenInStack(typeof(ScreenLeagueRewards)))
                    {
                        // Reward screens get their fallback setup call, and this screen is removed
                        // from the stack instead of navigating forward.
                        ScreenLeagueRewards.instance.SetupLeagueRewardsFallback();
                        ScreenManager.RemoveScreen(typeof(ScreenOpenChest));
                    }
                    else if (ScreenManager.ContainsScreenInStack(typeof(ScreenSeasonRewards)))
                    {
                        ScreenSeasonRewards.instance.SetupSeasonRewardsFallback();
                        ScreenManager.RemoveScreen(typeof(ScreenOpenChest));
                    }
                    else if (ScreenManager.ContainsScreenInStack(typeof(ScreenMyChests)))
                    {
                        // pops stack back to My Chests screen and waits there 
                        ScreenManager.NextScreen(typeof(ScreenMyChests));
                    }
                    else
                    {
                        // When BackToHome returns false, the game mode bar is set up instead.
                        if (!ScreenGameModeBar.instance.BackToHome())
                        {
                            ScreenGameModeBar.instance.SetupGameModeBar();
                        }
                    }
                }
                break;

            default:
                break;
        }
    }
}

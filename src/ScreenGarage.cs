/*
 * Lets the player pick a garage car, preview part and color changes on a 3D kart model, commit
 * them to the profile, and slide between the main view and a cauldron view. Selection callbacks
 * edit a working copy, m_settableCarStats, while the profile car stays untouched until
 * ApplyChanges writes it back; ResetCar rebuilds the copy from the profile. Callbacks raise flags
 * that LateUpdate consumes, and LateUpdate also fades and slides the containers toward m_tgtState.
 * SaveChanges sends the profile garage to the server when the screen is disabled or the cauldron
 * opens.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenGarage : ScreenMain
{
    /// <summary>
    /// Assigned in InitScreen.
    /// </summary>
    internal static ScreenGarage instance { get; private set; }

    public enum GarageState: int { Main = 0, Cauldron = 1 }
    /// <summary>
    /// m_state is the view actually reached and m_tgtState the requested one; they differ only
    /// while the snap container is sliding.
    /// </summary>
    private GarageState m_state = GarageState.Main;
    private GarageState m_tgtState = GarageState.Main;

    [Header("Elements:", order = 2)]
    public ScreenCauldron m_screenCauldron;
    public UIGrid m_snapContainer;
    public UIWidget m_cauldronContainer;
    public UIWidget m_mainContainer;
    public Transform m_cauldronButton;
    public Transform m_garageButton;
    public CarTableStats m_carStats;
    public ButtonBase m_exitButton;

    [Header("Equipped Item:", order = 1)]
    public Transform m_saveButtons;
    public ButtonBase m_saveButton;
    public ItemGridElement m_equipedItem;
    public UILabel m_equipedLabel;
    public UILabel m_equipedItemName;
    public UILabel m_swapItemCarName;

    [Header("Car Model:", order = 1)]
    public Transform m_carContainer;
    public ArcBall m_carArcBall;
    /// <summary>
    /// Set in OnPressButtonOpenCauldron and approached each LateUpdate during the slide.
    /// </summary>
    private Vector3 m_tgtSnapPos = Vector3.zero;

    [Header("Items Grid:", order = 1)]
    public UIPanel m_iconPanelTarget;
    public ItemsStashGrid m_itemsGrid;

    [Header("Garage Name:", order = 1)]
    public UILabel m_garageNameLabel;
    public PageMarker m_garageMarker;
    public UIButton m_nextGarageButton;
    public UIButton m_prevGarageButton;

    /// <summary>
    /// Index into garage.cars of the car on display.
    /// </summary>
    private int m_curCarIndex;
    private KartBuild m_currentCarBuild;
    /// <summary>
    /// Working copy that selections edit; it reaches the profile only through ApplyChanges.
    /// </summary>
    private KartStatsPlayer m_settableCarStats;
    /// <summary>
    /// Deferred requests, handled and cleared in the next LateUpdate.
    /// </summary>
    private bool m_updateKartAnim = false;
    private bool m_updateCarGarage = false;
    /// <summary>
    /// True while the profile garage still has to be sent to the server.
    /// </summary>
    private bool m_saveChangesServer;
    /// <summary>
    /// True while the last selection differs from the profile car; drives the save buttons and
    /// their label.
    /// </summary>
    private bool m_applyChangesLocal;

    /// <summary>
    /// Scale, Y rotation and arc-ball offset applied by SetupModel after each build.
    /// </summary>
    private float m_carSize = 300f;
    private float m_carRotY = 150f;
    private Vector3 m_carPosition = new Vector3(70f, -64f, -550f);

    /// <summary>
    /// Keeps the first model build from happening before the first fade-in has finished.
    /// </summary>
    private bool m_firstStart = true;
    /// <summary>
    /// Set when the selected item is equipped on another car, so ApplyChanges can give that car the
    /// displaced item.
    /// </summary>
    private SwapItemCar m_targetSwapItemCar = null;
    private bool m_isInTutorial;

    public override void InitScreen()
    {
        instance = this;
        m_uiWindow.m_onFadeFinished = new OnFadeFinished(this.OnFadeFinish);
        // Painting uses id 99, which ChangeCategory checks to load colors instead of casting it to
        // a KartPartType.
        List<TabFilter> tabs = new List<TabFilter>()
        {
            new TabFilter(Localization.Get("KartPartCategory_Rear", true), (int)KartPartType.Rear, OnSelectCategoryCallback),
            new TabFilter(Localization.Get("KartPartCategory_Front", true), (int)KartPartType.Front, OnSelectCategoryCallback),
            new TabFilter(Localization.Get("KartPartCategory_Cockpit", true), (int)KartPartType.Cockpit, OnSelectCategoryCallback),
            new TabFilter(Localization.Get("KartPartCategory_Spoiler", true), (int)KartPartType.Spoiler, OnSelectCategoryCallback),
            new TabFilter(Localization.Get("KartPartCategory_RearWheel", true), (int)KartPartType.RearWheel, OnSelectCategoryCallback),
            new TabFilter(Localization.Get("KartPartCategory_FrontWheel", true), (int)KartPartType.FrontWheel, OnSelectCategoryCallback),
            new TabFilter(Localization.Get("KartPartCategory_Painting", true), 99, OnSelectCategoryCallback),
        };

        m_itemsGrid.m_tabSystem.SetupTabSystem(tabs);
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();

        SetupGarage();
    }

    /// <summary>
    /// Builds the model only after the first fade-in; later enables build it through SetupGarage's
    /// UpdateCarGarage(true).
    /// </summary>
    public void OnFadeFinish(bool fadeIn)
    {
        if(fadeIn && m_firstStart)
        {
            m_firstStart = false;
            this.ChangeCar(PlayerProfile.gameData.garage.cars[m_curCarIndex]);
        }
    }

    public void SetupGarage()
    {
        m_state = GarageState.Main;
        m_tgtState = m_state;

        m_snapContainer.transform.localPosition = Vector3.zero;
        m_snapContainer.Reposition();
        NGUITools.SetActive(m_mainContainer.gameObject, true);
        NGUITools.SetActive(m_cauldronContainer.gameObject, false);
        NGUITools.SetActive(m_cauldronButton.gameObject, true);
        NGUITools.SetActive(m_garageButton.gameObject, false);

        m_saveChangesServer = false;
        m_applyChangesLocal = false;
        this.m_targetSwapItemCar = null;
        m_swapItemCarName.gameObject.SetActive(false);

        m_carArcBall.ResetRotation();

        m_itemsGrid.UpdateItemsTabsCount();

        // On the first enable m_firstStart is still true, so the model is not built here and
        // OnFadeFinish builds it.
        this.UpdateCarGarage(!m_firstStart);

        // The step is marked checked at once, but m_isInTutorial stays true for this visit and
        // drives the highlights in the callbacks.
        m_isInTutorial = !ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.GarageEquip);
        if (m_isInTutorial)
        {
            ManagerTutorial.instance.CheckTutorialStep(TutorialSteps.GarageEquip, true);

            // Highlight order: the first tab with new items, otherwise the first new item,
            // otherwise no highlight.
            Transform newTabTransform = m_itemsGrid.GetFirstNewTabTransform();
            if (newTabTransform != null)
            {
                ManagerTutorial.instance.ShowTutorialHighlight(newTabTransform, new Vector3(3.1f, 2f, 1f), true, Vector3.zero, new Vector3(0f, 0.08f, 0f), Localization.Get("Tutorial_GarageCategory"), ScreenWiseyDialog.WideyPosition.Center, null);
            }
            else
            {
                Transform firstNewTransform = m_itemsGrid.GetFirstNewItemTransform();
                if (firstNewTransform != null)
                {
                    ManagerTutorial.instance.ShowTutorialHighlight(firstNewTransform, Vector3.one * 2.1f, true, Vector3.zero, new Vector3(0f, 0.08f, 0f), Localization.Get("Tutorial_GarageItem"), ScreenWiseyDialog.WideyPosition.Center, null);
                }
                else
                {
                    ManagerTutorial.instance.HideHighlight();
                }
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Blue);
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();

        ScreenBackground.instance.HideBackground();

        // Pending server saves go out on exit; the cauldron is saved on every disable.
        PlayerProfile.gameData.garage.RefreshNewItemsList();
        
        if (m_saveChangesServer)
        {
            SaveChanges();
        }
        m_screenCauldron.SaveCauldron();
    }

    void LateUpdate()
    {
        // Moves each alpha a share of 4 × deltaTime toward 1 for the target view and 0 for the
        // other; at 60 fps that is about 0.067 of the remaining gap per frame.
        m_mainContainer.alpha = Mathf.Lerp(m_mainContainer.alpha, (m_tgtState == GarageState.Main) ? 1.0f : 0.0f, Time.deltaTime * 4.0f);
        m_cauldronContainer.alpha = Mathf.Lerp(m_cauldronContainer.alpha, m_tgtState == GarageState.Cauldron ? 1.0f : 0.0f, Time.deltaTime * 4.0f);

        if (m_applyChangesLocal)
        {
            // The swap text is used when the selected item is taken from another car.
            m_saveButton.SetLabel(Localization.Get(m_targetSwapItemCar != null ? "Garage_SwapItem" : "Garage_SaveItem"));
        }

        if(m_targetSwapItemCar != null && m_targetSwapItemCar.m_targetSwapCar != null)
        {
            m_swapItemCarName.text = Localization.Get("Garage_EquippedIn") + "\n" + PlayerProfile.gameData.garage.GetCarName(m_targetSwapItemCar.m_targetSwapCar);
        }

        // These two checks keep the save buttons visible exactly while a local change is pending.
        if (!m_saveButtons.gameObject.activeSelf && m_applyChangesLocal)
        {
            m_saveButtons.gameObject.SetActive(true);
        }
        if (m_saveButtons.gameObject.activeSelf && !m_applyChangesLocal)
        {
            m_saveButtons.gameObject.SetActive(false);
        }
        // The car name is shown only when a swap target with a car exists.
        if (!m_swapItemCarName.gameObject.activeSelf && this.m_targetSwapItemCar != null)
        {
            m_swapItemCarName.gameObject.SetActive(this.m_targetSwapItemCar.m_targetSwapCar != null);
        }
        if (m_swapItemCarName.gameObject.activeSelf && this.m_targetSwapItemCar == null)
        {
            m_swapItemCarName.gameObject.SetActive(false);
        }
        // A pending selection flags the garage for a server save; SaveChanges sends the profile
        // garage, not the working copy.
        if (!m_saveChangesServer && m_applyChangesLocal)
        {
            m_saveChangesServer = true;
        }

        // Set by the next and previous garage buttons; rebuilds the model for the newly selected
        // car.
        if (m_updateCarGarage)
        {
            m_updateCarGarage = false;
            this.UpdateCarGarage(true);
        }
        if (m_updateKartAnim)
        {
            m_updateKartAnim = false;
            UpdateCarAnim();
        }

        m_carArcBall.UpdateRotation();

        // Slides the snap container with a lerp factor of 12 × deltaTime and snaps once it is
        // within 0.1 units, then hides the view that was left. OnPressButtonOpenCauldron ignores
        // presses until this has happened.
        if (m_state != m_tgtState)
        {
            Vector3 targetPos = m_snapContainer.transform.localPosition;
            targetPos = Vector3.Lerp(targetPos, m_tgtSnapPos, Time.deltaTime * 12f);
            m_snapContainer.transform.localPosition = targetPos;

            if ((targetPos - m_tgtSnapPos).magnitude < 0.1f)
            {
                m_snapContainer.transform.localPosition = m_tgtSnapPos;
                m_state = m_tgtState;
                NGUITools.SetActive(m_mainContainer.gameObject, (m_state == GarageState.Main));
                NGUITools.SetActive(m_cauldronContainer.gameObject, (m_state == GarageState.Cauldron));
            }
        }
    }

    /// <summary>
    /// Replaces the displayed kart with a build from stats. Position and rotation are zeroed before
    /// building and centering, and the display offset and rotation are applied only afterwards.
    /// </summary>
    void SetupModel(KartStatsPlayer stats)
    {
        if (m_currentCarBuild != null)
            m_currentCarBuild.DestroyBuild();

        m_carArcBall.transform.localPosition = Vector3.zero;
        m_carContainer.localRotation = Quaternion.Euler(0f, 0f, 0f);

        m_currentCarBuild = new KartBuild(stats);
        m_currentCarBuild.InitKart(m_carContainer, true);
        m_currentCarBuild.SetKartScale(m_carSize);
        m_currentCarBuild.CentralizeKartPosition();
        g_Misc.SetLayer(m_carContainer, LayerManager.UI);

        m_carArcBall.transform.localPosition = m_carPosition;
        m_carContainer.localRotation = Quaternion.Euler(0f, m_carRotY, 0f);
        m_currentCarBuild.ResetContainerRotation();

        m_carStats.UpdateBars(stats);

        // The garage animation is set up in the next LateUpdate through UpdateCarAnim.
        m_updateKartAnim = true;
    }

    void ChangeCategory(int typeId)
    {
        // 99 is the Painting tab id set in InitScreen.
        if (typeId == 99)
        {
            m_itemsGrid.FillColorsList(m_settableCarStats.GetColor(), OnSelectColorCallback);
        }
        else
        {
            KartPartType kartPartType = (KartPartType)typeId;
            m_itemsGrid.FillPartsList(kartPartType, m_settableCarStats, OnSelectItemCallback);
        }

        this.SetSelectedItem();
    }

    /// <summary>
    /// Shows the profile's selected car: updates the name, page marker and arrow buttons,
    /// optionally rebuilds the model, and resets the working copy and the item list.
    /// </summary>
    void UpdateCarGarage(bool buildModel)
    {
        // While the GarageEquip tutorial step is unchecked, the first car is forced as the
        // selection. SetupGarage checks the step only after this call, so the first tutorial visit
        // always shows car 0.
        if (!ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.GarageEquip))
        {
            PlayerProfile.gameData.garage.selCarId = PlayerProfile.gameData.garage.cars[0].id;
        }

        // A negative index from GetSelCarIndex is clamped to 0.
        m_curCarIndex = Mathf.Max(0, PlayerProfile.gameData.garage.GetSelCarIndex());
        KartStatsPlayer stats = PlayerProfile.gameData.garage.GetSelCar();

        this.UpdateGarageName(stats);

        m_garageMarker.Page = m_curCarIndex;
        // With 3 cars, index 2 hides the next button and index 0 hides the previous one.
        NGUITools.SetActive(m_nextGarageButton.gameObject, m_curCarIndex < PlayerProfile.gameData.garage.cars.Count-1);
        NGUITools.SetActive(m_prevGarageButton.gameObject, m_curCarIndex > 0);

        if (buildModel)
        {
            this.ChangeCar(stats);
        }

        // Records the baseline bars, then rebuilds the working copy from the selected car, so any
        // unapplied selection is dropped.
        m_carStats.SaveBars(stats);
        m_settableCarStats = new KartStatsPlayer(stats);

        RefreshItems();
        this.SetSelectedItem();
    }

    void UpdateCarAnim()
    {
        // Removes an existing cockpit animation component before activating the garage animation,
        // which is set for cockpit mode when the Cockpit category is selected.
        KartCockpitAnimationController anims = m_carContainer.GetComponent<KartCockpitAnimationController>();

        if (anims)
        {
            Destroy(anims);
        }

        m_currentCarBuild.ActivateGarageAnimation( ItemsStashGrid.m_selectedCategory == KartPartType.Cockpit );
    }

    void ChangeCar(KartStatsPlayer stats)
    {
        this.SetupModel(stats);
    }

    /// <summary>
    /// Rebuilds the working copy from the profile car at m_curCarIndex, redraws the model and list,
    /// and drops the pending change and swap target.
    /// </summary>
    void ResetCar()
    {
        m_settableCarStats = new KartStatsPlayer(PlayerProfile.gameData.garage.GetCarByIndex(m_curCarIndex));

        this.ChangeCar(m_settableCarStats);
        this.SetSelectedItem();
        this.RefreshItems();
        m_applyChangesLocal = false;
        this.m_targetSwapItemCar = null;
    }

    /// <summary>
    /// Ignores presses in cauldron mode, items in the cauldron, and items already on the working
    /// copy.
    /// </summary>
    void OnSelectItemCallback(ItemGridElement item)
    {
        if (m_tgtState == GarageState.Cauldron)
            return;

        if (PlayerProfile.gameData.garage.IsInCauldron(item.m_kartPart))
            return;

        if(m_settableCarStats.IsPartEquiped(item.m_kartPart.id))
            return;

        KartStatsPlayer originalStats = PlayerProfile.gameData.garage.GetCarByIndex(m_curCarIndex);
        // A pending change exists only when the item differs from the profile car's part, so
        // picking the original part back clears it.
        this.m_applyChangesLocal = !originalStats.IsPartEquiped(item.m_kartPart.id);

        this.m_targetSwapItemCar = null;
        // If another car uses the item, stores that car and this car's current item of the same
        // part type. For example, if car A has W1 and car B has W2, choosing W2 on A stores (B,
        // W1, wheel type), and ApplyChanges gives B W1 and A W2.
        if (this.m_applyChangesLocal && PlayerProfile.gameData.garage.IsItemEquiped(item.m_kartPart.id, "Part"))
        {
            this.m_targetSwapItemCar = new SwapItemCar(PlayerProfile.gameData.garage.GetCarByItem(item.m_kartPart.id, "Part"), originalStats.GetItemId(item.m_kartPart.part), item.m_kartPart.part);
            // No swap is kept when GetCarByItem returns no car.
            if (this.m_targetSwapItemCar.m_targetSwapCar == null)
            {
                this.m_targetSwapItemCar = null;
            }
        }

        m_settableCarStats.SetItem(item.m_kartPart.id, item.m_kartPart.part);
        m_itemsGrid.SetSelected(item);

        // The label reads Selected while a change is pending and Equipped when the working copy
        // matches the profile.
        SetSelectedItem(!m_applyChangesLocal);

        ChangeCar(m_settableCarStats);

        // In the tutorial, highlights the stats first and then the save button once that step is
        // done.
        if (m_isInTutorial)
        {
            ManagerTutorial.instance.ShowTutorialHighlight(m_carStats.m_defaultStatsContainer, new Vector3(6.8f, 7.2f, 1f), false, Vector3.zero, new Vector3(1f, 0.4f, 0f), Localization.Get("Tutorial_GarageStats"), ScreenWiseyDialog.WideyPosition.Top, 
                delegate ()
                {
                    ManagerTutorial.instance.ShowTutorialHighlight(m_saveButton.transform, new Vector3(2.5f, 1.2f, 1f), true, Vector3.zero, new Vector3(0f, 0.08f, 0f), Localization.Get("Tutorial_GarageEquip"), ScreenWiseyDialog.WideyPosition.Top, null);
                });
        }
    }

    /// <summary>
    /// Same flow as OnSelectItemCallback, applied to the car color.
    /// </summary>
    void OnSelectColorCallback(ItemGridElement item)
    {
        if (m_tgtState == GarageState.Cauldron)
            return;

        if (PlayerProfile.gameData.garage.IsInCauldron(item.m_kartColor))
            return;

        if (m_settableCarStats.IsColorEquiped(item.m_kartColor.id))
            return;

        KartStatsPlayer originalStats = PlayerProfile.gameData.garage.GetCarByIndex(m_curCarIndex);
        this.m_applyChangesLocal = !originalStats.IsColorEquiped(item.m_kartColor.id);

        this.m_targetSwapItemCar = null;
        // A color with id "0" never starts a swap, even if another car uses it.
        if (item.m_kartColor.id != "0" && this.m_applyChangesLocal && PlayerProfile.gameData.garage.IsItemEquiped(item.m_kartColor.id, "Color"))
        {
            this.m_targetSwapItemCar = new SwapItemCar(PlayerProfile.gameData.garage.GetCarByItem(item.m_kartColor.id, "Color"), originalStats.GetItemId("Color"), "Color");
            if (this.m_targetSwapItemCar.m_targetSwapCar == null)
            {
                this.m_targetSwapItemCar = null;
            }
        }

        m_settableCarStats.color = item.m_kartColor.id;
        m_itemsGrid.SetSelected(item);

        SetSelectedItem(!m_applyChangesLocal);

        ChangeCar(m_settableCarStats);

        if (m_isInTutorial)
        {
            ManagerTutorial.instance.ShowTutorialHighlight(m_saveButton.transform, new Vector3(2.5f, 1.2f, 1f), true, Vector3.zero, new Vector3(0f, 0.08f, 0f), Localization.Get("Tutorial_GarageEquip"), ScreenWiseyDialog.WideyPosition.Top, null);
        }
    }

    /// <summary>
    /// The list is always refilled. Outside cauldron mode, changing tab also runs ResetCar, which
    /// drops any unapplied selection.
    /// </summary>
    void OnSelectCategoryCallback(int typeId)
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        ChangeCategory(typeId);

        if (m_tgtState == GarageState.Cauldron)
        {
            return;
        }

        ResetCar();

        if (m_isInTutorial)
        {
            Transform firstNewTransform = m_itemsGrid.GetFirstNewItemTransform();
            if (firstNewTransform != null)
            {
                ManagerTutorial.instance.ShowTutorialHighlight(firstNewTransform, Vector3.one * 2.1f, true, Vector3.zero, new Vector3(0f, 0.08f, 0f), Localization.Get("Tutorial_GarageItem"), ScreenWiseyDialog.WideyPosition.Center, null);
            }
            else
            {
                ManagerTutorial.instance.HideHighlight();
            }
        }
    }

    /// <summary>
    /// Fills the preview from the working copy for the selected category; if no case matches, the
    /// element is left as it was and the name is cleared.
    /// </summary>
    void SetSelectedItem(bool equipped = true)
    {
        m_equipedLabel.text = equipped ? Localization.Get("Garage_Equipped") : Localization.Get("Garage_Selected");
        string desc = string.Empty;
        if (ItemsStashGrid.m_isSelectedPainting)
        {
            m_equipedItem.SetupColorGridElement(m_settableCarStats.GetColor(), false, false, null);
            desc = m_settableCarStats.GetColor().GetDescriptionString();
        }
        else
        {
            switch(ItemsStashGrid.m_selectedCategory)
            {
                case KartPartType.Cockpit:
                    m_equipedItem.SetupPartGridElement(m_settableCarStats.GetCockpit(), false, false, null);
                    desc = m_settableCarStats.GetCockpit().GetDescriptionString();
                    break;
                case KartPartType.Front:
                    m_equipedItem.SetupPartGridElement(m_settableCarStats.GetFront(), false, false, null);
                    desc = m_settableCarStats.GetFront().GetDescriptionString();
                    break;
                case KartPartType.FrontWheel:
                    m_equipedItem.SetupPartGridElement(m_settableCarStats.GetFrontWheel(), false, false, null);
                    desc = m_settableCarStats.GetFrontWheel().GetDescriptionString();
                    break;
                case KartPartType.Rear:
                    m_equipedItem.SetupPartGridElement(m_settableCarStats.GetRear(), false, false, null);
                    desc = m_settableCarStats.GetRear().GetDescriptionString();
                    break;
                case KartPartType.RearWheel:
                    m_equipedItem.SetupPartGridElement(m_settableCarStats.GetRearWheel(), false, false, null);
                    desc = m_settableCarStats.GetRearWheel().GetDescriptionString();
                    break;
                case KartPartType.Spoiler:
                    m_equipedItem.SetupPartGridElement(m_settableCarStats.GetSpoiler(), false, false, null);
                    desc = m_settableCarStats.GetSpoiler().GetDescriptionString();
                    break;
            }
        }
        m_equipedItemName.text = desc;
    }

    void UpdateGarageName(KartStatsPlayer stats)
    {
        m_garageNameLabel.text = PlayerProfile.gameData.garage.GetCarName(stats);
    }

    /// <summary>
    /// Writes the swap to the other car first, then this car, and rebaselines the stat bars.
    /// Nothing is sent to the server here, since LateUpdate has already flagged the save.
    /// </summary>
    void ApplyChanges()
    {
        if(this.m_targetSwapItemCar != null && this.m_targetSwapItemCar.m_targetSwapCar != null)
        {
            PlayerProfile.gameData.garage.SetCarItemById(this.m_targetSwapItemCar.m_targetSwapCar.id, this.m_targetSwapItemCar.m_swapItemId, this.m_targetSwapItemCar.m_swapItemType);
        }

        PlayerProfile.gameData.garage.SetCarAt(m_settableCarStats, m_curCarIndex);
        m_carStats.SaveBars(m_settableCarStats);

        UpdateGarageName(m_settableCarStats);

        this.m_targetSwapItemCar = null;
        m_applyChangesLocal = false;

        if (m_isInTutorial)
        {
            ManagerTutorial.instance.ShowTutorialHighlight(m_exitButton.transform, Vector3.one * 1.7f, true, new Vector3(0f, 0f, 180f), new Vector3(0f, -0.08f, 0f), Localization.Get("Tutorial_GarageExit"), ScreenWiseyDialog.WideyPosition.Top, null);
        }
    }

    /// <summary>
    /// A car, item id and item type for the other car in a swap.
    /// </summary>
    private class SwapItemCar
    {
        public KartStatsPlayer m_targetSwapCar;
        public string m_swapItemId = string.Empty;
        public string m_swapItemType = string.Empty;
        public SwapItemCar(KartStatsPlayer targetSwapCar, string swapItemId = "", string swapItemType = "")
        {
            this.m_targetSwapCar = targetSwapCar;
            this.m_swapItemId = swapItemId;
            this.m_swapItemType = swapItemType;
        }
    }

    /// <summary>
    /// Refills the grid for the selected tab from the working copy.
    /// </summary>
    public void RefreshItems()
    {
        if (ItemsStashGrid.m_isSelectedPainting)
        {
            m_itemsGrid.FillColorsList(m_settableCarStats.GetColor(), OnSelectColorCallback);
        }
        else
        {
            m_itemsGrid.FillPartsList(ItemsStashGrid.m_selectedCategory, m_settableCarStats, OnSelectItemCallback);
        }
    }

    public bool IsCauldronMode()
    {
        return m_tgtState == GarageState.Cauldron;
    }

    /// <summary>
    /// Clears the flag before the request and sets it again on error, so the next trigger retries.
    /// The modal is hidden and callbackSave runs on success and on error alike.
    /// </summary>
    public void SaveChanges(OnSaveGarage callbackSave=null)
    {
        m_saveChangesServer = false;

        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

        ManagerNetwork.instance.SavePlayerGarage(PlayerProfile.gameData.garage.selCarId, PlayerProfile.gameData.garage.GetGarageString(),
            delegate(MsgReturnPlayerSaveGarage result)
            {
                ScreenLoadingModal.instance.HideLoadingModal(false);

                if (callbackSave != null)
                {
                    callbackSave();
                }
            },
            delegate(string error)
            {
                ScreenLoadingModal.instance.HideLoadingModal(false);
                m_saveChangesServer = true;

                if (callbackSave != null)
                {
                    callbackSave();
                }
            }
        );
    }

#region BUTTONS_CALLBACK
    public void OnPressButtonSelect()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        // ResetCar then rebuilds the working copy from the updated profile and clears the pending
        // state.
        this.ApplyChanges();
        this.ResetCar();
    }

    public void OnPressButtonClear()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        this.ResetCar();
    }

    public void OnPressButtonNextGarage()
    {
        if(!m_uiWindow.IsInteractable){
            return;
        }

        if (m_curCarIndex < PlayerProfile.gameData.garage.cars.Count-1)
        {
            // ResetCar runs before the index changes, so it drops unapplied changes of the car
            // being left. The new car is shown in the next LateUpdate.
            this.ResetCar();
            m_curCarIndex++;
            PlayerProfile.gameData.garage.SetSelCarByIndex(m_curCarIndex);
            this.m_saveChangesServer = true;
            this.m_updateCarGarage = true;
            ManagerSounds.Play("Button select");
        }
    }

    public void OnPressButtonPrevGarage()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        if (m_curCarIndex > 0)
        {
            // Mirrors OnPressButtonNextGarage, moving one car back.
            this.ResetCar();
            m_curCarIndex--;
            PlayerProfile.gameData.garage.SetSelCarByIndex(m_curCarIndex);
            this.m_saveChangesServer = true;
            this.m_updateCarGarage = true;
            ManagerSounds.Play("Button select");
        }
    }

    public void OnPressButtonGarageName()
    {
    }

    /// <summary>
    /// Toggles between main and cauldron; presses during a slide are ignored.
    /// </summary>
    public void OnPressButtonOpenCauldron()
    {
        if (!m_uiWindow.IsInteractable || m_state != m_tgtState)
        {
            return;
        }

        m_tgtState = (m_state == GarageState.Main) ? GarageState.Cauldron : GarageState.Main;

        // Sliding by the negative of the cauldron container's x brings that container into view.
        // Both containers stay active until LateUpdate finishes the slide.
        m_tgtSnapPos = (m_tgtState == GarageState.Main) ? Vector3.zero : new Vector3(-m_cauldronContainer.transform.localPosition.x, 0f, 0f);
        NGUITools.SetActive(m_mainContainer.gameObject, true);
        NGUITools.SetActive(m_cauldronContainer.gameObject, true);

        NGUITools.SetActive(m_cauldronButton.gameObject, m_tgtState == GarageState.Main);
        NGUITools.SetActive(m_garageButton.gameObject, m_tgtState == GarageState.Cauldron);

        // Entering the cauldron drops an unapplied selection and sends a pending server save.
        if (m_tgtState == GarageState.Cauldron)
        {
            m_screenCauldron.SetupCauldron();

            if(m_applyChangesLocal)
            {
                ResetCar();
            }
            if (m_saveChangesServer)
            {
                SaveChanges();
            }
        }

        RefreshItems();
    }

    public void OnPressButtonBack()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        // Leaving the garage ends this visit's tutorial highlights.
        if(ScreenManager.instance.current is ScreenGarage && m_isInTutorial)
        {
            m_isInTutorial = false;
            ManagerTutorial.instance.HideHighlight();
        }

        ScreenGameModeBar.instance.BackToHome();
    }

    #endregion
}

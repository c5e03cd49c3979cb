/*
 * Runs a two-tab store, one tab for token packs and one for chest offers, and the flows that buy
 * them. FillItemsList fills each tab's grid from PlayerProfile data, and m_curTabType stops a tab
 * from being rebuilt when it is already shown. When the chest offers have 5 seconds or less left,
 * the code asks the server for a new product list, and the success callback calls ForceRefresh on
 * the static instance. Tokens are bought through an in-app purchase that the server then
 * validates. Chest offers are paid for with tokens. The static m_transactionReferral carries the
 * source screen into the IAP analytics.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class ScreenStore : ScreenMain
{
    [Header("Elements:")]
    public UISprite m_titleDock;
    public UILabel m_titleLabel;

    [Header("Scroll Views:")]
    public UIScrollView m_scrollview_tokens;
    public UIGrid m_gridElements_tokens;
    public UIScrollView m_scrollview_chests;
    public UIGrid m_gridElements_chests;
    public UIDragScrollView m_dragScrolls;
    public UIWidget[] m_bgDynamic;
    public Color m_bgColorTokens = Color.white;
    public Color m_bgColorTicket = Color.white;
    public UILabel m_infoLabel;

    /// <summary>
    /// Holds the tab currently shown, or null for none. FillItemsList compares against it, so
    /// setting it to null is the only way to make that method rebuild the same tab.
    /// </summary>
    internal ShopCurrencyType? m_curTabType;

    internal static ScreenStore instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Static so the static purchase methods can read it. SetupStore sets it, and so does
    /// DoChestOfferPurchase when tokens run short. DoInAppPurchase sends its name to analytics as
    /// the referral.
    /// </summary>
    public static TokenSinkType m_transactionReferral = TokenSinkType.TokenStore;


    /// <summary>
    /// The static methods and the network callbacks reach this screen only through instance, so
    /// they need InitScreen to have run first.
    /// </summary>
    public override void InitScreen()
    {
        instance = this;
    }

    private void SetBGDynColor(Color c)
    {
        foreach (UIWidget w in m_bgDynamic)
            w.color = c;
    }

    private void UpdateTimerInfo()
    {
        // Gives two lines of text: the localized "ends on" text, a line break, then the chest
        // shop's remaining time formatted by g_Misc.
        m_infoLabel.text = Localization.Get("Offer_EndsOn") + "\n" + g_Misc.GetRemainingTimeString(PlayerProfile.gameData.chestsShop.GetRemainingSeconds());
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ScreenTopBar.instance.SetupTopBar(TopBarMode.OnlyCurrency, TopBarState.HUB);
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();
        ScreenTopBar.instance.HideBar();
    }

    /// <summary>
    /// Runs every frame, but only rewrites the label on the Chests tab, so the countdown stays live
    /// while that tab is visible.
    /// </summary>
    private void Update()
    {
        if (m_curTabType == ShopCurrencyType.Chests)
            UpdateTimerInfo();
    }

    /// <summary>
    /// Reads the current tab before clearing it. Clearing it lets FillItemsList pass its equality
    /// guard, and forceRefresh makes it destroy and rebuild the grid. A tab must already be set,
    /// because Value on a null nullable throws InvalidOperationException.
    /// </summary>
    public void ForceRefresh()
    {
        ShopCurrencyType tab = m_curTabType.Value;
        m_curTabType = null;
        FillItemsList(tab, true);
    }

    /// <summary>
    /// The title key is built from the enum name, so Tokens looks up "Store_Title_Tokens".
    /// Switching to the tab already shown does nothing.
    /// </summary>
    private void FillItemsList(ShopCurrencyType tab, bool forceRefresh = false)
    {
        if (m_curTabType == tab)
            return;

        m_curTabType = tab;
        m_titleLabel.text = Localization.Get("Store_Title_" + tab.ToString());
        m_infoLabel.gameObject.SetActive(m_curTabType == ShopCurrencyType.Chests);

        if (m_curTabType == ShopCurrencyType.Chests)
        {
            UpdateTimerInfo();
        }

        NGUITools.SetActive(m_scrollview_tokens.gameObject, m_curTabType == ShopCurrencyType.Tokens);
        NGUITools.SetActive(m_scrollview_chests.gameObject, m_curTabType == ShopCurrencyType.Chests);

        switch (tab)
        {
            case ShopCurrencyType.Tokens:
                m_dragScrolls.scrollView = m_scrollview_tokens;
                SetBGDynColor(m_bgColorTokens);

                // A grid is built only once, unless a refresh is forced. Going back to a tab that
                // was already filled reuses its existing children.
                if (m_gridElements_tokens.transform.childCount == 0 || forceRefresh)
                {
                    if (forceRefresh)
                    {
                        foreach (Transform t in m_gridElements_tokens.transform)
                        {
                            Destroy(t.gameObject);
                        }
                    }

                    int countItems = PlayerProfile.gameData.products.packsOfTokens.Length;
                    for (int i = 0; i < countItems; i++)
                    {
                        Transform newTransform = NGUITools.AddChild(m_gridElements_tokens.gameObject, PrefabManager.PrefabEntity.shopCurrencyElement).transform;
                        // Names are zero-padded from the index, so index 7 gives "007_item" and
                        // string order matches array order.
                        newTransform.name = (i).ToString("D3") + "_item";
                        newTransform.GetComponent<ShopCurrencyElement>().SetupItem(PlayerProfile.gameData.products.packsOfTokens[i], i);
                    }

                    m_gridElements_tokens.repositionNow = true;
                }
                break;
            case ShopCurrencyType.Chests:
                m_dragScrolls.scrollView = m_scrollview_chests;
                SetBGDynColor(m_bgColorTicket);

                // Skipped when forced, because ForceRefresh arrives here after new data has been
                // loaded. Without that skip, a reply that is still near expiry would trigger
                // another request. When a request is started, the grid is left as it is and the
                // success callback rebuilds it.
                if (!forceRefresh && RefreshIfChestsOffersAreInvalid())
                    return;

                if (m_gridElements_chests.transform.childCount == 0 || forceRefresh)
                {
                    if (forceRefresh)
                    {
                        foreach (Transform t in m_gridElements_chests.transform)
                        {
                            Destroy(t.gameObject);
                        }
                    }

                    int count = PlayerProfile.gameData.chestsShop.offers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        Transform newTransform = NGUITools.AddChild(m_gridElements_chests.gameObject, PrefabManager.PrefabEntity.shopChestsElement).transform;
                        // Names count down from the offer count, so with 3 offers index 0 is
                        // "003_item" and index 2 is "001_item", which sorts in reverse index
                        // order.
                        newTransform.name = (count - i).ToString("D3") + "_item";
                        newTransform.GetComponent<ShopChestElement>().SetupItem(PlayerProfile.gameData.chestsShop.offers[i], i);
                    }

                    m_gridElements_chests.repositionNow = true;
                }
                break;
        }
    }


    /// <summary>
    /// Records the referral, sets the background colour and fills the tab before navigating to this
    /// screen. Any other tab type only records the referral and navigates.
    /// </summary>
    public void SetupStore(ShopCurrencyType type, TokenSinkType referral)
    {
        m_transactionReferral = referral;

        switch (type)
        {
            case ShopCurrencyType.Tokens:
                ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);
                FillItemsList(ShopCurrencyType.Tokens);
                break;
            case ShopCurrencyType.Chests:
                ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Red);
                FillItemsList(ShopCurrencyType.Chests);
                break;
        }

        ScreenManager.NextScreen(typeof(ScreenStore));
    }

    public void OnPressClose()
    {
        // Presses are ignored while the window is not interactable, such as during a transition.
        if (!instance.m_uiWindow.IsInteractable)
            return;

        ScreenManager.PopScreenStack();
    }

    public void OnPressTokens()
    {
        // The background changes before the interactable check, so it still turns purple when the
        // press is ignored. DoChestOfferPurchase also calls this method to send the player to the
        // token packs.
        ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);

        if (!instance.m_uiWindow.IsInteractable)
            return;

        FillItemsList(ShopCurrencyType.Tokens);
    }

    public void OnPressChests()
    {
        ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Red);

        if (!instance.m_uiWindow.IsInteractable)
            return;

        FillItemsList(ShopCurrencyType.Chests);
    }

    /// <summary>
    /// Returns true when a refresh request has been started, meaning the caller should stop. The
    /// result arrives later through the callbacks. On success, products and chestsShop are
    /// replaced, the shop timers are restarted, the loading modal is hidden and the store is
    /// rebuilt. On failure, a connection dialog is shown and the modal is hidden.
    /// </summary>
    public static bool RefreshIfChestsOffersAreInvalid()
    {
        if (PlayerProfile.gameData.chestsShop.GetRemainingSeconds() <= 5)
        {
            ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);
            ManagerNetwork.instance.ListAvailableProducts(
                (MsgReturnListAvailableProducts result) =>
                {
                    PlayerProfile.gameData.products = result.Products;
                    PlayerProfile.gameData.chestsShop = result.ChestsShop;
                    PlayerProfile.gameData.chestsShop.RefreshTimers();
                    ScreenLoadingModal.instance.HideLoadingModal();
                    ScreenStore.instance.ForceRefresh();
                },
                (string errorCode) =>
                {
                    DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
                        string.Empty,
                        Localization.Get("ErrorDialog_Connection_Msg") + g_Misc.GetLastErrorMsg(),
                        (bool op2) =>
                        {
                        });
                    ScreenLoadingModal.instance.HideLoadingModal();
                }
                );
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same 5-second threshold as RefreshIfChestsOffersAreInvalid, but first shows an "out
    /// of date" dialog and only requests new data after that dialog is closed. It returns false
    /// right away, so the caller cancels its action without waiting.
    /// </summary>
    public static bool CheckIfChestsOffersAreValid()
    {
        if (PlayerProfile.gameData.chestsShop.GetRemainingSeconds() <= 5)
        {
            DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
                string.Empty,
                Localization.Get("Offer_OutOfDate"),
                (bool op1) =>
                {
                    ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);
                    ManagerNetwork.instance.ListAvailableProducts(
                        (MsgReturnListAvailableProducts result) =>
                        {
                            PlayerProfile.gameData.products = result.Products;
                            PlayerProfile.gameData.chestsShop = result.ChestsShop;
                            PlayerProfile.gameData.chestsShop.RefreshTimers();
                            ScreenLoadingModal.instance.HideLoadingModal();
                            ScreenStore.instance.ForceRefresh();
                        },
                        (string errorCode) =>
                        {
                            DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
                                string.Empty,
                                Localization.Get("ErrorDialog_Connection_Msg") + g_Misc.GetLastErrorMsg(),
                                (bool op2) =>
                                {
                                });
                            ScreenLoadingModal.instance.HideLoadingModal();
                        }
                        );
                });

            return false; //out of time
        }
        else
            return true;
    }

    /// <summary>
    /// Buys in two steps. The platform purchase gives a receipt and transaction id, which the
    /// server then validates. On validation success the purchase is confirmed with the platform. On
    /// validation failure it is cancelled with the platform. A failure of the platform purchase
    /// itself only shows an error and hides the loading modal.
    /// </summary>
    public static void DoInAppPurchase(string iapProductName)
    {
        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);
        ManagerIAP.instance.PurchaseProduct(iapProductName,
            (Product product, string receipt, string transactionId) =>
            {
                ManagerNetwork.instance.ValidatePlayerPurchase(receipt, transactionId, iapProductName,
                    (PurchasedProducts purchasedProducts, Pocket playerPocket) =>
                    {
                        ScreenLoadingModal.instance.HideLoadingModal();
                        
                        // confirm the iap with the platform (we dont have to wait for a response)
                        ManagerIAP.instance.ConfirmPurchase();
                        DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("IAP_Success"),
                            (bool op) =>
                            {
                            }
                        );

                        ManagerAnalytics.LogIAPEvent(
                            product.metadata.isoCurrencyCode,
                            (int)(ManagerIAP.instance.GetProductPriceByNameInt(iapProductName) * 100f),
                            ScreenStore.m_transactionReferral.ToString(),
                            "Tokens",
                            iapProductName);

                        // Tokens received are logged only when the product name matches one of the
                        // known token packs.
                        PackOfTokens packOfTokens = PlayerProfile.gameData.products.GetPackOfTokens(iapProductName);
                        if (packOfTokens != null)
                        {
                            ManagerAnalytics.LogTokensReceived(TokenSourceType.IAP, iapProductName, packOfTokens.tokens);
                        }
                    },
                    (string errorCode) =>
                    {
                        ScreenLoadingModal.instance.HideLoadingModal();
                        DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("IAP_Error") + g_Misc.GetLastErrorMsg(),
                            (bool op) =>
                            {
                            }
                        );
                        ManagerIAP.instance.CancelPurchase();
                    }
                    );
                return true;
            },
            (string errorCode) =>
            {
                // show the errorCode to the player
                DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("IAP_Error") + g_Misc.GetLastErrorMsg(),
                    (bool op) =>
                    {
                    }
                );

                ScreenLoadingModal.instance.HideLoadingModal();
            }
            );
    }

    /// <summary>
    /// The offer must still be valid before the token balance is checked. When the player has fewer
    /// tokens than the price, the store switches to the token tab and tags the referral as
    /// ChestStore, so a pack bought next is credited to the chest store.
    /// </summary>
    public static void DoChestOfferPurchase(ChestOffer chestOffer)
    {
        if (!CheckIfChestsOffersAreValid())
            return;

        // check if player has enough current coins
        if (chestOffer.tokens > PlayerProfile.gameData.pocket.tokens)
        {
            m_transactionReferral = TokenSinkType.ChestStore;
            ScreenStore.instance.OnPressTokens();
            return;
        }

        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);
        ManagerNetwork.instance.BuyChestOffer(chestOffer.id,
            (MsgReturnBuyChestOffer result) =>
            {
                // remove the coins that we just spent

                PlayerProfile.gameData.pocket.tokens -= chestOffer.tokens;
                // The local token count and chest slots are updated from the server reply, without
                // reloading the profile.
                PlayerProfile.gameData.slots.AddInstantChests(result.InstantChests);

                foreach (Chest chest in result.InstantChests)
                {
                    // Logs one event per chest received, each with the whole offer price. Two
                    // chests from a 100-token offer give two events of 100.
                    ManagerAnalytics.LogTokensSpent(TokenSinkType.ChestStore, chestOffer.tokens, (ManagerAnalytics.ChestTypeNameConverter(chest.type) + chest.theme));
                }

                ScreenLoadingModal.instance.HideLoadingModal();

                // When BackToHome returns false, the game mode bar is set up here instead.
                if (!ScreenGameModeBar.instance.BackToHome())
                    ScreenGameModeBar.instance.SetupGameModeBar();
            },
            (string errorCode) =>
            {
                // show errorCode error message
                DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("ErrorDialog_Connection_Msg") + g_Misc.GetLastErrorMsg(),
                    (bool op) =>
                    {
                    }
                );

                ScreenLoadingModal.instance.HideLoadingModal();
            }
            );
    }
}

/*
 * Sets up Unity IAP once per app with a consumable product for every g_Globals.ProductName value,
 * then lets callers look up prices and start one purchase at a time. PurchaseProduct stores the
 * caller's success and error callbacks in fields that the store listener methods invoke later, so
 * only the latest caller hears the outcome. ProcessPurchase parses the receipt, hands its
 * Base64-encoded payload and transaction ID to the success callback, and keeps the product so
 * ConfirmPurchase can finish a purchase left pending.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Text;

/// <summary>
/// Target of JsonUtility.FromJson for the receipt string; field names must match the receipt's JSON
/// keys exactly, and absent keys leave a field unset.
/// </summary>
[System.Serializable]
public class ReceiptResponse
{
    public string Store;
    public string TransactionID;
    public string Payload;
}


public class ManagerIAP : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Set in Awake by the first instance; later copies are destroyed, so this always refers to
    /// that first component.
    /// </summary>
    public static ManagerIAP instance = null;

    #region StoreController, ExtensionProviders

    /// <summary>
    /// Null until OnInitialized runs; the lookup and purchase methods test it to detect a store
    /// that is not ready.
    /// </summary>
    IStoreController m_controller;
    IAppleExtensions m_appleExtensions;
    #endregion

    /// <summary>
    /// Set when a purchase starts and cleared in ProcessPurchase or OnPurchaseFailed; while set,
    /// new purchase requests are ignored.
    /// </summary>
    bool m_purchaseInProgress;
    Selectable m_InteractableSelectable; // Optional UI Selectable to interact with

    PurchaseResultOk m_callbackPurchaseResultOk;
    PurchaseResultError m_callbackPurchaseResultError;
    /// <summary>
    /// Product from the latest ProcessPurchase, kept so ConfirmPurchase can confirm it after the
    /// caller has checked the receipt.
    /// </summary>
    Product m_pendingPurchasedProduct;

    public Product GetProductByName(string pn)
    {
        // Returns null before initialization or when the store has no product with the ID mapped
        // from pn.
        return m_controller != null ?
            m_controller.products.WithID(g_Globals.GetProductId(pn)) : null;
    }

    public string GetProductPriceByName(string pn)
    {
        Product product = this.GetProductByName(pn);

        return product != null ? product.metadata.localizedPriceString : "?";
    }

    public int GetProductPriceByNameInt(string pn)
    {
        Product product = this.GetProductByName(pn);
        // The cast drops the fractional part, so a localized price of 4.99 yields 4; 0 means
        // unknown product or store not ready.
        return product != null ? (int) product.metadata.localizedPrice : 0;
    }

    public void PurchaseProduct(string pn, PurchaseResultOk callbackOk, PurchaseResultError callbackError)
    {
        // If a purchase is already in progress ...
        if (m_purchaseInProgress)
        {
            // Returns without calling either callback, leaving the earlier request's callbacks in
            // place.
            return;
        }

        // If Purchasing has been set up ...
        if (m_controller != null)
        {
            // Overwrites any earlier callbacks; the listener methods call whichever pair was
            // stored last.
            m_callbackPurchaseResultOk = callbackOk;
            m_callbackPurchaseResultError = callbackError;

            Product product = this.GetProductByName(pn);

            // If we looked up a product and it is valid ...
            if (product != null)
            {
                // Buy it
                m_purchaseInProgress = true;

                // The result arrives later through ProcessPurchase or OnPurchaseFailed.
                m_controller.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                if (m_callbackPurchaseResultError != null)
                    m_callbackPurchaseResultError("UnknownProduct");
            }
        }
        // Otherwise ...
        else
        {
            if (m_callbackPurchaseResultError != null)
                m_callbackPurchaseResultError("NotInitialized");
        }
    }

    #region IStoreListener
    // Unity IAP's initialization function, the entry point for all Purchasing logic.
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing.
        // Overall Purchasing system, configured with products for this application.
        m_controller = controller;

        // Store specific subsystem, for accessing device-specific store features.
        m_appleExtensions = extensions.GetExtension<IAppleExtensions>();

        // On Apple devices, we can deferred purchases. In cases such as parental controls
        // or strong authentication, the user can initiate a purchase, but the transaction
        // won't be approved until after the transaction occurs.
        m_appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
    }

    // Called when a purchase completes.
    //
    // May be called at any time after OnInitialized().
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Stored before any checks, so ConfirmPurchase can still confirm this product when the
        // receipt is rejected below.
        m_pendingPurchasedProduct = e.purchasedProduct;

        #region Normal Purchasing

        Debug.Log("Purchase OK:    " + e.purchasedProduct.definition.id);
        Debug.Log("Receipt:        " + e.purchasedProduct.receipt);
        Debug.Log("Transaction Id: " + e.purchasedProduct.transactionID);

        // Cleared before parsing so a rejected receipt does not block later purchases.
        m_purchaseInProgress = false;

        // Digest receipt as a ReceiptResponse and call callback with store name, transaction ID, and payload.
        ReceiptResponse res = JsonUtility.FromJson<ReceiptResponse>(e.purchasedProduct.receipt);
        if (res == null)
        {
            if (m_callbackPurchaseResultError != null)
                m_callbackPurchaseResultError("NoReceipt");
            
            // Pending keeps the transaction open with the store instead of finishing it without a
            // usable receipt.
            return PurchaseProcessingResult.Pending;
        }

        string payload = res.Payload;
        string transactionId = res.TransactionID;

        if (payload.Length == 0 || transactionId.Length == 0)
        {
            if (m_callbackPurchaseResultError != null)
                m_callbackPurchaseResultError("BadReceipt");
            return PurchaseProcessingResult.Pending;
        }

        if (m_callbackPurchaseResultOk != null)
        {
            // Each string is UTF-8 encoded then Base64'd, so a transaction ID of "abc" is passed
            // as "YWJj"; a callback returning true leaves the purchase pending until
            // ConfirmPurchase, false completes it now.
            return m_callbackPurchaseResultOk(m_pendingPurchasedProduct,
                Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)),
                Convert.ToBase64String(Encoding.UTF8.GetBytes(transactionId))) ?
                        PurchaseProcessingResult.Pending : PurchaseProcessingResult.Complete;
        }

        #endregion
        

        // With no success callback the purchase is completed at once.
        return PurchaseProcessingResult.Complete;
    }

    public void ConfirmPurchase()
    {
        // Nothing is sent to the store when no product is pending, such as on a second call.
        if (m_pendingPurchasedProduct != null)
        {
            m_controller.ConfirmPendingPurchase(m_pendingPurchasedProduct);
        }
        m_pendingPurchasedProduct = null;
    }

    public void CancelPurchase()
    {
        // Forgets the product without confirming it with the store.
        m_pendingPurchasedProduct = null;
    }

    // Called when a purchase fails.
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        Debug.Log("Purchase failed: " + item.definition.id);
        Debug.Log(r);
        // Cleared so the next PurchaseProduct call is accepted.
        m_purchaseInProgress = false;

        if (m_callbackPurchaseResultError != null)
            m_callbackPurchaseResultError("PurchaseFailed");
    }
    // Called when Unity IAP encounters an unrecoverable initialization error.
    //
    // Note that this will not be called if Internet access is not available; Unity IAP
    // will attempt initialization until it becomes available.
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Console.Log("Billing failed to initialize!");
        // Only logs; m_controller stays null, so lookups return null and purchases report
        // NotInitialized.
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Console.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;

            case InitializationFailureReason.PurchasingUnavailable:
                // Ask the user if billing is disabled in device settings.
                Console.Log("Billing disabled!");
                break;

            case InitializationFailureReason.NoProductsAvailable:
                // Developer configuration error; check product metadata.
                Console.Log("No products available for purchase!");
                break;
        }
    }
    #endregion


    // Setup this script so that it exists even if we change scenes
    public void Awake()
    {
        if (instance == null)
        {
            instance = this;

            // Keeps the first instance across scene loads.
            DontDestroyOnLoad(this);
        }
        else
        {
            // Removes only this component, not its GameObject, and returns before a second IAP
            // initialization.
            Destroy(this);
            return;
        }

        // Initialize the Unity IAP system
        StandardPurchasingModule module = StandardPurchasingModule.Instance();


        var builder = ConfigurationBuilder.Instance(module);
        // Purchasable IAP items
        foreach (g_Globals.ProductName product in Enum.GetValues(typeof(g_Globals.ProductName)))
        {
            // Every product is registered as Consumable.
            builder.AddProduct(g_Globals.GetProductId(product), ProductType.Consumable);
        }
        // Completes asynchronously in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    #region Event handler
    private void OnTransactionsRestored(bool success)
    {
        Debug.Log("Transactions restored.");
    }

    private void OnDeferred(Product item)
    {
        // Only logs; m_purchaseInProgress stays set until ProcessPurchase or OnPurchaseFailed
        // arrives.
        Debug.Log("Purchase deferred: " + item.definition.id);
    }
    #endregion
}

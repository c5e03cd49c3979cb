// Called when a store purchase failed, with the reason ("UnknownProduct", "NotInitialized", "NoReceipt", "BadReceipt", "PurchaseFailed").
public delegate void PurchaseResultError(string error);

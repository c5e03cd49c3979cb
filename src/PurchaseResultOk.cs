// Called when a store purchase succeeded, with the product and its Base64 payload and transaction id; true keeps the purchase pending until it is confirmed.
using UnityEngine.Purchasing;

public delegate bool PurchaseResultOk(Product product, string payload, string transactionId);

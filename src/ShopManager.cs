/*
 * Plain serializable records: token and ticket packs pair an amount with a store ID and display
 * price, while purchased products hold granted counts under one ID.
 */
using LineCommands;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

[Serializable]
public class PackOfTokens
{
    public int tokens;
    public string id = string.Empty;
    public string price = string.Empty;
}

[Serializable]
public class PackOfTickets
{
    public int tickets;
    public string id = string.Empty;
    public string price = string.Empty;
}

[Serializable]
public class PurchasedProducts
{
    public int tokens;
    public int tickets;
    public string id = string.Empty;
}

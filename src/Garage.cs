/*
 * Tracks the player's cars, kart parts and colors, the cauldron that consumes flagged items to
 * level one target item, and a per-login list of newly received items kept in PlayerPrefs. Items
 * join the cauldron when their inCauldron field is set to 1. GetCauldronMagic prices the flagged
 * items against the target's level costs, UseCauldron deletes the flagged items, and ClearCauldron
 * unflags them. LoadNewItems must run before any new-item method, and each change to that list is
 * saved immediately. Cars refer to equipped parts and colors by id strings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class Garage
{
    [System.Serializable]
    public class Cauldron
    {
        [System.Serializable]
        public class Magic
        {
            public enum Mode
            {
                Buy,
                Sell
            }

            public int buy_Min_Normal;
            public double buy_GP_Normal;
            public int buy_Cap_Normal;
            public double buy_Factor_Normal;
            public int sell_Min_Normal;
            public double sell_GP_Normal;
            public int sell_Cap_Normal;
            public double sell_Factor_Normal;

            public int buy_Min_Rare;
            public double buy_GP_Rare;
            public int buy_Cap_Rare;
            public double buy_Factor_Rare;
            public int sell_Min_Rare;
            public double sell_GP_Rare;
            public int sell_Cap_Rare;
            public double sell_Factor_Rare;

            public int buy_Min_Epic;
            public double buy_GP_Epic;
            public int buy_Cap_Epic;
            public double buy_Factor_Epic;
            public int sell_Min_Epic;
            public double sell_GP_Epic;
            public int sell_Cap_Epic;
            public double sell_Factor_Epic;

            public int buy_Min_Undead;
            public double buy_GP_Undead;
            public int buy_Cap_Undead;
            public double buy_Factor_Undead;
            public int sell_Min_Undead;
            public double sell_GP_Undead;
            public int sell_Cap_Undead;
            public double sell_Factor_Undead;

            public Magic()
            {
            }

            /// <summary>
            /// Levels below 2 return the base unchanged, and level 2 runs no iterations, so it also
            /// equals the base. For i from 2 to level-1, a step below cap multiplies by gp, and a
            /// step at or past cap adds factor/(i-1). Example with Min 10, GP 2, Cap 4, Factor 6
            /// and level 5: i=2 gives 20, i=3 gives 40, i=4 adds 6/3 to give 42. A rarity not
            /// listed leaves everything zero and returns 0.
            /// </summary>
            public int GetMagic(Mode m, KartPartRarity r, int level)
            {
                int magic = 0;
                float gp = 0f;
                int cap = 0;
                float factor = 0f;
                switch (m)
                {
                    case Mode.Buy:
                        switch (r)
                        {
                            case KartPartRarity.Normal:
                                magic = buy_Min_Normal;
                                gp = (float)buy_GP_Normal;
                                cap = buy_Cap_Normal;
                                factor = (float)buy_Factor_Normal;
                                break;
                            case KartPartRarity.Rare:
                                magic = buy_Min_Rare;
                                gp = (float)buy_GP_Rare;
                                cap = buy_Cap_Rare;
                                factor = (float)buy_Factor_Rare;
                                break;
                            case KartPartRarity.Epic:
                                magic = buy_Min_Epic;
                                gp = (float)buy_GP_Epic;
                                cap = buy_Cap_Epic;
                                factor = (float)buy_Factor_Epic;
                                break;
                            case KartPartRarity.Undead:
                                magic = buy_Min_Undead;
                                gp = (float)buy_GP_Undead;
                                cap = buy_Cap_Undead;
                                factor = (float)buy_Factor_Undead;
                                break;
                        }
                        break;
                    case Mode.Sell:
                        switch (r)
                        {
                            case KartPartRarity.Normal:
                                magic = sell_Min_Normal;
                                gp = (float)sell_GP_Normal;
                                cap = sell_Cap_Normal;
                                factor = (float)sell_Factor_Normal;
                                break;
                            case KartPartRarity.Rare:
                                magic = sell_Min_Rare;
                                gp = (float)sell_GP_Rare;
                                cap = sell_Cap_Rare;
                                factor = (float)sell_Factor_Rare;
                                break;
                            case KartPartRarity.Epic:
                                magic = sell_Min_Epic;
                                gp = (float)sell_GP_Epic;
                                cap = sell_Cap_Epic;
                                factor = (float)sell_Factor_Epic;
                                break;
                            case KartPartRarity.Undead:
                                magic = sell_Min_Undead;
                                gp = (float)sell_GP_Undead;
                                cap = sell_Cap_Undead;
                                factor = (float)sell_Factor_Undead;
                                break;
                        }
                        break;
                }
                if(level >= 2)
                {
                    // The doubles are narrowed to float, and rounding to the nearest int happens
                    // only once, after the loop.
                    float magicFloat = magic;
                    for (int i = 2; i < level; i++)
                    {
                        if (i < cap)
                        {
                            magicFloat *= gp;
                        }
                        else
                        {
                            magicFloat += factor / (float)(i - 1);
                        }
                    }
                    return Mathf.RoundToInt(magicFloat);
                }
                return magic;
            }
        }

        /// <summary>
        /// Starting balance that GetCauldronMagic adds to the sell value of the flagged items; no
        /// method here changes it.
        /// </summary>
        public int magicLeft;
        public Magic magic = new Magic();
        /// <summary>
        /// Empty or "0" means no target, per IsTargetFull. The AddToCauldronTarget overloads set
        /// the type to "Part" or "Color".
        /// </summary>
        public string targetItemId = string.Empty;
        public string targetItemType = string.Empty;

        public Cauldron()
        {
        }

        public bool IsTargetFull()
        {
            return !string.IsNullOrEmpty(targetItemId) && targetItemId != "0";
        }

        /// <summary>
        /// Always returns true, so AddToCauldronTarget can chain it after its flag check in one
        /// short-circuit expression.
        /// </summary>
        public bool SetTargetItem(string id, string type)
        {
            this.targetItemId = id;
            this.targetItemType = type;
            return true;
        }
    }

    /// <summary>
    /// Created or replaced by LoadNewItems. Every new-item method dereferences it, so it must be
    /// loaded first.
    /// </summary>
    public ManagerNewItems managerNewItems;
    public List<KartPartStats> parts = new List<KartPartStats>();
    public List<KartColor> colors = new List<KartColor>();
    public List<KartStatsPlayer> cars = new List<KartStatsPlayer>();
    public Cauldron cauldron = new Cauldron();
    public string selCarId = string.Empty;

    public Garage()
    {
    }

    /// <summary>
    /// Simulates spending without changing any state. For a part target the level is the part's own
    /// level. For any other type the id is looked up as a color and the player's level is used. The
    /// pool is magicLeft plus the Sell value of every flagged part and color. Levels are then
    /// bought one at a time at the Buy cost of targetLevel+1. Returns true when at least one level
    /// is affordable.
    /// </summary>
    public bool GetCauldronMagic(out int levelUps, out int barCur, out int barTot)
    {
        levelUps = 0;
        barCur = 0;
        barTot = 0;
        int magic = 0;
        int targetLevel = 0;
        KartPartRarity targetRarity = KartPartRarity.Normal;
        if (this.cauldron.targetItemId != "0")
        {
            if (this.cauldron.targetItemType == "Part")
            {
                KartPartStats kartPartStats = this.GetPartById(this.cauldron.targetItemId);
                if (kartPartStats != null)
                {
                    targetLevel = kartPartStats.level;
                    targetRarity = kartPartStats.GetRarity();
                }
            }
            else
            {
                KartColor kartColor = this.GetColorById(this.cauldron.targetItemId);
                if (kartColor != null)
                {
                    // Colors carry no level of their own, so the player's level is used both here
                    // and in their sell value.
                    targetLevel = PlayerProfile.gameData.info.level;
                    targetRarity = kartColor.GetRarity();
                }
            }
        }
        int magicLeft = this.cauldron.magicLeft;
        foreach (KartPartStats current in this.parts)
        {
            if (current.inCauldron > 0)
            {
                magicLeft += this.cauldron.magic.GetMagic(Cauldron.Magic.Mode.Sell, current.GetRarity(), current.level);
            }
        }
        foreach (KartColor current2 in this.colors)
        {
            if (current2.inCauldron > 0)
            {
                magicLeft += this.cauldron.magic.GetMagic(Cauldron.Magic.Mode.Sell, current2.GetRarity(), PlayerProfile.gameData.info.level);
            }
        }
        // Example: pool 100 and target level 3, with Buy costs of 30, 50 and 80 for levels 4, 5
        // and 6. Paying 30 leaves 70, paying 50 leaves 20, and 20 < 80 stops the loop. The result
        // is levelUps 2, barCur 20, barTot 80.
        if (targetLevel > 0)
        {
            while (true)
            {
                magic = this.cauldron.magic.GetMagic(Cauldron.Magic.Mode.Buy, targetRarity, targetLevel + 1);
                // A cost of zero or below ends the loop. Otherwise a zero cost would always be
                // affordable and the loop would never stop.
                if (magic <= 0)
                {
                    break;
                }
                if (magicLeft >= magic)
                {
                    magicLeft -= magic;
                    targetLevel++;
                    levelUps++;
                }
                else
                {
                    barCur = magicLeft;
                    barTot = magic;
                    break;
                }
            }
        }
        else
        {
            barCur = magicLeft;
            barTot = 0;
        }
        return levelUps > 0;
    }

    /// <summary>
    /// Appends each item to its owned list and records it in managerNewItems, with "Color" as the
    /// type for colors and the part's part field as the type for parts. Null or empty arrays are
    /// skipped, and the list is saved once at the end.
    /// </summary>
    public void AddNewItems(KartPartStats[] newParts, KartColor[] newColors)
    {
        if (newParts != null && newParts.Length > 0)
        {
            foreach (KartPartStats kartPartStats in newParts)
            {
                this.parts.Add(kartPartStats);
                this.managerNewItems.newItems.Add(new NewItemChest(kartPartStats.id, kartPartStats.part));
            }
        }
        if (newColors != null && newColors.Length > 0)
        {
            foreach (KartColor kartColor in newColors)
            {
                this.colors.Add(kartColor);
                this.managerNewItems.newItems.Add(new NewItemChest(kartColor.id, "Color"));
            }
        }
        this.SaveNewItems();
    }

    /// <summary>
    /// Copies data into the owned item with the same id and never adds items. When both arguments
    /// are given, the part wins. Returns false when neither is given or the id is not owned.
    /// </summary>
    public bool SetItem(KartPartStats part, KartColor color)
    {
        if (part != null)
        {
            KartPartStats partById = this.GetPartById(part.id);
            if (!(partById != null))
            {
                return false;
            }
            partById.ClonePart(part);
            return true;
        }
        else
        {
            if (color != null)
            {
                KartColor colorById = this.GetColorById(color.id);
                if (!(colorById != null))
                {
                    return false;
                }
                colorById.CloneColor(color);
                return true;
            }
            return false;
        }
    }

    public KartStatsPlayer GetCarById(string id)
    {
        foreach (KartStatsPlayer current in this.cars)
        {
            if (current.id == id)
            {
                return current;
            }
        }
        return null;
    }

    /// <summary>
    /// Has no bounds check, so an index outside the list makes the List indexer throw.
    /// </summary>
    public KartStatsPlayer GetCarByIndex(int index)
    {
        return this.cars[index];
    }

    /// <summary>
    /// Returns -1 when the selected id matches no car.
    /// </summary>
    public int GetSelCarIndex()
    {
        return this.GetCarIndexById(this.selCarId);
    }

    public void SetSelCarByIndex(int index)
    {
        this.selCarId = this.GetCarByIndex(index).id;
    }

    public KartStatsPlayer GetSelCar()
    {
        return this.GetCarById(this.selCarId);
    }

    public int GetCarIndexById(string id)
    {
        for (int i = 0; i < this.cars.Count; i++)
        {
            if (this.cars[i].id == id)
            {
                return i;
            }
        }
        return -1;
    }

    public KartPartStats GetPartById(string id)
    {
        foreach (KartPartStats current in this.parts)
        {
            if (current.id == id)
            {
                return current;
            }
        }
        return null;
    }

    public KartColor GetColorById(string id)
    {
        foreach (KartColor current in this.colors)
        {
            if (current.id == id)
            {
                return current;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts only unseen entries; seen ones stay in the list until RefreshNewItemsList removes
    /// them.
    /// </summary>
    public int GetTotalNewItemsCount()
    {
        int count = 0;
        for (int i = 0; i < this.managerNewItems.newItems.Count; i++)
        {
            if (!this.managerNewItems.newItems[i].seen)
            {
                count++;
            }
        }
        return count;
    }

    public int GetNewItemCount(string itemType)
    {
        int count = 0;
        for (int i = 0; i < this.managerNewItems.newItems.Count; i++)
        {
            if (this.managerNewItems.newItems[i].type == itemType && !this.managerNewItems.newItems[i].seen)
            {
                count++;
            }
        }
        return count;
    }

    public bool IsItemNew(string itemId, string itemType)
    {
        if (this.managerNewItems.newItems.Count <= 0)
        {
            return false;
        }
        for (int i = 0; i < this.managerNewItems.newItems.Count; i++)
        {
            if (this.managerNewItems.newItems[i].id == itemId && this.managerNewItems.newItems[i].type == itemType && !this.managerNewItems.newItems[i].seen)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Marks only the first entry that matches both id and type, and saves even when nothing
    /// matched.
    /// </summary>
    public void MarkItemAsSeen(string itemId, string itemType)
    {
        for (int i = 0; i < this.managerNewItems.newItems.Count; i++)
        {
            if (this.managerNewItems.newItems[i].id == itemId && this.managerNewItems.newItems[i].type == itemType)
            {
                this.managerNewItems.newItems[i].seen = true;
                break;
            }
        }
        this.SaveNewItems();
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not shift entries that are still to be visited.
    /// </summary>
    public void RefreshNewItemsList()
    {
        for (int i = this.managerNewItems.newItems.Count - 1; i > -1; i--)
        {
            if (this.managerNewItems.newItems[i].seen)
            {
                this.managerNewItems.newItems.RemoveAt(i);
            }
        }
        this.SaveNewItems();
    }

    /// <summary>
    /// An item already flagged into the cauldron cannot become the target. A new target replaces
    /// the old one without touching any flags.
    /// </summary>
    public bool AddToCauldronTarget(KartPartStats kp)
    {
        return kp.inCauldron != 1 && this.cauldron.SetTargetItem(kp.id, "Part");
    }

    public bool AddToCauldronTarget(KartColor kc)
    {
        return kc.inCauldron != 1 && this.cauldron.SetTargetItem(kc.id, "Color");
    }

    /// <summary>
    /// Flags the item only when it is not the current target and not already flagged. The
    /// assignment runs only after both checks pass, and its comparison is always true, so the
    /// result is true exactly when the flag was set.
    /// </summary>
    public bool AddToCauldron(KartPartStats kp)
    {
        return (this.cauldron.targetItemType != "Part" || !(this.cauldron.targetItemId == kp.id)) && kp.inCauldron == 0 && (kp.inCauldron = 1) == 1;
    }

    public bool AddToCauldron(KartColor kc)
    {
        return (this.cauldron.targetItemType != "Color" || !(this.cauldron.targetItemId == kc.id)) && kc.inCauldron == 0 && (kc.inCauldron = 1) == 1;
    }

    public bool ResetCauldronTarget()
    {
        this.cauldron.SetTargetItem(string.Empty, string.Empty);
        return true;
    }

    /// <summary>
    /// Clears the flag only when it is exactly 1, and returns true only in that case.
    /// </summary>
    public bool RemoveFromCauldron(KartPartStats kp)
    {
        return kp.inCauldron == 1 && (kp.inCauldron = 0) == 0;
    }

    public bool RemoveFromCauldron(KartColor kc)
    {
        return kc.inCauldron == 1 && (kc.inCauldron = 0) == 0;
    }

    public bool IsInCauldronTarget(KartPartStats kp)
    {
        return this.cauldron.targetItemType == "Part" && this.cauldron.targetItemId == kp.id;
    }

    public bool IsInCauldronTarget(KartColor kc)
    {
        return this.cauldron.targetItemType == "Color" && this.cauldron.targetItemId == kc.id;
    }

    public bool IsInCauldron(KartPartStats kp)
    {
        return kp.inCauldron == 1;
    }

    public bool IsInCauldron(KartColor kc)
    {
        return kc.inCauldron == 1;
    }

    /// <summary>
    /// Deletes every flagged part and color from the owned lists, walking backwards so no entry is
    /// skipped. The target, its level and magicLeft are left unchanged here.
    /// </summary>
    public void UseCauldron()
    {
        for (int i = this.parts.Count - 1; i >= 0; i--)
        {
            if (this.IsInCauldron(this.parts[i]))
            {
                this.parts.RemoveAt(i);
            }
        }
        for (int j = this.colors.Count - 1; j >= 0; j--)
        {
            if (this.IsInCauldron(this.colors[j]))
            {
                this.colors.RemoveAt(j);
            }
        }
    }

    /// <summary>
    /// Unflags items while keeping them owned, which undoes AddToCauldron; the target stays set.
    /// </summary>
    public void ClearCauldron()
    {
        for (int i = 0; i < this.parts.Count; i++)
        {
            if (this.IsInCauldron(this.parts[i]))
            {
                this.RemoveFromCauldron(this.parts[i]);
            }
        }
        for (int j = 0; j < this.colors.Count; j++)
        {
            if (this.IsInCauldron(this.colors[j]))
            {
                this.RemoveFromCauldron(this.colors[j]);
            }
        }
    }

    public bool HasItemsInCauldron()
    {
        for (int i = 0; i < this.parts.Count; i++)
        {
            if (this.IsInCauldron(this.parts[i]))
            {
                return true;
            }
        }
        for (int j = 0; j < this.colors.Count; j++)
        {
            if (this.IsInCauldron(this.colors[j]))
            {
                return true;
            }
        }
        return false;
    }

    public List<KartPartStats> GetPartsInCauldron()
    {
        List<KartPartStats> list = new List<KartPartStats>();
        for (int i = 0; i < this.parts.Count; i++)
        {
            if (this.IsInCauldron(this.parts[i]))
            {
                list.Add(this.parts[i]);
            }
        }
        return list;
    }

    public List<KartColor> GetColorsInCauldron()
    {
        List<KartColor> list = new List<KartColor>();
        for (int i = 0; i < this.colors.Count; i++)
        {
            if (this.IsInCauldron(this.colors[i]))
            {
                list.Add(this.colors[i]);
            }
        }
        return list;
    }

    /// <summary>
    /// Updates the existing car in place through SetStats. An index at or past the count only logs
    /// a message.
    /// </summary>
    public void SetCarAt(KartStatsPlayer newCar, int index)
    {
        if (index < this.cars.Count)
        {
            this.cars[index].SetStats(newCar);
        }
        else
        {
            Debug.Log("index cars out of range!");
        }
    }

    public void SetCarItemById(string carId, string itemId, string itemType)
    {
        KartStatsPlayer carById = this.GetCarById(carId);
        if (carById != null)
        {
            carById.SetItem(itemId, itemType);
        }
    }

    /// <summary>
    /// A part id is checked against all six part slots. Any itemType other than "Part" or "Color"
    /// returns false.
    /// </summary>
    public bool IsItemEquiped(int carIndex, string itemId, string itemType)
    {
        if (itemType == "Part")
        {
            if (this.cars[carIndex].cockpit == itemId || this.cars[carIndex].front == itemId || this.cars[carIndex].rear == itemId || this.cars[carIndex].frontwheel == itemId || this.cars[carIndex].rearwheel == itemId || this.cars[carIndex].spoiler == itemId)
            {
                return true;
            }
        }
        else
        {
            if (itemType == "Color" && this.cars[carIndex].color == itemId)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsItemEquiped(string itemId, string itemType)
    {
        for (int i = 0; i < this.cars.Count; i++)
        {
            if (this.IsItemEquiped(i, itemId, itemType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first car that has the item equipped. Any type other than "Color" is checked as
    /// a part.
    /// </summary>
    public KartStatsPlayer GetCarByItem(string itemId, string itemType)
    {
        using (List<KartStatsPlayer>.Enumerator enumerator = this.cars.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KartStatsPlayer current = enumerator.Current;
                if (itemType == "Color")
                {
                    if (current.IsColorEquiped(itemId))
                    {
                        return current;
                    }
                }
                else
                {
                    if (current.IsPartEquiped(itemId))
                    {
                        return current;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the localized model name and adds an " n/m" suffix when several owned cars share the
    /// same cockpit car. The garage is read through PlayerProfile rather than this instance.
    /// Example: three cars of one model with stats second in the list. The first raises
    /// sameCarCount to 2, the match sets carNumber to 2 and the third raises the count to 3, giving
    /// "Name 2/3".
    /// </summary>
    public string GetCarName(KartStatsPlayer stats)
    {
        int sameCarCount = 1;
        int carNumber = 1;
        for (int i = 0; i < PlayerProfile.gameData.garage.cars.Count; i++)
        {
            if (PlayerProfile.gameData.garage.cars[i].id == stats.id)
            {
                carNumber = sameCarCount;
            }
            else
            {
                if (PlayerProfile.gameData.garage.cars[i].GetCockpit().car == stats.GetCockpit().car)
                {
                    sameCarCount++;
                }
            }
        }
        return Localization.Get("Car_Name_" + stats.GetCarName(), true) + ((sameCarCount <= 1) ? string.Empty : (" " + carNumber + "/" + sameCarCount));
    }

    /// <summary>
    /// Writes each car as id,cockpit,front,rear,frontwheel,rearwheel,spoiler,color, with ";"
    /// between cars and none after the last. An empty garage gives an empty string.
    /// </summary>
    public string GetGarageString()
    {
        string garageString = string.Empty;
        for (int i = 0; i < this.cars.Count; i++)
        {
            KartStatsPlayer kartStatsPlayer = this.cars[i];
            garageString += kartStatsPlayer.id + "," + kartStatsPlayer.cockpit + "," + kartStatsPlayer.front + "," + kartStatsPlayer.rear + "," + kartStatsPlayer.frontwheel + "," + kartStatsPlayer.rearwheel + "," + kartStatsPlayer.spoiler + "," + kartStatsPlayer.color;
            if (i < this.cars.Count - 1)
            {
                garageString += ";";
            }
        }
        return garageString;
    }

    public void SaveNewItems()
    {
        // The login id is appended to the key so each account keeps its own list, so the login
        // must be set before saving or loading.
        string key = "PlayerNewItems" + PlayerProfile.gameData.login.id;
        string value = JsonUtility.ToJson(this.managerNewItems);
        PlayerPrefs.SetString(key, value);
    }

    public void LoadNewItems()
    {
        string key = "PlayerNewItems" + PlayerProfile.gameData.login.id;
        string json = PlayerPrefs.GetString(key, string.Empty);
        if (string.IsNullOrEmpty(json))
        {
            this.managerNewItems = new ManagerNewItems();
        }
        else
        {
            this.managerNewItems = JsonUtility.FromJson<ManagerNewItems>(json);
        }
        // Loading also purges entries already seen and writes the pruned list back.
        this.RefreshNewItemsList();
    }
}

/*
 * Describes kart configurations and part stats. KartStatsPlayer stores part ids as strings, with
 * "0" meaning unset, and looks up each part in the player profile's garage. KartStatsGhost holds
 * the part stat objects themselves and finds them by part name. KartPartStats is the per-part
 * record, and KartStatsManager is a lazily created singleton that loads a garage from a JSON
 * resource.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class KartStatsPlayer : KartStatsBase
{
    /// <summary>
    /// "0" is the unset value that IsValidCar checks for.
    /// </summary>
    public string id = "0";
    public string cockpit = "0";
    public string front = "0";
    public string rear = "0";
    public string frontwheel = "0";
    public string rearwheel = "0";
    public string spoiler = "0";
    public string color = "0";

    public KartStatsPlayer (string id, string cockpit, string front, string rear, string frontwheel, string rearwheel, string spoiler, string color)
    {
        this.id = id;
        this.cockpit = cockpit;
        this.front = front;
        this.rear = rear;
        this.frontwheel = frontwheel;
        this.rearwheel = rearwheel;
        this.spoiler = spoiler;
        this.color = color;
    }

    /// <summary>
    /// Copying goes through SetStats, so the copy also runs GetFullStats(true).
    /// </summary>
    public KartStatsPlayer (KartStatsPlayer other)
    {
        this.SetStats (other);
    }

    public void SetStats (KartStatsPlayer other)
    {
        this.id = other.id;
        this.cockpit = other.cockpit;
        this.front = other.front;
        this.rear = other.rear;
        this.frontwheel = other.frontwheel;
        this.rearwheel = other.rearwheel;
        this.spoiler = other.spoiler;
        this.color = other.color;

        // GetFullStats(true) is called after every change to the ids, here and in SetItem.
        GetFullStats (true);
    }

    public void SetItem (string itemId, string itemType)
    {
        // Matching ignores case. A type that matches no case changes nothing but still reaches
        // GetFullStats, and a null itemType throws.
        switch (itemType.ToLower ()) {
        case "front":
            this.front = itemId;
            break;
        case "cockpit":
            this.cockpit = itemId;
            break;
        case "rear":
            this.rear = itemId;
            break;
        case "frontwheel":
            this.frontwheel = itemId;
            break;
        case "rearwheel":
            this.rearwheel = itemId;
            break;
        case "spoiler":
            this.spoiler = itemId;
            break;
        case "color":
            this.color = itemId;
            break;
        }

        GetFullStats (true);
    }

    public bool IsValidCar ()
    {
        // Color is not checked, so a kart whose color is "0" still counts as valid.
        return this.id != "0" &&
        this.cockpit != "0" &&
        this.front != "0" &&
        this.rear != "0" &&
        this.frontwheel != "0" &&
        this.rearwheel != "0" &&
        this.spoiler != "0";
    }

    public bool IsPartEquiped (string id)
    {
        // Checks the six part slots but not id or color; colors are checked by IsColorEquiped.
        if (cockpit == id)
            return true;
        if (front == id)
            return true;
        if (rear == id)
            return true;
        if (frontwheel == id)
            return true;
        if (rearwheel == id)
            return true;
        if (spoiler == id)
            return true;

        return false;
    }

    public bool IsColorEquiped (string id)
    {
        if (color == id)
            return true;

        return false;
    }

    public string GetCarName ()
    {
        // The car name is taken from the car field of the cockpit part.
        return GetCockpit ().car;
    }

    public string GetItemId (string itemType)
    {
        switch (itemType.ToLower ()) {
        case "front":
            return this.front;
        case "cockpit":
            return this.cockpit;
        case "rear":
            return this.rear;
        case "frontwheel":
            return this.frontwheel;
        case "rearwheel":
            return this.rearwheel;
        case "spoiler":
            return this.spoiler;
        case "color":
            return this.color;
        }

        // Unknown types return an empty string rather than "0".
        return string.Empty;
    }

    public override KartPartStats GetFront ()
    {
        // Each getter looks up its stored id through PlayerProfile.gameData.garage on every call;
        // nothing is cached here.
        return PlayerProfile.gameData.garage.GetPartById (front);
    }

    public override KartPartStats GetCockpit ()
    {
        return PlayerProfile.gameData.garage.GetPartById (cockpit);
    }

    public override KartPartStats GetRear ()
    {
        return PlayerProfile.gameData.garage.GetPartById (rear);
    }

    public override KartPartStats GetFrontWheel ()
    {
        return PlayerProfile.gameData.garage.GetPartById (frontwheel);
    }

    public override KartPartStats GetRearWheel ()
    {
        return PlayerProfile.gameData.garage.GetPartById (rearwheel);
    }

    public override KartPartStats GetSpoiler ()
    {
        return PlayerProfile.gameData.garage.GetPartById (spoiler);
    }

    public override KartColor GetColor ()
    {
        return PlayerProfile.gameData.garage.GetColorById (color);
    }
}

[Serializable]
public class KartStatsGhost : KartStatsBase
{
    public KartColor color;
    public List<KartPartStats> parts;

    public KartStatsGhost (KartStatsGhost other)
    {
        // Parts are copied one by one with the KartPartStats copy constructor, while color is
        // assigned directly.
        this.color = other.color;
        this.parts = new List<KartPartStats> ();
        for (int i = 0; i < other.parts.Count; i++)
            this.parts.Add (new KartPartStats (other.parts [i]));
    }

    public KartStatsGhost (KartStatsBase other)
    {
        // Parts are added in this order: front, cockpit, rear, front wheel, rear wheel, spoiler.
        // Each entry is whatever the source's getter returns.
        parts = new List<KartPartStats> ();
        this.parts.Add (other.GetFront ());
        this.parts.Add (other.GetCockpit ());
        this.parts.Add (other.GetRear ());
        this.parts.Add (other.GetFrontWheel ());
        this.parts.Add (other.GetRearWheel ());
        this.parts.Add (other.GetSpoiler ());
        this.color = other.GetColor ();
    }

    public KartStatsGhost (List<KartPartStats> parts)
    {
        this.parts = new List<KartPartStats> ();
        // The list is new but holds the same part objects as the argument, and color is left
        // unset.
        this.parts.AddRange (parts);
    }

    private KartPartStats GetPart (string partType)
    {
        // Compares part names ignoring case and returns the first match, or null when none
        // matches.
        foreach (KartPartStats part in parts) {
            if (part.part.ToLower () == partType.ToLower ())
                return part;
        }

        return null;
    }

    public override KartPartStats GetFront ()
    {
        return GetPart ("front");
    }

    public override KartPartStats GetCockpit ()
    {
        return GetPart ("cockpit");
    }

    public override KartPartStats GetRear ()
    {
        return GetPart ("rear");
    }

    public override KartPartStats GetFrontWheel ()
    {
        return GetPart ("frontwheel");
    }

    public override KartPartStats GetRearWheel ()
    {
        return GetPart ("rearwheel");
    }

    public override KartPartStats GetSpoiler ()
    {
        return GetPart ("spoiler");
    }

    public override KartColor GetColor ()
    {
        return color;
    }
}

[Serializable]
public class KartPartStats
{
    //-- Variables
    public string id; //Example: aqua_01_common_frontwheels
    public string car; //Example: aqua_01
    public string part; //Example: frontwheels
    public string rarity; //Example: common
    public int level;
    public int speed;
    public int acceleration;
    public int handling;
    public int drifting;
    public int boost;
    public int offroad;
    public int weight;
    public string specialType;
    public int specialPoints;

    public int inCauldron;

    public KartPartStats ()
    {
    }

    /// <summary>
    /// Field-by-field copy; ClonePart does the same into an existing object.
    /// </summary>
    public KartPartStats (KartPartStats other)
    {
        id = other.id;
        car = other.car;
        part = other.part;
        rarity = other.rarity;
        level = other.level;
        speed = other.speed;
        acceleration = other.acceleration;
        handling = other.handling;
        drifting = other.drifting;
        boost = other.boost;
        offroad = other.offroad;
        weight = other.weight;
        specialType = other.specialType;
        specialPoints = other.specialPoints;
        inCauldron = other.inCauldron;
    }

    public void ClonePart (KartPartStats other)
    {
        this.id = other.id;
        this.car = other.car;
        this.part = other.part;
        this.rarity = other.rarity;
        this.level = other.level;
        this.speed = other.speed;
        this.acceleration = other.acceleration;
        this.handling = other.handling;
        this.drifting = other.drifting;
        this.boost = other.boost;
        this.offroad = other.offroad;
        this.weight = other.weight;
        this.specialType = other.specialType;
        this.specialPoints = other.specialPoints;
        this.inCauldron = other.inCauldron;
    }

    //-- Functions
    public KartPartRarity GetRarity ()
    {
        // Parsing ignores case. It throws when rarity is null or is not a member name of
        // KartPartRarity.
        return (KartPartRarity)Enum.Parse (typeof(KartPartRarity), this.rarity, true);
    }

    public KartSpecialType GetSpecialType ()
    {
        // A null or empty specialType means KartSpecialType.None. Any other text must name a
        // member, ignoring case, or Enum.Parse throws.
        if (this.specialType != null && this.specialType.Length > 0)
            return (KartSpecialType)Enum.Parse (typeof(KartSpecialType), this.specialType, true);
        else
            return KartSpecialType.None;
    }

    public string GetDescriptionString ()
    {
        // The localized text for the rarity serves as the format string. The localized part
        // category fills {0} and the localized character name fills {1}.
        return string.Format (Localization.Get ("Item_Desc_" + rarity), Localization.Get ("KartPartCategory_" + part), Localization.Get ("Character_Name_" + car));
    }
}

public class KartStatsManager
{
    //-- Singleton
    private static KartStatsManager instance { get; set; }

    /// <summary>
    /// Created on first access; the private constructor leaves this property as the only way to get
    /// an instance.
    /// </summary>
    public static KartStatsManager Instance {
        get {
            if (instance == null)//If no instance was found
            {
                instance = new KartStatsManager ();//Set the instance to the new instance we are creating here.
            }

            return instance;//Return the instance whether we created a new one or just used what already exists.
        }
    }

    //-- Path to read from file
    const string garageJsonFilePath = "Data/playerGarage";

    //-- Constructor
    private KartStatsManager ()
    {
    }

    public Garage CreateTestGarage ()
    {
        // Resources.Load searches Resources folders and takes the path without a file extension.
        TextAsset garageAsset = Resources.Load<TextAsset> (garageJsonFilePath);

        // When the asset is missing, null is returned, and callers must handle that.
        if (garageAsset) {
            string json = garageAsset.text;
            Garage garage;

            // JsonUtility fills only the public or serializable fields of Garage whose names match
            // keys in the JSON.
            garage = JsonUtility.FromJson<Garage> (json);
            Console.Log ("player stash loaded!");
        
            return garage;
        } else
            return null;
    }
}

/*
 * Keeps the player's trophies, each a record of a cup result with its place, points, league and
 * colour strings. AddTrophy refuses a trophy already in the list, and GetTrophyById returns the
 * first trophy with the given id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class TrophyRoom
{
    [Serializable]
    public class Trophy
    {
        public string id = string.Empty;
        public string context = string.Empty;
        public string name = string.Empty;
        public int place;
        public int total;
        public int points;
        public int league;
        public string cupType = string.Empty;
        public string cupTheme=string.Empty;
        public string cupDiff=string.Empty;
        public string metalDark=string.Empty;
        public string metalMedium=string.Empty;
        public string metalLight=string.Empty;
        public string fabricDark=string.Empty;
        public string fabricMedium=string.Empty;
        public string fabricLight=string.Empty;
        public string date=string.Empty;
    }
    
    public List<Trophy> trophies = new List<Trophy>();
    
    public bool AddTrophy(Trophy t)
    {
        // Contains compares by reference here, since Trophy has no equality override, so two
        // separate objects with the same id are both added.
        if (!this.trophies.Contains(t))
        {
            this.trophies.Add(t);
            return true;
        }
        return false;
    }
    
    public Trophy GetTrophyById(string id)
    {
        foreach (Trophy trophy in this.trophies)
        {
            if (trophy.id == id)
                return trophy;
        }
        // Returns null when no trophy has the id.
        return null;
    }
}

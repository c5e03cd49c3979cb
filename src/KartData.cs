/*
 * Serializable container for kart stats and colors, filled from JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class KartData
{
    public List<KartStatsBase> karts;
    public List<KartColor> colors;
}

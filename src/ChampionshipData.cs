/*
 * Data records handed to championship grid cells: one wraps a cup and the other a trophy, each
 * with a click callback and a centring callback. Both constructors take the centring callback
 * before the click callback, unlike the field order.
 */
using UnityEngine;

public class ChampionshipData
{
    public Cup cup;
    public OnPressChampionship callbackClick;
    public OnCenterChampionshipCoat callbackCenter;

    public ChampionshipData(Cup cup, OnCenterChampionshipCoat callbackCenter, OnPressChampionship callbackClick)
    {
        this.cup = cup;
        this.callbackClick = callbackClick;
        this.callbackCenter = callbackCenter;
    }
}

public class TrophyData
{
    public TrophyRoom.Trophy trophy;
    public OnPressChampionship callbackClick;
    public OnCenterChampionshipCoat callbackCenter;

    public TrophyData(TrophyRoom.Trophy trophy, OnCenterChampionshipCoat callbackCenter, OnPressChampionship callbackClick)
    {
        this.trophy = trophy;
        this.callbackClick = callbackClick;
        this.callbackCenter = callbackCenter;
    }
}

/*
 * Holds token and ticket counts together in one serializable record.
 */
using UnityEngine;
using System;

[Serializable]
public class Pocket
{
    public int tokens;
    public int tickets;
}

/*
 * Pairs a level-up result code with the returned player info.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MsgReturnPlayerLevelUp
{
    public string							Ret = string.Empty;
	public PlayerInfo						PlayerInfo;
}

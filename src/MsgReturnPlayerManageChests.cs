/*
 * Pairs a chest-management result code with the returned slots.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MsgReturnPlayerManageChests
{
    public string							Ret = string.Empty;
	public Slots							Slots;
}

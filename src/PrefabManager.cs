/*
 * Static, global access point for the active PrefabEntity; only code in the same assembly, such as
 * PrefabContainer, can assign it.
 */
using UnityEngine;

public class PrefabManager
{
	public static PrefabEntity PrefabEntity { get; internal set; }
}

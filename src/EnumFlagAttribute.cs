/*
 * Marker attribute with no state; its constructor does nothing.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
	public EnumFlagAttribute ()
	{

	}
}

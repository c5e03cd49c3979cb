/*
 * Thin static pass-throughs to Unity's Physics raycast and sphere-overlap queries. Each method
 * forwards its arguments unchanged and returns the Physics result.
 */
using UnityEngine.Bindings;
using UnityEngine.Scripting;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Collections;

using UnityEngine;
using UnityEngine.Internal;
using UnityEngineInternal;

internal static class OnWheelsPhysics
{
	// https://docs.unity3d.com/ScriptReference/Physics.Raycast.html
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return Physics.Raycast(origin, direction, maxDistance, layerMask); }
    /// <summary>
    /// The DefaultValue attributes only describe Unity's defaults and do not make the parameters
    /// optional, so callers must pass every argument.
    /// </summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, [DefaultValue("Mathf.Infinity")] float maxDistance, [DefaultValue("DefaultRaycastLayers")] int layerMask, [DefaultValue("QueryTriggerInteraction.UseGlobal")] QueryTriggerInteraction queryTriggerInteraction)
    { return Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }
    /// <summary>
    /// Uses Unity's defaults of infinite distance and the default raycast layers.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo)
    { return Physics.Raycast(ray, out hitInfo); }
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    { return Physics.Raycast(ray, out hitInfo, maxDistance, layerMask); }
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    { return Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask); }

    /// <summary>
    /// These RaycastAll overloads allocate a new hit array on each call.
    /// </summary>
    public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return Physics.RaycastAll(ray, maxDistance, layerMask); }
    public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return Physics.RaycastAll(ray, maxDistance); }
	public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layermask) { return Physics.RaycastAll(origin, direction, maxDistance, layermask); }

    /// <summary>
    /// Writes hits into the caller's array and returns how many were stored; hits beyond the
    /// array's length are dropped, and no array is allocated.
    /// </summary>
    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layermask) { return Physics.RaycastNonAlloc(origin, direction, results, maxDistance, layermask); }


	// https://docs.unity3d.com/ScriptReference/Physics.OverlapSphereNonAlloc.html
	public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] colliders, int mask)
	{
		// Follows the same pattern, filling the caller's collider array and returning the count,
		// capped at its length.
		return Physics.OverlapSphereNonAlloc(position, radius, colliders, mask);
	}
}

using UnityEngine;

/// <summary>
/// A position and rotation taken from a transform (or made up), that can be moved and turned
/// without touching any scene object. The directions follow the rotation.
/// </summary>
public class TransformContainer
{
	public Vector3 position;
	public Quaternion rotation;

	public Vector3 forward { get { return rotation * Vector3.forward; } }
	public Vector3 up { get { return rotation * Vector3.up; } }
	public Vector3 right { get { return rotation * Vector3.right; } }

	public TransformContainer(Transform transform)
	{
		if (transform == null)
		{
			position = Vector3.zero;
			rotation = Quaternion.identity;
			return;
		}
		position = transform.position;
		rotation = transform.rotation;
	}

	public TransformContainer(TransformContainer other)
	{
		position = other.position;
		rotation = other.rotation;
	}

	public TransformContainer(Vector3 position, Quaternion rotation)
	{
		this.position = position;
		this.rotation = rotation;
	}
}

/*
 * Component with no members of its own, marked to run in edit mode as well as play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneViewCameraFollower : MonoBehaviour
{
}

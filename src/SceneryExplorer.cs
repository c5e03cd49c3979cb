/*
 * Holds the state of a scenery-browsing scene: ground, skybox, background and camera references,
 * plus skin and scenery option lists with their selected indices. It only rebuilds an empty child
 * container on request and, each frame, forwards nonzero camera rotation axes to the editor
 * camera.
 */
using UnityEngine;

class SceneryExplorer : KartMonoBehaviour
{

    public GameObject ground;
    public GameObject skybox;
    public Transform background;
    public TrackEditorCamera editorCamera;
    internal Transform container;

    internal string[] skinOptions;
    internal int skinSelected;
    internal SkinData[] skins;

    internal string[] sceneryOptions;
    internal int scenerySelected;

    internal void ClearContainer()
    {
        if (container != null)
        {
            DestroyImmediate(container.gameObject);

        }
        container = new GameObject("Container").transform;
        container.SetParent(transform);
    }

    void Update()
    {
        Vector2 rotationInput = new Vector2(Input.GetAxis("CameraRotHorizontal"), Input.GetAxis("CameraRotVertical"));
        if (!rotationInput.Equals(Vector3.zero))
        {
            editorCamera.AddRotationInput(rotationInput);
        }
    }
}

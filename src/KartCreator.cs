/*
 * Holds the state of a kart-building scene: ground, skybox, camera and grid references, option
 * lists and selected indices for each part and color, the built kart and its parts, and three sets
 * of custom material colors. Apart from container, none of these fields is assigned here. The
 * class itself only rebuilds an empty child container and forwards camera rotation input each
 * frame.
 */
using UnityEngine;
using System;

public class KartCreator : MonoBehaviour {

    public GroundBehaviour ground;
    public GameObject skybox;
    public TrackEditorCamera editorCamera;
    public Transform grid;

    internal Transform container;

    internal string[] themeOptions;
    internal int themeSelected;
    internal string[] kartTypeOptions;
    internal string[] kartColorOptions;
    internal string[] rarityOptions;
    internal int selectedCockpit;
    internal int selectedFront;
    internal int selectedRear;
    internal int selectedSpoiler;
    internal int selectedFrontWheel;
    internal int selectedRearWheel;
    internal int selectedKartColor;
    internal int selectedKartColorRarity;


    internal Transform kartTransform;
    internal KartBuild kart;

    internal KartCockpit cockpit;
    internal KartEnd front;
    internal KartEnd rear;
    internal KartSpoiler spoiler;
    internal KartWheel frontWheel;
    internal KartWheel rearWheel;

    internal KartColor kartColor;
    internal Color customColor1_Main;
    internal Color customColor1_Specular;
    internal Color customColor1_Rim;
    internal int customColor1_Shininess;

    internal Color customColor2_Main;
    internal Color customColor2_Specular;
    internal Color customColor2_Rim;
    internal int customColor2_Shininess;


    internal Color customColor3_Main;
    internal Color customColor3_Specular;
    internal Color customColor3_Rim;
    internal int customColor3_Shininess;

    /// <summary>
    /// Destroys the previous container at once with DestroyImmediate, so it is gone before the new
    /// empty child named Container is created under this object; the first call only creates one.
    /// </summary>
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

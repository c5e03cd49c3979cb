using UnityEngine;

public class EduDebug : MonoBehaviour {

    public GameObject EduMenuDebug;

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

    public void OpenDebugWindow()
    {
        EduMenuDebug.SetActive(true);
    }
}

using UnityEngine;

public class KartsData : MonoBehaviour
{
    //-- Singleton
    private static KartsData instance {get;set;}

    public static KartsData Instance {
        get {
            if (instance == null)//If no instance was found
            {
                instance = new GameObject ("KartsData").AddComponent<KartsData> ();//Set the instance to the new instance we are creating here.
            }

            return instance;//Return the instance whether we created a new one or just used what already exists.
        }
    }

    //-- Path to read from file
    const string partsJsonFilePath = "Data/kartData";

    public KartData data;

    //-- Constructor
    private KartsData ()
    {
    }

    void Awake ()
    {
        LoadKartsData ();
    }

    //-- Functions
    public void LoadKartsData ()
    {
        TextAsset partsAsset = Resources.Load<TextAsset> (partsJsonFilePath);
        if (partsAsset) {
            string json = partsAsset.text;
            data = JsonUtility.FromJson<KartData> (json);
            Debug.Log ("kart data loaded!");
        } else {
            Debug.Log ("problem loading kart data!");
        }
    }
}

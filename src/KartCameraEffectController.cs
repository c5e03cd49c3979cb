using UnityEngine;

public class KartCameraEffectController : MonoBehaviour
{
    public FXScale boostEffect;
    

    // Use this for initialization
    void Start()
    {
        boostEffect.status = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (KartBehaviour.instance != null)
        {
            boostEffect.status = KartBehaviour.instance.kartPhysics.GetBoostFX();
        }
        else
        {
            boostEffect.status = 0;
        }
    }
}

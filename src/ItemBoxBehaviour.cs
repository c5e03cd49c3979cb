/*
 * Turns a trigger volume into an item pickup. Trigger callbacks record an eligible kart in
 * lastKart, and the next Update gives that kart a random item. The box then deactivates itself and
 * schedules Reactive after RELOAD_TIME seconds.
 */
using System;
using UnityEngine;

class ItemBoxBehaviour : KartMonoBehaviour
{
    const float RELOAD_TIME = 5.0f;

    KartBehaviour lastKart;

    private void Awake()
    {
        // Both enter and stay are hooked so that a kart already inside the volume is also
        // registered on a later frame once it no longer holds an item.
        var ce = gameObject.GetComponentInChildren<CollisionEventsToEvents>();

        ce.OnTriggerEnterEvent += RegisterKart;
        ce.OnTriggerStayEvent += RegisterKart;
    }

    private void Update()
    {
        RegistreWeapon();
    }

    public void RegisterKart(GameObject colliderGo, Collider other)
    {
        var kart = other.GetComponentInParent<KartBehaviour>();

        // Karts already holding an item are ignored; when several qualify in one frame, the last
        // callback wins.
        if (kart != null && !kart.hasItem)
        {
            lastKart = kart;
        }
    }

    void RegistreWeapon()
    {
        if (lastKart == null)
            return;

        lastKart.SetNewItem(Randomize(), false);
        DesactiveItemBox();
        // Clearing the field ensures that one registration hands out exactly one item.
        lastKart = null;
    }

    void DesactiveItemBox()
    {
        gameObject.SetActive(false);
        CreateEffect();

        Invoke(Reactive, RELOAD_TIME);
    }

    void Reactive()
    {
        gameObject.SetActive(true);
        CreateEffect();
    }

    ItemsEnum Randomize()
    {
        // Each branch covers a 0.1 band, so boost and missile each get about 30% and ray and
        // explosion about 20%; for example, 0.55 gives boost.
        var rand = UnityEngine.Random.Range(0f, 1f);
        if (rand > .9)
        {
            return ItemsEnum.ray;
        }
        if (rand > .8)
        {
            return ItemsEnum.boost;
        }
        if (rand > .7)
        {
            return ItemsEnum.missile;
        }
        if (rand > .6)
        {
            return ItemsEnum.explosion;
        }
        if (rand > .5)
        {
            return ItemsEnum.boost;
        }
        if (rand > .4)
        {
            return ItemsEnum.missile;
        }
        if (rand > .3)
        {
            return ItemsEnum.ray;
        }
        if (rand > .2)
        {
            return ItemsEnum.boost;
        }
        if (rand > .1)
        {
            return ItemsEnum.missile;
        }

        return ItemsEnum.explosion;
    }

    void CreateEffect()
    {

    }
}

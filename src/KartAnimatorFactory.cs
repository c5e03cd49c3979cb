/*
 * Builds kart part animation controllers for races or for the garage. Both public methods find the
 * part's child Animator. CreateController then attaches the controller type chosen by the part's
 * animType to a given visual object. The public method calls Init or InitForGarage on the result
 * and enables it.
 */
using UnityEngine;

public class KartAnimatorFactory : MonoBehaviour
{
    public KartAnimatorFactory()
    {
    }

    #region Create Controllers
    // Kart Component of KartParts
    private static KartPartAnimationController CreateController(GameObject visual, KartPart part, Animator animController)
    {
        KartPartAnimationController controller = null;

        // Unity's bool test on an Animator is false when none was found. With no Animator or no
        // controller asset, null is returned and the part gets no animation.
        if (animController && part.animControl != null)
        {
            // The part's controller asset is put on the Animator before the switch. It therefore
            // stays assigned even when animType matches no case and null is returned.
            animController.runtimeAnimatorController = part.animControl;

            switch (part.animType)
            {
                case (PartAnimatorType.SingleClip):
                    // Components go on the given visual object, not on the part, so several parts
                    // can add controllers to one object.
                    controller = visual.AddComponent<KartPartAnimationController>();
                    break;
                case (PartAnimatorType.CockpitAnimator):
                    controller = visual.AddComponent<KartCockpitAnimationController>();
                    break;
                case (PartAnimatorType.AnimateWithSpeed):
                    controller = visual.AddComponent<KartPartAnimateWithSpeedController>();
                    break;
                case (PartAnimatorType.AnimateWithTurn):
                    controller = visual.AddComponent<KartPartAnimateWithTurnController>();
                    break;
                default:
                    break;
            }
        }
        return controller;
    }

    public static KartPartAnimationController CreateAnimationController(KartBehaviour kart, KartPart part)
    {
        Animator thisAnimController = part.GetComponentInChildren<Animator>();

        KartPartAnimationController partController = CreateController (kart.visual.gameObject, part, thisAnimController);

        if (partController != null)
        {
            partController.Init(thisAnimController, kart);
            partController.enabled = true;
        }

        return partController;
    }

    public static KartPartAnimationController CreateAnimationControllerForGarage(GameObject visual, KartPart part, bool cheerUp)
    {
        Animator thisAnimController = part.GetComponentInChildren<Animator>();
        KartPartAnimationController partController = CreateController (visual, part, thisAnimController);

        if (partController != null)
        {
            partController.InitForGarage(thisAnimController, cheerUp);
            partController.enabled = true;
        }

        return partController;
    }
    #endregion Create Controllers
}

/*
 * Relays ActivateHandObject calls to the shared SetVisuals instance's ActivateProperHandImplement
 * method.
 */
using UnityEngine;

public class AnimationFunctions : MonoBehaviour {

	public void ActivateHandObject()
    {
        SetVisuals.GetInstance().ActivateProperHandImplement();
    }

}

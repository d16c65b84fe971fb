/*
 * Repeatedly moves the object to local Y -0.6 with a buzz sound.
 */
using UnityEngine;

public class floorBright : MonoBehaviour
{
    public void StartFloor()
    {
        LeanTween.moveLocalY(gameObject, -0.6f, 1f).setLoopClamp();
        AudioController.Play("buzz", transform);
		
    }
}

/*
 * Any collider entering this trigger asks the game's TutorialManager to check for a tutorial
 * message.
 */
using UnityEngine;

public class tutorial : MonoBehaviour
{
    private GameManager manager;

    public BoxCollider colliderBox;
    
    void OnTriggerEnter(Collider other)
    {
        GameManager.Instance.TutorialManager.tutorial();
    }
}

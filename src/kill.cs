using UnityEngine;

public class kill : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Any collider entering this trigger kills the player; there is no tag or layer check.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        GameManager.Instance.KillPlayer();


   }
}

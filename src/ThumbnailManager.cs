/*
 * A component with an empty Awake; attaching it adds no behavior.
 */
using UnityEngine;

public class ThumbnailManager : MonoBehaviour {
	void Awake() {
	}
}

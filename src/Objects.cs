/*
 * Exposes the dialog prefab through a static self, reassigned on every Awake.
 */
using UnityEngine;

public class Objects : MonoBehaviour {

	public GameObject dialogPrefab;

	public static Objects self {
		get;
		private set;
	}

	void Awake () {
		self = this;
	}

}

/*
 * Activates every GameObject in targets when this component's Start runs.
 */
using UnityEngine;

public class ActiveOnStart : MonoBehaviour {
	public GameObject[] targets;

	void Start () {
		foreach (var go in targets)
			go.SetActive(true);
	}
}

using UnityEngine;

/// <summary>
/// Both Unity message methods are empty, so this component has no behaviour when attached.
/// </summary>
public class ButtonFormation : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

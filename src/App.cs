using UnityEngine;
using System.Runtime.InteropServices;

public class App : MonoBehaviour {

    /// <summary>
    /// The native library must be present on the platform, or calling PrintANumber fails at
    /// runtime.
    /// </summary>
    [DllImport("Foo")]
    private static extern int PrintANumber();

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

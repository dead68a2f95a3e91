/*
 * Loads common_scene additively on Awake unless an object tagged CommonScene already exists.
 */
using UnityEngine;

public class LoadCommonObject : MonoBehaviour {

    void Awake()
    {
        if (GameObject.FindGameObjectWithTag("CommonScene") == null) {
            Application.LoadLevelAdditive("common_scene");
        }
    }
}

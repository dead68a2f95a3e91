/*
 * Creates particle effects by loading a prefab named under Fx/ in Resources, instantiating it, and
 * placing it under a parent.
 */
using UnityEngine;

public class FxManager : SingletonMonoBehaviourFast<FxManager> {

	public GameObject CreateEffect(string effectName, Transform parent) {
		return CreateEffect(effectName, Vector3.zero, parent);
	}

	public GameObject CreateEffect(string effectName, Vector3 pos, Transform parent) {
		GameObject prefabParticle = Resources.Load<GameObject>("Fx/" + effectName);
		GameObject particle = (GameObject)GameObject.Instantiate(prefabParticle);
		particle.transform.position = pos;
		// The position is set before SetParent, which keeps world placement by default, so pos is
		// a world position; the two-argument overload passes the world origin.
		particle.transform.SetParent(parent);
		return particle;
	}
}

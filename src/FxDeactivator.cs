using UnityEngine;

public class FxDeactivator : MonoBehaviour {
	public ParticleSystem particleSystem;

		// Use this for initialization
		void Awake () {
			if (particleSystem == null) {
				particleSystem = this.gameObject.GetComponent<ParticleSystem>();
			}
		}
	
		// Update is called once per frame
		void Update () {
			// Once no particles remain the effect object removes itself, and disabling it also
			// destroys it.
			if (!particleSystem.IsAlive()) {
				Destroy(particleSystem.gameObject);
			}
		}
	
		void OnDisable() {
			Destroy(particleSystem.gameObject);
		}
}

/*
 * Tilts this object toward the mouse pointer, up to range degrees per axis, easing smoothly from
 * the starting local rotation captured in Start.
 */
using UnityEngine;

public class TiltWindow : MonoBehaviour
{
	public Vector2 range = new Vector2(5, 3);
	
	Transform mTrans;
	Quaternion mStart;
	Vector2 mRot = Vector2.zero;
	
	void Start ()
	{
		mTrans = transform;
		mStart = mTrans.localRotation;
	}
	
	void Update ()
	{
		Vector3 pos = Input.mousePosition;
		
		float halfWidth = Screen.width * 0.5f;
		float halfHeight = Screen.height * 0.5f;
		// On a 1920-wide screen, a pointer at x=1440 gives (1440-960)/960 = 0.5; positions off the
		// screen clamp to ±1.
		float x = Mathf.Clamp((pos.x - halfWidth) / halfWidth, -1f, 1f);
		float y = Mathf.Clamp((pos.y - halfHeight) / halfHeight, -1f, 1f);
		// Each frame this moves a deltaTime*5 share of the way toward the target, so the tilt
		// eases in rather than snapping.
		mRot = Vector2.Lerp(mRot, new Vector2(x, y), Time.deltaTime * 5f);
		
		// Pointer height turns the object about its x axis (negated) and pointer width about its y
		// axis, applied after the starting rotation.
		mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * range.y, mRot.x * range.x, 0f);
	}
}

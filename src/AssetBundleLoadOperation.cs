using System.Collections;

/// <summary>
/// Base AssetBundle load request class. Implements <see cref="IEnumerator"/> to easily chain loading operations.
/// </summary>
public abstract class AssetBundleLoadOperation : IEnumerator
{
	abstract public bool Update();
	abstract public bool IsDone();

	#region IEnumerator implementation

	public object Current {
		get {
			return null;
		}
	}

	/// <summary>
	/// A coroutine yielding this operation resumes only once IsDone returns true.
	/// </summary>
	public bool MoveNext ()
	{
		return !IsDone();
	}

	public void Reset ()
	{
	}

	#endregion
}

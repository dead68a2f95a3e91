using UnityEngine;


/// <summary>
/// Loads an asset asynchronously from an asset bundle from the <see cref="AssetBundleManager"/>.
/// Where file:// URLs are passed to <see cref="WWW"/>, mandatory information is missing in the URL and thus the <see cref="LoadedAssetBundle"/> is not present in <see cref="AssetBundleManager"/>.
/// </summary>
public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
{
	/// <summary>
	/// Each subclass supplies its loaded asset cast to T.
	/// </summary>
	abstract public T GetAsset<T>() where T : UnityEngine.Object;
}

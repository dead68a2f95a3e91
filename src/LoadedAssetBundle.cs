using UnityEngine;

/// <summary>
/// A class that holds a loaded asset bundle and how many references it has.
/// 
/// The <see cref="AssetBundleManager"/> keeps track of the AssetBundle references;
/// Where <see cref="AssetBundleLoadManifestOperation"/>, <see cref="AssetBundleLoadAssetOperation"/>, and <see cref="AssetBundleDownloadOperation"/>
/// submits requests for the bundles to the <see cref="AssetBundleManager"/>.
/// </summary>
public class LoadedAssetBundle
{
    public AssetBundle m_AssetBundle;
    public int m_ReferencedCount;

    public LoadedAssetBundle(AssetBundle assetBundle)
    {
        m_AssetBundle = assetBundle;
        // A new entry starts with one reference. The count is a public field, so whoever adds or
        // drops a reference updates it directly.
        m_ReferencedCount = 1;
    }
}

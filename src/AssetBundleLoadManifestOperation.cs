/*
 * Loads a bundle's manifest through the base asset load and, once the request finishes, stores the
 * result in AssetBundleManager.AssetBundleManifestObject.
 */
using UnityEngine;

public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
{
    public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type)
        : base(bundleName, assetName, type)
    {
    }

    public override bool Update()
    {
        base.Update();

        if (m_Request != null && m_Request.isDone)
        {
            // Returning false ends the updates; the true branch keeps the operation polled while
            // the request is still pending.
            AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
            return false;
        }
        else
            return true;
    }
}

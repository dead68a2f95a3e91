using UnityEngine;


/// <summary>
/// Load operation can occur where we have no asset bundle.
/// </summary>
public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
{
    private Object m_SimulatedObject;

    /// <summary>
    /// Wraps an object that is already available, so the operation counts as finished immediately.
    /// </summary>
    public AssetBundleLoadAssetOperationSimulation(Object simulatedObject)
    {
        m_SimulatedObject = simulatedObject;
    }

    public override bool Update()
    {
        // Nothing to do
        return false;
    }

    public override bool IsDone()
    {
        return true;
    }

    public override T GetAsset<T>()
    {
        return m_SimulatedObject as T;
    }
}

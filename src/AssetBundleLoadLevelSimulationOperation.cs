/*
 * Stands in for a level load when no bundle exists: it reports done at once and asks for no
 * further updates.
 */
using UnityEngine;


public class AssetBundleLoadLevelSimulationOperation : AssetBundleLoadOperation
{
    public AssetBundleLoadLevelSimulationOperation()
    {
    }

    public override bool Update()
    {
        return false;
    }

    public override bool IsDone()
    {
        return true;
    }
}

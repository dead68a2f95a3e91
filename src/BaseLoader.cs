/*
 * Loads sprites from asset bundle files in persistentDataPath and puts them on a target's Image.
 * Each loaded bundle is kept in a dictionary by name, so later requests skip the file load. Called
 * without a target, it only loads and caches the bundle, which LoadUnitSprites uses to warm unit
 * bundles ahead of use.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// アセットバンドルからスプライトを読み込み、Imageに設定する
/// </summary>
public class BaseLoader : SingletonMonoBehaviourFast<BaseLoader>
{
    private Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// 読み込みのみ(キャッシュ)
    /// </summary>
    public void ChangeSpriteFromAssetBundle(string bundleName, string assetName)
    {
        StartCoroutine(ChangeSpriteFromAssetBundleCoroutine(bundleName, assetName, null));
    }

    public void ChangeSpriteFromAssetBundle(string bundleName, string assetName, GameObject target)
    {
        StartCoroutine(ChangeSpriteFromAssetBundleCoroutine(bundleName, assetName, target));
    }

    public IEnumerator ChangeSpriteFromAssetBundleCoroutine(string bundleName, string assetName, GameObject target)
    {
        AssetBundle bundle;
        // Only an uncached name reads the file, asynchronously, and the result is then cached
        // under that name.
        if (!bundles.TryGetValue(bundleName, out bundle)) {
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, bundleName));
            yield return request;
            bundle = request.assetBundle;
            bundles[bundleName] = bundle;
        }
        if (target == null) {
            yield break;
        }
        Image image = target.GetComponent<Image>();
        image.sprite = bundle.LoadAsset<Sprite>(assetName);
        // 読み込み中は透明にしている呼び出し元があるので戻す
        Color color = image.color;
        image.color = new Color(color.r, color.g, color.b, 1f);
    }

    /// <summary>
    /// ユニット画像を先読みする
    /// </summary>
    public void LoadUnitSprites(List<int> unitIds, int screenWidth)
    {
        foreach (int unitId in unitIds) {
            // Each unit's bundle and its sprite share one name; for example, unitId 7 gives
            // "unit_" + the size string for screenWidth + "_7".
            string bundleName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(screenWidth) + "_" + unitId;
            ChangeSpriteFromAssetBundle(bundleName, bundleName);
        }
    }
}

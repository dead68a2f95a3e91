/*
 * Plays the reveal sequence for a list of gacha results, then hands the same parameters to
 * GachaResultView. OnOpen and OnResume store the parameters and start GachaEffect. For each
 * result, GachaEffect loads the unit sprite and spins the background. When the spin completes, it
 * shows the rarity badge and a particle effect coloured by GetColor. A mouse press at any time in
 * Update skips straight to the result view.
 */
using Entity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class GachaEffectView : View
{
    [SerializeField]
    private Text unitName;

    [SerializeField]
    private GameObject rarityGo;

    [SerializeField]
    private GameObject unitGo;

    [SerializeField]
    private GameObject backGround;

    private User user;
    public User User
    {
        get
        {
            return user;
        }
        set
        {
            user = value;
        }
    }

    bool resolution43;

    private object[] param;

    /// <summary>
    /// Indexed by unitRarityId - 1, so rarity ids 1 to 5 map to these five sprite suffixes.
    /// </summary>
    private string[] rarityArray = new string[]
    {
        "normal",
        "rare",
        "hr",
        "sr",
        "ur"
    };

    protected override void OnOpen(params object[] parameters)
    {
        // ビューが開くリクエストがあった場合
        // スクリーンデータを送る
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load(parameters);
    }

    protected override void OnResume(params object[] parameters)
    {
        Load(parameters);
    }

    private void Load(params object[] parameters)
    {
        param = parameters;
        // The first parameter must be a List<GachaResult>; the whole array is later passed on
        // unchanged to GachaResultView.
        StartCoroutine(GachaEffect((List<GachaResult>)param[0]));
    }

    private void Update()
    {
        // Any press during the effect leaves early with the same parameters as the normal end of
        // GachaEffect.
        if (Input.GetMouseButtonDown(0))
        {
            ViewLoader.Instance.CleanLoad("GachaResultView", param);
        }
    }

    IEnumerator GachaEffect(List<GachaResult> list)
    {
        GameObject BG = SingletonMonoBehaviourFast<FxManager>.Instance.CreateEffect("FxGachaBG", transform);
        BG.SetActive(false);
        for (var i = 0; i < list.Count; i++)
        {
            var isEndEffect = false;

            // The unit is moved to x = 2000 until the spin completes, so it stays out of view
            // while its sprite loads and the background turns.
            unitGo.transform.localPosition = new Vector3(2000, 0, 0);

            // The bundle and asset share one name built from the screen-width size and the unit
            // id, e.g. unit_f_<size>_12 for UnitId 12.
            var assetName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + list[i].UnitId.ToString();
            var assetBundleName = assetName;
            Unit unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(list[i].UnitId);
            yield return StartCoroutine(SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleName, assetName, unitGo));

            LeanTween.rotateZ(backGround, 720, 1.5f).setOnComplete(delegate ()
            {
                unitGo.transform.localPosition = Vector3.zero;
                // E.g. unitRarityId 3 gives index 2, "hr", and the sprite path
                // Sprites/Gacha/gacha_rarity_hr.
                string rarity = "gacha_rarity_" + rarityArray[(int)(unit.unitRarityId - 1)];
                string path = "Sprites/Gacha/" + rarity;
                GameUtils.ChangeSprite(rarityGo, path, rarity);
                rarityGo.GetComponent<Image>().enabled = true;
                // Setting the flag ends the wait loop below, which then holds the result on screen
                // for one more second.
                isEndEffect = true;
                ParticleSystem gachaEffect = SingletonMonoBehaviourFast<FxManager>.Instance.CreateEffect("FxScout", transform).GetComponent<ParticleSystem>();
                BG.SetActive(false);
                var color = GetColor((int)unit.unitRarityId);

                gachaEffect.startColor = new Color(color[0], color[1], color[2]);
            });
            yield return new WaitForSeconds(0.1f);
            BG.SetActive(true);
            while (!isEndEffect)
            {
                yield return 0;
            }
            yield return new WaitForSeconds(1.0f);
            BG.SetActive(false);
            // The background is turned back to 0 at once so the next result's 720-degree spin
            // starts from the same angle.
            LeanTween.rotateZ(backGround, 0, 0);
            yield return 0;
        }

        yield return new WaitForSeconds(1.0f);
        ViewLoader.Instance.CleanLoad("GachaResultView", param);
    }

    /// <summary>
    /// Maps rarity 1 to 5 to an RGB triple on a 0 to 255 scale and returns it divided by 255; e.g.
    /// rarity 2 gives about 0.32, 0.55, 1.0. Any other value falls back to the light grey of rarity
    /// 1.
    /// </summary>
    private float[] GetColor(int rarity)
    {
        float[] list = new float[3] { 240, 240, 240 };
        if (rarity == 1)
        {
            list = new float[3] { 240, 240, 240 };
        }
        else if (rarity == 2)
        {
            list = new float[3] { 82, 139, 255 };
        }
        else if (rarity == 3)
        {
            list = new float[3] { 162, 255, 0 };
        }
        else if (rarity == 4)
        {
            list = new float[3] { 255, 150, 26 };
        }
        else if(rarity == 5)
        {
            list = new float[3] { 255, 66, 66 };
        }
        return new float[] { (list[0] / 255), (list[1] / 255), (list[2] / 255) };
    }

    void Awake()
    {
        GameObject[] canvasObjs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");

        {
            // resolutionのCavasをUIデータ制作時の設定からとこから調整をする中継点
            float ratioResolution = (float)Screen.height / (float)Screen.width;
            // The same 1.32 to 1.34 height/width test as DeviceView; inside it resolution43 is set
            // and every tagged canvas gets the 852x1136 reference resolution.
            if (ratioResolution > 1.32f && 1.34f > ratioResolution)
            {
                resolution43 = true;
                foreach (GameObject canvasObj in canvasObjs)
                {
                    canvasObj.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
                }
            }
        }
    }
}

/*
 * Scout-type selection screen: Awake fits the screen-space canvases to the main camera, adjusts
 * their scaling on 4:3 screens, and wires four buttons that each replace this view through
 * ViewLoader.CleanLoad, passing a scout or gacha type where needed. Both opening and resuming call
 * Load, which starts a delayed coroutine that asks BaseLoader for the advent-quest unit sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoutTypeView : View
{   
    public GameObject ButtonNormalScout;
    public GameObject ButtonSpecialScout;
    public GameObject ButtonGachaScout;
    public GameObject ButtonReturn;  // 戻るボタン
    
    void Awake()
    {
        // CanvasScreenSpaceをカメラに適合させる
        var widthAdjustObjects = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
        // Every tagged canvas gets Camera.main, so those objects must carry a Canvas component.
        foreach (GameObject widthAdjustObject in widthAdjustObjects)
        {
            widthAdjustObject.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        // 画面比率が4:3の場合
        var ratio = (float)Screen.height / (float)Screen.width;
        // Ratio is height over width, so a portrait 768x1024 screen gives 1.333; the narrow range
        // avoids an exact float comparison.
        if (ratio > 1.32f && ratio < 1.34f)
        {
            foreach (GameObject widthAdjustObject in widthAdjustObjects)
            {
                // On 4:3 screens the CanvasScaler reference resolution becomes 852x1136.
                widthAdjustObject.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
            }
        }

        // 戻るボタンの設定
        ButtonReturn.GetComponent<Button>().onClick.AddListener(() =>
                                                                  {
                                                                      ViewLoader.Instance.CleanLoad("HomeView");
                                                                  });

        ButtonNormalScout.GetComponent<Button>().onClick.AddListener(() =>
                                                                    {
                                                                        // The same ScoutView is opened for both scout
                                                                        // buttons; only the ScoutType argument differs.
                                                                        ViewLoader.Instance.CleanLoad("ScoutView", UnitManager.ScoutType.Normal);
                                                                    });
        ButtonSpecialScout.GetComponent<Button>().onClick.AddListener(() =>
                                                                    {
                                                                        ViewLoader.Instance.CleanLoad("ScoutView", UnitManager.ScoutType.Advent);
                                                                    });
        ButtonGachaScout.GetComponent<Button>().onClick.AddListener(() =>
                                                                {
                                                                    ViewLoader.Instance.CleanLoad("GachaView", UnitManager.GachaType.Rare);
                                                                });
    }

    protected override void OnOpen(params object[] parameters)
    {
        // The screen name is the runtime type's full name, and it is sent only on open, not on
        // resume.
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load(parameters);
    }

    protected override void OnResume(params object[] parameters)
    {
        Load(parameters);
    }

    private void Load(params object[] parameters)
    {
        // タップ禁止にする
        GameUtils.SetActivationOfEventSystem(false);

        StartCoroutine(LoadUnitSprites());

        // タップ禁止を解除する
        GameUtils.SetActivationOfEventSystem(true);
    }

	private System.Collections.IEnumerator LoadUnitSprites()
	{
		// Sprites load 0.2 seconds after the coroutine starts.
		yield return new WaitForSeconds(0.2f);
        BaseLoader.Instance.LoadUnitSprites(UnitManager.Instance.FindAdventQuestUnitIds(), Screen.width);
	}
}

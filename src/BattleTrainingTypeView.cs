/*
 * Sets up the training selection screen. On Awake it points every screen-space canvas at the main
 * camera, picks the prefab variant for the device's aspect ratio, builds the player's party lists
 * and preloads the quest unit sprites. Each button is then wired to generate enemies and load a
 * view through ViewLoader.CleanLoad. The tutorial button uses the default party with a random
 * leader, while the training buttons use the user's own party and leader. A first-time tutorial
 * overlay is shown once, guarded by a PlayerPrefs flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Enum;
using Model;

public class BattleTrainingTypeView : View
{
	//ボタン一覧
	public GameObject ButtonTutorial; //チュートリアル(チーム変わる)
	public GameObject ButtonTraining1;
	public GameObject ButtonTraining2;
	public GameObject ButtonTraining3;
	public GameObject ButtonTraining4;
	public GameObject ButtonTraining5;
	public GameObject ButtonTraining6;
	public GameObject ButtonTraining7;
	public GameObject ButtonReturn;

	public UnityEngine.UI.ScrollRect scrollRect;

	//異なるアスペクト比の端末がある場合はh480w320のトレーニングとはアセットの位置が異なるのでプレハブを差し替える必要がある
	private string nextTrainingViewName = "BattleTrainingView01";
	private string nextViewName = "BattleView01";

	void Awake()
	{
		var objs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
		foreach (GameObject obj in objs)
		{
			obj.GetComponent<Canvas>().worldCamera = Camera.main;
		}

		// The ratio is height over width. A 320x426 screen gives about 1.331, which falls in the
		// 1.32–1.34 window and switches to the 852x1136 reference resolution and the "02" views. A
		// 640x1136 screen gives 1.775 and keeps the "01" views.
		var aspectR = (float)Screen.height / Screen.width;
		if ((float)aspectR > 1.32f && aspectR < 1.34f) //426.0/320.0
		{
			foreach (GameObject obj in objs)
			{
				var scaler = obj.GetComponent<UnityEngine.UI.CanvasScaler>();
				scaler.referenceResolution = new Vector2(852, 1136);
			}

			nextTrainingViewName = "BattleTrainingView02"; nextViewName = "BattleView02";
		}
		// The button closures below capture both lists, so every click reuses the same Unit
		// objects built here.
		List<Unit> partyDefaultModelUnits = UnitManager.Instance.CreateUserDefaultPartyModelUnits();
		List<Unit> partyModelUnits = UnitManager.Instance.CreateUserPartyModelUnits();
		// The value stays 0 when no party unit is flagged Leader, and only the first leader found
		// is used.
		int leaderUserUnitId = 0;
		for (int i = 0; i < partyModelUnits.Count; i++)
		{
			if (partyModelUnits[i].Leader)
			{
				leaderUserUnitId = partyModelUnits[i].UnitId;
				break;
			}
		}

		int questUnitId = 5550;
		// Each sprite name combines a size token derived from the screen width with the quest unit
		// id, so the same id resolves to an asset sized for this device.
		string fullUnitSprite = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + questUnitId;
		string tileUnitSprite = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + questUnitId;
		BaseLoader.Instance.ChangeSpriteFromAssetBundle(fullUnitSprite, fullUnitSprite);
		BaseLoader.Instance.ChangeSpriteFromAssetBundle(tileUnitSprite, tileUnitSprite);

		this.ButtonTutorial.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() =>
		{
			// Next(0, 4) returns 0 to 3, so the default party must hold at least four units or the
			// indexing below throws. The chosen unit's Leader flag is set in place on the shared
			// list.
			int rand = GameUtils.Rand.Next(0, 4);
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 1, 3, 2, 2);
			partyDefaultModelUnits[rand].Leader = true;
			ViewLoader.Instance.CleanLoad(nextTrainingViewName, 1, questUnitId, partyDefaultModelUnits, enemies, partyDefaultModelUnits[rand].UnitId, true);
		}
		);
		this.ButtonTraining1.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() => {
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 1, 4, 1, 3);
			ViewLoader.Instance.CleanLoad(nextViewName, 1, questUnitId, partyModelUnits, enemies, leaderUserUnitId, true);
		});
		this.ButtonTraining2.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() => {
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 10, 3, 2, 4);
			ViewLoader.Instance.CleanLoad(nextViewName, 10, questUnitId, partyModelUnits, enemies, leaderUserUnitId, true);
		});
		this.ButtonTraining3.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() =>
		{
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 20, 3, 2, 4);
			ViewLoader.Instance.CleanLoad(nextViewName, 20, questUnitId, partyModelUnits, enemies, leaderUserUnitId, true);
		});
		this.ButtonTraining4.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() => {
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 30, 2, 3, 4);
			ViewLoader.Instance.CleanLoad(nextViewName, 30, questUnitId, partyModelUnits, enemies, leaderUserUnitId, true);
		});
		this.ButtonTraining5.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() => {
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 40, 2, 5, 5);
			ViewLoader.Instance.CleanLoad(nextViewName, 40, questUnitId, partyModelUnits, enemies, leaderUserUnitId, true);
		});
		this.ButtonTraining6.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() => {
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 50, 2, 7, 5);
			ViewLoader.Instance.CleanLoad(nextViewName, 50, questUnitId, partyModelUnits, enemies, leaderUserUnitId, true);
		});
		this.ButtonTraining7.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() =>
		{
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 60, 1, 7, 6);
			ViewLoader.Instance.CleanLoad(nextViewName, 60, questUnitId, partyModelUnits, enemies, leaderUserUnitId, true);
		});
		this.ButtonReturn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
		() => {
			Dictionary<int, List<Unit>> enemies = UnitManager.Instance.CreateTrainingQuestUnits(questUnitId, 1, 5, 1, 1);
			// This goes back to the quest type screen without passing any battle arguments.
			ViewLoader.Instance.CleanLoad("QuestTypeView");
		});

		//チュートリアル処理
		if (PlayerPrefs.GetInt("SHOW_TUTORIAL_QUEST", 0) == (int)Common.Enum.ShowTutorialType.NONE) //クエスト未プレイ
		{
			// Scrolling is disabled while the overlay runs. Writing 1 to the flag stops the
			// overlay from appearing on later visits, and the home tutorial flag is set to SHOW.
			this.scrollRect.enabled = false;
			var tutorialObj = GameObjectUtility.AddChild(this.gameObject, "UI/Tutorial/TutorialController", true);
			TutorialController tutoCon = tutorialObj.GetComponent<TutorialController>();
			tutoCon.SetTutorials("TrainingSelectFirst");
			PlayerPrefs.SetInt("SHOW_TUTORIAL_QUEST", 1);
			PlayerPrefs.SetInt("SHOW_TUTORIAL_HOME_FIRST", (int)Common.Enum.ShowTutorialType.SHOW);
		}
	}
}

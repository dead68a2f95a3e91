/*
 * Shows the quest-type menu. Load, run on open and resume, sets four tile sprites: a fixed
 * training unit, the normal unit reached by the user's progress, an advent unit picked by index,
 * and the gacha unit when one exists, else the gacha button is locked. It then rewires the
 * navigation buttons. Awake sets up canvases and the recording buttons. OnEnable and OnDisable
 * subscribe to Everyplay recording events that swap the record, stop, edit and share buttons, and
 * a coroutine reveals the recording buttons once Everyplay is ready and enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Entity;

public class QuestTypeView : View {

    public GameObject ButtonTrainingQuest;
    public GameObject ButtonNormalQuest;
    public GameObject ButtonSpecialQuest;
    public GameObject ButtonGachaQuest;
    public GameObject ButtonReturn;
    public GameObject TrainingUnit;
    public GameObject NormalUnit;
    public GameObject SpecialUnit;
    public GameObject GachaUnit;
    public GameObject ButtonRecord;
    public GameObject ButtonStopRecord;
    public GameObject ButtonEdit;
    public GameObject ButtonShare;
    public GameObject ButtonInfo;
    public GameObject GachaLockKey;
    List<Unit> adventQuestUnits;

    /// <summary>
    /// The recording and info handlers are attached here, once per component instance, rather than
    /// in Load.
    /// </summary>
    void Awake() {
        // Canvasカメラセット
        GameObject[] canvasObjs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
        foreach(GameObject canvasObj in canvasObjs) {
            canvasObj.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        // iPhone4対応
        float resolution = (float) Screen.height / (float) Screen.width;
        if(1.32f < resolution && resolution < 1.34f) {
            foreach(GameObject canvasObj in canvasObjs) {
                canvasObj.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
            }
        }
        // ボタンイベント登録
        ButtonRecord.GetComponent<Button>().onClick.AddListener(StartRecording);
        ButtonStopRecord.GetComponent<Button>().onClick.AddListener(StopRecording);
        ButtonEdit.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(EditVideo));
        ButtonShare.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(ShareVideo));

        ButtonInfo.GetComponent<Button>().onClick.AddListener(OnButtonInfo);
    }

    protected override void OnOpen (params object[] parameters) {
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load(parameters);
    }

    protected override void OnResume (params object[] parameters) {
        Load(parameters);
    }

    void Load(params object[] parameters) {
        // ボタンタッチを全て非アクティブで開始
        GameUtils.SetActivationOfEventSystem(false);
        // クエストを進行していなければ先頭のユニットを表示する
        List<Unit> questUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindQuestUnits();
        // A zero count stays 0 so the first unit shows; otherwise the per-unit grouped count is
        // used instead.
        int numberOfUserNormalQuests = SingletonMonoBehaviourFast<UserManager>.Instance.CountUserNormalQuests();
        // userがクエストを開始していなければ0%1をプラスしない
        if(numberOfUserNormalQuests != 0) numberOfUserNormalQuests = SingletonMonoBehaviourFast<UserManager>.Instance.CountUserNormalQuestsGroupByUnitId();
        int showNormalUnit = 0;
		// The index is clamped to the last unit: with 3 units a count of 5 gives 2, a count of 1
		// gives 1. At least one quest unit is needed.
		if(numberOfUserNormalQuests < questUnits.Count) showNormalUnit = numberOfUserNormalQuests;
		else {
			showNormalUnit = questUnits.Count - 1;
		}

		// The training tile always uses the fixed id suffix 5550.
		string unitName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_5550";
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(unitName, unitName, TrainingUnit);
		unitName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + questUnits[showNormalUnit].unitId;
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(unitName, unitName, NormalUnit);
		// 先頭のアドベントユニットを表示する
		adventQuestUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindAdventQuestUnitsOrderByAdventSortOrderAsc();
		// The unit at this index is used for the sprite and again by the special-quest handler.
		int index = GameUtils.GetAdventUnitIndex(adventQuestUnits.Count, 2);

		unitName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + adventQuestUnits[index].unitId;
			string resourceName = unitName;
			SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(resourceName, unitName, SpecialUnit);
		// ガチャユニットの表示処理
		int gachaUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.GetGachaUnit();
		// A gacha unit of 0 means none: the lock key shows and the button is disabled.
		if(gachaUnit != 0) {
			unitName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + gachaUnit;
			SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(unitName, unitName, GachaUnit);
			GachaLockKey.SetActive(false);
			ButtonGachaQuest.GetComponent<Button>().interactable = true;
		}else {
			GachaLockKey.SetActive(true);
			ButtonGachaQuest.GetComponent<Button>().interactable = false;
		}
		// The special-quest listener is cleared before it is re-added so repeated loads keep only
		// one handler. The other buttons below are cleared the same way.
		ButtonSpecialQuest.GetComponent<Button>().onClick.RemoveAllListeners();
		ButtonSpecialQuest.GetComponent<Button>().onClick.AddListener(() => {
			// The second argument is the rarity times 10. QuestLevelView reads parameters[1] as
			// bool only when returning from a normal quest; an advent quest returns here unread.
			ViewLoader.Instance.CleanLoad("QuestLevelView", (int) adventQuestUnits[index].unitId, CalcRarityOffset((int) adventQuestUnits[index].unitRarityId));
		});
		ButtonReturn.GetComponent<Button>().onClick.RemoveAllListeners();
		ButtonReturn.GetComponent<Button>().onClick.AddListener(() => {
            ViewLoader.Instance.CleanLoad ("HomeView");
		});
		ButtonNormalQuest.GetComponent<Button>().onClick.RemoveAllListeners();
		ButtonNormalQuest.GetComponent<Button>().onClick.AddListener(() => {
            ViewLoader.Instance.CleanLoad ("QuestView");
		});
		ButtonTrainingQuest.GetComponent<Button>().onClick.RemoveAllListeners();
		ButtonTrainingQuest.GetComponent<Button>().onClick.AddListener(() => {
            ViewLoader.Instance.CleanLoad ("BattleTrainingTypeView");
		});
		ButtonGachaQuest.GetComponent<Button>().onClick.RemoveAllListeners();
		ButtonGachaQuest.GetComponent<Button>().onClick.AddListener(() => {
			ViewLoader.Instance.CleanLoad("QuestView", "Gacha");
		});
		// お知らせ実装
		if(PlayerPrefs.GetInt("SHOW_TUTORIAL_QUEST", 0) == 0) {
			GameObject questController = GameObjectUtility.AddChild(this.gameObject, "UI/Tutorial/TutorialController", true);
			TutorialController tuCon = questController.GetComponent<TutorialController>();
			tuCon.SetTutorials("QuestSelectFirst");
		}
		// タッチのアクティブは最後に
		StartCoroutine(WaitReady());
		GameUtils.SetActivationOfEventSystem(true);
	}

	/// <summary>
	/// Polls once per frame until Everyplay reports ready, then shows record, edit and share only
	/// if it is enabled.
	/// </summary>
	IEnumerator WaitReady() {
		while(!SingletonMonoBehaviourFast<EveryplayManager>.Instance.isReady) {
			yield return null;
		}
		if(SingletonMonoBehaviourFast<EveryplayManager>.Instance.isEnabled) {
			ButtonRecord.SetActive(true);
			ButtonEdit.SetActive(true);
			ButtonShare.SetActive(true);
		}
	}

	/// <summary>
	/// Set and unset are paired in OnEnable and OnDisable so the static events never hold more than
	/// one copy of these handlers.
	/// </summary>
	void SetEveryplayDelegate() {
		Everyplay.RecordingStarted += OnStartRecording;
		Everyplay.RecordingStopped += OnStopRecording;
	}

	void UnSetEveryplayDelegate() {
		Everyplay.RecordingStarted -= OnStartRecording;
		Everyplay.RecordingStopped -= OnStopRecording;
	}

	/// <summary>
	/// While recording only the stop button shows, and the video title metadata is set.
	/// </summary>
	void OnStartRecording() {
		ButtonStopRecord.SetActive(true);
		ButtonEdit.SetActive(false);
		ButtonShare.SetActive(false);
		ButtonRecord.SetActive(false);
		Everyplay.SetMetadata ("Title", "BerserkParty");
	}

	/// <summary>
	/// Restores the idle layout: record, edit and share shown, stop hidden.
	/// </summary>
	void OnStopRecording() {
		ButtonStopRecord.SetActive(false);
		ButtonEdit.SetActive(true);
		ButtonShare.SetActive(true);
		ButtonRecord.SetActive(true);
	}

	/// <summary>
	/// Touch input is switched off around each Everyplay call and back on right after.
	/// </summary>
	void StartRecording() {
		GameUtils.SetActivationOfEventSystem(false);
		Everyplay.StartRecording();
		GameUtils.SetActivationOfEventSystem(true);
	}
	void StopRecording() {
		GameUtils.SetActivationOfEventSystem(false);
		Everyplay.StopRecording();
		GameUtils.SetActivationOfEventSystem(true);
	}
	void ShareVideo() {
		GameUtils.SetActivationOfEventSystem(false);
		Everyplay.ShowSharingModal();
		GameUtils.SetActivationOfEventSystem(true);
	}
	void EditVideo() {
		GameUtils.SetActivationOfEventSystem(false);
		Everyplay.PlayLastRecording();
		GameUtils.SetActivationOfEventSystem(true);
	}

	/// <summary>
	/// The rarity id times 10, e.g. rarity 3 gives 30.
	/// </summary>
	int CalcRarityOffset(int rarityId) {
		return rarityId * 10;
	}

	/// <summary>
	/// Each click adds a new tutorial controller under this view.
	/// </summary>
	public void OnButtonInfo() {
		GameObject questController = GameObjectUtility.AddChild(this.gameObject, "UI/Tutorial/TutorialController", true);
		TutorialController tuCon = questController.GetComponent<TutorialController>();
		tuCon.SetTutorials("QuestSelect");
	}

	/// <summary>
	/// If recording is already running when the view is enabled, the stop layout is shown directly,
	/// since the start event may have fired while it was disabled.
	/// </summary>
	void OnEnable() {
		if (Everyplay.IsRecording()) {
			ButtonStopRecord.SetActive(true);
			ButtonEdit.SetActive(false);
			ButtonShare.SetActive(false);
			ButtonRecord.SetActive(false);
		}
		SetEveryplayDelegate();
	}

	void OnDisable() {
		UnSetEveryplayDelegate();
	}
}

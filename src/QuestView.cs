/*
 * Builds a vertical list of quest buttons, one per quest unit, reusing the scroll content's
 * existing children and adding prefab instances when there are more units than children. Load
 * chooses the units: all quest units when no parameter is given, only gacha quest units the user
 * owns when the first parameter is "Gacha", and none otherwise. For each button it requests the
 * icon sprite and starts LoadSprite, which wires the click and the lock state. After a one-frame
 * wait, non-gacha lists are scrolled towards the index saved in PlayerPrefs under "LAST_QUEST_ID".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entity;
using UnityEngine;
using UnityEngine.UI;

public class QuestView : View
{

	GameObject Bases;
	GameObject contents;
	/// <summary>
	/// Prefab instantiated only for list positions beyond the content's current child count.
	/// </summary>
	private readonly string pathPrefabButtonQuest = "Views/Quest/ButtonQuest";

	public QuestView ()
	{
	}

	private void Awake ()
	{
		GameObject[] canvases = GameObject.FindGameObjectsWithTag ("CanvasScreenSpace");
		foreach (GameObject canvas in canvases) {
			canvas.GetComponent<Canvas>().worldCamera = Camera.main;
		}
		// Every layout and scroll step in this class works on this object's children, so the tag
		// must exist before Load runs.
		contents = GameObject.FindGameObjectWithTag ("ScrollViewContents");
		{
			GameObject returnButton = GameObject.FindGameObjectWithTag ("ButtonReturn");
			returnButton.GetComponent<Button> ().onClick.AddListener (() => {
				ViewLoader.Instance.CleanLoad("QuestTypeView");
			});
			{
				GameObject homeButton = GameObject.FindGameObjectWithTag ("ButtonHome");
				homeButton.GetComponent<Button> ().onClick.AddListener (() => {
					ViewLoader.Instance.CleanLoad("HomeView");
				});
			}
		}
	}

	/// <summary>
	/// Gacha entries and the first entry are always playable; any other entry unlocks only if
	/// userQuests holds a quest for the previous entry's unit id.
	/// </summary>
	IEnumerator LoadSprite (GameObject go, int i, List<int> unitIds, GameObject buttonQuest, GameObject questTitle, Dictionary<int, Unit> questUnits, List<UserQuest> userQuests, bool isGachaQuest)
	{
		int id = unitIds [i];
		// Buttons are reused on every Load, including OnResume, so old listeners are cleared first
		// to avoid firing several loads per click.
		buttonQuest.GetComponent<Button> ().onClick.RemoveAllListeners ();
		GameObject iconKey = GameObjectUtility.FindChild ("IconKey", buttonQuest);
		if (i == 0 || isGachaQuest)
		{
			go.SetActive (true);
			buttonQuest.GetComponent<Button> ().interactable = true;
			buttonQuest.GetComponent<Button> ().onClick.AddListener (() => {
				if (!isGachaQuest) {
					// Saves the list index i, not the unit id; SetCenterItem reads it back as a
					// child index.
					PlayerPrefs.SetInt ("LAST_QUEST_ID", i);
				}
				ViewLoader.Instance.CleanLoad ("QuestLevelView", id, isGachaQuest);
			});
            iconKey.SetActive (false);
		}
		else if (userQuests.Count == 0)
		{
			buttonQuest.GetComponent<Button> ().interactable = false;
			iconKey.SetActive (true);
		}
		else
		{
			// Example: with unitIds [5, 8, 9], entry 2 opens only when some user quest has unitId
			// 8.
			bool isOpenQuest = userQuests.Any (u => u.unitId == unitIds [i - 1]);
			if (isOpenQuest)
			{
				go.SetActive (true);
				buttonQuest.GetComponent<Button> ().onClick.AddListener (() => {
					if (!isGachaQuest) {
						PlayerPrefs.SetInt ("LAST_QUEST_ID", i);
					}
					ViewLoader.Instance.CleanLoad ("QuestLevelView", id);
				});
				buttonQuest.GetComponent < Button >().interactable = true;
				iconKey.SetActive (false);
			}
            else
            {
                buttonQuest.GetComponent < Button >().interactable = false;
                iconKey.SetActive (true);
			}
		}
		questTitle.GetComponent <Text >().text = questUnits[unitIds[i]].unitTypeName;
		yield return null;
	}

	protected override void OnOpen(params object[] parameters)
	{                
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
		Load(parameters);
	}

	protected override void OnResume(params object[] parameters)
	{
		// Resuming rebuilds the whole list so lock states reflect quests completed since the view
		// was opened.
		Load(parameters);
	}

    public void SetCenterItem()
    {
        var lastQuestId = PlayerPrefs.GetInt ("LAST_QUEST_ID", 0);
        var scrollView = contents.transform.parent as RectTransform;
        var height = scrollView.sizeDelta.y;

        var contentRect = contents.transform as RectTransform;
        var contentHeight = contentRect.sizeDelta.y;

        if (contentHeight <= height)
        {
            // no overflow
            return;
        }

        var childCount = contents.transform.childCount;
        // Fraction of the content height, from the top, at which the saved item's centre sits,
        // assuming equal-height children; with 10 children and saved index 4 this is 0.45.
        var offsetY = (lastQuestId + 0.5f) / childCount;


        var minPosY = offsetY - (0.5f * height / contentHeight);
        // With viewport 400 and content 1000: minPosY = 0.45 - 0.2 = 0.25 and maxPosY = 0.25 / 0.6
        // ≈ 0.417, giving a normalized position of about 0.583 (1 is the top).
        var maxPosY = minPosY / (1 - (height / contentHeight));
        var scrollRect = scrollView.GetComponent <ScrollRect>();
        scrollRect.verticalNormalizedPosition = Mathf.Clamp(1 - maxPosY, 0, 1);
    }

	void Load(params object[] parameters)
	{
        // The event system is switched off while buttons are rebuilt and switched back on at the
        // end of Load.
        GameUtils.SetActivationOfEventSystem (false);
		Dictionary<int, Unit> questUnits;
		List<UserQuest> userQuests = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserQuestsGroupByUnitId ();
		bool isGacha = false;
		if (parameters.Length == 0)
		{
			questUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindQuestUnitsOrderByQuestSortOrderAsc ();
		}
		else if (parameters[0].ToString().Equals("Gacha"))
		{
			isGacha = true;
			Dictionary<int, Unit> gachaQuestUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindGachaQuestUnits ();
			questUnits = new Dictionary<int, Unit> ();
			List<int> userUnitIds = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUserUnitIds ();
			for (int i = 0; i < userUnitIds.Count; i++)
			{
				var userUnitId = userUnitIds [i];
				if (gachaQuestUnits.ContainsKey (userUnitId))
				{
					questUnits [userUnitId] = gachaQuestUnits [userUnitId];
				}
			}
		}
		else
		{
			questUnits = new Dictionary<int, Unit>();
		}

		List<int> unitIds = new List<int> (questUnits.Keys);

		int num = contents.transform.childCount;
		// The loop runs to the larger of child count and unit count: 3 children and 5 units create
		// two children, while 5 children and 2 units hide the last three.
		var offset = Mathf.Max (unitIds.Count - num, 0);
		for (int i = 0; i < num + offset; i++)
		{
			if (i >= unitIds.Count)
			{
				contents.transform.GetChild (i).gameObject.SetActive (false);
				continue;
			}

			GameObject buttonQuest;
			var name = "unit_id_" + unitIds[i];
			if (i >= num)
			{
				buttonQuest = GameObjectUtility.FindOrAddChild (name, contents, pathPrefabButtonQuest, true);
			}
			else
			{
				buttonQuest = contents.transform.GetChild (i).gameObject;
				buttonQuest.SetActive (true);
			}

			// The same string serves as both bundle and sprite name, combining the size bucket for
			// the screen width with the unit id.
			var tileUnitSizeAssetBundleNoExtension = "unit_" + GameUtils.GetTileUnitSizeAssetBundle (Screen.width) + "_" + unitIds[i];
			var tileUnitSizeAssetBundle = tileUnitSizeAssetBundleNoExtension;
			var tileUnitSizeSpriteName = tileUnitSizeAssetBundleNoExtension;

			var iconUnit = GameObjectUtility.FindChild ("IconUnit", buttonQuest);
			var questTitle = GameObjectUtility.FindChild ("QuestTitle", buttonQuest);

			if (iconUnit != null)
			{
				SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle (tileUnitSizeSpriteName, tileUnitSizeAssetBundle, iconUnit);
				StartCoroutine(LoadSprite (iconUnit, i, unitIds, buttonQuest, questTitle, questUnits, userQuests, isGacha));
			}
		}

        // Centering is deferred a frame so it runs after the buttons added above are in the
        // hierarchy; gacha lists are not scrolled.
        SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitOneFrame(() =>
        {
            if (!isGacha)
            {
                SetCenterItem();
            }
        });
        GameUtils.SetActivationOfEventSystem (true);

	}
}

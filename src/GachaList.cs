/*
 * Fills a scrollable list with the units of one gacha pool, sorted into five rarity containers,
 * and opens a detail view when an item is clicked. GetData clears the old items and asks
 * StoreManager for the pool. For each entry it adds a prefab child to the container for the unit's
 * rarity, loads its sprite and wires its button. Each item is named by its unit id. The
 * containers, read in UR, SR, HR, R, N order, form one flat index. GetUnitIndex, GetUnitId and
 * GetLastIndex use that index to map between items and positions.
 */
using UnityEngine;
using UnityEngine.UI;
using Entity;

public class GachaList : MonoBehaviour
{	
	[SerializeField]
	private GameObject gachaList;
	
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private GameObject canvasContents;

	[SerializeField]
	private GameObject urContents;
	[SerializeField]
	private GameObject srContents;
	[SerializeField]
	private GameObject hrContents;
	[SerializeField]
	private GameObject rContents;
	[SerializeField]
	private GameObject nContents;

	[SerializeField]
	private GameObject uiCanvas;

	[SerializeField]
	private Scrollbar scrollBar;


	public void GetData(int gachaTypeId)
	{
		// Only objects tagged GachaListItem are removed. Unity's Destroy takes effect at the end
		// of the frame, so these children still count in childCount until then.
		GameObject[] deleteGoArray = GameObject.FindGameObjectsWithTag("GachaListItem");
		foreach (GameObject deleteGo in deleteGoArray)
		{
			Destroy(deleteGo.gameObject);
		}

		var gachaArray = StoreManager.Instance.FindGachaContents(gachaTypeId);

		// The prefab is loaded once and reused for every item.
		var obj = Resources.Load<Object>("UI/GachaListItem");
		for (int i = 0; i < gachaArray.Count; i++)
		{
			var gacha = gachaArray[i];
			// The pool entry's UnitId is treated as a unit type id and mapped to a concrete unit
			// id.
			var unittypeId = gacha.UnitId.Value;
			var unitId = UnitManager.Instance.GetUnitIdByUnittypeId(unittypeId);
			var unit = UnitManager.Instance.FindUnit(unitId);
			// The bundle name depends on screen width and unit id, and the same string serves as
			// the asset name. For example, a size of 2 and unit 1005 give "unit_2_1005".
			var urlName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_" + unitId.ToString();
			var assetName = urlName;
			GameObject go = null;
			// Rarity 5 to 1 map to the UR to N containers; any other value adds no child.
			switch (unit.unitRarityId)
			{
				case 5:
					go = GameObjectUtility.AddChild(urContents, obj);
					break;
				case 4:
					go = GameObjectUtility.AddChild(srContents, obj);
					break;
				case 3:
					go = GameObjectUtility.AddChild(hrContents, obj);
					break;
				case 2:
					go = GameObjectUtility.AddChild(rContents, obj);
					break;
				case 1:
					go = GameObjectUtility.AddChild(nContents, obj);
					break;
				default:
					break;
			}


    		BaseLoader.Instance.ChangeSpriteFromAssetBundle(urlName, assetName, go);
			SetItemButton(go, unitId, unit.unitRarityId.Value);
		}

		CoroutineUtility.Instance.WaitOneFrame(() => {
			scrollBar.value = 0.999f;
		});
	}

	/// <summary>
	/// RemoveAllListeners keeps exactly one click handler on the button.
	/// </summary>
	private void SetItemButton(GameObject go, int unitId, int rarity)
	{
		go.name = unitId.ToString();
		go.GetComponent<Button>().onClick.RemoveAllListeners();
		go.GetComponent<Button>().onClick.AddListener(() =>
		{
			gameObject.SetActive(false);
			uiCanvas.SetActive(false);
			canvasContents.SetActive(true);
			// The index is computed at click time from the item's name, so it reflects the
			// containers' contents when clicked.
			var index = GetUnitIndex(go.name, rarity);
			canvasContents.GetComponent<GachaContents>().SetUnitData(unitId, index);
		});
	}

	/// <summary>
	/// Example: 2 UR and 3 SR children and nothing else give 4; five empty containers give -1.
	/// </summary>
	public int GetLastIndex()
	{
		return urContents.transform.childCount + srContents.transform.childCount + hrContents.transform.childCount + rContents.transform.childCount + nContents.transform.childCount - 1;
	}

	/// <summary>
	/// Walks the containers in order, subtracting each count. Example: with 2 UR and 3 SR, index 3
	/// becomes 1, which is the second SR child. A negative index maps to the last item, and an
	/// index past the end returns the first UR child.
	/// </summary>
	public string GetUnitId(int requireIndex)
	{
		if (requireIndex < 0){
			return GetUnitId(GetLastIndex()).ToString();
		}
		var stackIndex = requireIndex;
		if (stackIndex < urContents.transform.childCount)
		{
			return urContents.transform.GetChild(stackIndex).name;
		}
		stackIndex -= urContents.transform.childCount;

		if (stackIndex < srContents.transform.childCount)
		{
			return srContents.transform.GetChild(stackIndex).name;
		}
		stackIndex -= srContents.transform.childCount;

		if (stackIndex < hrContents.transform.childCount)
		{
			return hrContents.transform.GetChild(stackIndex).name;
		}
		stackIndex -= hrContents.transform.childCount;

		if (stackIndex < rContents.transform.childCount)
		{
			return rContents.transform.GetChild(stackIndex).name;
		}
		stackIndex -= rContents.transform.childCount;

		if (stackIndex < nContents.transform.childCount)
		{
			return nContents.transform.GetChild(stackIndex).name;
		}
		stackIndex -= nContents.transform.childCount;
		return urContents.transform.GetChild(0).name;
	}

	/// <summary>
	/// Inverse of GetUnitId: adds up the counts of the earlier containers. Example: with 2 UR
	/// children, the SR item at position 1 gets 3. Returns -1 when the name is not in the container
	/// for that rarity, or when the rarity is outside 1 to 5.
	/// </summary>
	private int GetUnitIndex(string unitId, int rarity)
	{
		var index = 0;

		//UR
		if (rarity == 5)
		{
			var inddex = GetId(urContents, unitId);
			if (inddex != -1)
			{
				return inddex + index;
			}
		}
		index += urContents.transform.childCount;

		//SR
		if (rarity == 4)
		{
			var inddex = GetId(srContents, unitId);
			if (inddex != -1)
			{
				return inddex + index;
			}
		}
		index += srContents.transform.childCount;

		//HR
		if (rarity == 3)
		{
			var inddex = GetId(hrContents, unitId);
			if (inddex != -1)
			{
				return inddex + index;
			}
		}
		index += hrContents.transform.childCount;

		//R
		if (rarity == 2)
		{
			var inddex = GetId(rContents, unitId);
			if (inddex != -1)
			{
				return inddex + index;
			}
		}
		index += rContents.transform.childCount;

		//N
		if (rarity == 1)
		{
			var inddex = GetId(nContents, unitId);
			if (inddex != -1)
			{
				return inddex + index;
			}
		}

		return -1;
	}
	/// <summary>
	/// Linear search by child name; the first match wins, and the returned value equals the loop
	/// index.
	/// </summary>
	private int GetId(GameObject go, string unitId)
	{
		var id = 0;
		for (var i = 0; i < go.transform.childCount; i++)
		{
			if (go.transform.GetChild(i).name.Equals(unitId))
			{
				return id;
			}
			id++;
		}
		return -1;
	}
    /// <summary>
    /// The canvas found by its scene path replaces the serialized reference. Close shows the canvas
    /// again and hides this list.
    /// </summary>
    void Awake()
    {
		uiCanvas = GameObject.Find("GachaView/UICanvas");
		closeButton.onClick.AddListener(() =>
		{
			uiCanvas.SetActive(true);
			gameObject.SetActive(false);
		});
    }
}

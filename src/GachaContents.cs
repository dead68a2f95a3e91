/*
 * Shows one gacha unit's details and lets the player step through the gacha list. SetUnitData
 * reads the unit from UnitManager and fills the text labels. It then rebuilds a single preview
 * unit inside attackArea and loads two sprites through BaseLoader. Awake wires the buttons: back
 * returns to the list modal, while prev and next ask canvasGachaListModal for a neighbouring unit
 * id and call SetUnitData again. Both SetUnitData and the button handlers use the index field.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaContents : MonoBehaviour
{
    [SerializeField] Image charaImage;
    [SerializeField] private Text textTactic;
    [SerializeField] private Text textEffect;
    [SerializeField] private Text tacticAttackTypeName;
    [SerializeField] private Text textAttack;
    [SerializeField] private Text textHp;
    [SerializeField] private Text textAttribution;
    [SerializeField] private Text textGrowth;
    [SerializeField] private Text textTacticLevel;
    [SerializeField] private Text textArousal;
    [SerializeField] private Text textRarity;
    [SerializeField] private Text textCurrentExp;
    [SerializeField] private Text textLevelBar;
    [SerializeField] private Text nameText;
    [SerializeField] GameObject attackArea;
    [SerializeField] GachaList canvasGachaListModal;
    [SerializeField] private GameObject uiCanvas;
    [SerializeField] private Button backButton;
    [SerializeField] private Button prevButton;
    [SerializeField] private Button nextButton;
    /// <summary>
    /// Position of the shown unit in the gacha list. SetUnitData writes it, and the prev and next
    /// handlers read it to choose the neighbour.
    /// </summary>
    int index;
    public void SetUnitData(int unitId, int index) {
        this.index = index;
        var unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(unitId);
        textAttack.text = unit.attack.ToString();
        textHp.text = unit.hp.ToString();
        // ToString is called on growthTypeName, attributionName, tacticTypeName and
        // tacticAttackTypeEffect, so each of them must be non-null or this method throws
        // NullReferenceException.
        textGrowth.text = unit.growthTypeName.ToString();
        // Shows arousal as a fixed 1 over the unit's bound; for example, a bound of 5 gives "1/5",
        // and a null bound gives "1/".
        textArousal.text = "1/" + unit.arousalBound.ToString();
        textRarity.text = unit.unitRarityName;
        textAttribution.text = unit.attributionName.ToString();
        textTactic.text = unit.tacticTypeName.ToString();
        textTacticLevel.text = "1";
        tacticAttackTypeName.text = unit.armTypeName;
        textEffect.text = unit.tacticAttackTypeEffect.ToString();
        nameText.text = unit.unitTypeName;

        // Deletes every child named PartyUnit first, so repeated calls from prev and next do not
        // stack up preview units.
        var childList = GameObjectUtility.FindChildren(attackArea);
        for(int i = 0; i < childList.Count; i++) {
            if (childList[i].name.Equals("PartyUnit")) {
                GameObjectUtility.Destroy(childList[i]);
            }
        }
        
        var uni = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(attackArea, new Model.Unit(unit, 1), unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 106f, false, null);
        uni.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0.62f);
        var unitBase = GameObjectUtility.FindChild("UnitBase", uni);
        // Sorting order 2 draws the UnitBase canvas above canvases with a lower order.
        unitBase.GetComponent<Canvas>().sortingOrder = 2;
        var unitChild = GameObjectUtility.FindChild("Unit", unitBase);
        // The asset name and the bundle name are the same string, built from a size token that
        // depends on screen width plus the unit id; unit 12 gives "unit_" + size + "_12". The
        // second image uses the "unit_f_" prefix with its own size token.
        string assetName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + unitId;
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetName, assetName, unitChild);
        var fileName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + unitId;
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(fileName, fileName, charaImage.gameObject);
    }

    /// <summary>
    /// Awake runs once, so each button gets exactly one listener. Back shows uiCanvas and the list
    /// modal again before hiding this view.
    /// </summary>
    void Awake() {
        backButton.onClick.AddListener(() => {
            uiCanvas.SetActive(true);
            canvasGachaListModal.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        });

        prevButton.onClick.AddListener(() => {
            // Wraps backward: from index 0 it jumps to GetLastIndex(). For example, a last index
            // of 4 shows entry 4.
            if (index - 1 < 0) {
                index = canvasGachaListModal.GetLastIndex();
                SetUnitData(int.Parse(canvasGachaListModal.GetUnitId(index)), index);
                return;
            }
            var prevUnitId = int.Parse(canvasGachaListModal.GetUnitId(index - 1));
            SetUnitData(prevUnitId, index - 1);
            return;
        });

        nextButton.onClick.AddListener(() => {
            // Wraps forward by setting index to -1, so that index + 1 becomes 0. For example, with
            // a last index of 4, pressing next on entry 4 shows entry 0. The id from GetUnitId
            // must parse as an int, or int.Parse throws FormatException.
            if (index + 1 > canvasGachaListModal.GetLastIndex()) {
                index = -1;
            }
            var nextUnitId = int.Parse(canvasGachaListModal.GetUnitId(index + 1));
            SetUnitData(nextUnitId, index + 1);
            return;
        });
    }
}

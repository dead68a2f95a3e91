/*
 * Runs the battle screen's attack and tactic sequences as Unity coroutines. Tactic attacks hit
 * every unit on the opposing side for each queued tactic unit, then use up one tactic charge.
 * Clash attacks show cut-ins, roll damage numbers and shake targets for each attacker and its
 * linked units, and then remove defeated units. Target marks are recounted from the same clash and
 * link dictionaries. Tactic effects change Attack or attribution offsets on the chosen sides and
 * record the caster's id on each unit, so one caster's effect lands on a unit only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleView : View
{
    /// <summary>
    /// Coroutine that resolves queued tactic attacks for one side. It reads the shared
    /// tacticBattlePartyUnitIds or tacticBattleEnemyUnitIds list and uses up one TacticNum charge
    /// per call when charges remain. The battle menu button is shown again only on the path that
    /// reaches the end.
    /// </summary>
    public IEnumerator TacticAttack(BattleUnit.BattleUnitType unitType)
    {
        // The "Blank" child of tacticUnit is hidden while charges remain and shown once they run
        // out.
        if (TacticNum > 0)
        {
            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(false);
        }
        else
        {
            // With no charges left, both sides' queued ids and tactic lines are dropped and the
            // coroutine ends before the menu button is shown again.
            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(true);
            tacticBattlePartyUnitIds.Clear();
            tacticBattleEnemyUnitIds.Clear();

            RemoveTacticLinesOfUnitGroup(partyUnits);
            RemoveTacticLinesOfUnitGroup(enemyUnits);
            yield break;
        }
        // A side with nothing queued leaves TacticNum and the UI unchanged.
        if (unitType == BattleUnit.BattleUnitType.Party && tacticBattlePartyUnitIds.Count <= 0)
        {
            yield break;

        }
        if (unitType == BattleUnit.BattleUnitType.Enemy && tacticBattleEnemyUnitIds.Count <= 0)
        {
            yield break;
        }
        // Point the working references at the acting side, with the other side as the target
        // group.
        List<string> tacticBattleUnitIds = null;
        Dictionary<string, GameObject> myUnits = null;
        Dictionary<string, GameObject> otherUnits = null;
        bool isParty = true;
        if (unitType == BattleUnit.BattleUnitType.Party)
        {
            tacticBattleUnitIds = tacticBattlePartyUnitIds;
            myUnits = partyUnits;
            otherUnits = enemyUnits;
        }
        else if (unitType == BattleUnit.BattleUnitType.Enemy)
        {
            tacticBattleUnitIds = tacticBattleEnemyUnitIds;
            myUnits = enemyUnits;
            otherUnits = partyUnits;
            isParty = false;
        }

        // Still null only when unitType is neither Party nor Enemy.
        if (tacticBattleUnitIds == null)
        {
            yield break;
        }
        List<BattleUnit> tacticBus = new List<BattleUnit>();

        // Queued ids whose unit is missing, destroyed or has tactic type 0 are skipped and deal no
        // damage.
        foreach (string battleUnitId in tacticBattleUnitIds)
        {
            int tacticTypeId = 0;
            if (myUnits.ContainsKey(battleUnitId) && myUnits[battleUnitId] != null)
            {
                tacticTypeId = myUnits[battleUnitId].GetComponent<BattleUnit>().Unit.Tactic.TacticTypeId;
            }
            if (tacticTypeId == 0)
            {
                continue;
            }
            var bu = myUnits[battleUnitId].GetComponent<BattleUnit>();

                // Base damage depends on the attacker's Attack, its tactic level and how many
                // targets there are, plus a random bonus from Rand.Next(0, 30), and the same value
                // hits every target.
                int attack = GameUtils.CalcTacticDamage(bu.Unit.Attack, bu.Unit.TacticLevel, otherUnits.Count);
                attack += GameUtils.Rand.Next(0, 30);

                // The quake over the whole target group is awaited, but each per-target hit and
                // damage popup is started without waiting, so they all play together.
                yield return StartCoroutine(Quake(otherUnits));
                foreach (GameObject otherUnit in otherUnits.Values)
                {
                    StartCoroutine(Attack(myUnits[battleUnitId], otherUnit, attack));
                    StartCoroutine(MoveUpDamage(otherUnit.transform.position, attack, 0.6f, Color.yellow, Color.black, isRand : true));
                }

                // Short pause before the next tactic unit attacks.
                yield return new WaitForSeconds(0.2f);
            }
        
        // Guard keeps TacticNum from going below zero.
        if (TacticNum != 0)
        {
            TacticNum -= 1;
        }
        if (TacticNum > 0)
        {
            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(false);
        }
        else
        {
            // Last charge spent: the circle animation stops and the queued ids and lines are
            // cleared, as on the early exit.
            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(true);
            animCircle.enabled = false;
            tacticBattlePartyUnitIds.Clear();
            tacticBattleEnemyUnitIds.Clear();

            RemoveTacticLinesOfUnitGroup(partyUnits);
            RemoveTacticLinesOfUnitGroup(enemyUnits);
        }

        btnBattleMenu.SetActive(true);
        yield return null;

    }


    /// <summary>
    /// Runs the party's turn and then the enemy's turn; the enemy turn and the final RemoveCombo
    /// run even when clashedPartyUnits is null.
    /// </summary>
    private IEnumerator PartyEvent()
    {
        if (clashedPartyUnits != null)
        {
            // Guts count taken before the party's actions, so the cut-in below can compare the old
            // and new values.
            int currentGutsNum = PartyGutsNum;
            yield return StartCoroutine(TacticEvent(BattleUnit.BattleUnitType.Party));
            yield return StartCoroutine(TacticAttack(BattleUnit.BattleUnitType.Party));
            yield return StartCoroutine(Attack(clashedPartyUnits, GetLinkedUnitsWithClash(clashedPartyUnits, partyUnits)));
            // Both sides are rescanned after the attack because units may have been removed, which
            // changes clashes and links.
            ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile,
                spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
            ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile,
                linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
            // Guts cut-in plays before CalcTacticNum, so the tactic count is computed from the
            // updated guts.
            yield return StartCoroutine(CutInGutsUpEffect(PartyGutsNum, currentGutsNum, leaderUnitId));
            CalcTacticNum();
            yield return StartCoroutine(RemoveCombo());
        }

        yield return StartCoroutine(EnemyEvent());
        yield return StartCoroutine(RemoveCombo());
    }


    /// <summary>
    /// Shrinks an object from scale 1.5 back to 1 over animationTime seconds, one step per frame; x
    /// and y scale, z stays 1.
    /// </summary>
    private IEnumerator ScaleObject(GameObject go, float animationTime)
    {
        if (go != null)
        {
            float currentRemainTime = animationTime;
            while (currentRemainTime > 0)
            {
                currentRemainTime -= Time.deltaTime;
                // Example: animationTime 0.2, after 0.1 s remaining is 0.1, so scale = 1 + 0.5 / 2
                // = 1.25; on the last frame remaining goes negative and the clamp keeps it at 1.
                float scale = 1f + (currentRemainTime / animationTime) / 2;
                if (scale < 1f)
                {
                    scale = 1f;
                }
                // The object can be destroyed while the animation is running; the loop stops
                // instead of touching it.
                if (go == null)
                {
                    break;
                }
                go.transform.localScale = new Vector3(scale, scale, 1);
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Coroutine wrapper so the synchronous SetTargetNum can be chained with yield return and gives
    /// up one frame afterwards.
    /// </summary>
    private IEnumerator SetTargetNumIE(Dictionary<GameObject, List<GameObject>> clashUnits,
        Dictionary<GameObject, List<GameObject>> linkedUnitsWithClash)
    {
        SetTargetNum(clashUnits, linkedUnitsWithClash);
        yield return null;
    }

    /// <summary>
    /// Recounts how many hits each targeted unit will take and updates the number marks on the
    /// targeted side. Each clash entry adds 1 for the attacker plus 1 per unit linked to that
    /// attacker. Example: attacker A with two linked units hits enemy E, giving 3; attacker B with
    /// no links also hits E, giving 4.
    /// </summary>
    private void SetTargetNum(Dictionary<GameObject, List<GameObject>> clashUnits,
        Dictionary<GameObject, List<GameObject>> linkedUnitsWithClash)
    {
        if (clashUnits == null)
        {
            return;
        }
        Dictionary<string, int> tempTargetNums = new Dictionary<string, int>();
        var unitType = BattleUnit.BattleUnitType.None;
        foreach (KeyValuePair<GameObject, List<GameObject>> pair in clashUnits)
        {
            List<GameObject> linkedUnits = null;
            linkedUnitsWithClash.TryGetValue(pair.Key, out linkedUnits);
            // The side is taken from the first attacker only; every entry is treated as belonging
            // to that side.
            if (unitType == BattleUnit.BattleUnitType.None)
            {
                unitType = pair.Key.GetComponent<BattleUnit>().battleUnitType;
            }
            foreach (GameObject otherUnit in pair.Value)
            {
                var bu = otherUnit.GetComponent<BattleUnit>();
                // The first time a target is met, its TargetNum is reset to 1, so counts left over
                // from an earlier call are replaced, not added to.
                if (!tempTargetNums.ContainsKey(bu.BattleUnitId))
                {
                    tempTargetNums[bu.BattleUnitId] = 1;
                    bu.TargetNum = 1;
                }
                else
                {
                    tempTargetNums[bu.BattleUnitId]++;
                    bu.TargetNum++;
                }
                // Each linked unit of this attacker adds one more hit on the same target.
                foreach (GameObject linkedUnit in linkedUnits)
                {
                    tempTargetNums[bu.BattleUnitId] ++;
                    bu.TargetNum += 1;
                    
                }
           
            }
        }
        // An empty clash dictionary leaves every mark as it was.
        if (unitType == BattleUnit.BattleUnitType.None)
        {
            return;
        }
        //Setting target mark.
        var unitsTargetMarkNum = (Dictionary<string, GameObject>)null;
        var unitsTargetMark = (Dictionary<string, GameObject>)null;
        var units = (Dictionary<string, GameObject>)null;
        // Marks belong to the side being attacked: party attackers mark enemy units, and enemy
        // attackers mark party units.
        if (unitType == BattleUnit.BattleUnitType.Party)
        {
            unitsTargetMarkNum = enemyUnitsTargetMarkNum;
            unitsTargetMark = enemyUnitsTargetMark;
            units = enemyUnits;
        }
        else if (unitType == BattleUnit.BattleUnitType.Enemy)
        {
            unitsTargetMarkNum = partyUnitsTargetMarkNum;
            unitsTargetMark = partyUnitsTargetMark;
            units = partyUnits;
        }
        // Every unit that has a mark is visited, so units not targeted this time are set to 0 and
        // their marks are hidden.
        foreach (KeyValuePair<string, GameObject> pair in unitsTargetMark)
        {
            if (tempTargetNums.ContainsKey(pair.Key))
            {
                if (tempTargetNums[pair.Key] > 0)
                {
                    unitsTargetMarkNum[pair.Key].GetComponent<Text>().text = tempTargetNums[pair.Key].ToString();
                    unitsTargetMark[pair.Key].SetActive(true);
                }
                else
                {
                    units[pair.Key].GetComponent<BattleUnit>().TargetNum = 0;
                    unitsTargetMarkNum[pair.Key].GetComponent<Text>().text = "0";
                    pair.Value.SetActive(false);
                }
            }
            else
            {
                units[pair.Key].GetComponent<BattleUnit>().TargetNum = 0;
                unitsTargetMarkNum[pair.Key].GetComponent<Text>().text = "0";
                pair.Value.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Plays the clash attacks: for each attacker it shows cut-ins, then for each target its own
    /// hit followed by one hit per linked unit, and finally removes defeated units. With validTurn
    /// false, enemy attackers skip the CheckTurn test.
    /// </summary>
    private IEnumerator Attack(Dictionary<GameObject, List<GameObject>> clashUnits,
        Dictionary<GameObject, List<GameObject>> linkedUnitsWithClash, bool validTurn = true)
    {
        //直前のタレットタイミングのカットインが終わる前に次のカットインが始まってしまうので敵味方区別フラグ
        bool isAttacked = false;
        bool isParty = true;

        // comboTotalNum is rebuilt from zero on every call and counts the same hits that
        // SetTargetNum counts.
        comboTotalNum = 0;
        foreach (KeyValuePair<GameObject, List<GameObject>> pair in clashUnits)
        {
            List<GameObject> linkedUnits = null;
            // Entries whose attacker object has already been destroyed are skipped.
            if (pair.Key == null)
            {
                continue;
            }
            var bu = pair.Key.GetComponent<BattleUnit>();
            if (bu.UType == BattleUnit.BattleUnitType.Enemy)
            {
                isParty = false;
                // An enemy attacks only when CheckTurn returns 0 for it.
                if (validTurn && CheckTurn(pair.Key) != 0)
                {
                    continue;
                }
            }
            // Defeated attackers neither add to the combo nor attack.
            if (bu.Hp <= 0)
            {
                continue;
            }


            linkedUnitsWithClash.TryGetValue(pair.Key, out linkedUnits);
            BattleUnit battleUnit = pair.Key.GetComponent<BattleUnit>();

            //At first, count up comboTotalNum.
            for (int i = 0; i < pair.Value.Count; i++)
            {
                // Example: two targets and one linked unit give 2 × (1 + 1) = 4 to comboTotalNum.
                comboTotalNum += 1;
                foreach (GameObject linkedUnit in linkedUnits)
                {
                    comboTotalNum += 1;
                }
            }
            // One round of cut-ins is played per target: the attacker's, then one for each linked
            // unit, and each is awaited before the next.
            for (int i = 0; i < pair.Value.Count; i++)
            {
                var cutIn = GameObjectUtility.AddChild(BoxCut, pathPrefabCutIn, true);
                cutIn.SetActive(false);
                // The sprite is chosen by a size key derived from the screen width and by the
                // unit's id; the same string is used for both the bundle name and the image name.
                var imgName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" +
                              battleUnit.Unit.UnitId;
                var assetBundleName = imgName;
                yield return
                    StartCoroutine(
                        BaseLoader.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleName, imgName, cutIn));
                cutIn.SetActive(true);

                // A frame passes after activation before the cut-in animation starts.
                yield return WaitFrame(1);

                yield return StartCoroutine(CutInByUnitType(cutIn, bu.UType));
                foreach (var linkedUnit in linkedUnits)
                {
                    var btu = linkedUnit.GetComponent<BattleUnit>();
                    var ctIn = GameObjectUtility.AddChild(BoxCut, pathPrefabCutIn, true);
                    ctIn.SetActive(false);
                    var imgNm = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" +
                                  btu.Unit.UnitId;
                    var assetBundleNm = imgNm;
                    yield return
                        StartCoroutine(
                            BaseLoader.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleNm, imgNm, ctIn));
                    ctIn.SetActive(true);

                    yield return WaitFrame(1);

                    // Linked cut-ins use the attacker's UType, not the linked unit's own type, to
                    // choose the cut-in animation.
                    yield return StartCoroutine(CutInByUnitType(ctIn, bu.UType));
                }
            }

            // UnitBase is the child that pulses on each hit; if it is missing, ScaleObject does
            // nothing.
            GameObject unitBase = GameObjectUtility.FindChild("UnitBase", pair.Key);
            foreach (GameObject otherUnit in pair.Value)
            {
                isAttacked = true;
                yield return StartCoroutine(ScaleObject(unitBase, 0.2f));
                BattleUnit otherBu = otherUnit.GetComponent<BattleUnit>();
                // Damage is computed per attacker and target pair, so each target can take a
                // different amount.
                float atk = GameUtils.CalcDamage(bu, otherBu);
                // Popup colour on enemy targets shows the attribution match: grey for Down2/Down3,
                // yellow for Up2/Up3, white for anything else.
                if (otherBu.battleUnitType == BattleUnit.BattleUnitType.Enemy)
                {
                    if (GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                        GameUtils.DamageOffsetType.Down2Match ||
                        GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                        GameUtils.DamageOffsetType.Down3Match)
                    {
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, 0.6f, Color.grey, Color.black,
                            true));
                    }
                    else if (GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                             GameUtils.DamageOffsetType.Up2Match ||
                             GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                             GameUtils.DamageOffsetType.Up3Match)
                    {
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, 0.6f, Color.yellow, Color.black,
                            true));
                    }
                    else
                    {
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, 0.6f, Color.white, Color.black,
                            true));
                    }
                }
                // Damage to party units is always shown in red, whatever the attribution.
                if (otherBu.battleUnitType == BattleUnit.BattleUnitType.Party)
                {
                    StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, 0.6f, Color.red, Color.black, true));
                }

                StartCoroutine(Quake(otherUnit, 8f, 3));
                //Battle Sound (Arm Type)
                AudioManager.Instance.PlaySE("se_arm_" + bu.Unit.ArmTypeId);
                // The one-frame waits space out the popup, the hit and the next linked hit, while
                // the hit coroutine itself is not awaited.
                yield return WaitFrame(1);
                StartCoroutine(Attack(pair.Key, otherUnit, atk));
                yield return WaitFrame(1);
                // Linked units strike the same target right after the attacker, each with its own
                // damage, colour and arm sound.
                foreach (GameObject linkedUnit in linkedUnits)
                {
                    yield return
                        StartCoroutine(
                            ScaleObject(GameObjectUtility.FindChild("UnitBase", linkedUnit), 0.2f));
                    BattleUnit linkedBu = linkedUnit.GetComponent<BattleUnit>();
                    float linkedUnitAtk = GameUtils.CalcDamage(linkedBu, otherBu);
                    if (otherBu.battleUnitType == BattleUnit.BattleUnitType.Enemy)
                    {
                        if (GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                            GameUtils.DamageOffsetType.Down2Match ||
                            GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                            GameUtils.DamageOffsetType.Down3Match)
                        {
                            StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, 0.6f, Color.grey,
                                Color.black, true));
                        }
                        else if (GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                                 GameUtils.DamageOffsetType.Up2Match ||
                                 GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) ==
                                 GameUtils.DamageOffsetType.Up3Match)
                        {
                            StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, 0.6f, Color.yellow,
                                Color.black, true));
                        }
                        else
                        {
                            StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, 0.6f, Color.white,
                                Color.black, true));
                        }
                    }
                    if (otherBu.battleUnitType == BattleUnit.BattleUnitType.Party)
                    {
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, 0.6f, Color.red,
                            Color.black, true));
                    }
                    StartCoroutine(Quake(otherUnit, 8f, 3));
                    //Battle Sound (Arm Type)
                    AudioManager.Instance.PlaySE("se_arm_" + linkedBu.Unit.ArmTypeId);
                    yield return WaitFrame(1);
                    StartCoroutine(Attack(linkedUnit, otherUnit, linkedUnitAtk));
                    // A three-frame gap separates consecutive linked hits.
                    yield return WaitFrame(3);
                }
            }
        }

        // The extra wait runs only if at least one hit was started, giving the unawaited hit
        // coroutines time to play before units are removed.
        if (isAttacked)
        {
            yield return new WaitForSeconds(0.41f);
        }

        // Defeated units are removed only after all cut-ins and hits have been started.
        yield return StartCoroutine(RemoveUnits());
    }

    //GUTS
    public int PartyGutsNum
    {
        get { return partyGutsNum; }
        // The setter stores the raw value without clamping and finds the tagged text object on
        // first use.
        set
        {
            partyGutsNum = value;
            if (partyGutsNumObj == null)
            {
                partyGutsNumObj = GameObject.FindGameObjectWithTag("GlobalGutsNum");
            }
            // At 30 or more the label shows "MAX", for example 35, and the combo difference text
            // is reset to "0".
            if (value >= 30)
            {
                partyGutsNumObj.GetComponent<Text>().text = "MAX";
                diffComboNum.GetComponent<Text>().text = "0";

            }
            else
            {
                partyGutsNumObj.GetComponent<Text>().text = value.ToString();

            }
        }
    }

    public int EnemyGutsNum
    {
        get { return enemyGutsNum; }
        // Same display rule as PartyGutsNum, using the enemy's tagged text object and combo
        // difference label.
        set
        {
            enemyGutsNum = value;
            if (enemyGutsNumObj == null)
            {
                enemyGutsNumObj = GameObject.FindGameObjectWithTag("GlobalEnemyGutsNum");
            }
            if(value >= 30)
            {
                enemyGutsNumObj.GetComponent<Text>().text = "MAX";
                diffEnemyComboNum.GetComponent<Text>().text = "0";
            }
            else
            {
                enemyGutsNumObj.GetComponent<Text>().text = value.ToString();
            }
        }
    }

    /// <summary>
    /// Applies a unit's tactic effect by its TacticTargetStatus string and then yields one frame;
    /// all the handlers it calls run synchronously.
    /// </summary>
    private IEnumerator DoTacticEffect(BattleUnit battleUnit, bool isParty)
    {
        // TacticTypeName is set before the dispatch, so it changes even when the status string is
        // not recognised.
        TacticTypeName = battleUnit.Unit.Tactic.TacticTypeName;
        var tacticTargetStatus = battleUnit.Unit.Tactic.TacticTargetStatus;
        switch (tacticTargetStatus)
        {
            case "attribution":
                DoAttributionOffset(battleUnit, isParty);
                break;
            case "attributionAll":
                DoAllAttributionOffset(battleUnit, isParty);
                break;
            case "hp":
                HpUp(battleUnit, isParty);
                break;
            case "guts":
                GutsUp(battleUnit, isParty);
                break;
            case "attack":
                DoAttackOffset(battleUnit, isParty);
                break;
            case "arm":
                DoArmTypeOffset(battleUnit, isParty);
                break;
            case "armAll":
                DoAllArmTypeOffset(battleUnit, isParty);
                break;
            // An unrecognised status string applies no effect.
            default:
                break;
        }
        yield return null;
    }

    //Tactics
    public void DoAttackOffset(BattleUnit myBattleUnit, bool isParty = true)
    {
        // Changes Attack on the chosen sides. TacticRange 1 affects the caster's side, 2 the other
        // side and 3 both. TacticOffsetDirection 1 raises Attack and 2 lowers it; on the caster's
        // side, 3 takes the raise branch.
        Dictionary<string, GameObject> myUnits;
        Dictionary<string, GameObject> otherUnits;
        if (isParty)
        {
            myUnits = partyUnits;
            otherUnits = enemyUnits;
        }
        else
        {
            myUnits = enemyUnits;
            otherUnits = partyUnits;
        }
        // cnt is shared by both loops, so at most one status sound plays per call, on the first
        // unit affected.
        var cnt = 0;
        var effectText = string.Empty;
        // The same percentage applies to every unit affected by this call.
        int effectNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
        if (myBattleUnit.Unit.Tactic.TacticRange == 1 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            //Unit self tactic
            foreach (GameObject go in myUnits.Values)
            {
                BattleUnit battleUnit = go.GetComponent<BattleUnit>();
                // A unit that already carries this caster's id was changed before, so repeated
                // calls never stack one caster's effect on it.
                if (battleUnit.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_up");
                    }
                    effectText = "↑ATK" + effectNum + "%";
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 1f, Color.red, Color.black, isRand : false));
                    // Example: Attack 105 with effectNum 10 gives 105 × 1.1 = 115.5, which rounds
                    // up to 116.
                    battleUnit.Unit.Attack = Mathf.Ceil(battleUnit.Unit.Attack * (1 + (float)effectNum / 100));
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_down");
                    }
                    effectText = "↓ATK" + effectNum + "%";
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 1f, Color.gray, Color.black, isRand: false));
                    // Example: Attack 105 with effectNum 10 gives 105 × 0.9 = 94.5, which rounds
                    // up to 95.
                    battleUnit.Unit.Attack = Mathf.Ceil(battleUnit.Unit.Attack * (((float)100 - effectNum) / 100));
                }
                // The caster id and text are recorded even when neither direction branch ran;
                // effectText then holds the previous unit's text or stays empty.
                battleUnit.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                battleUnit.tacticEffectTexts.Add(effectText);
                if (cnt == 0)
                {
                    cnt = 1;
                }
            }
        }
        // On the other side only directions 1 and 2 change Attack; a direction of 3 changes
        // nothing here but the unit is still recorded.
        if (myBattleUnit.Unit.Tactic.TacticRange == 2 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            //Enemy tactic
            foreach (GameObject go in otherUnits.Values)
            {
                BattleUnit battleUnit = go.GetComponent<BattleUnit>();
                if (battleUnit.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                // Same multipliers and rounding as on the caster's side.
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_up");
                    }
                    effectText = "↑ATK" + effectNum + "%";
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 1f, Color.red, Color.black, isRand: false));
                    battleUnit.Unit.Attack = Mathf.Ceil(battleUnit.Unit.Attack * (1 + (float)effectNum / 100));
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_down");
                    }
                    effectText = "↓ATK" + effectNum + "%";
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 1f, Color.gray, Color.black, isRand: false));
                    battleUnit.Unit.Attack = Mathf.Ceil(battleUnit.Unit.Attack * (((float)100 - effectNum) / 100));
                }
                // Recording the caster here keeps this effect from being applied to the unit a
                // second time.
                battleUnit.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                battleUnit.tacticEffectTexts.Add(effectText);
                if (cnt == 0)
                {
                    cnt = 1;
                }
            }
        }
    }
    /// <summary>
    /// Same range, direction, once-per-caster and single-sound rules as DoAttackOffset, but scales
    /// every attribution offset through UpdateAllAttributionOffset and not Attack.
    /// </summary>
    public void DoAllAttributionOffset(BattleUnit myBattleUnit, bool isParty = true)
    {
        Dictionary<string, GameObject> myUnits;
        Dictionary<string, GameObject> otherUnits;
        if (isParty)
        {
            myUnits = partyUnits;
            otherUnits = enemyUnits;
        }
        else
        {
            myUnits = enemyUnits;
            otherUnits = partyUnits;
        }
        var cnt = 0;
        var effectText = string.Empty;
        // Example: effectNum 20 passes a factor of 1.2 to raise offsets or 0.8 to lower them.
        int effectNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
        if (myBattleUnit.Unit.Tactic.TacticRange == 1 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject go in myUnits.Values)
            {
                BattleUnit battleUnit = go.GetComponent<BattleUnit>();
                if (battleUnit.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                // On the caster's side a direction of 3 takes the raise branch.
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_up");
                    }
                    effectText = "↑全属性" + effectNum + "%";
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 0.8f, Color.white, Color.black, isRand: false));
                    // The factor is handed to the unit; this method does not round or change it.
                    battleUnit.UpdateAllAttributionOffset(1 + (float)effectNum / 100);
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_down");
                    }
                    effectText = "↓全属性" + effectNum + "%";
                    // Lowered offsets show black text with a white outline, the reverse of the
                    // raise popup.
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 0.8f, Color.black, Color.white, isRand : false));
                    battleUnit.UpdateAllAttributionOffset(((float)100 - effectNum) / 100);
                }
                battleUnit.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                battleUnit.tacticEffectTexts.Add(effectText);
                if (cnt == 0)
                {
                    cnt = 1;
                }
            }
        }
        // Against the other side only directions 1 and 2 change offsets.
        if (myBattleUnit.Unit.Tactic.TacticRange == 2 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject go in otherUnits.Values)
            {
                BattleUnit battleUnit = go.GetComponent<BattleUnit>();
                if (battleUnit.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_up");
                    }
                    effectText = "↑全属性" + effectNum + "%";
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 0.8f, Color.white, Color.black, isRand: false));
                    battleUnit.UpdateAllAttributionOffset(1 + (float)effectNum / 100);
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2)
                {
                    if (cnt == 0)
                    {
                        AudioManager.Instance.PlaySE("se_status_down");
                    }
                    effectText = "↓全属性" + effectNum + "%";
                    StartCoroutine(MoveUpDamage(go.transform.position, effectText, 0.8f, Color.black, Color.white, isRand : false));
                    battleUnit.UpdateAllAttributionOffset(((float)100 - effectNum) / 100);
                }
                // The caster is recorded whether or not a branch ran, as in DoAttackOffset.
                battleUnit.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                battleUnit.tacticEffectTexts.Add(effectText);
                if (cnt == 0)
                {
                    cnt = 1;
                }
            }
        }
    }
}

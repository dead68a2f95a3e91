/*
 * Plays a training battle's attack sequence and applies tactic stat effects to the units on both
 * sides. Attack goes through each attacker and its targets in turn. For each one it shows cut-ins,
 * pops up damage numbers, shakes the target, plays sounds and starts the per-hit coroutine, with
 * linked units following their leader. After all attacks it hands off to RemoveUnits.
 * DoTacticEffect reads a unit's tactic target status and dispatches to one of the offset handlers.
 * The handlers walk the partyUnits and enemyUnits dictionaries and record each source id on a unit
 * so the same source never applies twice to it. The PartyGutsNum and EnemyGutsNum properties keep
 * their backing fields and on-screen Text labels in step.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class BattleTrainingView : View {

    /// <summary>
    /// Coroutine that plays one round of attacks: clashUnits maps each attacker to the targets it
    /// hits, and linkedUnitsWithClash maps the same attacker to units that join in on every hit.
    /// When validTurn is false, enemy attackers skip the CheckTurn test and all of them act.
    /// </summary>
    private IEnumerator Attack(Dictionary<GameObject, List<GameObject>> clashUnits, Dictionary<GameObject, List<GameObject>> linkedUnitsWithClash, bool validTurn = true){
        // フリックバトルの場合はスキップ
        if(training == Training.FLICK2 || training == Training.FLICK) yield break;
        // Set once any attacker reaches a target, so the closing delay only runs when something
        // actually attacked.
        var isAttacked = false;
        bool isParty = true;
        // Rebuilt from scratch on each call as the total hit count for this round, leaders plus
        // linked units.
        comboTotalNum = 0;
        foreach (var pair in clashUnits) {
            List<GameObject> linkedUnits = null;
            // Entries whose attacker object has been destroyed are skipped.
            if (pair.Key == null)
                continue;
            
            BattleUnit bu = pair.Key.GetComponent<BattleUnit>();
            // Enemy attackers only act when CheckTurn returns 0 for them, unless validTurn is
            // false; party attackers are never gated here.
            if (bu.UType == BattleUnit.BattleUnitType.Enemy) {
                isParty = false;
                if (validTurn && CheckTurn(pair.Key) != 0)
                    continue;
            }
            
            // Attackers already at zero or negative HP neither show a cut-in nor deal damage.
            if (bu.Hp <= 0)
                continue;
                
            // linkedUnits stays null when the attacker has no entry; the loops below iterate it
            // directly.
            linkedUnitsWithClash.TryGetValue(pair.Key, out linkedUnits);

            // 攻撃カットインの表示
            var battleUnit = pair.Key.GetComponent<BattleUnit>();
            // Each target counts one hit for the leader plus one per linked unit; for example 2
            // targets with 1 linked unit add 2 × (1 + 1) = 4 to comboTotalNum.
            for (int i = 0; i < pair.Value.Count; i++) {
                comboTotalNum++;
                
                // リンクユニットの攻撃数も計算
                foreach(GameObject linkedUnit in linkedUnits) {
                    comboTotalNum++;
                }
            }

            // リンキングユニットのカットイン生成
            for (int i = 0; i < pair.Value.Count; i++) {
                // リーダーのカットイン
                var cutIn = BoxCut.AddChild(pathPrefabCutIn, true);
                cutIn.SetActive(false);
                // The sprite is chosen by a size bucket derived from the screen width plus the
                // unit id, and the same string serves as both bundle name and asset name.
                var imgName = "unit_f_"+GameUtils.GetFullUnitSizeAssetBundle(Screen.width)+"_"+battleUnit.Unit.UnitId;
                string assetBundleName = imgName;
                // The cut-in stays inactive until the sprite load coroutine finishes, so it never
                // appears with a blank or stale image.
                yield return StartCoroutine(BaseLoader.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleName, imgName, cutIn));
                cutIn.SetActive(true);
                yield return WaitFrame(1);
                // Each cut-in plays to completion before the next one is created, so the leader's
                // and linked units' cut-ins appear one after another, repeated once per target.
                yield return StartCoroutine(CutInByUnitType(cutIn, bu.UType));
                
                foreach(GameObject linkedUnit in linkedUnits) {
                    BattleUnit btu = linkedUnit.GetComponent<BattleUnit>();
                    var ctIn = BoxCut.AddChild(pathPrefabCutIn, true);
                    ctIn.SetActive(false);
                    var imgNm = "unit_f_"+GameUtils.GetFullUnitSizeAssetBundle(Screen.width)+"_"+btu.Unit.UnitId;
                    string assetBundleNm = imgNm;
                    yield return StartCoroutine(BaseLoader.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleNm, imgNm, ctIn));
                    ctIn.SetActive(true);
                    yield return WaitFrame(1);
                    // Linked cut-ins are styled with the leader's unit type, not the linked unit's
                    // own.
                    yield return StartCoroutine(CutInByUnitType(ctIn, bu.UType));
                }
            }

            // Looked up once per attacker and reused for the scale pulse before every hit.
            GameObject unitBase = GameObjectUtility.FindChild("UnitBase", pair.Key);
            foreach (GameObject otherUnit in pair.Value) {
                isAttacked = true;
                // The scale pulse is awaited, so the attacker visibly reacts before the damage
                // number appears.
                yield return StartCoroutine(ScaleObject(unitBase, .2f));
                BattleUnit otherBu = otherUnit.GetComponent<BattleUnit>();

                // Damage is computed from attacker and target here and passed on to the hit
                // coroutine below; the display colour depends only on the attribution matchup.
                var atk = GameUtils.CalcDamage(bu, otherBu);
                // For enemy targets the number colour reflects the matchup: grey for the two Down
                // offsets, yellow for the two Up offsets, white otherwise. GetDamageOffsetType is
                // called again for each comparison with the same arguments.
                if(otherBu.battleUnitType == BattleUnit.BattleUnitType.Enemy){
                    if(GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Down2Match
                        || GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Down3Match){
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, .6f, Color.grey, Color.black, true));
                    } else if(GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Up2Match
                        || GameUtils.GetDamageOffsetType(bu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Up3Match) {
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, .6f, Color.yellow, Color.black, true));
                    } else {
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, .6f, Color.white, Color.black, true));
                    }
                }
                // Damage landing on a party unit is always shown in red, whatever the matchup.
                if(otherBu.battleUnitType == BattleUnit.BattleUnitType.Party){
                    StartCoroutine(MoveUpDamage(otherUnit.transform.position, atk, .6f, Color.red, Color.black, true));
                }
                // The shake, the weapon sound keyed by ArmTypeId and the damage pop-up all run
                // without waiting, so they overlap the one-frame pause that follows.
                StartCoroutine(Quake(otherUnit, 8f, 3));
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_arm_" + bu.Unit.ArmTypeId);
                yield return WaitFrame(1);

                // Starts the three-argument Attack overload with the damage already computed,
                // without waiting for it; only one frame passes before the linked units act.
                StartCoroutine(Attack(pair.Key,otherUnit,atk));
                yield return WaitFrame(1);

                // Every linked unit follows up on the same target right after the leader, with its
                // own scale pulse, pop-up, shake and sound.
                foreach(GameObject linkedUnit in linkedUnits) {
                    yield return StartCoroutine(ScaleObject(GameObjectUtility.FindChild("UnitBase", linkedUnit), .2f));
                    BattleUnit linkedBu = linkedUnit.GetComponent<BattleUnit>();
                    // Linked damage uses the linked unit's own stats and attribution against the
                    // target, not the leader's.
                    var linkedUnitAtk = GameUtils.CalcDamage(linkedBu, otherBu);
                    if(otherBu.battleUnitType == BattleUnit.BattleUnitType.Enemy){
                        if(GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Down2Match
                            || GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Down3Match){
                            StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, .6f, Color.grey, Color.black, true));
                        } else if(GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Up2Match
                            || GameUtils.GetDamageOffsetType(linkedBu.Unit.AttributionId, otherBu.Unit.AttributionId) == GameUtils.DamageOffsetType.Up3Match){
                            StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, .6f, Color.yellow, Color.black, true));
                        } else {
                            StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, .6f, Color.white, Color.black, true));
                        }
                    }
                    if(otherBu.battleUnitType == BattleUnit.BattleUnitType.Party){
                        StartCoroutine(MoveUpDamage(otherUnit.transform.position, linkedUnitAtk, .6f, Color.red, Color.black, true));
                    }
                    StartCoroutine(Quake(otherUnit, 8f, 3));
                    SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_arm_" + linkedBu.Unit.ArmTypeId);
                    yield return WaitFrame(1);
                    StartCoroutine(Attack(linkedUnit, otherUnit, linkedUnitAtk));
                    // Three frames between linked hits spaces out their overlapping pop-ups and
                    // shakes.
                    yield return WaitFrame(3);
                }
            }
        }
        // 攻撃したユニットがいたら少し待つ
        if(isAttacked){
            yield return new WaitForSeconds(.41f);  // リンカーがhideするのが0.4秒の待機時間があるので実際の攻撃をそれより後に設定
        }
        
        // 死亡アニメーション
        yield return StartCoroutine(RemoveUnits());
    }
    
    /// <summary>
    /// Setting the value also writes it into the Text found on the object tagged GlobalGutsNum, so
    /// the label always shows the last assigned number.
    /// </summary>
    public int PartyGutsNum{
        get{
            return partyGutsNum;
        }
        set{
            partyGutsNum = value;
            // The tagged object is looked up only on the first set and then cached in
            // partyGutsNumObj.
            if(partyGutsNumObj == null) partyGutsNumObj = GameObject.FindGameObjectWithTag("GlobalGutsNum");
            partyGutsNumObj.GetComponent<Text>().text = value.ToString();
        }
    }
    
    /// <summary>
    /// Mirrors PartyGutsNum for the enemy side, writing into the Text on the object tagged
    /// GlobalEnemyGutsNum.
    /// </summary>
    public int EnemyGutsNum{
        get{
            return enemyGutsNum;
        }
        set{
            enemyGutsNum = value;
            if(enemyGutsNumObj == null) enemyGutsNumObj = GameObject.FindGameObjectWithTag("GlobalEnemyGutsNum");
            enemyGutsNumObj.GetComponent<Text>().text = value.ToString();
        }
    }

    /// <summary>
    /// Stores the tactic's type name in TacticTypeName, then picks a handler by the tactic's target
    /// status string. A status that matches none of the listed strings changes nothing. The
    /// handlers run synchronously and only start their pop-up coroutines, and the single yield
    /// makes the whole call finish after one frame.
    /// </summary>
    IEnumerator DoTacticEffect(BattleUnit battleUnit, bool isParty) {
        // Written before dispatch, so it holds the latest tactic's type name even when the status
        // matches no handler.
        TacticTypeName = battleUnit.Unit.Tactic.TacticTypeName;
        var status = battleUnit.Unit.Tactic.TacticTargetStatus;
        if (status == "attribution"){
            DoAttributionOffset(battleUnit, isParty);
        } else if (status == "attributionAll") {
            DoAllAttributionOffset(battleUnit, isParty);
        } else if (status == "hp") {
            HpUp(battleUnit,isParty);
        } else if (status == "guts") {
            GutsUp(battleUnit, isParty);
        } else if (status == "attack") {
            DoAttackOffset(battleUnit, isParty);
        } else if (status == "arm") {
            DoArmTypeOffset(battleUnit, isParty);
        } else if (status == "armAll") {
            DoAllArmTypeOffset(battleUnit, isParty);
        }
        // The single yield lets callers wait on this with StartCoroutine even though the effect
        // itself is applied immediately.
        yield return null;
    }
    
    /// <summary>
    /// Multiplies the Attack stat of units on one side by the tactic's percentage. Range 1 or 3
    /// works on the acting unit's own side and range 2 on the opposing side. Direction 1 raises and
    /// direction 2 lowers the stat, and direction 3 also raises it on the own side.
    /// </summary>
    public void DoAttackOffset(BattleUnit myBattleUnit, bool isParty = true){
        Dictionary <string, GameObject > parties;
        Dictionary<string, GameObject> enemies;

        // Sides are named from the acting unit's view: for an enemy caster, parties holds the
        // enemy units and enemies holds the party units.
        if (isParty) {
            parties = partyUnits;
            enemies = enemyUnits;
        } else {
            parties = enemyUnits;
            enemies = partyUnits;
        }
        // Works as a first-unit flag: it goes from 0 to 1 after the first unit processed, so the
        // status sound plays once per call and not per unit.
        int a = 0;
        string text = string.Empty;
        // The effect strength as a whole-number percentage, shared by every unit this call
        // touches.
        int value = GameUtils.CalcTacticEffectNum(myBattleUnit);
        // The early return at the end of this block means a range of 3 applies only to the acting
        // unit's own side.
        if (myBattleUnit.Unit.Tactic.TacticRange == 1 || myBattleUnit.Unit.Tactic.TacticRange == 3){
            foreach (GameObject gameObject in parties.Values)
            { 
                BattleUnit component = gameObject.GetComponent<BattleUnit>();
                // A unit already carrying this caster's id has received this source's effect
                // before and is skipped, so repeated calls never stack the same source.
                if (component.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }                 
                // Direction 3 is caught by this first test, so on the own side it always takes the
                // raising branch.
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    text = "↑ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, 1f, Color.red, Color.black, false));
                    // Rounded up after scaling; for example Attack 101 with value 25 gives
                    // Ceil(101 × 1.25) = Ceil(126.25) = 127.
                    component.Unit.Attack = Mathf.Ceil(component.Unit.Attack * (1f + (float)value / 100f));
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, 1f, Color.gray, Color.black, false));
                    // Scales by (100 − value) / 100 and rounds up; for example Attack 101 with
                    // value 25 gives Ceil(101 × 0.75) = Ceil(75.75) = 76.
                    component.Unit.Attack = Mathf.Ceil(component.Unit.Attack * ((float)(100 - value) / 100f));
                }
                // The id and the pop-up text are appended together, so tacticBattleUnitIds and
                // tacticEffectTexts stay index-aligned for every unit.
                component.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
            // Returning here keeps the opposing-side block below from running for ranges 1 and 3.
            return;
        }
        // Reached only for range 2, since ranges 1 and 3 returned above.
        if (myBattleUnit.Unit.Tactic.TacticRange == 2 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject gameObject2 in enemies.Values)
            {
                BattleUnit component2 = gameObject2.GetComponent<BattleUnit>();
                if (component2.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                // On the opposing side only directions 1 and 2 change the stat; any other
                // direction still records the id and the current text.
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    text = "↑ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, 1f, Color.red, Color.black, false));
                    component2.Unit.Attack = Mathf.Ceil(component2.Unit.Attack * (1f + (float)value / 100f));
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, 1f, Color.gray, Color.black, false));
                    component2.Unit.Attack = Mathf.Ceil(component2.Unit.Attack * ((float)(100 - value) / 100f));
                }
                component2.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component2.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
        }
    }
    
    /// <summary>
    /// Same side, range and dedupe rules as DoAttackOffset, but instead of Attack it scales every
    /// attribution offset on the unit through UpdateAllAttributionOffset.
    /// </summary>
    public void DoAllAttributionOffset(BattleUnit myBattleUnit, bool isParty = true){
        Dictionary <string, GameObject > parties;
        Dictionary<string, GameObject> enemies;

        if (isParty) {
            parties = partyUnits;
            enemies = enemyUnits;
        } else {
            parties = enemyUnits;
            enemies = partyUnits;
        }
        int a = 0;
        string text = string.Empty;
        int value = GameUtils.CalcTacticEffectNum(myBattleUnit);
        if (myBattleUnit.Unit.Tactic.TacticRange == 1 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject gameObject in parties.Values)
            {
                BattleUnit component = gameObject.GetComponent<BattleUnit>();
                if (component.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    text = "↑全属性" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, .8f, Color.white, Color.black, false));
                    // The multiplier is 1 + value / 100, so value 25 passes 1.25; the lowering
                    // branch below passes (100 − value) / 100, which is 0.75 for the same value.
                    component.UpdateAllAttributionOffset(1f + (float)value / 100f);
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {         
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓全属性" + value + "%";
                    // The lowering pop-up swaps the two colours used by the raising one, black and
                    // white, so the two can be told apart at a glance.
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, .8f, Color.black, Color.white, false));
                    component.UpdateAllAttributionOffset((float)(100 - value) / 100f);
                }
                component.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
            return;
        }
        if (myBattleUnit.Unit.Tactic.TacticRange == 2 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject gameObject2 in enemies.Values)
            {                
                BattleUnit component2 = gameObject2.GetComponent<BattleUnit>();
                if (component2.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    text = "↑全属性" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, .8f, Color.white, Color.black, false));
                    component2.UpdateAllAttributionOffset(1f + (float)value / 100f);
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓全属性" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, .8f, Color.black, Color.white, false));
                    component2.UpdateAllAttributionOffset((float)(100 - value) / 100f);
                }
                component2.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component2.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
        }
    }
    
    /// <summary>
    /// Ids 1 through 5 each return their own colour field; any other id falls back to white.
    /// </summary>
    Color GetAttributionColor(int attributionId){
        if(attributionId == 1) return a1;
        if(attributionId == 2) return a2;
        if(attributionId == 3) return a3;
        if(attributionId == 4) return a4;
        if(attributionId == 5) return a5;
        return Color.white;
    }
    
    /// <summary>
    /// Same structure as DoAttackOffset, but it scales only the offset for the caster's own
    /// attribution id, and its pop-up text and colour come from that attribution.
    /// </summary>
    public void DoAttributionOffset(BattleUnit myBattleUnit, bool isParty = true){
        Dictionary <string, GameObject > parties;
        Dictionary<string, GameObject> enemies;

        if (isParty) {
            parties = partyUnits;
            enemies = enemyUnits;
        } else {
            parties = enemyUnits;
            enemies = partyUnits;
        }

        int a = 0;
        string text = string.Empty;
        int value = GameUtils.CalcTacticEffectNum(myBattleUnit);
        if (myBattleUnit.Unit.Tactic.TacticRange == 1 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject gameObject in parties.Values)
            {
                BattleUnit component = gameObject.GetComponent<BattleUnit>();
                if (component.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    // The label combines the caster's attribution name with the percentage, and
                    // the colour comes from GetAttributionColor for the caster's attribution id.
                    text = "↑" + myBattleUnit.Unit.AttributionName + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black, false));
                    // Only the entry for the caster's attribution id is scaled, by 1 + value /
                    // 100, for example 1.2 for value 20.
                    component.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, 1f + (float)value / 100f);
                    // The sound call comes after the pop-up here but still fires only for the
                    // first unit processed, since a is raised at the end of the loop body.
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓" + myBattleUnit.Unit.AttributionName + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black, false));
                    // Scales the caster's attribution entry by (100 − value) / 100, for example
                    // 0.8 for value 20.
                    component.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, (float)(100 - value) / 100f);
                }
                component.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
            return;
        }
        if (myBattleUnit.Unit.Tactic.TacticRange == 2 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject gameObject2 in enemies.Values)
            {
                BattleUnit component2 = gameObject2.GetComponent<BattleUnit>();
                if (component2.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    text = "↑" + myBattleUnit.Unit.AttributionName + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black, false));
                    component2.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, 1f + (float)value / 100f);
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓" + myBattleUnit.Unit.AttributionName + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black, false));
                    component2.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, (float)(100 - value) / 100f);
                }
                component2.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component2.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
        }
    }
    
    /// <summary>
    /// Works like DoAttackOffset, changing Attack with the same rounding, but it only touches units
    /// whose ArmTypeId equals the caster's.
    /// </summary>
    public void DoArmTypeOffset(BattleUnit myBattleUnit, bool isParty = true){
        Dictionary <string, GameObject > parties;
        Dictionary<string, GameObject> enemies;

        if (isParty) {
            parties = partyUnits;
            enemies = enemyUnits;
        } else {
            parties = enemyUnits;
            enemies = partyUnits;
        }

        int a = 0;
        string text = string.Empty;
        int value = GameUtils.CalcTacticEffectNum(myBattleUnit);
        if (myBattleUnit.Unit.Tactic.TacticRange == 1 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject gameObject in parties.Values)
            {                
                BattleUnit component = gameObject.GetComponent<BattleUnit>();
                // The arm type filter runs before the dedupe check, so non-matching units are
                // skipped without recording the caster's id or any text.
                if (myBattleUnit.Unit.ArmTypeId != component.Unit.ArmTypeId)
                {
                    continue;
                }
                if (component.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    text = "↑ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, 1f, Color.red, Color.black, false));
                    // Same rounding as the attack tactic: Attack 101 with value 25 becomes
                    // Ceil(126.25) = 127.
                    component.Unit.Attack = Mathf.Ceil(component.Unit.Attack * (1f + (float)value / 100f));
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject.transform.position, text, 1f, Color.gray, Color.black, false));
                    component.Unit.Attack = Mathf.Ceil(component.Unit.Attack * ((float)(100 - value) / 100f));
                }
                component.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
            return;
        }
        if (myBattleUnit.Unit.Tactic.TacticRange == 2 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            foreach (GameObject gameObject2 in enemies.Values)
            {
                BattleUnit component2 = gameObject2.GetComponent<BattleUnit>();
                // The opposing side uses the same arm type match against the caster's ArmTypeId.
                if (myBattleUnit.Unit.ArmTypeId != component2.Unit.ArmTypeId)
                {
                    continue;
                }
                if (component2.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    text = "↑ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, 1f, Color.red, Color.black, false));
                    component2.Unit.Attack = Mathf.Ceil(component2.Unit.Attack * (1f + (float)value / 100f));
                }
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2)
                {
                    if (a == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    text = "↓ATK" + value + "%";
                    StartCoroutine(MoveUpDamage(gameObject2.transform.position, text, 1f, Color.gray, Color.black, false));
                    component2.Unit.Attack = Mathf.Ceil(component2.Unit.Attack * ((float)(100 - value) / 100f));
                }
                // Recorded only for units that passed both the arm type filter and the dedupe
                // check.
                component2.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                component2.tacticEffectTexts.Add(text);
                if (a == 0)
                {
                    a++;
                }
            }
        }
    }
    
}

/*
 * Builds the battle screen from the quest parameters and holds the shared helpers the other battle
 * code calls during play. Load places the party on random empty tiles and spawns the first enemy
 * wave. It resets the drop counters and caches tile positions and unit range objects in the view's
 * dictionaries. It also trims the sprite cache and starts the intro effects and music. The drop
 * and wave properties write straight through to tagged UI texts. The remaining helpers handle
 * attack-range layout, contact tests between range cells, shake and fade animations, and per-frame
 * mouse and touch dispatch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public partial class BattleView : View
{

    #region load

    /// <summary>
    /// Expects parameters in a fixed order: quest level, quest unit id, party unit list, waves of
    /// quest units keyed by int, leader unit id, then optional tutorial, free and boost flags. When
    /// more than six are passed, both index 6 and index 7 are read. Input is blocked from the first
    /// line until the last, so taps cannot reach the field while it is half built.
    /// </summary>
    private void Load(params object[] parameters)
    {
        GameUtils.SetActivationOfEventSystem(false);
        currentSortOrder = 1;
        // Turn count and sort order must be reset here because the same view fields are reused for
        // each battle; the first wave is looked up under key 1.
        RemainingTurnNumber = maxTurnNumber;
        Application.targetFrameRate = Config.GAME_FRAMERATE;
        questLevel = (int)parameters[0];
        questUnitId = (int)parameters[1];
        var partyUnitList = (List<Model.Unit>)parameters[2];
        questUnits = (Dictionary<int, List<Model.Unit>>)parameters[3];
        leaderUnitId = (int)parameters[4];
        if (parameters.Length > 5)
        {
            isTutorial = (bool)parameters[5];
            if (parameters.Length > 6)
            {
                isFree = (bool)parameters[6];
                isBoost = (bool)parameters[7];
            }
        }

        // Both leader icons use the tile-size bundle picked for the current screen width, with the
        // bundle name equal to the asset name.
        string leaderAssetName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + leaderUnitId;
        string questAssetName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + questUnitId;
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(leaderAssetName, leaderAssetName, partyLeaderIcon);
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(questAssetName, questAssetName, enemyLeaderIcon);

        // Enemies are placed before the party loop so the random tile search below already skips
        // tiles they occupy.
        CreateBattleEnemyUnit(questUnits[currentSortOrder]);
        // The wave counter shows the number of wave entries minus one; the backing field is also
        // read later when the medal cap is computed.
        Wave = questUnits.Count - 1;

        foreach (var unit in partyUnitList)
        {
            // A fresh GUID keys every per-unit dictionary, so two copies of the same unit id in
            // the party stay separate.
            string battleUnitId = Guid.NewGuid().ToString();
            // Each unit takes a tile with no children, and the unit object becomes a child of it,
            // so later draws skip it.
            GameObject tile = GetRandTileNoChildInTile();
            GameObject unitGroup = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(tile, unit, battleUnitId, BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 106f, false, null);
            partyUnits.Add(battleUnitId, unitGroup);
            // Range children are cached once per unit here; IsContactWithRangeAndRange reads them
            // from this map instead of searching the hierarchy each time.
            partyUnitsRanges.Add(battleUnitId, GetRangesByUnit(unitGroup));

            GameObject targetMark = GameObjectUtility.FindChild(gameObjTargetMark, unitGroup);
            GameObject targetNum = GameObjectUtility.FindChild(gameObjTargetNum, targetMark);
            partyUnitsTargetMark.Add(battleUnitId, targetMark);
            partyUnitsTargetMarkNum.Add(battleUnitId, targetNum);

            GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unitGroup);
            // Only leader units get the boss frame sprite; other units keep the prefab frame.
            if (unit.Leader)
            {
                GameObject frame = GameObjectUtility.FindChild("Frame", unitBase);
                frame.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/party_boss_frame");
            }
            unitBases.Add(battleUnitId, unitBase);
            unitObjects.Add(battleUnitId, GameObjectUtility.FindChild(gameObjUnit, unitBase));

            // Gives each unit a random starting orientation by turning its range -90 degrees about
            // z rotateCount times; for example, a draw of 2 leaves it turned 180 degrees.
            int rotateCount = GameUtils.Rand.Next(0, 5);
            for (int r = 0; r < rotateCount; r++)
            {
                RotateAttackRange(unitGroup, 0f, 0f, -90f);
            }
        }

        // Runs as a coroutine so the bundle sprite loads do not hold up the rest of setup.
        StartCoroutine(ChangeAllUnitsSpriteFromAssetBundle());

        GameObject[] gutsNums = GameObject.FindGameObjectsWithTag("GutsNum");
        foreach (GameObject gutsNum in gutsNums)
        {
            // Every guts label on the field starts at 1, matching EnemyGutsNum and PartyGutsNum
            // set below.
            gutsNum.GetComponent<Text>().text = "1";
        }

        // Going through the setters resets both the counters and their on-screen texts.
        DropRuby = 0;
        DropGold = 0;
        DropMedal = 0;
        DropFood = 0;
        DropSmedal = 0;
        TacticNum = 1;
        EnemyGutsNum = 1;
        PartyGutsNum = 1;
        SumComboNumber = 0;
        SumEnemyComboNumber = 0;
        MaxComboNumber = 0;
        MaxEnemyComboNumber = 0;

        linkedMaterial = Resources.Load("Materials/Water_02") as Material;

        tacticUnit = GameObjectUtility.AddChild(GetRandTileNoChildInTile(), pathPrefabTacticUnit, true);
        circle = GameObjectUtility.FindChild("circle", tacticUnit);
        animCircle = circle.GetComponent<Animator>();

        // Both combo thresholds start at 3.
        DiffComboNumber = 3;
        DiffEnemyComboNumber = 3;

        // The party scan and the enemy scan each pass their own tiles, line colours and numeric
        // arguments, with the roles of the two unit maps swapped. Target numbers are then set from
        // the clash results of each side.
        ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
        StartCoroutine(SetTargetNumIE(clashedPartyUnits, GetLinkedUnitsWithClash(clashedPartyUnits, partyUnits, true)));
        StartCoroutine(SetTargetNumIE(clashedEnemyUnits, GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, true)));

        GameObject tile5 = GameObject.FindGameObjectWithTag("T_5");
        GameObject tile4 = GameObject.FindGameObjectWithTag("T_4");
        // The spacing between tiles is taken from the x gap between the T_5 and T_4 tiles, so it
        // follows the actual layout rather than a constant.
        tileDistance = tile5.transform.position.x - tile4.transform.position.x;
        tileHalfDistance = tileDistance / 2f;

        // Caches every tile position by index, so later code can use tilePositions without a tag
        // lookup.
        for (int t = 0; t < tileNum; t++)
        {
            GameObject tile = GameObject.FindGameObjectWithTag("T_" + t.ToString());
            tilePositions[t] = tile.transform.position;
        }

        SwitchRange(BattleUnit.BattleUnitType.All);

        // Takes a snapshot of the cache keys first, because entries are removed from the same
        // dictionary in the loop below.
        List<string> cachedSpriteNames = Singleton<GlobalCache>.Instance.Sprites.Keys.ToList();
        List<string> usedSpriteNames = new List<string>();

        // Collects the tile-size and full-size sprite names of every party unit and every unit in
        // any wave, so their sprites survive the cache trim.
        foreach (var unitGroup in partyUnits.Values)
        {
            string tileName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + unitGroup.GetComponent<BattleUnit>().Unit.UnitId;
            string fullName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + unitGroup.GetComponent<BattleUnit>().Unit.UnitId;
            usedSpriteNames.Add(tileName);
            usedSpriteNames.Add(fullName);
        }

        foreach (var waveUnits in questUnits.Values)
        {
            foreach (var unit in waveUnits)
            {
                string tileName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + unit.UnitId;
                string fullName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + unit.UnitId;
                usedSpriteNames.Add(tileName);
                usedSpriteNames.Add(fullName);
                // The medal cap is set from the first leader met in the wave lists, as wave
                // counter times rarity. For example, four wave entries give a wave of 3, and a
                // rarity of 5 gives a cap of 15.
                if (maxDropMedal == 0 && unit.Leader)
                {
                    maxDropMedal = wave * unit.UnitRarityId;
                }
            }
        }

        // Falls back to 1 when no leader was found or the product was zero.
        if (maxDropMedal == 0)
        {
            maxDropMedal = 1;
        }

        // Only full-size "unit_f_" sprites that no unit in this battle uses are dropped from the
        // cache; tile-size entries are kept.
        foreach (var spriteName in cachedSpriteNames)
        {
            if (!usedSpriteNames.Contains(spriteName) && spriteName.StartsWith("unit_f_"))
            {
                Singleton<GlobalCache>.Instance.Sprites.Remove(spriteName);
            }
        }

        // The 11.3 seconds is passed together with the intro and loop clip names of the battle
        // music.
        SingletonMonoBehaviourFast<AudioManager>.Instance.StartIntroAndLoopBGM(11.3f, "bgm_battle_01_intro", "bgm_battle_01_main");
        Block = false;
        StartCoroutine(WaveEffect(currentSortOrder));

        // The board is scanned a second time, now that tile positions are cached and the ranges
        // are switched on.
        ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
        StartCoroutine(SetTargetNumIE(clashedPartyUnits, GetLinkedUnitsWithClash(clashedPartyUnits, partyUnits, true)));
        StartCoroutine(SetTargetNumIE(clashedEnemyUnits, GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, true)));

        // Input is re-enabled only after all setup calls have been started.
        GameUtils.SetActivationOfEventSystem(true);
    }

    /// <summary>
    /// Starts the wave banner, then the turn banner one second later. It does not wait for either
    /// coroutine to finish.
    /// </summary>
    private IEnumerator WaveAndTurnEffect(int currentSortOrder, int turn)
    {
        StartCoroutine(WaveEffect(currentSortOrder));
        yield return new WaitForSeconds(1f);
        StartCoroutine(TurnEffect(turn));
    }

    #endregion

    #region properties

    /// <summary>
    /// The setter finds the "WaveNum" text by tag on first use and caches it. Each later assignment
    /// only updates the stored value and the text.
    /// </summary>
    public int Wave
    {
        get
        {
            return wave;
        }
        set
        {
            wave = value;

            if (waveNumObj == null)
            {
                waveNumObj = GameObject.FindGameObjectWithTag("WaveNum");
            }

            waveNumObj.GetComponent<Text>().text = value.ToString();
        }
    }

    /// <summary>
    /// Each drop property follows the same pattern: store the value, find the tagged label on first
    /// write, then show the value as text. The label is only refreshed when the property is
    /// assigned.
    /// </summary>
    public int DropRuby
    {
        get
        {
            return dropRuby;
        }
        set
        {
            dropRuby = value;

            if (dropRubyObj == null)
            {
                dropRubyObj = GameObject.FindGameObjectWithTag("DropRuby");
            }

            dropRubyObj.GetComponent<Text>().text = dropRuby.ToString();
        }
    }

    public int DropGold
    {
        get
        {
            return dropGold;
        }
        set
        {
            dropGold = value;
            if (dropGoldObj == null)
            {
                dropGoldObj = GameObject.FindGameObjectWithTag("DropGold");
            }
            dropGoldObj.GetComponent<Text>().text = dropGold.ToString();
        }
    }

    public int DropMedal
    {
        get
        {
            return dropMedal;
        }
        set
        {
            dropMedal = value;
            if (dropMedalObj == null)
            {
                dropMedalObj = GameObject.FindGameObjectWithTag("DropMedal");
            }
            dropMedalObj.GetComponent<Text>().text = dropMedal.ToString();
        }
    }
    
    public int DropSmedal
    {
        get
        {
            return dropSmedal;
        }
        set
        {
            dropSmedal = value;
            if (dropSmedalObj == null)
            {
                dropSmedalObj = GameObject.FindGameObjectWithTag("DropSmedal");
            }
            dropSmedalObj.GetComponent<Text>().text = dropSmedal.ToString();
        }
    }

    public int DropFood
    {
        get
        {
            return dropFood;
        }
        set
        {
            dropFood = value;
            if (dropFoodObj == null)
            {
                dropFoodObj = GameObject.FindGameObjectWithTag("DropFood");
            }
            dropFoodObj.GetComponent<Text>().text = dropFood.ToString();
        }
    }

    /// <summary>
    /// Plain flag. Load and ChangeAllUnitsSpriteFromAssetBundle both clear it.
    /// </summary>
    public bool Block
    {
        get
        {
            return block;
        }
        set
        {
            block = value;
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Draws random tile tags until it hits a tile with no child objects, so a unit or marker never
    /// shares a tile. The loop only ends once an empty tile is drawn.
    /// </summary>
    private GameObject GetRandTileNoChildInTile()
    {
        GameObject tile = GameObject.FindGameObjectWithTag("T_" + GameUtils.Rand.Next(0, tileNum - 1).ToString());
        int tileChildCount = tile.gameObject.transform.childCount;
        while (tileChildCount > 0)
        {
            tile = GameObject.FindGameObjectWithTag("T_" + GameUtils.Rand.Next(0, tileNum - 1).ToString());
            tileChildCount = tile.gameObject.transform.childCount;
        }
        return tile;
    }

    /// <summary>
    /// Spawns the numbered effect prefab under the BattleView object and checks each frame until
    /// its particle system stops, then destroys it. If the system is not playing on the first
    /// check, it is destroyed at once.
    /// </summary>
    private IEnumerator DoFx(int fxId)
    {
        GameObject fx = GameObjectUtility.AddChild(GameObject.FindGameObjectWithTag("BattleView"), pathFxPrefab + "fx_" + fxId.ToString());
        var particleSystem = fx.GetComponent<ParticleSystem>();
        while (particleSystem.isPlaying)
        {
            yield return null;
        }
        GameObjectUtility.Destroy(fx);
    }

    /// <summary>
    /// Starts the party and enemy sprite swaps without waiting for them, so Block is cleared before
    /// the sprites have loaded.
    /// </summary>
    private IEnumerator ChangeAllUnitsSpriteFromAssetBundle()
    {
        StartCoroutine(ChangeUnitSpriteFromAssetBundle(partyUnits));
        StartCoroutine(ChangeUnitSpriteFromAssetBundle(enemyUnits));
        Block = false;
        yield return null;
    }

    /// <summary>
    /// Does nothing when the image already shows a sprite with the requested name. Otherwise it
    /// loads the sprite from Resources under spritesUnitPath and swaps it with the object inactive.
    /// </summary>
    private IEnumerator ChangeUnitSpriteFromResources(string assetName, GameObject go)
    {
        if (go.GetComponent<Image>().sprite != null && go.GetComponent<Image>().sprite.name.Equals(assetName))
        {
            yield break;
        }

        // レンダリングを止めないと重い状態になるらしい
        go.SetActive(false);

        go.GetComponent<Image>().enabled = false;
        go.GetComponent<Image>().sprite = Resources.Load<Sprite>(spritesUnitPath + "/" + assetName);
        go.GetComponent<Image>().enabled = true;

        go.SetActive(true);

        yield return null;
    }

    /// <summary>
    /// Starts one bundle load per unit for the unit image under UnitBase. The loads run in
    /// parallel, and this coroutine ends after a single frame.
    /// </summary>
    private IEnumerator ChangeUnitSpriteFromAssetBundle(Dictionary<string, GameObject> units)
    {
        foreach (var unit in units.Values)
        {
            var unitBase = GameObjectUtility.FindChild("UnitBase", unit);
            var unitObj = GameObjectUtility.FindChild(gameObjUnit, unitBase);
            var assetName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + unit.GetComponent<BattleUnit>().Unit.UnitId;
            string assetBundleName = assetName;
            StartCoroutine(SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleName, assetName, unitObj));
        }
        yield return null;
    }

    /// <summary>
    /// Finds the named canvas under the unit base and resets its transform so it sits centred on
    /// the unit.
    /// </summary>
    private GameObject DrawUpStatusCanvas(GameObject unitBase, string canvasName)
    {
        var statusCanvas = GameObjectUtility.FindChild(canvasName, unitBase);
        ResetStatusCanvasTransform(statusCanvas);
        return statusCanvas;
    }

    /// <summary>
    /// Centres anchors and pivot and sets a 106 by 106 size, which matches the 106 unit cell used
    /// by the range layout. The 0.01 scale with zero z shrinks it onto the world-space unit.
    /// </summary>
    void ResetStatusCanvasTransform(GameObject go)
    {
        RectTransform rect = go.GetComponent<RectTransform>();

        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.localScale = new Vector3(0.01f, 0.01f, 0f);
        rect.sizeDelta = new Vector2(106, 106);
        rect.localPosition = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Adds one range cell per position in the group string. Enemy units get the enemy prefab;
    /// party units and any other type get the party prefab. Every cell is named "Range".
    /// </summary>
    private void DrawUpRanges(GameObject attackRange, string rangeGroup, BattleUnit.BattleUnitType utype)
    {
        var positions = GetAttackRangePositions(rangeGroup);
        foreach (var p in positions)
        {
            GameObject range = null;
            if (utype == BattleUnit.BattleUnitType.Enemy)
            {
                range = GameObjectUtility.AddChild(attackRange, "Views/Battle/EnemyRange");
            }
            else
            {
                range = GameObjectUtility.AddChild(attackRange, "Views/Battle/Range");
            }
            range.name = "Range";
            RectTransform rect = range.GetComponent<RectTransform>();
            rect.localPosition = p;
            rect.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// The group string is a '|' separated list of "x_y" cell offsets. For example, "1_0|0_-1"
    /// yields (106, 0, 20) and (0, -106, 20).
    /// </summary>
    private Vector3[] GetAttackRangePositions(string rangeGroup)
    {
        var ranges = rangeGroup.Split('|');
        Vector3[] positions = new Vector3[ranges.Length];
        for (int i = 0; i < ranges.Length; i++)
        {
            positions[i] = GetAttackRangePosition(ranges[i]);
        }
        return positions;
    }

    /// <summary>
    /// Scales grid offsets by the 106 cell size and fixes z at 20. Each entry needs both parts, and
    /// each part must parse as a float.
    /// </summary>
    private Vector3 GetAttackRangePosition(string range)
    {
        string[] values = range.Split('_');
        return new Vector3(float.Parse(values[0]) * 106, float.Parse(values[1]) * 106, 20);
    }

    /// <summary>
    /// Starts a separate shake for every unit in the map with offset 20 and count 4. The literal 20
    /// binds to the float offset overload, not the Vector3 one.
    /// </summary>
    private IEnumerator Quake(Dictionary<string, GameObject> units)
    {
        foreach (var key in units.Keys)
        {
            StartCoroutine(Quake(units[key], 20, 4));
        }
        yield return null;

    }

    /// <summary>
    /// Shakes the UnitBase child around pos, or around its own current position when pos is
    /// Vector3.zero. The offset is divided by the loop index, so count 4 gives passes at 20, 10 and
    /// about 3.33. Each pass visits four diagonal corners one frame apart.
    /// </summary>
    private IEnumerator Quake(GameObject go, Vector3 pos, float offset = 20.0f, int count = 4)
    {
        var unitBase = GameObjectUtility.FindChild("UnitBase", go);
        if (pos == Vector3.zero)
        {
            pos = unitBase.transform.position;
        }

        for (int i = 1; i < count; i++)
        {
            offset /= i;
            // A false result means UnitBase is gone, which stops the shake instead of throwing.
            bool result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y - offset, pos.z));
            if (!result)
            {
                break;
            }
            yield return null;

            result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y + offset, pos.z));
            if (!result)
            {
                break;
            }
            yield return null;

            result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y + offset, pos.z));
            if (!result)
            {
                break;
            }
            yield return null;

            result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y - offset, pos.z));
            if (!result)
            {
                break;
            }
        }
        // Always puts the base back on the centre point, whether the loop finished or broke early.
        SetGameObjectPosition(unitBase, pos);
    }

    /// <summary>
    /// Same shake pattern as above, but it centres on the group object's position and moves its
    /// UnitBase child. The base therefore ends up aligned to the group's position.
    /// </summary>
    private IEnumerator Quake(GameObject go, float offset = 20.0f, int count = 4)
    {
        var unitBase = GameObjectUtility.FindChild("UnitBase", go);
        var pos = go.transform.position;

        for (int i = 1; i < count; i++)
        {
            offset /= i;
            bool result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y - offset, pos.z));
            if (!result)
            {
                break;
            }
            yield return null;

            result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y + offset, pos.z));
            if (!result)
            {
                break;
            }
            yield return null;

            result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y + offset, pos.z));
            if (!result)
            {
                break;
            }
            yield return null;

            result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y - offset, pos.z));
            if (!result)
            {
                break;
            }
        }
        SetGameObjectPosition(unitBase, pos);
    }

    /// <summary>
    /// Returns false on a null object so the shake loops can stop when a unit is destroyed
    /// mid-animation.
    /// </summary>
    private bool SetGameObjectPosition(GameObject go, Vector3 pos)
    {
        if (go == null)
        {
            return false;
        }
        go.transform.position = pos;
        return true;
    }

    /// <summary>
    /// Pulses the alpha of every image between 1 and 0.7, each leg taking 0.8 seconds. Despite its
    /// name, the fadeIn leg lowers the alpha, from 1 to 0.7. The direction flips when fade lands
    /// exactly on an end value, which SmoothStep returns once t passes 1. The loop runs until the
    /// list or any image in it becomes null.
    /// </summary>
    private IEnumerator FadeInOut(List<Image> images)
    {

        float minimum = 0.7f;
        float maximum = 1f;
        float duration = 0.8f;
        float fade = maximum;
        float startTime = Time.time;
        bool fadeIn = true;

        while (images != null)
        {

            if (fade == minimum)
            {
                if (fadeIn)
                {
                    startTime = Time.time;
                    fadeIn = false;
                }
            }

            if (fade == maximum && !fadeIn)
            {
                startTime = Time.time;
                fadeIn = true;
            }

            float t = (Time.time - startTime) / duration;

            if (fadeIn)
            {
                fade = Mathf.SmoothStep(maximum, minimum, t);
            }

            if (!fadeIn)
            {
                fade = Mathf.SmoothStep(minimum, maximum, t);
            }

            if (images == null)
            {
                yield break;
            }

            foreach (Image image in images)
            {
                if (image == null)
                {
                    yield break;
                }

                image.color = new Color(1, 1, 1, fade);
            }

            yield return null;
        }

    }

    /// <summary>
    /// Two or more touches set isDoubleTap for this frame only, while isFlagAfterDoubleTap is only
    /// ever set here. Touch, Flick and Release follow mouse button 0. Flick also runs on the press
    /// frame, right after Touch.
    /// </summary>
    private void Update()
    {
        if (Input.touchCount > 1)
        {
            isDoubleTap = true;
            isFlagAfterDoubleTap = true;
        }
        else
        {
            isDoubleTap = false;
        }

        if (Input.GetMouseButtonDown(0))
        {
            Touch();
        }

        if (Input.GetMouseButton(0))
        {
            Flick();
        }

        if (Input.GetMouseButtonUp(0))
        {
            Release();
        }
    }

    /// <summary>
    /// Adds frame time to pressedTimer while isPressed stays true. When it turns false, the timer
    /// is reset to zero and the coroutine ends.
    /// </summary>
    IEnumerator PressedTimer(GameObject go)
    {
        while (true)
        {
            if (isPressed)
            {
                pressedTimer += Time.deltaTime;
                yield return null;
            }
            else
            {
                pressedTimer = 0;
                break;
            }
        }
    }

    /// <summary>
    /// Null-safe wrapper that compares the two units' world positions with the given tolerance.
    /// </summary>
    private bool IsContactWithUnitAndUnit(GameObject unit, GameObject otherUnit, float rangeOffset)
    {
        if (unit == null || otherUnit == null)
        {
            return false;
        }

        return IsContactWithPosAndPos(unit.transform.position, otherUnit.transform.position, rangeOffset);
    }

    /// <summary>
    /// Returns the children of the unit's attack range object, one per range cell; Load caches this
    /// list per battle id.
    /// </summary>
    private List<GameObject> GetRangesByUnit(GameObject unit)
    {
        var attackRange = GameObjectUtility.FindChild(gameObjAttackRange, unit);
        var ranges = GameObjectUtility.FindChildren(attackRange);
        return ranges;
    }

    /// <summary>
    /// Checks every pair of range cells of the two units and returns true if any pair overlaps. It
    /// looks up cached ranges by battle id in the party map, then the enemy map. It returns false
    /// when either unit is null or has no cached ranges.
    /// </summary>
    private bool IsContactWithRangeAndRange(GameObject unit, GameObject otherUnit, float rangeOffset, bool onLinkedMark = true)
    {
        if (unit == null || otherUnit == null)
        {
            return false;
        }

        List<GameObject> myRanges = null;
        List<GameObject> otherRanges = null;

        string unitId = unit.GetComponent<BattleUnit>().BattleUnitId;
        string otherUnitId = otherUnit.GetComponent<BattleUnit>().BattleUnitId;

        if (partyUnitsRanges.ContainsKey(unitId))
        {
            myRanges = partyUnitsRanges[unitId];
        }
        else if (enemyUnitsRanges.ContainsKey(unitId))
        {
            myRanges = enemyUnitsRanges[unitId];
        }

        if (partyUnitsRanges.ContainsKey(otherUnitId))
        {
            otherRanges = partyUnitsRanges[otherUnitId];
        }
        else if (enemyUnitsRanges.ContainsKey(otherUnitId))
        {
            otherRanges = enemyUnitsRanges[otherUnitId];
        }

        if (myRanges == null || otherRanges == null)
        {
            return false;
        }

        bool[] linkedMarkForUnit;
        bool[] linkedMarkForOtherUnit;
        BattleUnit battleUnit = unit.GetComponent<BattleUnit>();
        BattleUnit otherBattleUnit = otherUnit.GetComponent<BattleUnit>();
        // Link flags live in linkedMarks across calls, one bool per range cell. They are created
        // on first contact and sized to the unit's range count.
        linkedMarks.TryGetValue(battleUnit.BattleUnitId, out linkedMarkForUnit);
        linkedMarks.TryGetValue(otherBattleUnit.BattleUnitId, out linkedMarkForOtherUnit);
        if (linkedMarkForUnit == null)
        {
            linkedMarks[battleUnit.BattleUnitId] = new bool[myRanges.Count];
        }
        if (linkedMarkForOtherUnit == null)
        {
            linkedMarks[otherBattleUnit.BattleUnitId] = new bool[otherRanges.Count];
        }

        bool linkedMark = false;
        for (int myIndex = 0; myIndex < myRanges.Count; myIndex++)
        {
            for (int otherIndex = 0; otherIndex < otherRanges.Count; otherIndex++)
            {
                // 当たり判定
                if (IsContactWithPosAndPos(myRanges[myIndex].transform.position, otherRanges[otherIndex].transform.position, rangeOffset))
                {

                    // For two units on the same side, an overlapping cell that also touches a unit
                    // of the opposing side is not counted. Instead, the search moves on to this
                    // unit's next cell. Party and enemy pairs skip this check.
                    bool hitOtherRange = false;
                    if (battleUnit.battleUnitType.Equals(otherBattleUnit.battleUnitType) &&
                        battleUnit.battleUnitType.Equals(BattleUnit.BattleUnitType.Party))
                    {
                        foreach (var k2 in enemyUnits.Keys)
                        {
                            if (IsContactWithPosAndPos(myRanges[myIndex].transform.position, enemyUnits[k2].transform.position, rangeOffset))
                            {
                                hitOtherRange = true;
                                break;
                            }
                        }
                    }

                    if (battleUnit.battleUnitType.Equals(otherBattleUnit.battleUnitType) &&
                        battleUnit.battleUnitType.Equals(BattleUnit.BattleUnitType.Enemy))
                    {
                        foreach (var k2 in partyUnits.Keys)
                        {
                            if (IsContactWithPosAndPos(myRanges[myIndex].transform.position, partyUnits[k2].transform.position, rangeOffset))
                            {
                                hitOtherRange = true;
                                break;
                            }
                        }
                    }

                    if (hitOtherRange)
                    {
                        break;
                    }

                    // With onLinkedMark false, the overlap still counts toward the result, but no
                    // cell is flagged.
                    if (onLinkedMark)
                    {
                        linkedMarks[battleUnit.BattleUnitId][myIndex] = true;
                        linkedMarks[otherBattleUnit.BattleUnitId][otherIndex] = true;
                    }

                    linkedMark = true;

                }
                else
                {
                    // A non-overlapping pair resets each cell's image to white, unless that cell
                    // was flagged as linked here or in an earlier call.
                    if (linkedMarks[battleUnit.BattleUnitId][myIndex] == false)
                    {
                        myRanges[myIndex].GetComponent<Image>().color = Color.white;
                    }
                    if (linkedMarks[otherBattleUnit.BattleUnitId][otherIndex] == false)
                    {
                        otherRanges[otherIndex].GetComponent<Image>().color = Color.white;
                    }
                }
            }
        }

        return linkedMark;
    }

    /// <summary>
    /// Returns the unit image object under UnitBase, using the same path as Load and the sprite
    /// loaders.
    /// </summary>
    private GameObject GetUnitImageObject(GameObject unitGroup)
    {
        var unitBase = GameObjectUtility.FindChild("UnitBase", unitGroup);
        return GameObjectUtility.FindChild(gameObjUnit, unitBase);
    }

    /// <summary>
    /// Maps Enemy and Party to their linked-mark tags; any other type, such as All, gets null.
    /// </summary>
    private string GetLinkedMarkTag(BattleUnit.BattleUnitType utype)
    {
        string tag = null;
        switch (utype)
        {
            case BattleUnit.BattleUnitType.Enemy:
                tag = "EnemyLinkedMark";
                break;
            case BattleUnit.BattleUnitType.Party:
                tag = "PartyLinkedMark";
                break;
        }
        return tag;
    }

    /// <summary>
    /// Returns true only when the given side is the one currently selected.
    /// </summary>
    private bool GetLinkedMarkEnabled(BattleUnit.BattleUnitType utype)
    {
        if (selectedUnitType == utype)
        {
            return true;
        }
        return false;
    }

    #endregion
}

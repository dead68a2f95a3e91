/*
 * Collects static game-rule calculations for battle, quest, reward and shop code, plus helpers for
 * sprites, time and strings. Battle damage and HP combine a unit's stats with multipliers picked
 * by GetDamageOffsetType, which compares the attribution or arm-type ids of attacker and target.
 * Reward and quest helpers turn quest level and rarity into counts, mostly with integer division.
 * The exchange methods convert currencies at fixed rates, rounding up to at least 1 wherever they
 * divide. Shared state lives only in static fields: two random generators, the sprite cache in
 * GlobalCache and a cached event system object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameUtils : MonoBehaviour
{
	/// <summary>
	/// Shared generator used by CalcDamage, GetRandomRewardNumber and GetRandomRewardMedal.
	/// </summary>
	public static System.Random Rand = new System.Random ();
	/// <summary>
	/// UTC reference point used by both UNIX time conversions.
	/// </summary>
	private static readonly DateTime UNIX_EPOCH = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	/// <summary>
	/// Substrings removed by RemoveNewLineAndTab, in this order.
	/// </summary>
	static private string[] delWord = { "\n", "\t" };

	/// <summary>
	/// Result of GetDamageOffsetType; chooses which of a BattleUnit's offset fields applies.
	/// </summary>
	public enum DamageOffsetType
	{
		Up3Match,
		Down3Match,
		Up2Match,
		Down2Match,
		None
	}

	/// <summary>
	/// Cached by SetActivationOfEventSystem after the first tag lookup.
	/// </summary>
	static private GameObject eventSystem;

	/// <summary>
    /// 強さ計算
    /// </summary>
    /// <returns>The current status.</returns>
    /// <param name="growthCorrectionBound">Growth correction bound.</param>
    /// <param name="initStatus">Init status.</param>
    /// <param name="levelBound">Level bound.</param>
    /// <param name="level">Level.</param>
    /// <param name="partyLevel">Party level.</param>
	public static float CalcCurrentStatus (float growthCorrectionBound, float initStatus, float levelBound, float level, int partyLevel)
	{
		// Treats growthCorrectionBound as a percent of initStatus; e.g. initStatus 100 with bound
		// 200 gives 200, the amount gained across levelBound levels.
		float currentStatus = initStatus * growthCorrectionBound / 100f;
		float targetStatus = 0f;

		// Up to levelBound the status grows linearly from initStatus; e.g. levelBound 50, level
		// 25, currentStatus 200, initStatus 100 gives 200/50*25+100 = 200. At level == levelBound
		// both branches give currentStatus + initStatus (300 here), so the curve is continuous.
		if (level <= levelBound) {
			targetStatus = currentStatus / levelBound * level + initStatus;
		} else {
			float over = level - levelBound;
			// Past levelBound growth continues at (currentStatus - initStatus)/levelBound per
			// level; with the numbers above gv is 2, so level 60 gives 200 + 10*2 + 100 = 320.
			float gv = (currentStatus - initStatus) / levelBound;
			targetStatus = currentStatus + (over * gv) + initStatus;
		}

		// Adds the party offset as a percentage, then floors; e.g. partyLevel 11 gives offset 2.5,
		// turning 320 into 328.
		return Mathf.Floor (targetStatus + (targetStatus * CalcPartyLevelOffset (partyLevel) / 100));
	}

	/// <summary>
    /// パーティ状態オフセット値を返す
    /// </summary>
    /// <returns>The party level offset.</returns>
    /// <param name="partyLevel">Party level.</param>
	public static float CalcPartyLevelOffset (int partyLevel)
	{
		// Party level 1 maps to trueLevel 0, so the offset starts at 0; integer division by 50
		// picks the band.
		var trueLevel = partyLevel - 1;
		var levelOffset = trueLevel / 50;
        
		// Bands by party level: 1-50 give 0.25 per level, 51-100 give 0.2, 101-150 give 0.15, and
		// 151 and up give 0.1. The rate applies to the whole level, so partyLevel 50 yields 12.25
		// while 51 yields 10.
		if (levelOffset >= 3) {
			return trueLevel * 0.1f;
		} else if (levelOffset >= 2) {
			return trueLevel * 0.15f;
		} else if (levelOffset >= 1) {
			return trueLevel * 0.2f;
		}

		// Party level 0 or below also lands here, because C# integer division truncates toward
		// zero, and returns a negative offset such as -0.25.
		return trueLevel * 0.25f;
	}

	/// <summary>
    /// 属性攻撃力補正値返す
    /// </summary>
    /// <returns>The attribution offset.</returns>
    /// <param name="bu">Bu.</param>
    /// <param name="targetBu">Target bu.</param>
	public static float GetAttributionOffset (BattleUnit bu, BattleUnit targetBu)
	{
		// The switch covers every DamageOffsetType member, so each path picks one of the unit's
		// own attribution offset fields.
		float offset = bu.defaultAttributionOffset;
		
		// The attacker's id goes first: attacker 2 against target 1 is Up3Match and uses
		// up3MatchAttributionOffset, while the reverse pairing uses down3MatchAttributionOffset.
		switch (GetDamageOffsetType (bu.Unit.AttributionId, targetBu.Unit.AttributionId)) {
		case DamageOffsetType.Down3Match:
			offset = bu.down3MatchAttributionOffset;
			break;
		case DamageOffsetType.Up3Match:
			offset = bu.up3MatchAttributionOffset;
			break;
		case DamageOffsetType.Up2Match:
			offset = bu.up2MatchAttributionOffset;
			break;
		case DamageOffsetType.Down2Match:
			offset = bu.down2MatchAttributionOffset;
			break;
		case DamageOffsetType.None:
			offset = bu.defaultAttributionOffset;
			break;
		}
		
		return offset;
	}

	/// <summary>
    /// ギルドボーナス補正値
    /// </summary>
	public static float GetGuildOffset ()
	{
		// Constant neutral multiplier of 1.
		return 1;
	}
    
	/// <summary>
    /// アクセサリボーナス補正値
    /// </summary>
    public static float GetAccessoryOffset(BattleUnit bu)
    {
        // Ignores bu and returns a neutral multiplier of 1.
        return 1;
    }

	/// <summary>
    /// 武器タイプ補正値を返す
    /// </summary>
	/// <param name="bu">Bu.</param>
	/// <param name="targetBu">Target bu.</param>
	public static float GetArmTypeOffset (BattleUnit bu, BattleUnit targetBu)
	{
		float offset = bu.defaultArmOffset;

		// Applies the same pairing rules to ArmTypeId, choosing among the unit's arm offset
		// fields.
		switch (GetDamageOffsetType (bu.Unit.ArmTypeId, targetBu.Unit.ArmTypeId)) {
		case DamageOffsetType.Down3Match:
			offset = bu.down3MatchArmOffset;
			break;
		case DamageOffsetType.Up3Match:
			offset = bu.up3MatchArmOffset;
			break;
		case DamageOffsetType.Up2Match:
			offset = bu.up2MatchArmOffset;
			break;
		case DamageOffsetType.Down2Match:
			offset = bu.down2MatchArmOffset;
			break;
		case DamageOffsetType.None:
			offset = bu.defaultArmOffset;
			break;
		}

		return offset;
	}
	
	/// <summary>
	/// Classifies an ordered id pair. Ids 1, 2 and 3 form a cycle: (1,2), (3,1) and (2,3) are
	/// Down3Match, and the reversed pairs are Up3Match. 4 and 5 against each other are Up2Match in
	/// either order. Equal ids, ids outside 1-5 and mixed pairs such as (1,4) are None.
	/// </summary>
	public static DamageOffsetType GetDamageOffsetType (int id, int otherId)
	{
		// && binds tighter than ||, so each unparenthesized pair still groups as one condition.
		if (id == 1 && otherId == 2 || (id == 3 && otherId == 1) || (id == 2 && otherId == 3)) {
			return DamageOffsetType.Down3Match;
		} else if (id == 2 && otherId == 1 || (id == 1 && otherId == 3) || (id == 3 && otherId == 2)) {
			return DamageOffsetType.Up3Match;
		} else if (id == 4 && otherId == 5 || (id == 5 && otherId == 4)) {
			return DamageOffsetType.Up2Match;
		}
        
		return DamageOffsetType.None;
	}

	/// <summary>
    /// 根性補正値
    /// </summary>
	public static float GetGutsOffset (float guts)
	{
		// Linear in guts: guts 1 gives 1.0, guts 11 gives 2.0 and guts 0 gives 0.9.
		return (guts + 9) / 10;
	}
    
	/// <summary>
    /// ダメージ計算
    /// </summary>
    /// <returns>The damage.</returns>
    /// <param name="bu">Bu.</param>
    /// <param name="targetBu">Target bu.</param>
	public static float CalcDamage (BattleUnit bu, BattleUnit targetBu)
	{
		// Scaled attack plus a random integer from 0 to 29, since Next's upper bound is exclusive;
		// e.g. attack 100, offset 1, guts 1 gives 20 plus the roll, so 20-49.
		return (bu.Unit.Attack * GetAttributionOffset (bu, targetBu) * GetGutsOffset (bu.Guts) / 5 + Rand.Next (0, 30));
	}

	/// <summary>
	/// クエストHP計算
	/// </summary>
	/// <returns>The quest HP.</returns>
	/// <param name="bu">Bu.</param>
	public static float CalcQuestHp (BattleUnit bu)
	{
        // Returns the unit's stored Hp unchanged.
        return bu.Unit.Hp;
	}
    
	/// <summary>
    /// バトルHP計算
    /// </summary>
    public static float CalcBattleHp (BattleUnit bu)
    {
        var w = 1.0f;
        // Enemies get double HP; e.g. Hp 500 with guts 1 gives 1000 for an enemy and 500
        // otherwise.
        if (bu.battleUnitType == BattleUnit.BattleUnitType.Enemy) {
            w = 2.0f;
        }
        return CalcQuestHp(bu) * GetGutsOffset(bu.Guts) * w;
    }

	/// <summary>
    /// スプライト変更
    /// </summary>
    public static List<Image> ChangeSprite(List<GameObject> gos, string fileName, string spriteName) {
        var images = new List<Image>();
        // Looked up once before the loop; FindSprite's cache answers the per-object lookups inside
        // ChangeSprite.
        var sprite = FindSprite(fileName, spriteName);
        foreach (var go in gos) {
            var image = ChangeSprite(go, fileName, spriteName);
            // Also covers objects whose name matches spriteName, which the single-object overload
            // returns without changing, so every image in the list gets this sprite.
            image.sprite = sprite;
            images.Add(image);           
        }
        return images;
    }

	/// <summary>
    /// スプライト変更
    /// </summary>
    public static Image ChangeSprite(GameObject go, string fileName, string spriteName) {
        // go must carry an Image; otherwise GetComponent returns null and the next line throws.
        var image = go.GetComponent<Image>();
        // Component.name is the GameObject's name, so an object already named after the sprite
        // keeps its current sprite.
        if (image.name == spriteName) {
            return image;
        }
        var sprite = FindSprite(fileName, spriteName);
        image.sprite = sprite;
        return image;
    }

	/// <summary>
    /// スプライト探し
    /// </summary>
	public static Sprite FindSprite (string fileName, string spriteName)
	{
		// The key joins file and sprite name, so equal sprite names in different files do not
		// collide.
		var key = fileName + "_" + spriteName;
        
		if (Singleton<GlobalCache>.Instance.Sprites.ContainsKey (key)) {
			return Singleton<GlobalCache>.Instance.Sprites [key];
		}
        
		// Loads every sprite under the Resources path fileName, such as the slices of one sheet.
		var sprites = Resources.LoadAll<Sprite> (fileName);
		// Array.Find yields null when no sprite has that name; the null is cached too, so later
		// calls return null without loading again.
		Singleton<GlobalCache>.Instance.Sprites [key] = Array.Find (sprites, (sprite) => sprite.name.Equals (spriteName));
        
		return Singleton<GlobalCache>.Instance.Sprites [key];
	}

	/// <summary>
    /// タッチを有効／無効化
    /// </summary>
    public static void SetActivationOfEventSystem(bool on) {
        // Unity's == treats a destroyed object as null, so the tag lookup runs again once the
        // cached object is gone; if no object has the tag, SetActive throws.
        if (eventSystem == null) {
            eventSystem = GameObject.FindGameObjectWithTag("EventSystem");
        }
        eventSystem.SetActive(on);
	}

	/// <summary>
	/// 現在時刻を返す
	/// </summary>
	/// <returns>現在時刻</returns>
	public static long Now ()
	{
		// Whole seconds since the UNIX epoch, in UTC.
		return FromDateTime (System.DateTime.UtcNow);
	}
	
	/// <summary>
	/// UNIX時刻をC#の時刻に変換
	/// </summary>
	/// <param name="unixTime">UNIX時間</param>
	/// <returns>JST時刻</returns>
	public static System.DateTime FromUnixTime (double unixTime)
	{
		var utcTime = UNIX_EPOCH;
		// Adds the seconds to the UTC epoch, then converts to the device's local time zone.
		return utcTime.AddSeconds (unixTime).ToLocalTime ();
	}

	/// <summary>
	/// JST時刻をUNIX時間に変換
	/// </summary>
	/// <param name="dateTime">JST時間</param>
	/// <returns>UNIX時間</returns>
	public static long FromDateTime (System.DateTime dateTime)
	{
		// ToUniversalTime treats a DateTime of Unspecified kind as local time before the epoch is
		// subtracted.
		double time = (dateTime.ToUniversalTime () - UNIX_EPOCH).TotalSeconds;
		// The cast truncates toward zero and drops fractional seconds; 1.9 s becomes 1.
		return (long)time;
	}

	/// <summary>
	/// 改行&タブを除去するメソッド
	/// </summary>
	/// <param name="content">除去対象となるコンテント</param>
	/// <returns>改行&タブ除去済みコンテント</returns>
	public static string RemoveNewLineAndTab (string content)
	{
		// Removes every newline and tab; carriage returns are not in delWord and stay in the
		// result.
		foreach (string word in delWord) {
			content = content.Replace (word, string.Empty);
		}
		return content;
	}

	private static string STR_GROUP_NUMBER         = "0123456789";
    private static string STR_GROUP_ALPHABET_LARGE = "ABCDEFGHIJKLNMOPQRSTUVWXYZ";
    private static string STR_GROUP_ALPHABET_SMALL = "abcdefghijklnmopqrstuvwxyz";
    /// <summary>
    /// A generator separate from Rand, created on the first RandomString call.
    /// </summary>
    private static System.Random _r = null;

	/// <summary>
	/// ランダムな文字列(署名に利用したいノンスに利用したりの想定)を取得
	/// </summary>
	/// <param name="count">指定する文字列数</param>
	/// <returns>取得した文字列数</returns>
	public static string RandomString(int count) {
      if (_r == null) {
        _r = new System.Random();
      }
      // A pool of 62 characters: 10 digits plus 26 uppercase and 26 lowercase letters.
      string allStr = STR_GROUP_NUMBER + STR_GROUP_ALPHABET_LARGE + STR_GROUP_ALPHABET_SMALL;
  	  // Count 0 gives an empty string; a negative count makes this allocation throw.
  	  char[] chars = new char[count];
  	  for (int i=0;i<count;i++) {
    	// Each position is drawn independently and uniformly from the pool.
    	int index = _r.Next(0, allStr.Length);
    	chars[i] = allStr[index];
  	  }
  	  return new string(chars);
	}

	/// <summary>
    /// REST-APIURLを取得する
    /// </summary>
	/// <returns>REST-APIのURL</returns>
	public static string GetRestURL() {
        // Debug.isDebugBuild is true in the editor and in development builds, and those get the
        // test endpoint.
        if (Debug.isDebugBuild) {
            return "http://api-test.gameservice.example/";
        } else {
            return "http://api.gameservice.example/";
        }
    }
    
    /// <summary>
    /// リソースサーバのURLを取得する
    /// </summary>
	/// <returns>リソースサーバのURL</returns>
	public static string GetResourceURL() {
        // Both branches return the same address, so the build type does not change the result.
        if (Debug.isDebugBuild) {
            return "http://rs.gameservice.example/";
        } else {
            return "http://rs.gameservice.example/";
        }
    }

	/// <summary>
	/// BattleUnitの属性に対して、弱点になるBattleUnitのKeyを返す
	/// </summary>
	/// <param name="battleUnit">基準</param>
	/// <param name="otherUnits">比較対象群</param>
	public static List<string> FindWeakBattleUnit(BattleUnit battleUnit, Dictionary<string, GameObject> otherUnits) {
		// Loops over a copy of the keys and looks up each value by key.
		var keys = new List<string>(otherUnits.Keys);
		var idList = new List<string>();
		// Ids outside 1-3 give weakId 0, so only units whose tactic attribution is 0 would match.
		var weakId = GetWeakAttributionId(battleUnit.Unit.AttributionId);

		for (var i=0; i<keys.Count; i++) {
			var unitKey = keys[i];
			// Every entry must carry a BattleUnit component; otherwise unit is null and the next
			// line throws.
			var unit = otherUnits[unitKey].GetComponent<BattleUnit>();
			// Matches on the other unit's Tactic.AttributionId, not its Unit.AttributionId, and
			// collects BattleUnitId rather than the dictionary key.
			if (unit.Unit.Tactic.AttributionId == weakId) {
				idList.Add(unit.BattleUnitId);
			}
		}

		return idList;
	}

	/// <summary>
	/// 計略効果量を取得する
	/// </summary>
	/// <param name="battleUnit">計略操作を行うBattleUnitインスタンス</param>
	/// <returns>計略効果量</returns>
	public static int CalcTacticEffectNum (BattleUnit battleUnit) {
		var targetStatus = battleUnit.Unit.Tactic.TacticTargetStatus;
        // Logs the target status on every call.
        Debug.Log(targetStatus);
		// Statuses not named below keep TacticBaseNum unchanged.
		var tacticEffectNum = battleUnit.Unit.Tactic.TacticBaseNum;
		if (targetStatus == "attack" || targetStatus == "attribution" || targetStatus == "hp" || targetStatus == "attributionAll" || targetStatus == "arm") {
			// e.g. base 10, rarity 3, tactic level 5 gives 10 + 6 + 5 = 21.
			tacticEffectNum = battleUnit.Unit.Tactic.TacticBaseNum + battleUnit.Unit.UnitRarityId * 2;
			tacticEffectNum += battleUnit.Unit.TacticLevel;
		} else if (targetStatus == "guts") {
            // Guts gets +1 at the rarity's tactic level cap, then +2 for rarity above 4 or +1 for
            // rarity 4; e.g. base 1, rarity 5, level 15 gives 1 + 1 + 2 = 4.
            if (battleUnit.Unit.TacticLevel >= GetMaxTacticLevel(battleUnit.Unit.UnitRarityId)) {
                tacticEffectNum++;
            } 
            
            if (battleUnit.Unit.UnitRarityId>4) {
                tacticEffectNum += 2;
            } else if (battleUnit.Unit.UnitRarityId>3) {
                tacticEffectNum++;
            }
		}
		return tacticEffectNum;
	}

	/// <summary>
	/// レア値によって、計略レベル上限を返す
	/// </summary>
	/// <param name="rarityId">レア値</param>
	/// <returns>計略レベル上限</returns>
	public static int GetMaxTacticLevel (int rarityId) {
		// e.g. rarity 3 caps tactic level at 13.
		return rarityId + 10;
	}

	/// <summary>
	/// 属性から弱点属性を返す
	/// </summary>
	/// <param name="attributionId">属性</param>
	/// <returns>弱点属性</returns>
	public static int GetWeakAttributionId (int attributionId) {
		// 1 gives 2, 2 gives 3 and 3 gives 1, so each pair (id, weak id) is Down3Match in
		// GetDamageOffsetType. Any other id, including 4 and 5, returns 0.
		if (attributionId == 1) {
			return 2;
		} else if (attributionId == 2) {
			return 3;
		} else if (attributionId == 3) {
			return 1;
		} 
		
		return 0;
	}

	/// <summary>
	/// 属性から強属性を返す
	/// </summary>
	/// <param name="attributionId">属性</param>
	/// <returns>強属性</returns>
	public static int GetStrongAttributionId (int attributionId) {
		// 1 gives 3, 2 gives 1, 3 gives 2, and 4 and 5 swap, so each pair (id, strong id) is
		// Up3Match or Up2Match in GetDamageOffsetType. Other ids return 0.
		if (attributionId == 1) {
			return 3;
		} else if (attributionId == 2) {
			return 1;
		} else if (attributionId == 3) {
			return 2;
		} else if (attributionId == 4) {
			return 5;
		} else if (attributionId == 5) {
			return 4;
		}
		
		return 0;
	}

	/// <summary>
	/// 武器属性から弱点武器属性を返す
	/// </summary>
    /// <param name="armTypeId">武器属性</param>
    /// <returns>弱点武器属性</returns>
    public static int GetWeakArmTypeId (int armTypeId) {
		// Returns the same value as GetStrongAttributionId for every input, and 0 for ids outside
		// 1-5.
		if (armTypeId == 1) {
			return 3;
		} else if (armTypeId == 2) {
			return 1;
		} else if (armTypeId == 3) {
			return 2;
		} else if (armTypeId == 4) {
			return 5;
		} else if (armTypeId == 5) {
			return 4;
		}
		
		return 0;
	}

    /// <summary>
    /// クエストレベルによるターン数を返す
    /// </summary>
    /// <param name="level">クエストの難易度</param>
    /// <param name="isAdvent">アドベントならTrue</param>
    /// <returns>ターン数</returns>
    public static int GetTurn(int level, bool isAdvent) {
        if (!isAdvent) {
            // Integer division: levels 0-9 give 2 turns, 10-19 give 1, 20-29 give 0, and higher
            // levels go negative; e.g. 35 gives -1.
            return 2 - (int)level / 10;
        } else {
            // Advent quests get 2 turns below level 10 and 1 from level 10 on.
            int x = (level < 10) ?  0 : 1;
            int tern = 2 - x;
            return tern;
        }
    }
    
    /// <summary>
    /// クエストレベルによるランダムフラグを返す
    /// </summary>
    /// <param name="level">クエストの難易度</param>
    public static bool GetRandomFlag(int level) {
        // True for every level up to 15, including zero and negative levels.
        if (level <= 15) {
            return true;
        }
        return false;
    }

	/// <summary>
    /// ウェーブ数を返す
    /// </summary>
    /// <returns>The wave.</returns>
    /// <param name="level">Level.</param>
    /// <param name="rarity">Rarity.</param>
    public static int GetWave(int level, int rarity) {
        // e.g. rarity 3 at level 25 gives 3 + 1 + 2 = 6 waves.
        return rarity + 1 + (level / 10);
    }
    
    public static int GetBaseNumber(int level, int rarity) {
        // The base is 5 for rarity above 4, 4 for rarity 3-4 and 3 otherwise, plus one per 10
        // levels; e.g. rarity 4 at level 15 gives 5.
        if (rarity > 4) {
            return 5 + (int)level / 10;
        } else if (rarity > 2) {
            return 4 + (int)level / 10;
        } else {
            return 3 + (int)level / 10;
        }
    }

	/// <summary>
	/// 画面サイズに応じて、使用するゲームオブジェクトのサイズを変更する
	/// </summary>
	/// <param name="width">横幅</param>
	/// <returns>画面サイズ</returns>
    public static int GetTileUnitSizeAssetBundle(int width) {
        // Widths of 1280 and above select the larger size.
        if (width >= 1280) {
            return 256;
        }
        return 128;
    }
    
    /// <summary>
    /// 画面サイズに応じて、使用する画像リソースサイズを変更する
    /// </summary>
    /// <param name="width">横幅</param>
    /// <returns>画面サイズ</returns>
    public static int GetFullUnitSizeAssetBundle(int width) {
        // Same 1280 threshold as the tile size, choosing between 1024 and 512.
        if (width >= 1280) {
            return 1024;
        }
        return 512;
    }

	/// <summary>
	/// 始端Monthを取得する。
	/// </summary>
	/// <returns>始端Month</returns>
	/// <param name="source">任意年月</param>
	public static DateTime BeginOfMonth(DateTime source) {
		// Midnight on the first day; the result has Unspecified kind whatever the kind of source
		// was.
		return new DateTime(source.Year, source.Month,1);
	}

	/// <summary>
	/// 終端Monthを取得する。
	/// </summary>
	/// <returns>終端Month</returns>
	/// <param name="source">任意年月</param>
    public static DateTime EndOfMonth(DateTime source) {
        // DaysInMonth accounts for leap years; the result is midnight of the last day, not the end
        // of that day.
        var day = DateTime.DaysInMonth(source.Year, source.Month);
        return new DateTime(source.Year, source.Month, day);
    }

	/// <summary>
	/// アドベントユニットのインデックスを算出し返す。
	/// </summary>
	/// <param name="term">アドベントユニットの間隔</param>
	/// <returns>算出したインデックス</returns>
	public static int CalcAdventUnitNumber(int term) {
        // Steps forward term hours at a time from local midnight on the first of the month until
        // it reaches now, counting the steps.
        DateTime dateTime = BeginOfMonth(DateTime.Now);

		DateTime now = DateTime.Now;
        // Starts at -1 so the count ends on the step that contains now; e.g. 50 hours into the
        // month with term 24 the loop runs three times and returns 2. Exactly at month start the
        // loop does not run and -1 is returned.
        int num = -1;
        while (dateTime.CompareTo(now) == -1) {
            dateTime = dateTime.AddHours(term);
            num++;
        }

		return num;
	}

	/// <summary>
	/// アドベントユニットの配列インデックスを取得するメソッド
	/// </summary>
	/// <param name="AdventUnitCount">アドベントユニット配列長</param>
	/// <param name="term">アドベントユニットの間隔</param>
	public static int GetAdventUnitIndex(int AdventUnitCount, int term) {
		// Wraps the step count into the array; AdventUnitCount must be nonzero, and a step count
		// of -1 stays -1 because C# % keeps the sign of the dividend.
		return CalcAdventUnitNumber(term) % AdventUnitCount;
	}

	/// <summary>
    /// 必要となるかてを計算
    /// </summary>
    /// <returns>The required.</returns>
    /// <param name="level">Level.</param>
    /// <param name="rarity">Rarity.</param>
    public static int GetRequireFood (int questID, int level, bool isAdvent, int rarity)
    {
		// Non-advent quests use questID as the quest level; advent quests derive it from rarity.
		var quest_level = questID;
        if (isAdvent) {
            quest_level = rarity * 10;
        }
        // e.g. rarity 3, questID 4, level 10 gives 150 + 40 + 100 = 290; as advent it gives 150 +
        // 300 + 100 = 550.
        var food = rarity * 50 + quest_level * 10 + level * 10;
        
        return food;
    }

	/// <summary>
	/// 金貨をルビーに交換するメソッド
	/// </summary>
	/// <returns>交換ルビー数</returns>
	/// <param name="gold">交換元となる金貨数</param>
	public static int ExchangeGoldToRuby(int gold) {
        // Rounds up and never returns less than 1; e.g. 45 gold gives 3 rubies and 0 gold gives 1.
        double ruby = Math.Ceiling(gold / 20f);
        if (ruby < 1)
            ruby = 1;
        return (int)ruby;
	}

	/// <summary>
	/// メダルをルビーに交換するメソッド
	/// </summary>
	/// <returns>交換ルビー数</returns>
	/// <param name="medal">交換元となるメダル数</param>
	public static int ExchangeMedalToRuby(int medal) {
        // Fixed rate of 10 rubies per medal.
        return medal * 10;
	}
    
    /// <summary>
    /// Bコインをルビーに交換するメソッド
    /// </summary>
    /// <returns>交換ルビー数</returns>
    /// <param name="medal">交換元となるBコイン数</param>
    public static int ExchangeBcoinToRuby(int medal) {
        // Fixed rate of 100 rubies per coin.
        return medal * 100;
    }

	/// <summary>
	/// 兵糧をルビーに交換するメソッド
	/// </summary>
	/// <returns>交換ルビー数</returns>
	/// <param name="food">交換元となる兵糧数</param>
	public static int ExchangeFoodToRuby(int food) {
        // Rounds up with a minimum of 1; e.g. 120 food gives 3.
        double ruby = Math.Ceiling(food / 50f);
        if (ruby < 1)
            ruby = 1;
        return (int)ruby;
	}

	/// <summary>
	/// 武功メダルをルビーに交換するメソッド
	/// </summary>
	/// <returns>交換ルビー数</returns>
	/// <param name="Smedal">交換元となる武功メダル数</param>
	public static int ExchangeSmedalToRuby(int Smedal) {
        // Dividing by 1 leaves the count as it is, so this returns Smedal, or 1 when Smedal is
        // below 1.
        double ruby = Math.Ceiling(Smedal / 1.0f);
        if (ruby < 1)
            ruby = 1;
        return (int)ruby;
	}

	/// <summary>
	/// ルビーをメダルに交換するメソッド
	/// </summary>
	/// <returns>交換メダル数</returns>
	/// <param name="ruby">交換元となるルビー数</param>
	public static int ExchangeRubyToMedal(int ruby) {
        // Rounds up with a minimum of 1; e.g. 11 rubies give 2 medals.
        double medal = Math.Ceiling(ruby / 10.0f);
        if (medal < 1)
            medal = 1;
        return (int)medal;
	}

	/// <summary>
	/// ルビーを金貨に交換するメソッド
	/// </summary>
	/// <returns>交換金貨数</returns>
	/// <param name="ruby">交換元となるルビー数</param>
	public static int ExchangeRubyToGold(int ruby) {
        return ruby * 20;
	}

	/// <summary>
	/// ルビーを兵糧に交換するメソッド
	/// </summary>
	/// <returns>交換兵糧数</returns>
	/// <param name="ruby">交換元となるルビー数</param>
	public static int ExchangeRubyToFood(int ruby) {
        return ruby * 50;
	}

	/// <summary>
	/// ルビーを武功メダルに交換するメソッド
	/// </summary>
	/// <returns>交換武功メダル数</returns>
	/// <param name="ruby">交換元となるルビー数</param>
	public static int ExchangeRubyToSmedal(int ruby) {
        return ruby * 2;
	}

	/// <summary>
	/// ルビーをBコインに交換するメソッド
	/// </summary>
	/// <returns>交換Bコイン数</returns>
	/// <param name="ruby">交換元となるルビー数</param>
	public static int ExchangeRubyToBcoin(int ruby) {
        // Rounds up with a minimum of 1; e.g. 150 rubies give 2.
        double bcoin = Math.Ceiling(ruby / 100.0f);
        if (bcoin < 1)
            bcoin = 1;
        return (int)bcoin;
	}

	/// <summary>
	/// ランダムな報酬を取得する
	/// </summary>
	/// <param name="questLevel">クエストレベル</param>
	/// <param name="rarity">レア値</param>
	/// <param name="isFree">無料クエストならTrue</param>
	/// <returns>取得報酬</returns>
	public static BattleReward GetRandomBattleReward(int questLevel, int rarity, bool isFree = false, bool isBoost = false) {
		// The weight starts at 1; free subtracts half and boost adds half, so free and boost
		// together give 1.0.
		float w = 1.0f;
		if (isFree) {
			w -= 0.5f;
		}
		if (isBoost) {
			w += 0.5f;
		}
		BattleReward rewards = new BattleReward();
		// Gold is a 0-5 roll plus a level- and rarity-based offset, then scaled by w and
		// truncated.
		rewards.Gold = GetRandomRewardNumber();
		rewards.Gold += GetRewardGoldOffset(questLevel, rarity);
		rewards.Gold = (int)(rewards.Gold * w);
		
		int medal = GetRandomRewardMedal();
		// Integer division by 6 - rarity: rarity 5 keeps the roll, rarity 1 divides by 5 so any
		// roll below 5 becomes 0, and rarity 6 divides by zero and throws.
		medal /= 6 - rarity;
		rewards.Medal = (int)(medal*w);
		return rewards;
	}

	/// <summary>
	/// ゴールドランダム値を返す
	/// </summary>
	/// <returns>ランダム値</returns>
	public static int GetRandomRewardNumber() {
		// Next(0, 1001) yields the 1001 values 0-1000: 10 give 5, 10 give 4, 30 give 3, 80 give 2,
		// 120 give 1 and the remaining 751 give 0.
		var val = Rand.Next (0, 1001);
		if (val >= 991) {
			return 5;
		} else if (val >= 981) {
			return 4;
		} else if (val >= 951) {
			return 3;
		} else if (val >= 871) {
			return 2;
		} else if (val >= 751) {
			return 1;
		}
		
		return 0;
	}

	/// <summary>
	/// メダルランダム値を返す
	/// </summary>
	/// <returns>ランダム値</returns>
	public static int GetRandomRewardMedal() {
		// Of the 1001 values, 10 give 5, 10 give 4, 10 give 3, 20 give 2, 50 give 1 and 901 give
		// 0.
		var val = Rand.Next (0, 1001);
		if (val >= 991) {
			return 5;
		} else if (val >= 981) {
			return 4;
		} else if (val >= 971) {
			return 3;
		} else if (val >= 951) {
			return 2;
		} else if (val >= 901) {
			return 1;
		}
		
		return 0;
	}

	/// <summary>
	/// ゴールドオフセット値を返す
	/// </summary>
	/// <param name="questLevel">クエスト難易度</param>
	/// <param name="rarity">レア値</param>
	/// <returns>オフセット値</returns>
	public static int GetRewardGoldOffset(int questLevel, int rarity) {
		// Uses Unity's generator, not Rand, and each float Range call can return either bound;
		// e.g. questLevel 5 with rarity 3 gives at most 5*3*10 + 3*10 = 180, truncated to an int.
		int gold = (int)((float)questLevel * UnityEngine.Random.Range(0f, (float)rarity) * 10 + UnityEngine.Random.Range(0f, (float)rarity) * 10);
		return gold;
	}

	/// <summary>
	/// 斥候スカウト必要ルビーを返すメソッド
	/// </summary>
	/// <returns>必要ルビー数</returns>
	/// <param name="rarity">レア値</param>
	public static int GetRequiredScoutSRuby (int rarity)
	{
		// The 1:1 exchange makes the ruby cost equal the medal cost; e.g. rarity 3 costs 3000.
		int cost = GetRequiredScoutSmedal (rarity);
		cost = ExchangeSmedalToRuby(cost);
		if (cost < 1) {
			cost = 1;
		}
		return cost;
	}

	/// <summary>
	/// 斥候スカウト必要武功メダルを返すメソッド
	/// </summary>
	/// <returns>必要武功メダル数</returns>
	/// <param name="rarity">レア値</param>
	public static int GetRequiredScoutSmedal (int rarity)
	{
		// 2000 applies to rarity 1 and to any value outside 2-5.
		int smedal = 2000;
		if (rarity == 2) {
			smedal = 2500;
		} else if (rarity == 3) {
			smedal = 3000;
		} else if (rarity == 4) {
			smedal = 4000;
		} else if (rarity == 5) {
			smedal = 5000;
		}
		return smedal;
	}

	/// <summary>
	/// クエスト番号によって挑戦レベルオフセット値を取得する
	/// </summary>
	/// <param name="questNo">クエスト番号</param>
	/// <returns>挑戦レベルオフセット値</returns>
	public static int GetChallengeLevelOffset (int questNo)
	{
		// Returns questNo unchanged.
		return questNo;
	}

	/// <summary>
	/// 連撃数取得によって、ボーナスゴールドを取得する
	/// </summary>
	/// <param name="combo">連撃数</param>
	/// <returns>ボーナスゴールド</returns>
	public static int GetComboRewardGold (int combo) {
        // A combo below 16 gives 0; 16-23 give 100, 24-27 give 200, 28-31 give 300, 32-35 give 400
        // and 36 or more give 500.
        if (combo >= 36) {
            return 500;
        } else if (combo >= 32) {
            return 400;
        } else if (combo >= 28) {
            return 300;
        } else if (combo >= 24) {
            return 200;
        } else if (combo >= 16) {
            return 100;
        }

		return 0;
	}

	/// <summary>
	/// 連撃数取得によって、ボーナスメダルを取得する
	/// </summary>
	/// <param name="combo">連撃数</param>
	/// <returns>ボーナスメダル</returns>
	public static int GetComboRewardMedal (int combo) {
        // Only a combo of 36 or more earns a medal.
        if (combo >= 36) {
            return 1;
        }

		return 0;
	}
/// <summary>
/// クエストユニットレベル計算
/// </summary>
/// <returns>The quest level.</returns>
/// <param name="level">Level.</param>
/// <param name="rarity">Rarity.</param>
/// <param name="isAdvent">If set to <c>true</c> is advent.</param>
	public static int CalcQuestUnitLevel (int level, int rarity, bool isAdvent)
	{
		// The divisor 6 - rarity is floored at 1, so rarity 5 and above divide by 1.
		var num = Mathf.Max (6 - rarity, 1);
		// Integer math; e.g. level 10 with rarity 3 gives 60/3 = 20, and advent adds rarity*10 for
		// 50.
		var HP = (level * 6 / num);
		if (isAdvent) {
            HP += (rarity * 10);
		}
		return HP;
	}

	/// <summary>
	/// 計略ダメージ計算
	/// </summary>
    /// <returns>The tactic damage.</returns>
    /// <param name="attack">Attack.</param>
    /// <param name="tacticLevel">Tactic level.</param>
    /// <param name="unitNum">Unit number.</param>
	public static int CalcTacticDamage (float attack, int tacticLevel, int unitNum)
	{
		// e.g. attack 200, tactic level 5 and 2 units give 200 * 0.25 = 50; fractions round up.
		var damage = attack * (tacticLevel / 10f / unitNum);
		return (int)Math.Ceiling (damage);
	}

	/// <summary>
	/// クエスト計略レベル計算
	/// </summary>
	/// <returns>The quest tactic level.</returns>
	/// <param name="level">Level.</param>
	public static int CalcQuestTacticLevel (int level)
	{
		// e.g. level 14 gives 7 + 2 = 9; levels 0 and 1 give 0 and are raised to 1.
		int tacticlevel = Math.Max (1, (level / 2) + (level / 7));
		return tacticlevel;
	}

	public static int GetMovieRewardGem () {
		// Constant gem reward.
		return 14;
	}

	public static int GetMovieRewardGold (int partyLevel) {
		// 30 gold per party level.
		return 30 * partyLevel;
	}

	/// <summary>
	/// ユニットレアリティからメダル数を取得する
	/// </summary>
	/// <returns>交換メダル数</returns>
	/// <param name="unitRarity">ユニットレアリティ.</param>
	public static int ExchangeUnitRarityToMedal(int unitRarity) {
		// 50 medals per rarity step.
		return unitRarity * 50;
	}
    
}

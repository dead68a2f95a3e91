/*
 * Reads shop and gacha master data from the master database and spends the user's currencies. The
 * Find and Get methods build SQL text from their arguments and pass it to GenericDao, which
 * returns a list or one row. The Reduce methods load the user from UserManager, subtract, clamp
 * negative balances to zero and save with SyncSaveUser. CreateCharaFromGacha turns draw results
 * into new units, arousals or medals and marks each result, and GetCharacter picks a gacha row by
 * comparing a random number with cumulative odds.
 */
using Entity;
using UnityEngine;
using System.Collections.Generic;

public class StoreManager : SingletonMonoBehaviourFast<StoreManager>
{

    private GenericDao<MysteryPack> mysteryPackDao = new GenericDao<MysteryPack>();
    private GenericDao<Gacha> gachaDao = new GenericDao<Gacha>();
    // 通常ガチャのマスタ情報補完用
    private GenericDao<GachaType> gachaTypeDao = new GenericDao<GachaType>();

    /// <summary>
    /// 全ての商品一覧を購入可能なものと取得
    /// </summary>
    /// <returns></returns>
    public List<MysteryPack> FindMysteryPacks()
    {
        return mysteryPackDao.Get(DBManager.Instance.MasterDb, "SELECT * FROM MysteryPack");
    }

    /// <summary>
    /// 全ての商品一覧を購入可能なものと取得
    /// </summary>
    /// <returns></returns>
    public List<MysteryPack> FindMysteryAppearPacks()
    {
        // Only packs with hideFlag 0 are returned, while FindMysteryPacks also returns hidden
        // ones.
        return mysteryPackDao.Get(DBManager.Instance.MasterDb, "SELECT * FROM MysteryPack WHERE hideFlag == 0");
    }

    /// <summary>
    /// ダイヤモンドパックを取得
    /// </summary>
    /// <param name="packId"></param>
    /// <returns></returns>
    public MysteryPack FindMysteryPack(int packId)
    {
        return mysteryPackDao.GetOne(DBManager.Instance.MasterDb, "SELECT * FROM MysteryPack WHERE packId = " + packId);
    }

    /// <summary>
    /// 通常ガチャの内容を取得
    /// </summary>
    /// <param name="gachaTypeId"></param>
    /// <returns></returns>
    public List<Gacha> FindGachaContents(int gachaTypeId)
	{
        return gachaDao.Get(DBManager.Instance.MasterDb, "SELECT * FROM Gacha WHERE gachaTypeId = " + gachaTypeId);
    }


    //　宝石を消費
    public void ReduceRuby(int requiredNum)
    {
        Entity.User user = UserManager.Instance.FindUser();
        // Free ruby is spent first: with ruby 30, purchasedRuby 100 and a cost of 50, ruby becomes
        // 0 and the remaining 20 comes from purchasedRuby, leaving 80.
        if( user.ruby != null && user.ruby < requiredNum)
		{
            requiredNum = requiredNum - (int)user.ruby;
            user.ruby = 0; 
            user.purchasedRuby = user.purchasedRuby - requiredNum;

        }
        else
        {
        // When ruby covers the cost, or is null, only ruby is reduced; a null ruby stays null
        // after the subtraction.
        user.ruby = user.ruby - requiredNum;
        }

        // Clamping keeps both balances at zero or above: with ruby 10, purchasedRuby 5 and a cost
        // of 50, purchasedRuby would be -35 and is set to 0.
        if (user.ruby != null && user.ruby < 0)
        {
            user.ruby = 0;
        }
        if (user.purchasedRuby != null && user.purchasedRuby < 0)
        {
            user.purchasedRuby = 0;
        }
        UserManager.Instance.SyncSaveUser(user);
    }

	// Sメダルを消費
	public void ReduceSmedal(int requiredNum)
	{
        Entity.User user = UserManager.Instance.FindUser();

        // A cost above the balance sets smedal to 0 rather than failing, and a null smedal stays
        // null.
        user.smedal = user.smedal - requiredNum;
        if (user.smedal != null && user.smedal < 0)
        {
            user.smedal = 0;
        }
        UserManager.Instance.SyncSaveUser(user);
    }

	// ゴールドを消費
	public void ReduceBcoin(int requiredNum)
	{
        Entity.User user = UserManager.Instance.FindUser();

        // As with smedal, an overdraw clamps bcoin to 0 and a null bcoin stays null.
        user.bcoin = user.bcoin - requiredNum;
        if (user.bcoin != null && user.bcoin < 0)
        {
            user.bcoin = 0;
        }
        UserManager.Instance.SyncSaveUser(user);
    }

	public void CreateCharaFromGacha(List<GachaResult> resultCharacters)
    {

		Entity.User user = UserManager.instance.FindUser();

		// 排出キャラおよび排出キャラメダルのマスタ情報取得
		// つまりプレイヤー手持ちのキャラクターがきた場合はそのキャラのメダルに変換して、ユーザにメダルを渡す
		for (int idx = 0; idx < resultCharacters.Count; idx++)
        {
            // CreateUserUnit's result marks whether the unit is new to the player; only duplicates
            // go on to arousal or medals.
            var isNewUnit = UnitManager.Instance.CreateUserUnit(resultCharacters[idx].UnitId);

            resultCharacters[idx].IsNew = isNewUnit;

            if (!isNewUnit)
            {
                var userUnit = UnitManager.Instance.FindUserUnitByUnitId(resultCharacters[idx].UnitId);
                // 覚醒可能かどうかチェック
                bool ret = UnitManager.Instance.DoArousal(ref user, ref userUnit, false);
                resultCharacters[idx].IsArousal = ret;
                if (!ret)
                {
                    var unit = UnitManager.Instance.FindUnit(resultCharacters[idx].UnitId);
                    // When arousal is not possible, the duplicate becomes medals, with the count
                    // taken from the unit's rarity.
                    int pieceMedalCnt = GameUtils.ExchangeUnitRarityToMedal((int)unit.unitRarityId);
                    user.medal += pieceMedalCnt;
                }
            }
        }
    }
   /// <summary>
   /// ガチャ取得
   /// </summary>
   /// <returns></returns>
   public List<GachaType> GetGachaData()
    {
        // Only gacha types with hideFlag 0 are returned.
        return gachaTypeDao.Get(DBManager.Instance.MasterDb, "SELECT * FROM GachaType WHERE hideFlag = 0");
    }

    /// <summary>
    /// キャラクター選択
    /// </summary>
    /// <param name="gachaId"></param>
    /// <param name="randNum"></param>
    /// <returns></returns>
    public Gacha GetCharacter(int gachaId, float randNum)
    {
       // Reading totalAbsOdds as running totals, the smallest value at or above randNum marks the
       // band that holds it; for rows at 10, 40 and 100, a randNum of 25 selects the 40 row.
       return gachaDao.GetOne(DBManager.Instance.MasterDb, "SELECT * FROM Gacha WHERE gachaTypeId = " + 
                    gachaId + " AND totalAbsOdds >= " + randNum + " ORDER BY totalAbsOdds ASC LIMIT 1");
    }

    /// <summary>
    /// 新規ガチャがあったかを時間で判定
    /// </summary>
    public bool CheckNewGacha(long time){
        var  NOW =  GameUtils.Now();
     // A gacha type counts as new when it started after time and no later than now; LIMIT 1 is
     // enough because only whether a row exists matters.
     var newCount =    gachaTypeDao.GetOne(DBManager.instance.MasterDb, "SELECT gachaTypeId From GachaType WHERE startTime > " + time + " AND startTime <= " + NOW + " LIMIT 1");
        return newCount == null ? false : true;
    }
}

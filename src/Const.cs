/// <summary>
/// ゲーム内の定数
/// </summary>
public static class Const
{
    /// <summary>
    /// アイテムID (UserReward.itemId)
    /// </summary>
    public enum ITEM_ID
    {
        RUBY = 1,
        MEDAL = 2,
        SMEDAL = 3,
        FOOD = 4,
        GOLD = 5,
    }
}

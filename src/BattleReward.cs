/*
 * Plain container for reward amounts: Gold, Medal, Food, ruby and Smedal.
 */
using UnityEngine;

public class BattleReward
{
    public int Gold, Medal, Food, ruby, Smedal;
}

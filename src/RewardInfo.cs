/*
 * Groups a list of Reward entries; the list is null until assigned.
 */
using System.Collections.Generic;
public class RewardInfo {
    public List<Reward> rewards;
}

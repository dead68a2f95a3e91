/*
 * Drives the quest battle end to end through the UI: StartBattle seeds the random source, raises
 * the user's units, picks a deck and taps into the battle view, and PlayTurn then plays turns by
 * dragging a party unit between tile objects found by tag. The board is read as 54 tiles indexed
 * row by row, six to a row, so tile i sits in column i % 6 and row i / 6. A turn counts as played
 * only once the remaining-turn count drops or the battle ends, and the next drag waits until the
 * view hands the board back to the player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The quest battle, opened by the organization result and played with drags over the board.</summary>
    public class BattleTests : GameTest
    {

        /// <summary>A level of the first quest with a free deck of three units and the leader, as Go Battle opens it.</summary>
        static BattleView StartBattle(int unitLevel = 1, int questLevel = 1, int seed = 1)
        {
            // Seeding before StartGame makes the board and the chosen moves follow from the seed;
            // the seed-3 test relies on this.
            GameUtils.Rand = new System.Random(seed);
            StartGame();
            // Every user unit gets the requested level and is written back through the DAO so the
            // battle reads it; the win test passes 99.
            foreach (var unit in UnitManager.Instance.FindUserUnits())
            {
                unit.level = unitLevel;
                UnitManager.Instance.userUnitDao.Put(DBManager.Instance.UserDb, unit);
            }
            PlayerPrefs.SetInt("SHOW_TUTORIAL_DECK_FREE", 1);
            // The 5 is the quest number the win and loss tests later look up with FindUserQuest(5,
            // ...) and open in QuestLevelView.
            Open("DeckOrganizationView", questLevel, 5, false);
            // Three picked units plus the leader give the four party units the first test counts.
            Tap("UnitsRecord_0/Unit1");
            Tap("UnitsRecord_0/Unit2");
            Tap("UnitsRecord_0/Unit3");
            Tap("buttonDecision");
            Tap("ButtonGoBattle");
            Assert.Equal("BattleView01", ViewName);
            return EngineHost.OpenView().GetComponent<BattleView>();
        }

        /// <summary>
        /// Tiles are looked up by their tags T_0 to T_53, so the list index equals the tile id.
        /// </summary>
        internal static List<GameObject> Tiles() { return Enumerable.Range(0, 54).Select(i => GameObject.FindGameObjectWithTag("T_" + i)).ToList(); }

        /// <summary>
        /// Units are children of their tile; this gives null when the tile holds no child with that
        /// name.
        /// </summary>
        internal static Transform UnitOn(GameObject tile, string unit) { return tile.transform.Cast<Transform>().FirstOrDefault(c => c.name == unit); }

        /// <summary>
        /// The battle has ended once the home button of its end screen is active.
        /// </summary>
        internal static bool BattleEnded() { return Shown("btnBattleEndHome"); }

        /// <summary>
        /// One turn as a player plays it: a party unit is dragged onto a neighbouring tile from where its attack
        /// range covers an enemy (or, for a player who does not attack, does not), else one tile toward the
        /// nearest enemy (among equal moves, not always the same one); then the player waits for the menu button to
        /// come back. Gives the dragged unit and the tile id it was dragged to.
        /// </summary>
        static (Transform unit, int to) PlayTurn(BattleView battle, bool attack = true)
        {
            // The view waits for the player when its menu button is interactable and it is not
            // blocked.
            return PlayTurn(() => battle.RemainingTurnNumber, () => battle.btnBattleMenu.GetComponent<Button>().interactable && !battle.Block, attack);
        }

        /// <summary>The same turn on either battle view: its remaining turns, and whether it waits for the player.</summary>
        internal static (Transform unit, int to) PlayTurn(System.Func<int> remainingTurns, System.Func<bool> waitsForPlayer, bool attack = true)
        {
            var tiles = Tiles();
            // Manhattan distance on the six-wide grid: tiles 0 and 13 are |0 - 1| + |0 - 2| = 3
            // apart.
            int Distance(int a, int b) { return System.Math.Abs(a % 6 - b % 6) + System.Math.Abs(a / 6 - b / 6); }
            var enemies = Enumerable.Range(0, 54).Where(i => UnitOn(tiles[i], "EnemyUnit") != null).ToList();
            // Shifts the unit's AttackRange markers by the move from p to n and asks whether any
            // marker lands within 20 world units of an enemy tile, that is, whether the attack
            // would reach an enemy from n.
            bool Covers(int p, int n)
            {
                var shift = tiles[n].transform.position - tiles[p].transform.position;
                return UnitOn(tiles[p], "PartyUnit").Find("AttackRange").Cast<Transform>().Any(r => enemies.Any(e => Vector3.Distance(r.position + shift, tiles[e].transform.position) < 20));
            }
            // Read before the drag so the wait below can see the count go down.
            int turns = remainingTurns();
            // Neighbours must share the row or the column so the board does not wrap: from tile 5,
            // tile 6 is in another row and column and is dropped. Tiles holding an enemy are
            // dropped too. Moves whose cover matches attack come first, then the largest drop in
            // distance to the nearest enemy, then (p*31 + n*17 + turns) % 7, which shifts with the
            // turn count so equal moves vary; for p=10, n=11, turns=99 it is 596 % 7 = 1.
            var moves = from p in Enumerable.Range(0, 54) where UnitOn(tiles[p], "PartyUnit") != null
                        from n in new[] { p + 1, p - 1, p + 6, p - 6 }
                        where n >= 0 && n < 54 && (n / 6 == p / 6 || n % 6 == p % 6) && UnitOn(tiles[n], "EnemyUnit") == null
                        orderby Covers(p, n) == attack descending, enemies.Min(e => Distance(n, e)) - enemies.Min(e => Distance(p, e)), (p * 31 + n * 17 + turns) % 7
                        select (p, n);
            // First throws if no party unit has any legal move.
            var (from, to) = moves.First();
            var unit = UnitOn(tiles[from], "PartyUnit");
            // Dragging from one tile's position to another's is the player's move.
            EngineHost.Drag(tiles[from].transform.position, tiles[to].transform.position);
            // Waits at most 20 real seconds for the turn count to fall or for the end screen.
            Assert.True(EngineHost.RunUntil(() => remainingTurns() < turns || BattleEnded(), 20), "the turn did not end");
            // The enemy side plays next; the following turn may only start once the board is
            // handed back.
            EngineHost.RunUntil(() => waitsForPlayer() || BattleEnded());
            return (unit, to);
        }

        [Fact]
        public void TheBattleStartsWithBothSidesOnTheBoardAndADragMovesAUnitAndPlaysATurn()
        {
            var battle = StartBattle();
            var tiles = Tiles();
            Assert.Equal(4, tiles.Count(t => UnitOn(t, "PartyUnit") != null));
            // The enemy count and the starting wave come from the same GameUtils formulas for
            // quest 1, level 1; the win test checks that Wave reaches 0.
            Assert.Equal(GameUtils.GetBaseNumber(1, 1), tiles.Count(t => UnitOn(t, "EnemyUnit") != null));
            Assert.Equal(GameUtils.GetWave(1, 1) - 1, battle.Wave);
            // A battle starts with 99 turns, so one played turn leaves 98.
            Assert.Equal(99, battle.RemainingTurnNumber);

            var (unit, to) = PlayTurn(battle);
            // The moved unit is reparented to the target tile and placed at its position.
            Assert.Equal("T_" + to, unit.parent.name);
            Assert.Equal(Tiles()[to].transform.position, unit.position);
            Assert.Equal(98, battle.RemainingTurnNumber);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AWonBattleComesThroughItsWavesSavesTheQuestAndItsDropsAndOpensTheNextLevel()
        {
            // Level-99 units so that 60 turns are enough to win.
            var battle = StartBattle(99);
            long gold = (long)UserManager.Instance.FindUser().gold;
            var waves = new HashSet<int>();
            // Stops as soon as the end screen shows; waves collects the wave seen after each turn.
            for (int turn = 0; turn < 60 && !BattleEnded(); turn++)
            {
                PlayTurn(battle);
                waves.Add(battle.Wave);
            }
            Assert.True(BattleEnded(), "not won in 60 turns");
            // Seeing wave 0 shows the battle got through to its last wave.
            Assert.Contains(0, waves);
            Assert.Equal("win", Find("battleResult").GetComponent<Image>().sprite.name);
            Assert.Empty(EngineHost.Exceptions);
            Assert.NotNull(UserManager.Instance.FindUserQuest(5, 1));
            // Gold grows by exactly the battle's drop.
            Assert.Equal(gold + battle.DropGold, (long)UserManager.Instance.FindUser().gold);

            Tap("btnBattleEndHome");
            Assert.Equal("HomeView", ViewName);
            Open("QuestLevelView", 5);
            // Clearing level 1 makes the level 2 record tappable.
            Assert.True(Find("levelRecord_0/Level2").GetComponent<Button>().interactable);
        }

        [Fact]
        public void ABattleLostOnItsLastTurnShowsTheLoseResultAndClearsNothing()
        {
            // Quest level 10 and a single remaining turn spent without attacking end the battle
            // unwon.
            var battle = StartBattle(questLevel: 10);
            battle.RemainingTurnNumber = 1;
            PlayTurn(battle, attack: false);
            Assert.True(BattleEnded());
            Assert.Equal("lose", Find("battleResult").GetComponent<Image>().sprite.name);
            // No quest record is written for the lost level.
            Assert.Null(UserManager.Instance.FindUserQuest(5, 10));
            Tap("btnBattleEndHome");
            Assert.Equal("HomeView", ViewName);
        }

        /// <summary>On this board the enemies' third turn comes when no line is left (no unit linked): Unity finds no Line then.</summary>
        [Fact]
        public void AnEnemyTurnWithNoLineOnTheBoardEndsAndGivesTheBoardBack()
        {
            // Seed 3 gives the board the summary describes; three non-attacking turns reach the
            // enemies' third turn.
            var battle = StartBattle(seed: 3);
            for (int turn = 0; turn < 3; turn++) PlayTurn(battle, attack: false);
            Assert.Empty(EngineHost.Exceptions);
            // Three turns from 99 leave 96, and the board must be back with the player.
            Assert.Equal(96, battle.RemainingTurnNumber);
            Assert.True(battle.btnBattleMenu.GetComponent<Button>().interactable && !battle.Block);
        }

        [Fact]
        public void AHealingTacticRaisesTheSidesHpUpToItsMaximum()
        {
            StartBattle();
            // The party's BattleUnit components, in tile order.
            var units = Tiles().Select(t => UnitOn(t, "PartyUnit")).Where(u => u != null).Select(u => u.GetComponent<BattleUnit>()).ToList();
            units[0].Hp = 1;
            // HpUp is called with the second unit and true; the first unit's Hp must rise from 1
            // and no unit may pass its CalcBattleHp maximum.
            EngineHost.OpenView().GetComponent<BattleView>().HpUp(units[1], true);
            Assert.True(units[0].Hp > 1);
            Assert.All(units, u => Assert.True(u.Hp <= GameUtils.CalcBattleHp(u)));
        }

        [Fact]
        public void TheMenuOpensTheBattleTipsAndTheStopScreenLeadsHome()
        {
            var battle = StartBattle();
            Tap("btnBattleMenu");
            // The open menu blocks the board until btnMenuClose clears it.
            Assert.True(battle.Block);
            Tap("btnBattleTips");
            Assert.True(Shown("CanvasTips"));
            Tap("CanvasTips/closeButotn");
            Assert.False(Shown("CanvasTips"));
            Tap("btnMenuClose");
            Assert.False(Shown("boxMenu"));
            Assert.False(battle.Block);

            // The stop box can be closed and opened again before it leads home.
            Tap("btnBattleStop");
            Assert.True(Shown("boxBattleStop"));
            Tap("btnStopClose");
            Assert.False(Shown("boxBattleStop"));
            Tap("btnBattleStop");
            Tap("btnReturnHome");
            Assert.Equal("HomeView", ViewName);
        }
    }
}

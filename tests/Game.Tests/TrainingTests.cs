using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The training menu and the training battle, walked through its lessons with taps and drags.</summary>
    public class TrainingTests : GameTest
    {

        static GameObject Tile(string tag) { return GameObject.FindGameObjectWithTag(tag); }

        /// <summary>The tile whose party unit carries the blue square the lesson marks the unit to move with.</summary>
        static GameObject MarkedUnitTile()
        {
            return BattleTests.Tiles().First(t => t.transform.Cast<Transform>().Any(u => u.name == "PartyUnit" && u.Cast<Transform>().Any(c => c.name == "BlueSq")));
        }

        static void Drag(GameObject from, GameObject to)
        {
            EngineHost.Drag(from.transform.position, to.transform.position);
            EngineHost.RunFor(1);
        }

        static string Balloon() { return TextOf("BalloonText"); }

        [Fact]
        public void TheTrainingMenuShowsItsTutorialOnceAndOpensTheTrainingQuestBattle()
        {
            StartGame();
            Tap("ButtonQuest");
            Tap("TutorialCloseButton");
            Tap("ButtonTrainingQuest");
            Assert.Equal("BattleTrainingTypeView", ViewName);
            Assert.True(Shown("TutorialController/TrainingSelectFirst"));
            Assert.Equal(1, PlayerPrefs.GetInt("SHOW_TUTORIAL_QUEST", 0));
            Tap("TutorialBackButton");
            Assert.True(Shown("TutorialController/TrainingSelectFirst"));
            Tap("TutorialCloseButton");
            Tap("ButtonTraining2");
            Assert.Equal("BattleView01", ViewName);
            Assert.Empty(EngineHost.Exceptions);

            Open("BattleTrainingTypeView");
            Assert.False(Shown("TutorialController"));
            Tap("ButtonReturn");
            Assert.Equal("QuestTypeView", ViewName);
        }

        [Fact]
        public void TheTrainingBattleTeachesMoveRotateAndChainRefusesOtherMovesThenPlaysToTheEnd()
        {
            GameUtils.Rand = new System.Random(1);
            StartGame();
            Open("BattleTrainingTypeView");
            Tap("TutorialCloseButton");
            Tap("ButtonTutorial");
            Assert.Equal("BattleTrainingView01", ViewName);
            var view = EngineHost.OpenView().GetComponent<BattleTrainingView>();
            Tap("TutorialCloseButton");
            EngineHost.RunFor(1);

            // the video offered first: no video service is reachable, the view says so
            Tap("movieOKButton");
            EngineHost.RunFor(1);
            Assert.Equal("通信エラー", TextOf("movieTitle"));
            Tap("movieCancelButton");
            EngineHost.RunFor(1);

            // a tap in the gap between two tiles touches no tile and is ignored
            var gap = (Tile("T_0").transform.position + Tile("T_1").transform.position) / 2;
            EngineHost.Drag(gap, gap);
            EngineHost.RunFor(1);
            Assert.Empty(EngineHost.Exceptions);

            // move: another unit, or the marked unit elsewhere than the lesson's tile, goes back
            var start = MarkedUnitTile();
            var unit = start.transform.Cast<Transform>().First(c => c.name == "PartyUnit");
            var other = BattleTests.Tiles().First(t => t != start && BattleTests.UnitOn(t, "PartyUnit") != null);
            var otherUnit = BattleTests.UnitOn(other, "PartyUnit");
            Drag(other, Tile("T_33"));
            Assert.Equal(other, otherUnit.parent.gameObject);
            Drag(start, BattleTests.Tiles()[BattleTests.Tiles().IndexOf(start) + 1]);
            Assert.Equal(start.transform.position, unit.position);
            Drag(start, Tile("T_33"));
            Assert.Equal("T_33", unit.parent.name);
            Assert.True(EngineHost.RunUntil(() => Balloon().StartsWith("うまく攻撃できたな"), 20));
            EngineHost.RunFor(1);
            Tap("movieCancelButton");

            // rotate: three taps on the unit turn its range and end the lesson
            var range = unit.Find("AttackRange");
            var angle = range.localEulerAngles;
            for (int tap = 0; tap < 3; tap++) Drag(unit.parent.gameObject, unit.parent.gameObject);
            Assert.NotEqual(angle, range.localEulerAngles);
            Assert.StartsWith("うまく回転できたな", Balloon());

            // chain: a touch shows the lesson, the marked unit goes to the lesson's tile and links
            Drag(BattleTests.Tiles()[0], BattleTests.Tiles()[0]);
            Assert.StartsWith("では最後に一番重要なコンボ", Balloon());
            var chainUnit = BattleTests.UnitOn(MarkedUnitTile(), "PartyUnit");
            Drag(MarkedUnitTile(), Tile("T_38"));
            Assert.Equal("T_38", chainUnit.parent.name);
            EngineHost.RunFor(5);
            Assert.StartsWith("味方同士の攻撃範囲が重なっている", Balloon());

            // talk: each touch gives the next word, then the battle is the player's
            for (int talk = 0; talk < 6; talk++) Drag(BattleTests.Tiles()[0], BattleTests.Tiles()[0]);
            Assert.StartsWith("敵のコマに書いてある", Balloon());
            for (int turn = 0; turn < 60 && !BattleTests.BattleEnded(); turn++)
                BattleTests.PlayTurn(() => view.RemainingTurnNumber, () => view.btnBattleMenu.GetComponent<Button>().interactable && !view.Block);
            Assert.True(BattleTests.BattleEnded());
            Assert.Empty(EngineHost.Exceptions);
            Tap("btnBattleEndHome");
            Assert.Equal("HomeView", ViewName);
        }
    }
}

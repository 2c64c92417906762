/*
 * Tests the Q-learning opponent: a full self-play game against it, its per-round CSV log, and one
 * decision followed by one training step. scene.Brain holds the table from state keys to action
 * values, and scene.Qai picks cards and trains it. QLearningRewardEvaluator scores an action on
 * its own, which lets the last test bound how far a single step moves a value.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using V = A_CardModelBase.CardValue;

public class QLearningTests : EngineTest
{
    private Scene Start()
    {
        var scene = Scene.Build();
        Host.Frame();
        return scene;
    }

    [Fact]
    public void AGameAgainstTheQLearningAIPlaysToItsEnd_LearningAndLoggingEachRound()
    {
        var scene = Start();
        bool over = false;
        scene.Listen("wonGameEvent", (s, d) => over = true);
        scene.Game.OnToggleQAI();
        scene.Game.OnToggleSelfPlay();
        scene.UI.showBetWindow();
        scene.BetWindow.DoBet();
        Run(() => over, 180);

        // The log has a header plus one row per round won or lost, and every row has the header's
        // column count.
        var rows = File.ReadAllLines(Path.Combine(DataPath, "qai_stats.csv"));
        Assert.Equal(scene.Model.Stats.WonRounds + scene.Model.Stats.LostRounds, rows.Length - 1);
        Assert.All(rows, r => Assert.Equal(rows[0].Split(',').Length, r.Split(',').Length));
        // After a game the table must hold more than ten states, and some value must have moved
        // off 0 and 0.5.
        Assert.True(scene.Brain.Open_QBrain_Container.Count > 10);
        Assert.Contains(scene.Brain.Open_QBrain_Container.Values.SelectMany(v => v.Values), q => q != 0f && q != 0.5f);
    }

    [Fact]
    public void AStatsFileThatWasNotResetOnStartKeepsItsRows()
    {
        var scene = Start();
        var path = Path.Combine(DataPath, "qai_stats.csv");
        // A file already present keeps its header and row; logging a round only appends one more.
        File.WriteAllText(path, "RoundsPlayed\n1\n");
        scene.Qai.LogRoundStats(0, new GameModel.Statistics { WonRounds = 1 });
        var rows = File.ReadAllLines(path);
        Assert.Equal(3, rows.Length);
        Assert.Equal(new[] { "RoundsPlayed", "1" }, rows.Take(2));
    }

    [Fact]
    public void AtEpsilonZeroItPlaysTheBestValuedAction_AndATrickMovesThatValueTowardsItsReward()
    {
        var scene = Start();
        // With epsilon 0 no random move is taken. The King, the value led in the trick, is chosen
        // while its value is still the initial 0.5.
        scene.Brain.epsilon = 0;
        var hand = Cards(V.nine, V.King, V.Ace);
        var trick = Cards(V.King);
        var me = new GameModel.PlayerState();
        var card = scene.Qai.DoResponse(hand, me, me, IAIPlayer.ActionMode.Responding, Memory(), 1, trick, 7);
        Assert.Same(hand[1], card);
        var values = scene.Brain.Open_QBrain_Container.Values.Single(v => v.ContainsKey("Play_King"));
        Assert.Equal(0.5f, values["Play_King"]);

        trick.Add(card);
        scene.Model.Opponent.WonLastTrick = GameModel.WonState.Won;
        scene.Model.PointsInTrick = 0;
        // The reward is computed separately to bound the update. After the step, the value must
        // lie strictly between 0.5 and the reward, with a 0.01 margin on each side.
        float reward = QLearningRewardEvaluator.Evaluate("Play_King", hand, trick, IAIPlayer.ActionMode.Responding, GameModel.WonState.Won, GameModel.WonState.undefined, 0);
        scene.Qai.ApplyTrainingStep(scene.Model, new List<A_CardModelBase> { hand[0], hand[2] }, trick, false);
        Assert.True(reward > 0.5f);
        Assert.InRange(values["Play_King"], 0.5f + 0.01f, reward - 0.01f);
    }
}

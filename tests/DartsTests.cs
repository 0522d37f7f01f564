using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one world: the tests take turns in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DartsTests
{
    /// <summary>
    /// Static, so the board and canvas persist from one test to the next; only the player and darts
    /// are made fresh per test.
    /// </summary>
    static readonly Scene scene = Scene.Build();
    readonly DartsBoard board = scene.board;
    readonly StringWriter log = new StringWriter();

    public DartsTests()
    {
        // Each test instance gets its own writer, so Told and the Contains checks see only this
        // test's output.
        Console.SetOut(log);
        UnityEngine.Random.InitState(6); // the wires' bounce rolls the same each run
    }

    // x and y in cm from the board's centre.
    DartsBoard.ScoreInfo Hit(float x, float y)
    {
        // Centimetres become metres, and the ray starts one unit in front of the board and travels
        // along +z; Hit(0, 10) starts at the board position plus (0, 0.1, -1).
        return board.GetScoreFromRay(new Ray(board.transform.position + new Vector3(x / 100, y / 100, -1), new Vector3(0, 0, 1)));
    }

    static DartsPlayer NewPlayer(int score)
    {
        var player = new GameObject("Player").AddComponent<DartsPlayer>();
        player.score = score;
        return player;
    }

    // The player throws a dart that lands with the given score.
    static void Land(DartsPlayer player, int baseScore, int mult)
    {
        // Both coroutines are started with a made-up score and no flight, and the tests read the
        // score straight after with no frames run.
        Dart dart = Dart.NewDart(player);
        dart.StartCoroutine(player.OnDartThrown(dart));
        dart.StartCoroutine(player.OnDartThrowEnd(dart, new DartsBoard.ScoreInfo { baseScore = baseScore, mult = mult }));
    }

    static void Run(float seconds)
    {
        for (float end = Time.time + seconds; Time.time < end;)
            Engine.Frame();
    }

    int Told(string text)
    {
        // The text is used as a regex pattern and must be followed by a comma, so Told("X") counts
        // lines containing "player 0: X,".
        return Regex.Matches(log.ToString(), "player 0: " + text + ",").Count;
    }

    [Fact]
    public void BoardScoresRingsAndSectors()
    {
        string[] scores = { Hit(0, 10).ShortString(), Hit(0, -16.3f).ShortString(), Hit(13, 0).ShortString(),
            Hit(1.1f, 0).ShortString(), Hit(0, 0).ShortString(), Hit(0, 20).ShortString() };
        // Going by these expectations, 10 cm up is treble 20, 16.3 cm down is double 3, 13 cm
        // right is a single 6, 1.1 cm out is the outer bull, the centre is D25 and 20 cm is off
        // the board.
        Assert.Equal(new[] { "T20", "D3", "6", "25", "D25", "X" }, scores);
    }

    [Fact]
    public void BounceChanceRisesNearWires()
    {
        Assert.True(Hit(0, 15.5f).bounceChance > Hit(0, 13.2f).bounceChance);
        Assert.True(Hit(0, 13.2f).bounceChance > 0);
    }

    [Fact]
    public void AimPointsScoreBack()
    {
        foreach (var aim in new[] { (20, 3, "T20"), (16, 2, "D16"), (25, 1, "D25") })
        {
            // The aim point is scaled by 100 back to centimetres because Hit divides by 100 and
            // adds the board position itself.
            Vector3 p = board.getPointForScore(aim.Item1, aim.Item2) * 100;
            Assert.Equal(aim.Item3, Hit(p.x, p.y).ShortString());
        }
    }

    [Fact]
    public void PlayerBustsBelowZeroOnOneAndOffADouble()
    {
        // Each tuple is start score, base, multiplier and expected score. 40 - 60 goes below zero
        // and 40 - 39 leaves 1, so both keep 40. 20 reached on a single 20 is not a double and
        // also keeps 20. D16 from 32 finishes at 0.
        foreach (var dart in new[] { (40, 20, 3, 40), (40, 13, 3, 40), (20, 20, 1, 20), (32, 16, 2, 0) })
        {
            DartsPlayer player = NewPlayer(dart.Item1);
            Land(player, dart.Item2, dart.Item3);
            Assert.Equal(dart.Item4, player.score);
        }
    }

    [Fact]
    public void BustRestoresTheTurnsScore()
    {
        DartsPlayer player = NewPlayer(40);
        Land(player, 10, 2);
        Assert.Equal(20, player.score);
        // T20 from 20 busts, and the score returns to 40, the turn's start, not to the 20 left
        // after the first dart.
        Land(player, 20, 3);
        Assert.Equal(40, player.score);
    }

    [Fact]
    public void ThrownDartSticksScoresAndLosesItsTrail()
    {
        DartsPlayer player = NewPlayer(501);
        player.position = 1;
        Dart dart = Scene.Throw(player, Scene.hand, scene.Aim(19, 3), 20);
        Run(0.06f);
        Assert.True(dart.path.positionCount > 0);
        Run(0.5f);
        Assert.Equal("PrefabDarts1(Clone)", dart.gameObject.name);
        // A treble 19 scores 57, and 501 - 57 = 444.
        Assert.Equal(444, player.score);
        // The dart's rb reads as false once the dart has stuck.
        Assert.False(dart.rb);
        Assert.Contains("dart hit at (-0.02, 1.63, -0.10), volume 1.2", log.ToString());
        Assert.Equal(0, dart.path.positionCount);
    }

    [Fact]
    public void DartPastSevenUnitsIsAMissToldOnce()
    {
        DartsPlayer player = NewPlayer(501);
        Scene.Throw(player, Scene.hand, new Vector3(0, 3, 4), 20);
        Run(2);
        Assert.Equal(1, Told("X"));
        Assert.Equal(501, player.score);
    }

    [Fact]
    public void SlowDartBouncesAsAMiss()
    {
        DartsPlayer player = NewPlayer(501);
        // A throw at speed 0.3 from 10.5 cm in front lands too slowly to stick, so it must score X
        // without the hit sound.
        Scene.Throw(player, new Vector3(0.05f, 1.73f, -0.105f), new Vector3(0.05f, 1.73f, 0), 0.3f);
        Run(0.04f);
        Assert.Equal(1, Told("X"));
        Assert.DoesNotContain("dart hit", log.ToString());
        Assert.Equal(501, player.score);
    }

    [Fact]
    public void DartInTheFloorBoos()
    {
        Scene.Throw(NewPlayer(501), Scene.hand, new Vector3(0, 0, -1.2f), 10);
        Run(1);
        Assert.Contains("crowd boo", log.ToString());
        Assert.Contains("volume 0.8", log.ToString());
        Assert.Equal(1, Told("X"));
    }

    [Fact]
    public void SpectatorsDartIsLabelledThenDestroyed()
    {
        Dart dart = Scene.Throw(null, Scene.hand, scene.Aim(6, 1), 20);
        Run(0.5f);
        Assert.Contains(board.canvasForScore.GetComponentsInChildren<Text>(), t => t.text == "6" && t.gameObject.activeSelf);
        Run(2.5f);
        // The dart is still alive three seconds after the throw and gone by 3.4 seconds.
        Assert.True(dart);
        Run(0.4f);
        Assert.False(dart);
    }

    [Fact]
    public void BustLabelTakesSlotFourAndGoes()
    {
        // Hit(0, 10) would be T20, but the bust reason makes the newest label take colour slot 4;
        // the label is destroyed once the animation time has passed.
        board.StartCoroutine(board.DisplayAnimatedScore(Dart.NewDart(null), Hit(0, 10), DartsPlayer.BustReason.ONE_LEFT));
        Text label = board.canvasForScore.GetComponentsInChildren<Text>().Last();
        Assert.Equal(board.scoreColors[4].r, label.color.r);
        Assert.Equal(board.scoreColors[4].g, label.color.g);
        Run(board.scoreAnimationDuration + 0.05f);
        Assert.False(label);
    }
}

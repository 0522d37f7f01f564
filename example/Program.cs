/*
 * Plays a fixed run of throws and prints what happens. Main seeds the random numbers, builds the
 * scene, then passes each new dart to Play, which steps the engine until the dart is destroyed or
 * 500 frames have passed. After each frame, Play prints each active score label under the board's
 * canvas that it has not printed before. The shown set persists across all calls, so each label
 * object is reported only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: the scene, the frame loop and the thrower, doing what Unity and a player would.
/// </summary>
static class Program
{
    static Scene scene;
    static HashSet<Text> shown = new HashSet<Text>();

    static void Main()
    {
        UnityEngine.Random.InitState(6); // the same throws each run
        scene = Scene.Build();
        DartsPlayer first = scene.players[0], second = scene.players[1];
        Play("player 0 aims T20", Scene.Throw(first, Scene.hand, scene.Aim(20, 3), 20));
        Play("player 0 aims T19", Scene.Throw(first, Scene.hand, scene.Aim(19, 3), 20));
        Play("player 0 aims D16", Scene.Throw(first, Scene.hand, scene.Aim(16, 2), 20));
        Play("player 1 aims 20", Scene.Throw(second, Scene.hand, scene.Aim(20, 1), 20));
        Play("player 1 throws over the board", Scene.Throw(second, Scene.hand, new Vector3(0, 3, 4), 20));
        Play("player 1 pushes a dart into the board, too slow", Scene.Throw(second, new Vector3(0.05f, 1.73f, -0.105f), new Vector3(0.05f, 1.73f, 0), 0.3f));
        Play("player 0 throws into the floor", Scene.Throw(first, Scene.hand, new Vector3(0, 0, -1.2f), 10));
        // Leaves player 1 on 32, so a treble 20 (60) gives 32 − 60 = −28, which the scoring treats
        // as a bust below zero.
        second.score = 32;
        Play("player 1, on 32, aims T20 and busts", Scene.Throw(second, Scene.hand, scene.Aim(20, 3), 20));
        Play("a spectator aims 6", Scene.Throw(null, Scene.hand, scene.Aim(6, 1), 20));
    }

    // Runs frames until the dart is gone, printing each score label as it appears.
    static void Play(string what, Dart dart)
    {
        Console.WriteLine("{0:F2}s: {1}", Time.time, what);
        for (int frame = 0; dart && frame < 500; frame++)
        {
            Engine.Frame();
            foreach (var text in scene.board.canvasForScore.GetComponentsInChildren<Text>().Where(t => t.gameObject.activeSelf && shown.Add(t)))
            {
                // Only r, g and b are matched, so a label's alpha does not affect the slot; a
                // colour outside the palette gives −1.
                int slot = Array.FindIndex(scene.board.scoreColors, c => c.r == text.color.r && c.g == text.color.g && c.b == text.color.b);
                Console.WriteLine("label {0}, colour slot {1}", text.text, slot);
            }
        }
        Console.WriteLine("{0:F2}s: dart {1}", Time.time, dart ? "still there" : "destroyed");
    }
}

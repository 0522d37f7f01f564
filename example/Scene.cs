/*
 * Builds the scene in code: a camera, the board quad with a child canvas holding an inactive
 * score-label template, the label palette and animation curves, a floor quad, the Game object, two
 * players, and one dart prefab per player stored in Resources. Build ends with one engine frame,
 * so every behaviour in the scene has had Start before the first throw. Aim turns a score and
 * multiplier into a world point on the board, and Throw launches a new dart at such a point.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What Unity would load from the scene and the prefab assets, built in code, and the thrower's
/// hand. The art is blank: plain materials, no textures.
/// </summary>
class Scene
{
    public static readonly Vector3 hand = new Vector3(0.1f, 1.55f, -2.2f);
    public DartsBoard board;
    public DartsPlayer[] players = new DartsPlayer[2];

    public static Scene Build()
    {
        var scene = new Scene();
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 1.7f, -2.37f);

        // Quad takes half-extents, so the board is 0.453 square, centred 1.73 up in the plane z =
        // 0 and facing the hand at z = −2.2.
        GameObject boardObject = Quad("DartsBoard", new Vector3(0, 1.73f, 0), new Vector3(0.2265f, 0, 0), new Vector3(0, 0.2265f, 0));
        DartsBoard board = scene.board = boardObject.AddComponent<DartsBoard>();
        var canvas = new GameObject("Canvas");
        canvas.transform.parent = boardObject.transform;
        canvas.transform.localPosition = new Vector3(0, 0, -0.01f);
        // Children are scaled by 0.01, so 100 canvas units make one world unit; the canvas sits
        // 0.01 in front of the board.
        canvas.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        board.canvasForScore = canvas.AddComponent<Canvas>();
        var label = new GameObject("Score");
        label.AddComponent<RectTransform>().parent = canvas.transform;
        board.scoreTemplate = label.AddComponent<Text>();
        // The template stays inactive, so Program, which reports only active labels, never prints
        // it.
        label.SetActive(false);
        // Miss, single, double, triple, bust.
        board.scoreColors = new[] { new Color(0.5f, 0.5f, 0.5f), new Color(1, 1, 1), new Color(0, 1, 0), new Color(1, 0, 0), new Color(0, 0, 0) };
        board.scoreAnimationDuration = 1.5f;
        board.scoreAlpha.AddKey(0, 0);
        board.scoreAlpha.AddKey(0.2f, 1);
        board.scoreAlpha.AddKey(1, 0);
        board.scoreScale.AddKey(0, 0.5f);
        board.scoreScale.AddKey(1, 1.5f);
        board.scoreMoveSpeed.AddKey(0, 0.2f);
        board.scoreMoveSpeed.AddKey(1, 0);

        Quad("Floor", new Vector3(0, 0, -1), new Vector3(3, 0, 0), new Vector3(0, 0, 3));

        // AddComponent runs Awake at once, setting the instance that Game.GetInstance hands to the
        // players.
        var game = new GameObject("Game").AddComponent<Game>();
        game.board = board;
        game.sounds = game.gameObject.AddComponent<Sounds>();
        game.sounds.dartHit = new AudioClip { name = "dart hit" };
        game.sounds.crowdBoo = new AudioClip { name = "crowd boo" };

        for (int i = 0; i < 2; i++)
        {
            scene.players[i] = new GameObject("Player" + i).AddComponent<DartsPlayer>();
            scene.players[i].position = i;
            // Player 0's darts are red and player 1's are blue; Resources.Add drops each prefab
            // from the engine's objects, so it is neither updated nor hit by physics.
            Resources.Add("PrefabDarts" + i, DartPrefab("PrefabDarts" + i, new Color(1 - i, 0, i)));
        }
        Engine.Frame();
        return scene;
    }

    // A square of mesh collider, uv 0..1 along right and along up.
    static GameObject Quad(string name, Vector3 position, Vector3 right, Vector3 up)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var mesh = new Mesh
        {
            vertices = new[] { -right - up, right - up, -right + up, right + up },
            uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
            triangles = new[] { 0, 2, 1, 2, 3, 1 }
        };
        go.AddComponent<MeshFilter>().mesh = mesh;
        go.AddComponent<MeshCollider>().sharedMesh = mesh;
        return go;
    }

    static GameObject DartPrefab(string name, Color color)
    {
        var go = new GameObject(name);
        var dart = go.AddComponent<Dart>();
        dart.rb = go.AddComponent<Rigidbody>();
        dart.rb.useGravity = false;
        dart.path = go.AddComponent<LineRenderer>();
        // Both parts' colliders start disabled, and the physics step sweeps only enabled
        // colliders, so the dart meets nothing until they are enabled.
        Part(go, "HeadNeedl", 0.1f);
        Part(go, "Body", -0.05f).AddComponent<MeshRenderer>().materials = new[] { new Material { color = color } };
        return go;
    }

    static GameObject Part(GameObject dart, string name, float z)
    {
        var part = new GameObject(name);
        part.transform.parent = dart.transform;
        part.transform.localPosition = new Vector3(0, 0, z);
        part.AddComponent<BoxCollider>().enabled = false;
        return part;
    }

    public Vector3 Aim(int score, int mult)
    {
        return board.transform.position + board.getPointForScore(score, mult);
    }

    // A new dart of the player's, thrown from the hand so that its needle, 0.1 ahead of its centre,
    // flies to target.
    public static Dart Throw(DartsPlayer player, Vector3 from, Vector3 target, float speed)
    {
        Dart dart = Dart.NewDart(player);
        Vector3 aim = target - (target - from).normalized * 0.1f;
        float time = (aim - from).magnitude / speed;
        // Subtracting gravity times half the flight time bends the arc so it ends on aim: at speed
        // 20 over about 2.2, time is 0.11 s and the launch gains about 0.54 upward.
        Vector3 velocity = (aim - from) / time - Physics.gravity * (time / 2);
        dart.transform.position = from;
        dart.transform.rotation = Quaternion.LookRotation(velocity);
        dart.StartCoroutine(dart.ThrowDart(velocity, ForceMode.VelocityChange));
        return dart;
    }
}

/*
 * Controls one thrown dart. NewDart instantiates a prefab chosen by the player's position,
 * ThrowDart turns on physics and launches it, and Update fades it near the camera, turns its nose
 * toward its velocity and draws a trailing LineRenderer path. OnCollisionEnter decides whether the
 * dart bounces or sticks. Sticking scores the hit through DartsBoard, removes the physics
 * components so the dart stays put, and reports the result. The sendEventToPlayer flag lets
 * OnDartThrowEnd reach the owning DartsPlayer at most once per dart. A dart that sticks with
 * nothing to report to shows its own score and fades out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class Dart : MonoBehaviour
{
    public DartsPlayer player;
    public GameObject wings;
    public LineRenderer path;
    public Rigidbody rb;
    /// <summary>
    /// Set by ThrowDart; before that, Update draws the trail but does not steer the dart's
    /// rotation.
    /// </summary>
    bool isThrown;

    /// <summary>
    /// Capacity of both pathPoints and the LineRenderer trail; once full, the oldest point is
    /// dropped for each new one.
    /// </summary>
    const int maxPathPoints = 40;
    int pathVertexCount;

    /// <summary>
    /// Mirror of the LineRenderer positions, so points can be shifted without reading them back
    /// from the renderer.
    /// </summary>
    Vector3[] pathPoints = new Vector3[maxPathPoints];

    /// <summary>
    /// Shared by every dart and only ever set to true here.
    /// </summary>
    public static bool boardHit = false;

    Game game;
    /// <summary>
    /// Cleared at every site that calls OnDartThrowEnd, so each dart reports to its player at most
    /// once.
    /// </summary>
    bool sendEventToPlayer = true;
    public bool onDestroy = false;

    void Start()
    {
        Vector3 com = rb.centerOfMass;
        // Moves the centre of mass 0.6 units along the dart's local z axis, the axis that forward
        // points along.
        com.z += 0.6f;
        rb.centerOfMass = com;
        path = GetComponentInChildren<LineRenderer>();
        pathVertexCount = 0;
        path.SetVertexCount(pathVertexCount);
        game = Game.GetInstance();
    }

    float lastAlpha = 1;
    public void SetAlpha(float val)
    {
        // Applies lastAlpha, which Update sets just before calling, to every material of every
        // child mesh.
        foreach (var rend in GetComponentsInChildren<MeshRenderer>())
        {
            foreach (var mat in rend.materials)
            {
                Color col = mat.color;
                col.a = lastAlpha;
                mat.color = col;
            }
        }
    }

    void Update()
    {
        // rb is destroyed once the dart sticks, so the velocity then reads as zero and the trail
        // shrinks away.
        Vector3 velocity =  rb ? rb.velocity : Vector3.zero;

        float distToCamera = (transform.position-Camera.main.transform.position).magnitude;
        // Alpha ramps from 0 at 0.3 units from the camera to 1 at 0.33 units; at 0.315 it is 0.5.
        float value = (distToCamera-0.3f)/0.03f;
        value = Mathf.Clamp( value, 0,1);
        if (value!=lastAlpha)
        {
            lastAlpha = value;
            SetAlpha(value);
        }

        // A nearly still dart drops its oldest trail point each frame until the trail is empty,
        // and skips steering.
        if (velocity.magnitude < 0.2f)
        {
            if (pathVertexCount > 0)
            {
                MovePathPointsOneBack();
                path.SetVertexCount(--pathVertexCount);
            }
            return;
        }
        if(isThrown)
        {
            float angle = Mathf.Abs(Vector3.Angle(transform.forward, velocity)) * Mathf.Deg2Rad;
            if (angle > Mathf.PI / 2)
                angle = Mathf.PI / 2;
            // The turn speed in degrees is sin(angle)·speed·dt·50, with the angle capped at 90°.
            // At 10 units/s, 0.02 s and 90° off, the dart turns 10° that frame; flying nose-first,
            // it barely turns.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(velocity), Mathf.Sin(angle) * velocity.magnitude * Time.deltaTime * 50);
        }
        AddPointToPath();
        // A dart that gets 7 units from the world origin without sticking ends the throw with an
        // empty score.
        if (transform.position.magnitude > 7 && player && sendEventToPlayer)
        {
            sendEventToPlayer = false;
            StartCoroutine(player.OnDartThrowEnd(this, DartsBoard.ScoreInfo.empty));
        }

    }
    /// <summary>
    /// Appends the current tail position, which lies 0.06 units behind the dart along -forward.
    /// While under 40 points the trail grows; once full, it shifts left and overwrites the last
    /// slot.
    /// </summary>
    void AddPointToPath()
    {
        if (pathVertexCount < maxPathPoints)
        {
            path.SetVertexCount(++pathVertexCount);
        }
        else
        {
            MovePathPointsOneBack();
        }
        Vector3 pos = transform.position -
            transform.forward * 0.06f;
        pathPoints[pathVertexCount - 1] = pos;
        path.SetPosition(pathVertexCount - 1, pos);
    }

    void MovePathPointsOneBack()
    {
        // Drops index 0 and moves each point down one slot; the last slot keeps a stale copy that
        // the caller either overwrites or cuts off by shrinking the count.
        for (int i = 1; i < pathVertexCount; i++)
        {
            path.SetPosition(i - 1, pathPoints[i]);
            pathPoints[i - 1] = pathPoints[i];
        }
    }

    void OnBounceFromSurface(Collision collision)
    {
        if (player && sendEventToPlayer)
        {
            sendEventToPlayer = false;
            StartCoroutine(player.OnDartThrowEnd(this, DartsBoard.ScoreInfo.empty));
        }
    }

    public IEnumerator ThrowDart(Vector3 vector, ForceMode mode)
    {
        // From here on, Update also turns the dart toward its velocity.
        isThrown = true;
        Collider[] list = GetComponentsInChildren<Collider>();
        foreach (var col in list)
            col.enabled = true;
        rb.useGravity = true;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // Velocities are cleared first, so the dart's launch velocity is exactly vector.
        rb.AddForce(vector, ForceMode.VelocityChange);

        if (player)
        {
            yield return StartCoroutine(player.OnDartThrown(this));
        }
    }

    void OnStickInSurface(Collision collision)
    {
        DartsBoard.ScoreInfo score = DartsBoard.ScoreInfo.empty;
        bool isBoard = false;
        // Only an object named exactly "DartsBoard" is scored; any other surface keeps the empty
        // score.
        if (collision.gameObject.name == "DartsBoard")
        {
            isBoard = true;
            DartsBoard board = collision.gameObject.GetComponent<DartsBoard>();
            // The scoring ray starts at the dart and points along its nose, so the score depends
            // on where the dart points, not on the contact point.
            score = board.GetScoreFromRay(new Ray(transform.position, transform.forward));

            // bounceChance comes from nearness to the wires, at most about 0.4, so a hit right
            // next to a wire bounces off that often.
            if (score.bounceChance > Random.Range(0, 1f))
            {
                OnBounceFromSurface(collision);
                return;
            }
            game.sounds.PlayDartHit(transform.position, 1.2f);
            boardHit = true;
        }
        else
        {
            game.sounds.PlayDartHit(transform.position, 0.8f);
        }
       
        var joint = GetComponent<FixedJoint>();
        // Removing the joint, every child Rigidbody and every BoxCollider leaves the stuck dart as
        // a static object. The loop variable shadows the rb field.
        Destroy(joint);
        var rigids = GetComponentsInChildren<Rigidbody>();
        foreach (var rb in rigids)
        {
            Destroy(rb);
        }
        var cols = GetComponentsInChildren<BoxCollider>();
        foreach (var c in cols)
        {
            Destroy(c);
        }
        AddPointToPath();

        // A dart with no player, or one already reported, goes to the else branch.
        if (player && sendEventToPlayer)
        {
            sendEventToPlayer = false;
            StartCoroutine(player.OnDartThrowEnd(this, score));
        }
        else
        {
            // spectators
            score.DebugLog();
            if (isBoard)
                StartCoroutine(game.board.DisplayAnimatedScore(this, score, DartsPlayer.BustReason.NONE));
            // Spectator darts remove themselves: a 2 s wait, then roughly a one second fade.
            DestroyDartAfterDelay(2);
        }
    }

    public static Dart NewDart(DartsPlayer player)
    {
        // A null player uses slot 0. The cache holds two slots, so positions must be 0 or 1.
        int pos = player?player.position:0;
        var prefab = prefabs[pos];
        if (!prefab)
        {
            // Each prefab is loaded once from Resources on first use, then reused for later darts.
            prefabs[pos] = prefab = Resources.Load<GameObject>("PrefabDarts" + pos);
        }
        var newDart = Instantiate(prefab);
        var dart = newDart.GetComponent<Dart>();
        dart.player = player;
        return dart;
    }

    static GameObject[] prefabs = new GameObject[2];

    void OnCollisionEnter(Collision collision)
    {
        // Only the needle collider can stick the dart; contact on any other part counts as a
        // bounce.
        if (collision.contacts[0].thisCollider.gameObject.name != "HeadNeedl")
        {
            OnBounceFromSurface(collision);
            return;
        }
        // The boo plays on any needle contact with the floor, before the angle and speed checks
        // run.
        if (collision.contacts[0].otherCollider.gameObject.name == "Floor")
        {
            game.sounds.OnCrowdBooEvent(); // жалобные звуки
        }

        float angle = Vector3.Angle(transform.forward, -collision.contacts[0].normal);
        // The dart sticks only if its nose is within 70° of pointing straight into the surface.
        if (Mathf.Abs(angle) > 70)
        {
            OnBounceFromSurface(collision);
            return;
        }
        // It also needs a relative speed of at least 0.6 units/s; slower impacts count as bounces.
        if (collision.relativeVelocity.magnitude < 0.6)
        {
            OnBounceFromSurface(collision);
            return;
        }
        Debug.LogFormat(" hit force {0} speed {1}",collision.relativeVelocity.magnitude,rb.velocity.magnitude);
        OnStickInSurface(collision);
    }

    public void DestroyDartAfterDelay(float delay)
    {
        // Guards against a second fade coroutine when this is called more than once.
        if (onDestroy)
            return;
        onDestroy = true;
        StartCoroutine(_DestroyDartAfterDelay(delay));
    }

    IEnumerator _DestroyDartAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        float alpha = 1;
        var meshrends = GetComponentsInChildren<MeshRenderer>();
        while (alpha > 0)
        {
            foreach (var rend in meshrends)
            {
                foreach (var mat in rend.materials)
                {
                    Color col = mat.color;
                    col.a = alpha;
                    mat.color = col;
                }
            }
            // Alpha drops by the frame time each frame, so the fade from 1 to 0 takes about one
            // second before the object is destroyed.
            alpha -= Time.deltaTime;
            yield return 0;
        }
        Destroy(gameObject);
    }
}

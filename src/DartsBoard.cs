/*
 * Turns a point on the board into a dartboard score and animates scores on a canvas. A world ray
 * is cast against the board's MeshCollider. The hit's texture coordinate is mapped to centimetres
 * from the centre and then scored by ring and by sector. Nearness to ring and sector wires adds a
 * bounce chance to the score. The mapping also runs backwards: getPointForScore gives a
 * board-local target point for a score, using the cm-to-world factor computed in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DartsBoard : MonoBehaviour
{
    public struct ScoreInfo
    {
        /// <summary>
        /// Sector value from 1 to 20, or 25 for the bull. A miss or the outer ring scores 0.
        /// </summary>
        public int baseScore;
        /// <summary>
        /// 0 means no score, 1 single, 2 double, 3 triple. DisplayAnimatedScore also uses it as an
        /// index into scoreColors.
        /// </summary>
        public int mult;
        public float bounceChance;
        public float a; // angle in radians 
        public float r; // distance from center in cm

        public string ShortString()
        {
            string result = string.Empty;
            // A triple 20 gives "T20", double bull "D25", a single "20", and mult 0 gives "X".
            switch (mult)
            {
                case 0: return "X";
                case 1: break;
                case 2: result += "D"; break;
                case 3: result += "T"; break;
            }
            result += baseScore;
            return result;
        }
        public void DebugLog()
        {
            Debug.LogFormat("On Click: base score {0} mult {1} a{2} r{3} bounce{4}", baseScore, mult, a, r, (int)(bounceChance*100));
        }

        public static ScoreInfo empty = new ScoreInfo { baseScore = 0, mult = 0 };
    }

    public Canvas canvasForScore;
    public Text scoreTemplate;
    public float scoreAnimationDuration;
    public AnimationCurve scoreScale = new AnimationCurve();
    public AnimationCurve scoreMoveSpeed = new AnimationCurve();
    public AnimationCurve scoreAlpha = new AnimationCurve();

    struct RadInfo
    {
        public float r;
        public int scoreMult;
        public RadInfo(float r, int scoreMult) { this.r = r; this.scoreMult = scoreMult; }
    }
    /// <summary>
    /// Ring radii in cm, ordered from outside to inside. The scoreMult of a band applies from that
    /// radius down to the next smaller one.
    /// </summary>
    RadInfo[] radius = new RadInfo[] {
        new RadInfo(22.65f,0), // outer board
        new RadInfo(17.13f,2), // double end
        new RadInfo(15.58f,1), // double start
        new RadInfo(10.778f,3), // triple end
        new RadInfo(9.225f,1), // triple start
        new RadInfo(1.588f,1), // center
        new RadInfo(0.635f,2) }; // center 2

    /// <summary>
    /// Sector i is centred at i·18° counter-clockwise from +x, so sector 0 covers -9° to +9°.
    /// </summary>
    int[] sectorsScore = new int[20]
        {   6,13,4,18,1,20,5,12,
            9,14,11,8,16,7,19,3,
            17,2,15,10 };
    /// <summary>
    /// The wire influence radius, 3.25 cm, in the board centimetres that distances to the wires are
    /// measured in.
    /// </summary>
    float wireFrameHeadR = 3.25f;
    /// <summary>
    /// Board mesh width divided by 45.3 cm; set in Start and used by getPointForScore.
    /// </summary>
    public float cmToWorldUnitsOfBoard;
    public Color[] scoreColors = new Color[5];

    public ScoreInfo GetScoreFromTextureCoord(Vector2 uv)
    {
        // перевели в см ширину доски 45.3 = 1:1
        float x = uv.x - 0.5f;
        float y = uv.y - 0.5f;
        // The UV square is taken to span the full 45.3 cm board diameter, so uv (1, 0.5) becomes
        // (22.65, 0) cm.
        return GetScoreFromXY(new Vector2(x * radius[0].r * 2, y * radius[0].r * 2));
    }

    internal IEnumerator DisplayAnimatedScore(Dart dart, ScoreInfo score, DartsPlayer.BustReason bustReason)
    {
        var go = GameObject.Instantiate(scoreTemplate.gameObject, canvasForScore.transform);
        RectTransform trans = go.GetComponent<RectTransform>();
        Text text = go.GetComponent<Text>();

        // Slot 4 marks a bust; otherwise the slot follows mult, so scoreColors needs at least 5
        // entries.
        Color col = scoreColors[bustReason != DartsPlayer.BustReason.NONE ? 4 : score.mult];
        // The text starts invisible; the alpha curve sets its visibility from the first frame on.
        col.a = 0;
        text.color = col;
        text.text = score.ShortString();
        go.SetActive(true);

        Vector3 toCentre = dart.transform.position - transform.position;
        toCentre.z = 0;
        // The dart's offset from the board, in the board's x/y plane, is scaled by 100 into canvas
        // units and pushed a further 20 units away from the centre.
        trans.localPosition = toCentre * 100 + toCentre.normalized * 20;
        toCentre = toCentre.normalized;

        float time = 0;
        float progress = 0;
        while (time < scoreAnimationDuration)
        {
            time += Time.deltaTime;
            progress = time / scoreAnimationDuration;
            col.a = scoreAlpha.Evaluate(progress);
            text.color = col;
            float scale = scoreScale.Evaluate(progress);
            trans.localScale = new Vector3(scale, scale, scale);
            // The label drifts away from the board centre at a speed taken from the curve for this
            // point in the animation.
            trans.position += toCentre * scoreMoveSpeed.Evaluate(progress) * Time.deltaTime;
            yield return null;
        }
        Destroy(text.gameObject);
    }

    float getChannceToBounce( float line1a, float line2a, Vector3 point)
    {
        Vector3 line1 = new Vector3(Mathf.Cos(line1a), Mathf.Sin(line1a), 0).normalized;
        Vector3 line2 = new Vector3(Mathf.Cos(line2a), Mathf.Sin(line2a), 0).normalized;
        // Crossing a unit direction with the point gives the point's perpendicular distance to the
        // line through the centre at that angle.
        float distFromLine1 = Vector3.Cross(line1, point).magnitude;
        float distFromLine2 = Vector3.Cross(line2, point).magnitude;
        float distToCross = Mathf.Min( distFromLine1, distFromLine2);
        return getChannceToBounce(distToCross);
    }

    ScoreInfo getSectorScore( Vector2 pCM)
    {
        float angle = Mathf.Atan2(pCM.y, pCM.x);
        float angleStep = Mathf.PI * 2 / sectorsScore.Length;
        ScoreInfo result = new ScoreInfo();
        result.baseScore = sectorsScore[0];
        float angleStart = angleStep/2;

        result.mult = 1;
        // Adding 20π before Repeat keeps the Atan2 result, which lies in -π to π, in the range 0
        // to 2π.
        angle = Mathf.Repeat(angle + Mathf.PI * 2 * 10, Mathf.PI * 2);
        // Index 0 straddles the 0/2π seam, so it is the fallback after the loop instead of being
        // tested in it.
        for (int i = 1; i < sectorsScore.Length; i++)
        {
            if (angle >= angleStart && angle < angleStart + angleStep)
            {
                result.baseScore = sectorsScore[i];
                result.bounceChance = getChannceToBounce(angleStart, angleStart + angleStep, pCM);
                return result;
            }
            angleStart += angleStep;
        }
        result.baseScore = sectorsScore[0];
        result.bounceChance = getChannceToBounce(angleStep / 2, -angleStep / 2, pCM);
        return result;
    }

    float getChannceToBounce(float distanceToFrame)
    {
        if (distanceToFrame > wireFrameHeadR)
            return 0;
        // The chance is 0 beyond 3.25 cm and rises to a 0.2 cap at 1.625 cm or closer. At 2.5 cm,
        // 3.25/2.5 - 1 = 0.3, which gives 0.06.
        float result = 1 / (distanceToFrame / wireFrameHeadR)-1;
        result = Mathf.Clamp(result, 0, 1);
        return result * 0.2f;
    }

    public ScoreInfo GetScoreFromRay(Ray ray)
    {
        ScoreInfo result = new ScoreInfo();
        RaycastHit hit;
        // A miss within 100 units returns a default ScoreInfo, which scores 0.
        if (GetComponent<MeshCollider>().Raycast(ray, out hit, 100))
        {
            result = GetScoreFromTextureCoord(hit.textureCoord);
        }
        return result;
    }

    ScoreInfo GetScoreFromXY(Vector2 pCM)
    {
        ScoreInfo score = new ScoreInfo();
        score.mult = 0;
        score.bounceChance = 0;
        float angle = Mathf.Atan2(pCM.y, pCM.x);
        angle = Mathf.Repeat(angle + Mathf.PI * 2 * 10, Mathf.PI * 2);
        score.a = angle;
        float r = score.r = pCM.magnitude;
        // The search goes from the smallest ring outward and stops at the first ring that contains
        // r. At r = 10 cm, the rings at 0.635, 1.588 and 9.225 are skipped, and the 10.778 ring
        // gives triple. Past 22.65 cm no ring matches, so mult and baseScore stay 0.
        for (int i = radius.Length - 1; i >= 0; i--)
        {
            if (r > radius[i].r)
                continue;
            // Distance to the nearer edge of the band. The innermost circle has no smaller
            // neighbour, so a huge value stands in for it.
            float distance = Mathf.Min( Mathf.Abs(radius[i].r - r), (i<radius.Length-1? Mathf.Abs(radius[i+1].r-r):1048575f));
            float bounceChance = getChannceToBounce(distance);

            if (i == radius.Length - 1)
            {
                score.baseScore = 25;
                score.mult = 2;
            }
            else if (i == radius.Length - 2)
            {
                score.baseScore = 25;
                score.mult = 1;
            }
            else
            {
                ScoreInfo sectorScore = getSectorScore(pCM);
                score.baseScore = sectorScore.baseScore;
                score.mult = sectorScore.mult * radius[i].scoreMult;
                score.bounceChance = sectorScore.bounceChance;
            }
            // Ring and sector wire chances add together, so a point near a corner of both can
            // reach 0.4.
            score.bounceChance += bounceChance;
            if (score.mult == 0)
                score.baseScore = 0;
            return score;
        }

        return score;
    }

    public Vector3 getPointForScore(int score, int mult)
    {
        if (score == 25)
        {
            return Vector3.zero;
        }
        // Walks the sectors with the same i·18° centring that getSectorScore uses, returning the
        // centre angle of the first sector holding score.
        float step = Mathf.PI * 2 / sectorsScore.Length;
        float angle = -step / 2;
        for (int i = 0; i < sectorsScore.Length; i++)
        {
            if (sectorsScore[i] == score)
            {
                float r = 0f;
                switch (mult)
                {
                    case 2: // double
                        // Midpoints of the bands: double 16.355 cm, single 13.179 cm, triple about
                        // 10.0 cm.
                        r = radius[2].r + (radius[1].r - radius[2].r) / 2;
                        break;
                    case 1: // single
                    default:
                        r = radius[3].r + (radius[2].r - radius[3].r) / 2;
                        break;
                    case 3: // triple
                        r = radius[4].r + (radius[3].r - radius[4].r) / 2;
                        break;
                }
                angle += step / 2;
                // The result is in the board's local units and lies in its x/y plane; an unknown
                // score gives the centre.
                return new Vector3(Mathf.Cos(angle) * r * cmToWorldUnitsOfBoard, Mathf.Sin(angle) * r * cmToWorldUnitsOfBoard, 0);
            }
            angle += step;
        }
        return Vector3.zero;
    } 

    // Use this for initialization
    void Start () {

        var meshFilter = GetComponent<MeshFilter>();
        Mesh mesh = meshFilter.mesh;
        var bound = mesh.bounds;
        // Uses the mesh's local bounds, so the factor is measured in the board's own units, before
        // its transform scale.
        cmToWorldUnitsOfBoard = bound.size.x / (radius[0].r * 2);
    }

    // Update is called once per frame
    void Update () {

    }
}

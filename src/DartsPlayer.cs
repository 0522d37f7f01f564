using System.Collections;
using UnityEngine;

/// <summary>
/// An X01 player: from 501 down to zero, finishing on a double, three darts a turn.
/// </summary>
public class DartsPlayer : MonoBehaviour
{
    public enum BustReason { NONE, BELOW_ZERO, ONE_LEFT, NOT_DOUBLE }

    public int position;
    public int score = 501;

    int turnStartScore;
    int dartsInTurn;

    internal IEnumerator OnDartThrown(Dart dart)
    {
        if (dartsInTurn == 0)
            turnStartScore = score;
        dartsInTurn++;
        yield break;
    }

    internal IEnumerator OnDartThrowEnd(Dart dart, DartsBoard.ScoreInfo score)
    {
        int rest = this.score - score.baseScore * score.mult;
        BustReason bust = BustReason.NONE;
        if (rest < 0)
            bust = BustReason.BELOW_ZERO;
        else if (rest == 1)
            bust = BustReason.ONE_LEFT;
        else if (rest == 0 && score.mult != 2)
            bust = BustReason.NOT_DOUBLE;

        // A bust puts the score back to where the turn began and ends the turn.
        this.score = bust == BustReason.NONE ? rest : turnStartScore;
        if (bust != BustReason.NONE || dartsInTurn == 3)
            dartsInTurn = 0;
        Debug.LogFormat("player {0}: {1}, {2} left, bust {3}", position, score.ShortString(), this.score, bust);

        StartCoroutine(Game.GetInstance().board.DisplayAnimatedScore(dart, score, bust));
        dart.DestroyDartAfterDelay(2);
        yield break;
    }
}

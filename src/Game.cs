/*
 * Holds the board and sounds; Awake makes the newest Game the one GetInstance returns.
 */
using UnityEngine;

public class Game : MonoBehaviour
{
    public DartsBoard board;
    public Sounds sounds;

    static Game instance;

    public static Game GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
    }
}

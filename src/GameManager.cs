/*
 * Holds the player id passed to DOTSEventsMonoBehaviour's game-start trigger and exposes it
 * through a scene singleton.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public int PlayerId { get; private set; }

    private void Awake()
    {
        Instance = this;
    }


    public void SetPlayerId(int playerId)
    {
        PlayerId = playerId;
    }
}

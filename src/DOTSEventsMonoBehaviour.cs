/*
 * Serves as a scene-wide event hub that passes game happenings (a client connecting, the game
 * starting, a point scored, game over, a rematch) to MonoBehaviour listeners. Callers use the
 * Trigger methods. Each one packs its arguments into an EventArgs object and raises the matching
 * event. The game-start trigger stores the player id in GameManager before it raises its event.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine; 

public class DOTSEventsMonoBehaviour : MonoBehaviour
{
    /// <summary>
    /// Awake sets this with no check for duplicates, so the last instance to wake is the one other
    /// code sees.
    /// </summary>
    public static DOTSEventsMonoBehaviour Instance { get; private set; }

    public event EventHandler<OnClientConnectedEventArgs> OnClientConnectedEvent;
    public class OnClientConnectedEventArgs : EventArgs
    {
        public int ConnectionId;
    }

    public event EventHandler OnGameStartedEvent;
    public event EventHandler<OnPointScoredEventArgs> OnPointScoredEvent;
    public class OnPointScoredEventArgs : EventArgs
    {
        public int Player1Score;
        public int Player2Score;
        public int PlayerThatScored;
        public Vector3 ScorePosition;
    }

    public event EventHandler<OnGameOverEventArgs> OnGameOverEvent;
    public class OnGameOverEventArgs : EventArgs
    {
        public int Player1Score;
        public int Player2Score;
    }

    public event EventHandler OnRematchEvent;

    private void Awake()
    {
        Instance = this;
    }

    public void TriggerOnClientConnectedEvent(int connectionId) 
    {
        OnClientConnectedEvent?.Invoke(this, new OnClientConnectedEventArgs
        {
            ConnectionId = connectionId
        });
    }

    /// <summary>
    /// The id is stored before the event is raised, so handlers can already read
    /// GameManager.Instance.PlayerId.
    /// </summary>
    public void TriggerOnGameStartedEvent(int playerId)
    {
        GameManager.Instance.SetPlayerId(playerId);
        OnGameStartedEvent?.Invoke(this, EventArgs.Empty);
    }

    public void TriggerOnPointScoredEvent(int player1Score, int player2Score, int playerThatScored, float3 scorePosition)
    {
        // The null-conditional invoke means a trigger with no subscribers does nothing. The float3
        // position converts to a Vector3 implicitly.
        OnPointScoredEvent?.Invoke(this, new OnPointScoredEventArgs
        {
            Player1Score = player1Score,
            Player2Score = player2Score,
            PlayerThatScored = playerThatScored,
            ScorePosition = scorePosition
        });
    }

    public void TriggerOnGameOverEvent(int player1Score, int player2Score)
    {
        OnGameOverEvent?.Invoke(this, new OnGameOverEventArgs
        {
            Player1Score = player1Score,
            Player2Score = player2Score,
        });
    }

    public void TriggerOnRematchEvent()
    {
        OnRematchEvent?.Invoke(this, EventArgs.Empty);
    }
}

using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;

public struct OnConnectedEvent : IComponentData
{
    /// <summary>
    /// Raised once per new connection for systems that react to joins.
    /// </summary>
    public int ConnectionId;
}

/// <summary>
/// Client-side counterpart of GameScoreRpc with the same fields.
/// </summary>
public struct OnPointScoredEvent : IComponentData
{
    public int Player1Score;
    public int Player2Score;
    public int PlayerThatScored;
    public float3 ScorePosition;
}

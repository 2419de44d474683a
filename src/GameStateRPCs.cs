/*
 * Declares Netcode RPC messages for joining the game, point scoring, game over, game start and
 * rematch choices, plus a component that records a player id for rematch.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;

/// <summary>
/// Empty RPC whose arrival alone serves as the request.
/// </summary>
public struct GoInGameRequestRpc : IRpcCommand
{ }

public struct GameScoreRpc : IRpcCommand
{
    public int Player1Score;
    public int Player2Score;
    public int PlayerThatScored;
    public float3 ScorePosition;
}

public struct GameOverRpc : IRpcCommand
{
    public int Player1Score;
    public int Player2Score;
}

public struct GameStartedRpc : IRpcCommand
{
    public int PlayerId;
}

public struct RematchRpc : IRpcCommand
{
    public bool WantsToRematch;
}

public struct RematchPlayer : IComponentData
{
    public int PlayerId;
}

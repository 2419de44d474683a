/*
 * Component holding two integer scores, one field per player.
 */
using Unity.Entities;

public struct GameScoreServerSingleton : IComponentData
{
    public int Player1Score;
    public int Player2Score;
}

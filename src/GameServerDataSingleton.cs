/*
 * Component holding the server's game state as a two-value enum.
 */
using Unity.Entities;

public struct GameServerDataSingleton : IComponentData
{
    /// <summary>
    /// A default-initialised struct holds WaitingForPlayers, the enum's zero value.
    /// </summary>
    public State state;
    public enum State 
    {
        WaitingForPlayers,
        GameStarted
    }

}

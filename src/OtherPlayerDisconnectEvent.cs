using Unity.Entities;

/// <summary>
/// Raised when the number of connections drops, so the game can tear down its worlds.
/// </summary>
public struct OtherPlayerDisconnectEvent : IComponentData
{
}

/*
 * Component carrying one integer client id in a singleton-named struct.
 */
using Unity.Entities;

public struct GameClientDataSingleton : IComponentData
{
    public int ClientId;
}

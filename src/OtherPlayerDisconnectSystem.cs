using Unity.Entities;
using Unity.Burst;
using Unity.Transforms;
using UnityEngine;
using Unity.NetCode;

/// <summary>
/// Once the number of connections decreases, this logs to the terminal about the other player disconnecting.
/// </summary>
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation, WorldSystemFilterFlags.Default)]
public partial class OtherPlayerDisconnectSystem : SystemBase
{

    /// <summary>
    /// Starts at zero, so the first update can never report a disconnect.
    /// </summary>
    int lastNumberOfConnections;

    protected override void OnUpdate()
    {
        int numberOfConnections = 0;
        Entities.ForEach((Entity entity, in NetworkId networkId) =>
        {
            numberOfConnections++;
        }).Run();

        // Only a drop from the previous frame counts. Several connections lost in one frame raise
        // a single event, and new connections raise none.
        if (numberOfConnections < lastNumberOfConnections)
        {
            Debug.Log("Other player disconnected");
            // Creates an entity that holds this event
            EntityManager.CreateEntity(typeof(OtherPlayerDisconnectEvent));
        }

        lastNumberOfConnections = numberOfConnections;
    }
}

using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The lobby's two buttons: host a match on a port, or join one at an address and port. Both load the game
/// scene once their worlds are connecting.
/// </summary>
public class LobbyManager : MonoBehaviour
{
    public void Host(ushort port)
    {
        World serverWorld = ClientServerBootstrap.CreateServerWorld("ServerWorld");
        World clientWorld = ClientServerBootstrap.CreateClientWorld("ClientWorld");

        // The host watches its server world for the other player leaving.
        World.DefaultGameObjectInjectionWorld = serverWorld;

        EntityQuery serverDriverQuery = serverWorld.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
        serverDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW.Listen(NetworkEndpoint.AnyIpv4.WithPort(port));

        EntityQuery clientDriverQuery = clientWorld.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
        clientDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(clientWorld.EntityManager, NetworkEndpoint.LoopbackIpv4.WithPort(port));

        SceneManager.LoadScene("GameScene");
    }

    public void Join(string address, ushort port)
    {
        World clientWorld = ClientServerBootstrap.CreateClientWorld("ClientWorld");

        World.DefaultGameObjectInjectionWorld = clientWorld;

        EntityQuery clientDriverQuery = clientWorld.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
        clientDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(clientWorld.EntityManager, NetworkEndpoint.Parse(address, port));

        SceneManager.LoadScene("GameScene");
    }
}

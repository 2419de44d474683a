/*
 * Tears down networking. Each frame it checks the default world for an OtherPlayerDisconnectEvent
 * entity. If one exists, it disconnects and then raises its own event. Disconnect asks every
 * connection that has a NetworkId to close, then disposes all client and server worlds and sets
 * IsDisconnected.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

public class GameConnectionManager : MonoBehaviour
{
    public static GameConnectionManager Instance { get; private set; }

    public event EventHandler OnOtherPlayerDisconnectedEvent;

    private bool isDisconnected;
    public bool IsDisconnected => isDisconnected;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if(World.DefaultGameObjectInjectionWorld == null)
        {
            return;
        }

        // IsEmptyIgnoreFilter counts any single matching entity, whatever filters the query has.
        if(!World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(typeof(OtherPlayerDisconnectEvent)).IsEmptyIgnoreFilter)
        {
            Disconnect();
            OnOtherPlayerDisconnectedEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Disconnect()
    {
        // This uses the default injection world's EntityManager, so only connections that live in
        // that world are asked to disconnect.
        EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

        EntityQuery networkIdQuery = entityManager.CreateEntityQuery(
            ComponentType.ReadOnly<NetworkId>(), 
            ComponentType.ReadOnly<NetworkStreamConnection>()
        );

        NativeArray<NetworkId> networkIds = networkIdQuery.ToComponentDataArray<NetworkId>(Allocator.Temp);
        // Both arrays come from the same query, so index i refers to the same connection in each.
        NativeArray<Entity> networkEntities = networkIdQuery.ToEntityArray(Allocator.Temp);

        for (int i = 0; i < networkIds.Length; i++)
        {
            entityManager.AddComponent<NetworkStreamRequestDisconnect>(networkEntities[i]);
        }

        networkIds.Dispose();
        networkEntities.Dispose();

        // Worlds are collected first and disposed afterwards, because disposing them inside the
        // World.All loop would change the collection while it is being enumerated.
        List<World> worldsToDispose = new List<World>();
        foreach (World world in World.All)
        {
            // A client or server world carries all the bits of GameClient or GameServer, among
            // other flags.
            if((world.Flags & WorldFlags.GameClient) == WorldFlags.GameClient)
            {
                worldsToDispose.Add(world);
            }
            else if((world.Flags & WorldFlags.GameServer) == WorldFlags.GameServer)
            {
                worldsToDispose.Add(world);
            }
        }

        foreach (World world in worldsToDispose)
        {
            Debug.Log("Disposing world: " + world.Name);
            world.Dispose();
        }

        isDisconnected = true;
    }
}

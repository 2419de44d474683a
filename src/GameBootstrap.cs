/*
 * Makes Entities build its plain default world at startup instead of netcode client and server
 * worlds.
 */
using Unity.Entities;
using Unity.NetCode;
using UnityEngine.Scripting;

[Preserve]
public class GameBootstrap : ClientServerBootstrap
{
    public override bool Initialize(string defaultWorldName)
    {
        return false;
    }
}

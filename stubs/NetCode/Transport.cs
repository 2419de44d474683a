// Stand-in for Unity.NetCode's NetworkStreamDriver and the transport: framed messages over TCP sockets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Unity.Entities;
using Unity.Networking.Transport;

namespace Unity.NetCode;

internal enum MessageKind : byte { NetworkId = 1, Rpc = 2, Snapshot = 3, Command = 4 }

/// <summary>One socket with the bytes read from it that do not make a whole message yet.</summary>
internal class Link
{
    public TcpClient Client;
    public Entity Connection;
    public readonly MemoryStream Pending = new MemoryStream();
    public bool Closed;
}

internal class Driver : IDisposable
{
    public TcpListener Listener;
    public readonly Dictionary<int, Link> Links = new Dictionary<int, Link>();
    public int NextLink = 1;
    public int NextNetworkId = 1;

    public Link Add(TcpClient client)
    {
        var link = new Link { Client = client };
        Links[NextLink++] = link;
        client.NoDelay = true;
        return link;
    }

    /// <summary>Writes one message: its length, its kind, then what build writes.</summary>
    public static void Send(Link link, MessageKind kind, Action<BinaryWriter> build)
    {
        if (link.Closed) return;
        var body = new MemoryStream();
        var writer = new BinaryWriter(body);
        writer.Write((byte)kind);
        build(writer);
        byte[] frame = new byte[4 + body.Length];
        BitConverter.GetBytes((int)body.Length).CopyTo(frame, 0);
        body.ToArray().CopyTo(frame, 4);
        try { link.Client.GetStream().Write(frame, 0, frame.Length); }
        catch (Exception) { link.Closed = true; }
    }

    /// <summary>The whole messages that have arrived; marks the link closed when its socket is.</summary>
    public static List<BinaryReader> Receive(Link link)
    {
        var messages = new List<BinaryReader>();
        try
        {
            Socket socket = link.Client.Client;
            if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0) link.Closed = true;
            byte[] chunk = new byte[65536];
            while (!link.Closed && socket.Available > 0)
                link.Pending.Write(chunk, 0, link.Client.GetStream().Read(chunk, 0, chunk.Length));
        }
        catch (Exception) { link.Closed = true; }
        byte[] data = link.Pending.ToArray();
        int at = 0;
        while (data.Length - at >= 4 && data.Length - at - 4 >= BitConverter.ToInt32(data, at))
        {
            int length = BitConverter.ToInt32(data, at);
            messages.Add(new BinaryReader(new MemoryStream(data, at + 4, length)));
            at += 4 + length;
        }
        link.Pending.SetLength(0);
        link.Pending.Write(data, at, data.Length - at);
        return messages;
    }

    public void Close(int id)
    {
        Links[id].Client.Close();
        Links.Remove(id);
    }

    public void Dispose()
    {
        Listener?.Stop();
        foreach (Link link in Links.Values) link.Client.Close();
        Links.Clear();
    }
}

public struct NetworkStreamDriver : IComponentData
{
    internal Driver Driver;

    /// <summary>Server: accepts connections on the endpoint's port from now on.</summary>
    public bool Listen(NetworkEndpoint endpoint)
    {
        Driver.Listener = new TcpListener(IPAddress.Parse(endpoint.Address), endpoint.Port);
        Driver.Listener.Start();
        return true;
    }

    /// <summary>Client: connects to the endpoint and returns the connection entity; its NetworkId comes from the server.</summary>
    public Entity Connect(EntityManager entityManager, NetworkEndpoint endpoint, Entity connectionEntity = default)
    {
        var client = new TcpClient();
        Link link = Driver.Add(client);
        try { client.Connect(IPAddress.Parse(endpoint.Address), endpoint.Port); }
        catch (SocketException) { link.Closed = true; }
        if (connectionEntity == Entity.Null) connectionEntity = entityManager.CreateEntity();
        entityManager.AddComponentData(connectionEntity, new NetworkStreamConnection { Link = Driver.NextLink - 1 });
        link.Connection = connectionEntity;
        return connectionEntity;
    }
}

// Stand-in for Unity.Networking.Transport: endpoints and the data streams that serializers write and read.
using System;
using System.IO;
using System.Net;

namespace Unity.Networking.Transport;

public struct NetworkEndpoint
{
    public string Address;
    public ushort Port;
    public static NetworkEndpoint AnyIpv4 => new NetworkEndpoint { Address = IPAddress.Any.ToString() };
    public static NetworkEndpoint LoopbackIpv4 => new NetworkEndpoint { Address = IPAddress.Loopback.ToString() };
    public NetworkEndpoint WithPort(ushort port) => new NetworkEndpoint { Address = Address, Port = port };

    public static NetworkEndpoint Parse(string address, ushort port) =>
        new NetworkEndpoint { Address = IPAddress.Parse(address).ToString(), Port = port };
}

public struct StreamCompressionModel
{
    public static StreamCompressionModel Default => new StreamCompressionModel();
}

public struct DataStreamWriter
{
    internal BinaryWriter Writer;
    internal DataStreamWriter(Stream stream) { Writer = new BinaryWriter(stream); }
    public void WriteInt(int value) => Writer.Write(value);
    public void WriteFloat(float value) => Writer.Write(value);
    /// <summary>
    /// Ignores the model and writes value minus baseline as a plain four-byte int, where Unity
    /// bit-packs it with the model.
    /// </summary>
    public void WritePackedIntDelta(int value, int baseline, StreamCompressionModel model) => Writer.Write(value - baseline);

    /// <summary>
    /// Writes the XOR of the two floats' bit patterns as four bytes, again ignoring the model.
    /// </summary>
    public void WritePackedFloatDelta(float value, float baseline, StreamCompressionModel model) =>
        Writer.Write(BitConverter.SingleToInt32Bits(value) ^ BitConverter.SingleToInt32Bits(baseline));
}

public struct DataStreamReader
{
    internal BinaryReader Reader;
    internal DataStreamReader(byte[] data) { Reader = new BinaryReader(new MemoryStream(data)); }
    public int ReadInt() => Reader.ReadInt32();
    public float ReadFloat() => Reader.ReadSingle();
    public int ReadPackedIntDelta(int baseline, StreamCompressionModel model) => Reader.ReadInt32() + baseline;

    public float ReadPackedFloatDelta(float baseline, StreamCompressionModel model) =>
        BitConverter.Int32BitsToSingle(Reader.ReadInt32() ^ BitConverter.SingleToInt32Bits(baseline));
}

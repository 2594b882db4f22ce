/*
 * Defines the identity, id and message types for spawning objects over a connection.
 * NetworkConnection.ReceiveMessage reads one length-prefixed message, and NetworkReader walks its
 * body. NetworkIdentity.ApplySpawnPayload sets the id, lets each NetworkBehaviour on the object
 * read its part, and files the object in ClientScene.objects. UNetSerializeAllVars writes the same
 * behaviours in the same GetComponents order, so both ends need matching components in matching
 * order. Values cross as raw memory, with no byte-order conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine.Networking
{
    public interface INetworkSpawner
    {
        void OnServerSpawn(NetworkIdentity identity);
        void SendSpawnMessage(NetworkIdentity netIdentity, NetworkConnection conn);
        void Despawn(NetworkIdentity identity);
    }

    public static class MsgType
    {
        public const short Spawn = 3;
    }

    public static class Channels
    {
        public const int DefaultReliable = 0;
    }

    public static class LogFilter
    {
        public static bool logError = true;
        public static bool logDebug;
    }

    public readonly record struct NetworkHash128(ulong High, ulong Low)
    {
        /// <summary>
        /// False only when both halves are zero; any other value counts as an asset id.
        /// </summary>
        public bool IsValid => (High | Low) != 0;

        /// <summary>
        /// Gives 32 lowercase hex digits, High first, with each half zero-padded to 16.
        /// </summary>
        public override string ToString() => $"{High:x16}{Low:x16}";
    }

    public readonly record struct NetworkInstanceId(uint Value)
    {
        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : Component
    {
        public NetworkInstanceId netId;
        public NetworkHash128 spawnerAssetId;
        public INetworkSpawner spawner;

        public void UNetSerializeAllVars(NetworkWriter writer)
        {
            foreach (var behaviour in gameObject.GetComponents<NetworkBehaviour>()) behaviour.OnSerialize(writer);
        }

        public void ApplySpawnPayload(NetworkReader reader, NetworkInstanceId newNetId)
        {
            netId = newNetId;
            foreach (var behaviour in gameObject.GetComponents<NetworkBehaviour>()) behaviour.OnDeserialize(reader);
            // Registers the object under its new id and replaces any object already stored for
            // that id.
            ClientScene.objects[netId] = this;
        }
    }

    public abstract class NetworkBehaviour : Component
    {
        public abstract void OnSerialize(NetworkWriter writer);

        public abstract void OnDeserialize(NetworkReader reader);
    }

    public static class ClientScene
    {
        public static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new();
    }

    public class NetworkReader(byte[] buffer)
    {
        int position;

        /// <summary>
        /// Advances position by the value's size first, then slices from the old position. For
        /// example, at position 4 a uint moves it to 8 and reads bytes 4 to 7. Reading past the end
        /// of the body throws ArgumentOutOfRangeException.
        /// </summary>
        public T Read<T>() where T : unmanaged => MemoryMarshal.Read<T>(buffer.AsSpan((position += Unsafe.SizeOf<T>()) - Unsafe.SizeOf<T>()));

        public NetworkInstanceId ReadNetworkId() => Read<NetworkInstanceId>();

        public NetworkHash128 ReadNetworkHash128() => Read<NetworkHash128>();

        public Vector3 ReadVector3() => Read<Vector3>();

        public Quaternion ReadQuaternion() => Read<Quaternion>();
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkReader reader;
    }

    public class NetworkConnection(Stream stream)
    {
        /// <summary>
        /// channelId is not used; the bytes go straight onto the stream.
        /// </summary>
        public void SendBytes(ReadOnlySpan<byte> bytes, int channelId) => stream.Write(bytes);

        public NetworkMessage ReceiveMessage()
        {
            // The header is a 2-byte body length followed by a 2-byte message type, the layout
            // that NetworkWriter.StartMessage and FinishMessage produce. ReadExactly throws
            // EndOfStreamException if the stream ends early.
            var header = new byte[4];
            stream.ReadExactly(header);
            var body = new byte[BitConverter.ToUInt16(header)];
            stream.ReadExactly(body);
            return new NetworkMessage { msgType = BitConverter.ToInt16(header, 2), reader = new NetworkReader(body) };
        }
    }
}

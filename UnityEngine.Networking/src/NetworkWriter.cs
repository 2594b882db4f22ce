// State lives in the caller's Data, so copies write into one message; it grows into a pooled array.
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Writes unmanaged values as raw bytes at the shared Data.position. It writes first into the
    /// caller's span, and once a write would pass the span's end it moves to an array rented from
    /// ArrayPool at twice the needed size. StartMessage resets the position and reserves a 4-byte
    /// header, and FinishMessage patches the body length into the header's first two bytes. Dispose
    /// returns any rented array, so callers must end with it.
    /// </summary>
    public ref struct NetworkWriter(Span<byte> buffer, ref NetworkWriter.Data data)
    {
        public struct Data
        {
            internal byte[] array;
            internal int position;
        }

        readonly ref Data data = ref data;
        readonly Span<byte> buffer = buffer;

        readonly Span<byte> Buffer => data.array ?? buffer;

        public readonly ReadOnlySpan<byte> WrittenData => Buffer[..data.position];

        public readonly void Write<T>(T value) where T : unmanaged
        {
            int size = Unsafe.SizeOf<T>();
            if (data.position + size > Buffer.Length)
            {
                // For example, with a 128-byte span at position 124, an 8-byte write needs 132
                // bytes and rents at least 264.
                byte[] grown = ArrayPool<byte>.Shared.Rent(2 * (data.position + size));
                WrittenData.CopyTo(grown);
                // The copy comes first because Dispose hands the old rented array back to the
                // pool.
                Dispose();
                data.array = grown;
            }
            MemoryMarshal.Write(Buffer[data.position..], in value);
            data.position += size;
        }

        public readonly void StartMessage(short msgType)
        {
            data.position = 0;
            Write((ushort)0);
            Write(msgType);
        }

        /// <summary>
        /// The length leaves out the 4 header bytes and is written at offset 0 as 16 bits.
        /// </summary>
        public readonly void FinishMessage() => MemoryMarshal.Write(Buffer, (ushort)(data.position - 4));

        public readonly void WriteNetworkId(NetworkInstanceId value) => Write(value);

        public readonly void WriteNetworkHash128(NetworkHash128 value) => Write(value);

        public readonly void WriteVector3(Vector3 value) => Write(value);

        public readonly void WriteQuaternion(Quaternion value) => Write(value);

        public readonly void Dispose()
        {
            if (data.array != null) ArrayPool<byte>.Shared.Return(data.array);
            data.array = null;
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using DemoEditor._3DS;

namespace DemoEditor.Tests
{
    // Writes 3DS chunks as Loader3DS reads them: id, length (header included), payload, sub-chunks.
    class Writer3DS
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w;
        Stack<long> open = new Stack<long>();

        public Writer3DS()
        {
            w = new BinaryWriter(ms);
        }

        public Writer3DS Begin(ChunkID id)
        {
            open.Push(ms.Position);
            w.Write((ushort)id);
            w.Write(0u);
            return this;
        }

        // closes the last chunk begun, filling in its length
        public Writer3DS End()
        {
            long start = open.Pop(), end = ms.Position;
            ms.Position = start + 2;
            w.Write((uint)(end - start));
            ms.Position = end;
            return this;
        }

        // a chunk with only a payload
        public Writer3DS Chunk(ChunkID id, params object[] payload)
        {
            return Begin(id).Put(payload).End();
        }

        // string (zero-terminated), float, short, ushort, int, byte
        public Writer3DS Put(params object[] values)
        {
            foreach (object v in values)
            {
                if (v is string)
                {
                    w.Write(Encoding.ASCII.GetBytes((string)v));
                    w.Write((byte)0);
                }
                else if (v is float) w.Write((float)v);
                else if (v is short) w.Write((short)v);
                else if (v is ushort) w.Write((ushort)v);
                else if (v is int) w.Write((int)v);
                else w.Write((byte)v);
            }
            return this;
        }

        // a key track header with n keys (flags, two unused words, count, padding)
        public Writer3DS Track(ChunkID id, ushort n)
        {
            return Begin(id).Put((short)0, 0, 0, n, (short)0);
        }

        // a key: frame and spline flags, then the values
        public Writer3DS Key(short frame, params object[] values)
        {
            return Put(frame, 0).Put(values);
        }

        public void Save(string name)
        {
            File.WriteAllBytes(Path.Combine(Rig.Dir, name), ms.ToArray());
        }
    }
}

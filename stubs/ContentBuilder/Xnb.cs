// Part of the stand-in for MonoGame's content builder: writes the .xnb container that MonoGame's
// ContentManager reads (DesktopGL, version 5, uncompressed).
using System;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// One .xnb file: its type readers, the main object and the shared resources.
    /// </summary>
    static class Xnb
    {
        const string Assembly = ", MonoGame.Framework";

        /// <summary>
        /// The full name of one of MonoGame's content readers.
        /// </summary>
        public static string Reader(string name)
        {
            return "Microsoft.Xna.Framework.Content." + name + Assembly;
        }

        /// <summary>
        /// Writes the file. Each object is written as the 1-based index of its reader followed by
        /// the reader's data; main and each shared resource write their own index first.
        /// </summary>
        public static void Write(string path, string[] readers, Action<BinaryWriter> main, params Action<BinaryWriter>[] shared)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            writer.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                writer.Write(reader);
                writer.Write(0);
            }
            writer.Write7BitEncodedInt(shared.Length);
            main(writer);
            foreach (Action<BinaryWriter> resource in shared)
                resource(writer);
            writer.Flush();

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5, (byte)0 });
                file.Write((int)body.Length + 10);
                file.Write(body.ToArray());
            }
        }
    }
}

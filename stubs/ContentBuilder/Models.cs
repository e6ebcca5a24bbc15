// Part of the stand-in for MonoGame's content builder: the game's models as boxes, one mesh a box,
// with positions, normals and texture coordinates and a BasicEffect material. Sizes fit the map
// that LocalPlayer and Spawn lay out: walkable floors, walls that close the map, towers and
// 4walls that leave every spawn point free, pickups in reach.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace ContentBuilder
{
    /// <summary>
    /// Builds every model as one or more axis-aligned boxes written straight into .xnb files, where
    /// MonoGame's builder would import and process source meshes; no source file is read. Build
    /// calls Model for each asset name, and Model hands a colour and the boxes to ModelTo. ModelTo
    /// writes the reader list, then the main model object, then the shared resources in the order
    /// of their indices: one BasicEffect, followed by a vertex buffer and an index buffer for each
    /// box.
    /// </summary>
    static class Models
    {
        /// <summary>
        /// A box from its lower to its upper corner.
        /// </summary>
        struct Box
        {
            public Vector3 Min, Max;

            public Box(float x0, float y0, float z0, float x1, float y1, float z1)
            {
                Min = new Vector3(x0, y0, z0);
                Max = new Vector3(x1, y1, z1);
            }
        }

        public static void Build(string output)
        {
            Vector3 grey = new Vector3(0.8f);
            Vector3 dark = new Vector3(0.3f);
            Box body = new Box(-0.75f, -2, -0.75f, 0.75f, 0.5f, 0.75f);

            Model(output, "Player/player", grey, body);
            Model(output, "Player/zombie", new Vector3(0.4f, 0.7f, 0.4f), body);
            Model(output, "Player/bossZombie", new Vector3(0.3f, 0.5f, 0.3f), new Box(-1.5f, -2, -1.5f, 1.5f, 2, 1.5f));
            Model(output, "Objects/Teddy/tbear", grey, new Box(-0.5f, -2, -0.5f, 0.5f, -1, 0.5f));
            Model(output, "Objects/Signpost/signpost", grey, new Box(-0.2f, -2, -0.2f, 0.2f, 2, 0.2f));
            Model(output, "Objects/Car/car", grey, new Box(-2, -2, -4, 2, 0, 4));
            Model(output, "Floor/floor", grey, new Box(-128.75f, -0.5f, -137.25f, 128.75f, 0, 137.25f));
            Model(output, "Wall/wall", grey, new Box(-1.5f, -1, -22.85f, 1.5f, 10, 22.85f));
            Model(output, "Tower/tower", grey, new Box(-6, -1, -6, 6, 30, 6));
            // Two thin arms crossing, each its own mesh so that each blocks only where it stands.
            Model(output, "4Wall/4wall", grey, new Box(-12, -1, -1, 12, 10, 1), new Box(-1, -1, -12, 1, 10, 12));
            Model(output, "Weapons/assaultRifle", dark, new Box(-0.15f, -0.15f, -1, 0.15f, 0.15f, 1));
            Model(output, "Weapons/assaultRifleFPS", dark, new Box(-0.08f, -0.1f, -0.8f, 0.08f, 0.1f, 0.2f));
            Model(output, "Weapons/Handgun/handgun", dark, new Box(-0.1f, -0.15f, -0.4f, 0.1f, 0.15f, 0.4f));
            Model(output, "Weapons/Handgun/handgun_fps", dark, new Box(-0.06f, -0.1f, -0.4f, 0.06f, 0.1f, 0.1f));
            Model(output, "HealthKit/healthKit", new Vector3(0.9f, 0.2f, 0.2f), new Box(-0.5f, -0.4f, -0.5f, 0.5f, 0.4f, 0.5f));
            Model(output, "Bullet/bulletModel", dark, new Box(-0.05f, -0.05f, -0.25f, 0.05f, 0.05f, 0.25f));
            Model(output, "Clothing/CowboyHat/cowboy", grey, new Box(-0.9f, 0.5f, -0.9f, 0.9f, 0.8f, 0.9f));
            Model(output, "Clothing/StyleHat/hat", grey, new Box(-0.5f, 0.5f, -0.5f, 0.5f, 1.3f, 0.5f));
            Model(output, "Clothing/BaseballHat/baseballhat", grey, new Box(-0.6f, 0.5f, -0.9f, 0.6f, 0.8f, 0.6f));
            Model(output, "Clothing/FoolsHat/foolshat", grey, new Box(-0.8f, 0.5f, -0.3f, 0.8f, 1.1f, 0.3f));
            Model(output, "Clothing/OctopusHat/octopusHat", grey, new Box(-0.7f, 0.5f, -0.7f, 0.7f, 1.2f, 0.7f));
            Model(output, "Clothing/WitchHat/witchHat", grey, new Box(-0.4f, 0.5f, -0.4f, 0.4f, 1.6f, 0.4f));

            ModelTo(Path.Combine(output, "Resources/Skyboxes/cube.xnb"), grey, new Box(-1, -1, -1, 1, 1, 1));
        }

        static void Model(string output, string name, Vector3 diffuse, params Box[] boxes)
        {
            ModelTo(Path.Combine(output, "Resources/Models", name + ".xnb"), diffuse, boxes);
        }

        /// <summary>
        /// ModelReader: one root bone, a mesh a box (its part's vertex buffer, index buffer and
        /// the model's one BasicEffect are shared resources), then the root bone.
        /// </summary>
        static void ModelTo(string target, Vector3 diffuse, params Box[] boxes)
        {
            string[] readers =
            {
                Xnb.Reader("ModelReader"),
                Xnb.Reader("StringReader"),
                Xnb.Reader("VertexBufferReader"),
                Xnb.Reader("IndexBufferReader"),
                Xnb.Reader("BasicEffectReader"),
                Xnb.Reader("VertexDeclarationReader"),
            };

            List<Action<BinaryWriter>> shared = new List<Action<BinaryWriter>>();
            shared.Add(w => WriteBasicEffect(w, diffuse));
            foreach (Box box in boxes)
            {
                Box b = box;
                shared.Add(w => WriteVertices(w, b));
                shared.Add(w => WriteIndices(w));
            }

            Xnb.Write(target, readers, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write((uint)1);
                w.Write7BitEncodedInt(2);
                w.Write("Root");
                // The model has a single bone, the root, with an identity transform and no parent
                // or children, unlike an imported model, which keeps its source's bone hierarchy.
                foreach (float value in new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 })
                    w.Write(value);
                w.Write((byte)0);
                w.Write((uint)0);

                w.Write(boxes.Length);
                for (int i = 0; i < boxes.Length; i++)
                {
                    Vector3 center = (boxes[i].Min + boxes[i].Max) / 2;
                    w.Write7BitEncodedInt(2);
                    w.Write("Box" + i);
                    w.Write((byte)1);
                    w.Write(center.X);
                    w.Write(center.Y);
                    w.Write(center.Z);
                    w.Write((boxes[i].Max - center).Length());
                    w.Write7BitEncodedInt(0);
                    w.Write(1);
                    w.Write(0);
                    w.Write(24);
                    w.Write(0);
                    w.Write(12);
                    w.Write7BitEncodedInt(0);
                    w.Write7BitEncodedInt(2 + i * 2);
                    w.Write7BitEncodedInt(3 + i * 2);
                    w.Write7BitEncodedInt(1);
                }
                w.Write((byte)1);
                w.Write7BitEncodedInt(0);
            }, shared.ToArray());
        }

        static void WriteBasicEffect(BinaryWriter w, Vector3 diffuse)
        {
            w.Write7BitEncodedInt(5);
            w.Write("");
            WriteVector(w, diffuse);
            WriteVector(w, Vector3.Zero);
            WriteVector(w, Vector3.Zero);
            w.Write(16f);
            w.Write(1f);
            w.Write(false);
        }

        /// <summary>
        /// Four vertices a face: position, normal and texture coordinate, 32 bytes each.
        /// </summary>
        static void WriteVertices(BinaryWriter w, Box box)
        {
            w.Write7BitEncodedInt(3);
            w.Write(32);
            w.Write(3);
            int[][] elements = { new[] { 0, 2, 0, 0 }, new[] { 12, 2, 3, 0 }, new[] { 24, 1, 2, 0 } };
            foreach (int[] element in elements)
                foreach (int value in element)
                    w.Write(value);
            w.Write((uint)24);

            Vector3 center = (box.Min + box.Max) / 2;
            Vector3 half = (box.Max - box.Min) / 2;
            // Each face's normal with two axes along it such that u x v = normal.
            Vector3[][] faces =
            {
                new[] { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ },
                new[] { -Vector3.UnitX, Vector3.UnitZ, Vector3.UnitY },
                new[] { Vector3.UnitY, Vector3.UnitZ, Vector3.UnitX },
                new[] { -Vector3.UnitY, Vector3.UnitX, Vector3.UnitZ },
                new[] { Vector3.UnitZ, Vector3.UnitX, Vector3.UnitY },
                new[] { -Vector3.UnitZ, Vector3.UnitY, Vector3.UnitX },
            };
            float[,] corners = { { -1, -1 }, { 1, -1 }, { 1, 1 }, { -1, 1 } };
            foreach (Vector3[] face in faces)
            {
                for (int c = 0; c < 4; c++)
                {
                    Vector3 offset = face[0] + face[1] * corners[c, 0] + face[2] * corners[c, 1];
                    WriteVector(w, center + offset * half);
                    WriteVector(w, face[0]);
                    w.Write((corners[c, 0] + 1) / 2);
                    w.Write((corners[c, 1] + 1) / 2);
                }
            }
        }

        /// <summary>
        /// Two triangles a face, clockwise seen from outside, as XNA's default culling wants.
        /// </summary>
        static void WriteIndices(BinaryWriter w)
        {
            w.Write7BitEncodedInt(4);
            w.Write(true);
            w.Write(36 * 2);
            for (short face = 0; face < 6; face++)
            {
                short first = (short)(face * 4);
                foreach (short corner in new short[] { 0, 2, 1, 0, 3, 2 })
                    w.Write((short)(first + corner));
            }
        }

        static void WriteVector(BinaryWriter w, Vector3 v)
        {
            w.Write(v.X);
            w.Write(v.Y);
            w.Write(v.Z);
        }
    }
}

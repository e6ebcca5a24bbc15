// Part of the stand-in for MonoGame's content builder: packs the game's GLSL shaders into
// MonoGame's compiled effect format (MGFX version 10, OpenGL profile) inside an .xnb, as
// MonoGame's effect compiler would, since that compiler cannot run here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentBuilder
{
    static class Effects
    {
        // EffectParameterClass and EffectParameterType as MonoGame numbers them.
        const byte Scalar = 0, Vector = 1, Matrix = 2, Object = 3;
        const byte Bool = 1, Single = 3, Texture2D = 7, TextureCube = 9;

        class Parameter
        {
            public string Name;
            public byte Class, Type, Rows, Columns;

            public Parameter(string name, byte parameterClass, byte type, byte rows, byte columns)
            {
                Name = name;
                Class = parameterClass;
                Type = type;
                Rows = rows;
                Columns = columns;
            }

            public bool IsTexture
            {
                get { return Class == Object; }
            }
        }

        static Parameter MatrixParameter(string name) { return new Parameter(name, Matrix, Single, 4, 4); }
        static Parameter FloatParameter(string name, byte columns) { return new Parameter(name, columns == 1 ? Scalar : Vector, Single, 1, columns); }

        public static void Build(string source, string output)
        {
            Parameter[] transforms = { MatrixParameter("World"), MatrixParameter("View"), MatrixParameter("Projection") };

            Effect(source, output, "Resources/CartoonEffect",
                transforms.Concat(new[]
                {
                    new Parameter("Texture", Object, Texture2D, 0, 0),
                    new Parameter("TextureEnabled", Scalar, Bool, 1, 1),
                }).ToArray(),
                new[] { "Toon", "NormalDepth" }, true);

            Effect(source, output, "Resources/PostprocessEffect",
                new[]
                {
                    FloatParameter("EdgeWidth", 1),
                    FloatParameter("EdgeIntensity", 1),
                    FloatParameter("ScreenResolution", 2),
                    new Parameter("SceneTexture", Object, Texture2D, 0, 0),
                    new Parameter("NormalDepthTexture", Object, Texture2D, 0, 0),
                },
                new[] { "EdgeDetect" }, false);

            Effect(source, output, "Resources/Skyboxes/Skybox",
                transforms.Concat(new[]
                {
                    new Parameter("SkyBoxTexture", Object, TextureCube, 0, 0),
                    FloatParameter("CameraPosition", 3),
                }).ToArray(),
                new[] { "Skybox" }, true);
        }

        /// <summary>
        /// Packs one effect. Each technique has one pass whose shaders are the files
        /// TECHNIQUE.frag and, where it has a vertex shader, TECHNIQUE.vert in the folder named
        /// after the effect. Every parameter that is not a texture has a constant buffer of its
        /// own, named after it.
        /// </summary>
        static void Effect(string source, string output, string asset, Parameter[] parameters, string[] techniques, bool withVertexShaders)
        {
            List<string> shaderFiles = new List<string>();
            // Shaders come from GLSL files named after each technique, unlike MonoGame's effect
            // compiler, which compiles the shaders named by the passes in an effect source.
            foreach (string technique in techniques)
            {
                if (withVertexShaders)
                    shaderFiles.Add(technique + ".vert");
                shaderFiles.Add(technique + ".frag");
            }

            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            w.Write(StableHash(asset));

            List<Parameter> buffers = parameters.Where(p => !p.IsTexture).ToList();
            w.Write(buffers.Count);
            foreach (Parameter buffer in buffers)
            {
                w.Write(buffer.Name);
                w.Write((short)(buffer.Rows * 16));
                w.Write(1);
                w.Write(Array.IndexOf(parameters, buffer));
                w.Write((ushort)0);
            }

            w.Write(shaderFiles.Count);
            foreach (string file in shaderFiles)
            {
                string glsl = File.ReadAllText(Path.Combine(source, asset, file));
                WriteShader(w, glsl, file.EndsWith(".vert"), parameters, buffers);
            }

            w.Write(parameters.Length);
            foreach (Parameter parameter in parameters)
            {
                w.Write(parameter.Class);
                w.Write(parameter.Type);
                w.Write(parameter.Name);
                // Each parameter gets an empty semantic, no annotations, no array elements or
                // struct members, and zeros as its starting values, unlike MonoGame's effect
                // compiler, which takes these from the effect source.
                w.Write("");
                w.Write(0);
                w.Write(parameter.Rows);
                w.Write(parameter.Columns);
                w.Write(0);
                w.Write(0);
                if (!parameter.IsTexture)
                {
                    for (int i = 0; i < parameter.Rows * parameter.Columns; i++)
                        w.Write(0f);
                }
            }

            w.Write(techniques.Length);
            foreach (string technique in techniques)
            {
                w.Write(technique);
                w.Write(0);
                w.Write(1);
                w.Write("P0");
                w.Write(0);
                w.Write(withVertexShaders ? shaderFiles.IndexOf(technique + ".vert") : -1);
                w.Write(shaderFiles.IndexOf(technique + ".frag"));
                // Each pass sets no blend, depth-stencil or rasterizer state, where MonoGame's
                // compiler writes any render state the pass declares.
                w.Write(false);
                w.Write(false);
                w.Write(false);
            }
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Flush();

            byte[] code = stream.ToArray();
            Xnb.Write(Path.Combine(output, asset + ".xnb"), new[] { Xnb.Reader("EffectReader") }, x =>
            {
                x.Write7BitEncodedInt(1);
                x.Write(code.Length);
                x.Write(code);
            });
        }

        /// <summary>
        /// A shader: its GLSL text, its samplers in the order they are declared (slot 0 first),
        /// the constant buffers it declares, and its attributes mapped to vertex element usages.
        /// </summary>
        static void WriteShader(BinaryWriter w, string glsl, bool isVertex, Parameter[] parameters, List<Parameter> buffers)
        {
            w.Write(isVertex);
            byte[] text = Encoding.ASCII.GetBytes(glsl);
            w.Write(text.Length);
            w.Write(text);

            MatchCollection samplers = Regex.Matches(glsl, @"uniform\s+sampler(2D|Cube)\s+(\w+)\s*;");
            w.Write((byte)samplers.Count);
            for (int i = 0; i < samplers.Count; i++)
            {
                w.Write((byte)(samplers[i].Groups[1].Value == "Cube" ? 1 : 0));
                w.Write((byte)i);
                w.Write((byte)i);
                w.Write(false);
                w.Write(samplers[i].Groups[2].Value);
                w.Write((byte)Array.FindIndex(parameters, p => p.Name == samplers[i].Groups[2].Value));
            }

            List<int> used = new List<int>();
            foreach (Match uniform in Regex.Matches(glsl, @"uniform\s+vec4\s+(\w+)"))
            {
                int index = buffers.FindIndex(b => b.Name == uniform.Groups[1].Value);
                if (index >= 0)
                    used.Add(index);
            }
            w.Write((byte)used.Count);
            foreach (int index in used)
                w.Write((byte)index);

            // VertexElementUsage: Position 0, TextureCoordinate 2, Normal 3.
            Dictionary<string, byte> usages = new Dictionary<string, byte> { { "position", 0 }, { "texCoord", 2 }, { "normal", 3 } };
            MatchCollection attributes = Regex.Matches(glsl, @"attribute\s+vec\d\s+(\w+)\s*;");
            w.Write((byte)attributes.Count);
            foreach (Match attribute in attributes)
            {
                w.Write(attribute.Groups[1].Value);
                w.Write(usages[attribute.Groups[1].Value]);
                w.Write((byte)0);
                w.Write((short)0);
            }
        }

        /// <summary>
        /// MonoGame caches effects by their key, so each effect needs one of its own.
        /// </summary>
        static int StableHash(string text)
        {
            int hash = 17;
            foreach (char c in text)
                hash = hash * 31 + c;
            return hash;
        }
    }
}

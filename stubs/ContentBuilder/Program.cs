// Stand-in for MonoGame's content builder (MGCB), which cannot run here: it writes the game's
// placeholder content as MonoGame .xnb files. Textures are small solid colours, sounds a moment
// of silence, models boxes sized for the map, fonts drawn from DejaVu Sans, and the effects are
// packed from the game's GLSL sources.
// Usage: ContentBuilder SOURCE_DIR OUTPUT_DIR
using System;
using System.IO;

namespace ContentBuilder
{
    static class Program
    {
        static string source;
        static string output;

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentBuilder SOURCE_DIR OUTPUT_DIR");
                return 2;
            }
            source = args[0];
            output = args[1];

            Texture("Resources/Splash/BrilefenLogo", 256, 128, 200, 200, 200);
            Texture("Resources/MainMenu/BattleCubes", 512, 128, 60, 90, 160);
            Texture("Resources/MainMenu/BCMainMenuBG", 64, 64, 16, 24, 48);
            Texture("Resources/Textures/seamless_162", 64, 64, 110, 140, 90);
            Texture("Resources/Models/Weapons/muzzle", 16, 16, 255, 220, 120);
            Texture("Resources/Particles/fire", 16, 16, 255, 140, 40);
            SkyCube("Resources/Skyboxes/DayMountain", 16, 135, 190, 235);

            Song("Resources/MainMenu/Music/BCTitle_NewFinal");
            foreach (string sound in new[] { "jump", "jump_land", "run", "walk", "battleIntro", "gameover",
                "announcement_321", "announcement_deathmatch", "announcement_fight", "announcement_gameover",
                "empty", "fire", "reload", "playerHit", "misc_menu", "misc_menu_3", "Mistake the Getaway",
                "introSound", "handgun_fire", "handgun_reload", "getHealth", "healing", "weaponPickup", "waveComplete" })
                Silence("Resources/Sounds/" + sound);

            Fonts.Build("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(output, "Resources/MainMenu/MenuFont.xnb"), 32);
            Fonts.Build("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(output, "Resources/MainMenu/MenuFont1.xnb"), 20);

            Models.Build(output);
            Effects.Build(source, output);
            return 0;
        }

        static string Target(string asset)
        {
            return Path.Combine(output, asset + ".xnb");
        }

        /// <summary>
        /// RGBA bytes of a solid colour.
        /// </summary>
        static byte[] Solid(int count, byte r, byte g, byte b)
        {
            byte[] pixels = new byte[count * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = r;
                pixels[i + 1] = g;
                pixels[i + 2] = b;
                pixels[i + 3] = 255;
            }
            return pixels;
        }

        /// <summary>
        /// Texture2DReader: format (0, Color), width, height, one level and its bytes.
        /// </summary>
        public static void WriteTexture(BinaryWriter w, int width, int height, byte[] pixels)
        {
            w.Write(0);
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(pixels.Length);
            w.Write(pixels);
        }

        static void Texture(string asset, int width, int height, byte r, byte g, byte b)
        {
            Xnb.Write(Target(asset), new[] { Xnb.Reader("Texture2DReader") }, w =>
            {
                w.Write7BitEncodedInt(1);
                WriteTexture(w, width, height, Solid(width * height, r, g, b));
            });
        }

        /// <summary>
        /// TextureCubeReader: format, size, one level, then the six faces.
        /// </summary>
        static void SkyCube(string asset, int size, byte r, byte g, byte b)
        {
            byte[] face = Solid(size * size, r, g, b);
            Xnb.Write(Target(asset), new[] { Xnb.Reader("TextureCubeReader") }, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write(0);
                w.Write(size);
                w.Write(1);
                for (int i = 0; i < 6; i++)
                {
                    w.Write(face.Length);
                    w.Write(face);
                }
            });
        }

        /// <summary>
        /// SoundEffectReader: a PCM wave format header, then a tenth of a second of 16 bit mono
        /// silence.
        /// </summary>
        static void Silence(string asset)
        {
            const int rate = 22050;
            byte[] data = new byte[rate / 10 * 2];
            Xnb.Write(Target(asset), new[] { Xnb.Reader("SoundEffectReader") }, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write(18);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write((short)0);
                w.Write(data.Length);
                w.Write(data);
                w.Write(0);
                w.Write(data.Length / 2);
                w.Write(100);
            });
        }

        /// <summary>
        /// SongReader: the Ogg Vorbis file beside the .xnb, then its duration as an Int32 object.
        /// The silent .ogg is committed with the content sources; it is copied only when the output
        /// lacks it or differs, so a running game that holds it open does not fail the build.
        /// </summary>
        static void Song(string asset)
        {
            string ogg = asset + ".ogg";
            string from = Path.Combine(source, ogg), to = Path.Combine(output, ogg);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (!File.Exists(to) || !File.ReadAllBytes(to).AsSpan().SequenceEqual(File.ReadAllBytes(from)))
                File.Copy(from, to, true);
            Xnb.Write(Target(asset), new[] { Xnb.Reader("SongReader"), Xnb.Reader("Int32Reader") }, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write(Path.GetFileName(ogg));
                w.Write7BitEncodedInt(2);
                w.Write(1000);
            });
        }
    }
}

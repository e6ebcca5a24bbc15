/*
 * These tests draw real frames and read the back buffer, then classify pixels by colour: sky,
 * light grey shading and near-black grey outline. Each pixel's row and column are found from its
 * index with the Width constant, so the checks rely on a back buffer 1920 pixels wide.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BattleCubes.Tests
{
    /// <summary>
    /// What the cartoon, outline and sky effects put on the screen.
    /// </summary>
    public class RenderTests
    {
        const int Width = 1920;

        static bool IsGrey(Color c)
        {
            return c.R == c.G && c.G == c.B;
        }

        /// <summary>
        /// The sky cube's colour, as the content builder makes it.
        /// </summary>
        static bool IsSky(Color c)
        {
            return c.R == 135 && c.G == 190 && c.B == 235;
        }

        /// <summary>
        /// OrderByDescending is stable, so when two values are equally common the one seen first
        /// wins.
        /// </summary>
        static byte MostCommon(List<byte> values)
        {
            return values.GroupBy(v => v).OrderByDescending(g => g.Count()).First().Key;
        }

        [Fact]
        public void TheCharacterPageShowsTheCubeShadedInBandsAndOutlinedWithThePresetEdge()
        {
            GameHost.Run(game =>
            {
                GameHost.MainMenu(game);
                GameHost.Choose(game, 3);
                Assert.Equal("Stats", Game1.mainMenu.topMenu);
                game.Frame();
                Color[] screen = game.Screenshot();

                Assert.Equal(Game1.Settings.EdgeWidth, Game1.postprocessEffect.Parameters["EdgeWidth"].GetValueSingle());
                Assert.Equal(Game1.Settings.EdgeIntensity, Game1.postprocessEffect.Parameters["EdgeIntensity"].GetValueSingle());

                // Across the cube's middle: lit faces parted by a dark outline, in two bands.
                List<List<byte>> faces = new List<List<byte>>();
                bool onFace = false;
                // This samples 200 pixels of row 580, from column 1150 to 1349. Each run of pixels
                // brighter than 60 starts a new face, and darker pixels between runs are the
                // outline.
                foreach (Color c in screen.Skip(Width * 580 + 1150).Take(200))
                {
                    Assert.True(IsGrey(c));
                    if (c.R > 60 && !onFace)
                        faces.Add(new List<byte>());
                    onFace = c.R > 60;
                    if (onFace)
                        faces[faces.Count - 1].Add(c.R);
                }
                Assert.Equal(2, faces.Count);
                // Two faces whose most common brightness differs show that the shading falls into
                // distinct bands rather than one flat level.
                Assert.NotEqual(MostCommon(faces[0]), MostCommon(faces[1]));
            });
        }

        /// <summary>
        /// Sky, shaded geometry and outlines in the part of the screen from x0 to x1.
        /// </summary>
        static void AssertRoundDrawn(Color[] screen, int x0, int x1)
        {
            int sky = 0, shaded = 0, outline = 0;
            for (int i = 0; i < screen.Length; i++)
            {
                // i % Width is the pixel's column; pixels outside the strip from x0 to x1 are
                // skipped.
                if (i % Width < x0 || i % Width >= x1)
                    continue;
                if (IsSky(screen[i]))
                    sky++;
                else if (IsGrey(screen[i]) && screen[i].R >= 100)
                    shaded++;
                else if (IsGrey(screen[i]) && screen[i].R < 40)
                    outline++;
            }
            // Rows times strip width gives the strip's area. For example, 1080 rows and a 960-wide
            // half make 1,036,800 pixels, so sky and shading each need more than 51,840.
            int area = screen.Length / Width * (x1 - x0);
            Assert.True(sky > area / 20, "sky " + sky);
            Assert.True(shaded > area / 20, "shaded " + shaded);
            Assert.True(outline > 100, "outline " + outline);
        }

        [Fact]
        public void ARoundShowsTheMapShadedAndOutlinedUnderTheSkyInOneAndInTwoViewports()
        {
            GameHost.Run(game =>
            {
                GameHost.HostSystemLink(game);
                GameHost.StartRound(game);
                // 21 updates of 999 ms advance about 21 seconds of game time, letting a countdown
                // measured in seconds pass in a few steps.
                game.Step(999, 21);
                game.Frame();
                AssertRoundDrawn(game.Screenshot(), 0, Width);

                // HostSystemLink resets to the title first, disposing the previous session before
                // a new one is hosted.
                GameHost.HostSystemLink(game);
                GameHost.AddPlayerTwo(game);
                GameHost.StartRound(game);
                Assert.Equal(2, Game1.gamePlay.localPlayers.Count);
                game.Step(999, 21);
                game.Frame();
                Color[] screen = game.Screenshot();
                // With two local players the screen is split in halves, and each half must show a
                // drawn round.
                AssertRoundDrawn(screen, 0, Width / 2);
                AssertRoundDrawn(screen, Width / 2, Width);
            });
        }
    }
}

/*
 * Drives the real game process through its menus with xdotool clicks and key presses, and judges
 * each state from screenshots by reading single pixels and counting placeholder colours. Each test
 * starts its own RunningGame, most through AtPanel, and disposes it so that a still-running
 * process is killed. Positions are taken relative to the display size, except the quality bands,
 * which sit at fixed y rows.
 */
using Xunit;

namespace CavernsOfMimas.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartOpensTheLargestModeAndSlidesInTheQualityPicture()
        {
            using (var game = new RunningGame())
            {
                // The window must fill the display: its geometry has to match the display size
                // RunningGame read at start.
                string geometry = RunningGame.Run("xdotool", "getwindowgeometry " + game.Window);
                Assert.Contains("Geometry: " + game.Width + "x" + game.Height, geometry);
                // firstLeft records the quality picture's left edge in the first screenshot where
                // it appears, before it settles.
                int firstLeft = -1;
                Assert.True(game.WaitFor(s =>
                {
                    var patches = s.Patches(Colour.Quality);
                    if (firstLeft < 0 && patches.Count > 0)
                    {
                        firstLeft = patches[0].X;
                    }
                    return game.QualityPictureShown(s);
                }));
                // The first sighting must lie left of the final place. The settled edge must lie
                // 128 to 109 pixels left of centre, which is x 832 to 851 on a 1920-wide display.
                Assert.InRange(firstLeft, 0, game.Width / 2 - 129);
                Assert.InRange(game.Last.Patches(Colour.Quality)[0].X, game.Width / 2 - 128, game.Width / 2 - 109);
            }
        }

        [Theory]
        [InlineData(175)]
        [InlineData(242)]
        [InlineData(308)]
        [InlineData(375)]
        public void AQualityBandLoadsItsEffectsAndOutsideTheBandsNothingChanges(int bandY)
        {
            using (var game = new RunningGame())
            {
                Assert.True(game.WaitFor(game.QualityPictureShown));
                // Two clicks fall outside the bands: one above them at y 100, and one at the
                // band's height but 120 pixels right of centre.
                game.Click(game.Width / 2, 100);
                game.Click(game.Width / 2 + 120, bandY);
                // A false result means no screenshot in two seconds lacked the picture, so neither
                // click changed the state.
                Assert.False(game.WaitFor(s => !game.QualityPictureShown(s), 2));
                game.Click(game.Width / 2, bandY);
                Assert.True(game.WaitFor(game.PanelShown));
                // Without shaders the world behind the panel is tinted dark until play brightens it.
                Assert.Equal(bandY == 175, game.Last.Count(Colour.Ground) == 0);
                game.Key("Return");
                // More than 10000 ground pixels after Return must show for every band.
                Assert.True(game.WaitFor(s => game.Playing(s) && s.Count(Colour.Ground) > 10000));
                Assert.False(game.HasExited);
            }
        }

        [Fact]
        public void PanelShowsTheWorldGemsAndExitAndItsPlaySliceStartsPlay()
        {
            using (var game = RunningGame.AtPanel())
            {
                Screen s = game.Last;
                // Ground must lie down and right of centre. The area above height/2 − 40 must hold
                // exactly four 32×32 gems and one 64×64 exit.
                Assert.Equal(Colour.Ground, s.At(game.Width / 2 + 100, game.Height / 2 + 100));
                Assert.Equal(4 * 32 * 32, s.Count(Colour.Gem, 0, 0, game.Width, game.Height / 2 - 40));
                Assert.Equal(64 * 64, s.Count(Colour.Exit, 0, 0, game.Width, game.Height / 2 - 40));
                // The bottom strip is split by x: quit at 1/10, graphics at 3/10, instructions at
                // 1/2 and play at 9/10 of the width.
                game.Click(game.Width * 9 / 10, game.Height - 10);
                Assert.True(game.WaitFor(game.Playing));
            }
        }

        [Fact]
        public void InstructionsOpenFromThePanelAndAClickReturns()
        {
            using (var game = RunningGame.AtPanel())
            {
                game.Click(game.Width / 2, game.Height - 10);
                // More than 200000 instruction-colour pixels means the page covers most of the
                // screen. A click in the middle must close it.
                Assert.True(game.WaitFor(s => s.Count(Colour.Instructions) > 200000));
                game.Click(game.Width / 2, game.Height / 2);
                Assert.True(game.WaitFor(s => s.Count(Colour.Instructions) == 0 && game.PanelShown(s)));
            }
        }

        [Fact]
        public void QuitPromptRightHalfReturnsLeftHalfEndsTheProgram()
        {
            using (var game = RunningGame.AtPanel())
            {
                game.Click(game.Width / 10, game.Height - 10);
                // The sign counts as shown only when all of its 400×200 pixels are visible.
                Assert.True(game.WaitFor(s => s.Count(Colour.QuitSign) == 400 * 200));
                game.Click(game.Width / 2 + 100, game.Height / 2);
                Assert.True(game.WaitFor(s => s.Count(Colour.QuitSign) == 0 && game.PanelShown(s)));
                Assert.False(game.HasExited);
                game.Click(game.Width / 10, game.Height - 10);
                Assert.True(game.WaitFor(s => s.Count(Colour.QuitSign) == 400 * 200));
                game.Click(game.Width / 2 - 100, game.Height / 2);
                // Exit is checked on the process itself, not on a screenshot, for up to 20
                // seconds.
                Assert.True(RunningGame.Poll(() => game.HasExited, 20));
            }
        }

        [Fact]
        public void GraphicsSliceGoesBackToTheQualityPicture()
        {
            using (var game = RunningGame.AtPanel())
            {
                game.Click(game.Width * 3 / 10, game.Height - 10);
                // When reached from the panel, the quality picture must show with no logo pixels.
                Assert.True(game.WaitFor(s => game.QualityPictureShown(s) && s.Count(Colour.Logo) == 0));
                game.Click(game.Width / 2, 242);
                Assert.True(game.WaitFor(game.PanelShown));
                // Going back and choosing a lit quality again releases what the choice before made.
                long before = 0;
                for (int i = 0; i < 8; i++)
                {
                    // The baseline is taken at the start of the third round, after two warm-up
                    // rounds, so six rounds count towards the growth limit.
                    before = i == 2 ? game.Memory : before;
                    game.Click(game.Width * 3 / 10, game.Height - 10);
                    Assert.True(game.WaitFor(s => game.QualityPictureShown(s) && s.Count(Colour.Logo) == 0));
                    game.Click(game.Width / 2, 308);
                    Assert.True(game.WaitFor(game.PanelShown));
                }
                // The lower bound of long.MinValue lets memory shrink freely. Only growth is
                // limited, to 25 << 20 = 26214400 bytes.
                Assert.InRange(game.Memory - before, long.MinValue, 25 << 20);
            }
        }
    }
}

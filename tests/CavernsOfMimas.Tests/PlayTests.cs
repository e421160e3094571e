using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace CavernsOfMimas.Tests
{
    public class PlayTests
    {
        // x of the first ground pixel in a row: the world's left edge, at the middle of the screen when the ship is at x 0.
        static int GroundLeftEdge(Screen s, int y)
        {
            for (int x = 50; x < s.Width - 40; x++)
            {
                if (s.At(x, y) == Colour.Ground)
                {
                    return x;
                }
            }
            return -1;
        }

        // Centre of the gem marker on the compass at the bottom middle.
        static (double X, double Y) CompassGem(Screen s)
        {
            double x = 0, y = 0, n = 0;
            for (int py = s.Height - 120; py < s.Height; py++)
            {
                for (int px = s.Width / 2 - 80; px < s.Width / 2 + 80; px++)
                {
                    if (s.At(px, py) == Colour.Gem)
                    {
                        x += px; y += py; n++;
                    }
                }
            }
            return (x / n, y / n);
        }

        [Fact]
        public void G7_ShipFliesWhereItIsSteeredWallsStopItPushTilesCarryIt()
        {
            using (var game = RunningGame.Playing())
            {
                int cx = game.Width / 2, cy = game.Height / 2;
                Screen start = game.Last;
                Assert.Equal(Colour.Life, start.At(game.Width - 10, 2));
                Assert.Equal(cx, GroundLeftEdge(start, cy + 100));
                Assert.True(CompassGem(start).X > cx);

                // A right click sends the ship to the pointed place: 448 right and 300 down.
                game.Click(cx + 448, cy + 300, 3);
                Assert.True(game.WaitFor(s => Math.Abs(GroundLeftEdge(s, cy) - (cx - 448)) <= 10));
                // Onto the conveyor of push tiles two clicks further down; it carries the ship to its right end.
                game.Click(cx, cy + 300, 3);
                Thread.Sleep(1500);
                game.Click(cx, cy + 232, 3);
                Assert.True(game.WaitFor(s => s.Patches(Colour.Push).Any(p => p.Y < cy && p.Y + p.H > cy && Math.Abs(p.X + p.W - cx) <= 40)));

                // Holding the button below the ship flies it down until the wall row stops it just under it.
                game.Press(cx, game.Height - 100);
                Func<Screen, int> wallTop = s => Enumerable.Range(cy, cy - 10).FirstOrDefault(y => s.At(cx + 40, y) == Colour.Obstacle);
                Assert.True(game.WaitFor(s => wallTop(s) > 0 && wallTop(s) <= cy + 24));
                Thread.Sleep(1000);
                Assert.InRange(wallTop(game.Shot()), cy + 8, cy + 24);
                game.Release();

                // The compass now points up and left, at the row of gems.
                var marker = CompassGem(game.Shot());
                Assert.True(marker.X < cx && marker.Y < game.Height - 50);
            }
        }
    }
}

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
        public void ShipFliesWhereItIsSteeredWallsStopItPushTilesCarryIt()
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

        static bool SlotHolds(Screen s, int slot, int colour)
        {
            return s.At(4, slot * 45 + 40) == colour || s.At(20, slot * 45 + 20) == colour;
        }

        static bool SkullShown(RunningGame game, Screen s)
        {
            return s.At(game.Width / 2, game.Height / 2) == Colour.Skull;
        }

        // Gems in the inventory column; each fills its 45-pixel box.
        static int GemsHeld(Screen s)
        {
            return (s.Count(Colour.Gem, 0, 0, 45, s.Height) + 1000) / 2025;
        }

        // Right-clicks the middle of the nearest patch of a colour and size seen in the world: the ship flies there.
        static void FlyTo(RunningGame game, int colour, int size)
        {
            int cx = game.Width / 2, cy = game.Height / 2;
            Func<Screen, (int X, int Y, int W, int H)[]> seen = s => s.Patches(colour).Where(p => p.W == size && p.H == size && p.X > 50)
                .OrderBy(p => Math.Abs(p.X + size / 2 - cx) + Math.Abs(p.Y + size / 2 - cy)).ToArray();
            Assert.True(game.WaitFor(s => seen(s).Length > 0));
            var target = seen(game.Last)[0];
            game.Click(target.X + size / 2, target.Y + size / 2, 3);
        }

        // Picks up gems of the row east of the start, one after the other.
        static void CollectGems(RunningGame game, int count)
        {
            for (int gem = 1; gem <= count; gem++)
            {
                FlyTo(game, Colour.Gem, 32);
                Assert.True(game.WaitFor(s => GemsHeld(s) == gem));
            }
        }

        static int VisibleRowGems(RunningGame game)
        {
            return Enumerable.Range(0, 4).Count(i => game.Width / 2 + 320 + 128 * i + 16 < game.Width - 40) * 32 * 32;
        }

        [Fact]
        public void EscapeOpensThePromptRightHalfResumesLeftHalfEndsTheGame()
        {
            using (var game = RunningGame.Playing())
            {
                int cx = game.Width / 2, cy = game.Height / 2;
                game.Key("Escape");
                Assert.True(game.WaitFor(s => s.Count(Colour.QuitSign) == 400 * 200));
                game.Click(cx + 100, cy);
                Assert.True(game.WaitFor(s => s.Count(Colour.QuitSign) == 0));
                game.Click(cx + 200, cy + 100, 3);
                Assert.True(game.WaitFor(s => Math.Abs(GroundLeftEdge(s, cy + 200) - (cx - 200)) <= 10));
                game.Key("Escape");
                Assert.True(game.WaitFor(s => s.Count(Colour.QuitSign) == 400 * 200));
                game.Click(cx - 100, cy);
                Assert.True(game.WaitFor(s => SkullShown(game, s)));
            }
        }

        [Fact]
        public void GameOverShowsTheSkullThenTheSameLevelAgain()
        {
            using (var game = RunningGame.Playing())
            {
                int cx = game.Width / 2, cy = game.Height / 2;
                CollectGems(game, 1);
                game.Key("Escape");
                Assert.True(game.WaitFor(s => s.Count(Colour.QuitSign) == 400 * 200));
                game.Click(cx - 100, cy);
                int largest = 0;
                bool shrank = false;
                Assert.True(game.WaitFor(s =>
                {
                    int size = s.Patches(Colour.Skull).Where(p => p.X < cx && p.X + p.W > cx && p.Y < cy && p.Y + p.H > cy).Select(p => p.W).DefaultIfEmpty(0).First();
                    shrank |= size > 0 && size < largest;
                    largest = Math.Max(largest, size);
                    return game.PanelShown(s);
                }, 30));
                Assert.True(largest > 100);
                Assert.True(shrank);
                Screen panel = game.Last;
                Assert.Equal(cx, GroundLeftEdge(panel, cy + 100));
                Assert.Equal(0, GemsHeld(panel));
                Assert.Equal(VisibleRowGems(game), panel.Count(Colour.Gem, 50, cy + 20, game.Width - 40, cy + 110));
            }
        }

        [Fact]
        public void FourGemsOpenTheExitAndWhatItLeavesCompletesTheLevel()
        {
            using (var game = RunningGame.Playing())
            {
                int cx = game.Width / 2, cy = game.Height / 2;
                CollectGems(game, 4);
                FlyTo(game, Colour.Exit, 64);
                bool keysUsed = false;
                Assert.True(game.WaitFor(s =>
                {
                    keysUsed |= GemsHeld(s) == 0 && s.Count(Colour.Exit) == 0;
                    return keysUsed && game.PanelShown(s);
                }, 30));
                Screen panel = game.Last;
                Assert.Equal(cx, GroundLeftEdge(panel, cy + 100));
                Assert.Equal(VisibleRowGems(game), panel.Count(Colour.Gem, 50, cy + 20, game.Width - 40, cy + 110));
                game.Key("Return");
                Assert.True(game.WaitFor(game.Playing));
            }
        }

        const int BonusColour = 0x40A0FF;

        static bool AtShip(RunningGame game, (int X, int Y, int W, int H) p)
        {
            return p.X <= game.Width / 2 + 24 && p.X + p.W >= game.Width / 2 - 24 && p.Y <= game.Height / 2 + 24 && p.Y + p.H >= game.Height / 2 - 24;
        }

        // Living enemies: red squares at least as large as the smallest enemy, apart from the ship.
        static (int X, int Y, int W, int H)[] Enemies(RunningGame game, Screen s)
        {
            return s.Patches(Colour.Ship).Where(p => p.W >= 30 && Math.Abs(p.W - p.H) <= 2 && !AtShip(game, p)).ToArray();
        }

        // A dying enemy: a red square smaller than any living one, apart from the ship and the screen's edges.
        static bool Shrinking(RunningGame game, Screen s)
        {
            return s.Patches(Colour.Ship).Any(p => p.W >= 4 && p.W < 32 && Math.Abs(p.W - p.H) <= 2 && !AtShip(game, p)
                && p.X > 50 && p.X + p.W < game.Width - 40 && p.Y > 0 && p.Y + p.H < game.Height);
        }

        static int BonusSlot(Screen s)
        {
            return Enumerable.Range(0, 16).FirstOrDefault(slot => SlotHolds(s, slot, Colour.Picture), -1);
        }

        // Flies through the nearest small enemy until one dies, so that it shrinks apart from the ship, then picks up
        // the bonus it drops; returns the bonus's slot.
        static int BonusFromAnEnemy(RunningGame game, Action<Screen> watch)
        {
            int cx = game.Width / 2, cy = game.Height / 2;
            Func<Screen, (int X, int Y, int W, int H)[]> bonuses = s => s.Patches(BonusColour).Where(p => p.X > 50 && p.W >= 12 && p.H >= 12)
                .OrderBy(p => Math.Abs(p.X - cx) + Math.Abs(p.Y - cy)).ToArray();
            game.Press(cx + 300, cy + 130);
            Assert.True(game.WaitFor(s =>
            {
                watch(s);
                // Small enemies have no guns and die in two updates of contact; large ones would wear the ship down.
                var enemies = Enemies(game, s).Where(p => p.W <= 52).OrderBy(p => Math.Abs(p.X + p.W / 2 - cx) + Math.Abs(p.Y + p.H / 2 - cy)).ToArray();
                if (enemies.Length > 0)
                {
                    int ex = enemies[0].X + enemies[0].W / 2, ey = enemies[0].Y + enemies[0].H / 2;
                    game.MoveTo(Math.Clamp(cx + (ex - cx) * 3 / 2, 60, game.Width - 60), Math.Clamp(cy + (ey - cy) * 3 / 2, 20, game.Height - 20));
                }
                return bonuses(s).Length > 0 || BonusSlot(s) >= 0;
            }, 60));
            game.Release();
            RunningGame.Poll(() => { watch(game.Last = game.Shot()); return false; }, 1);
            // A picked-up picture flies to its slot for a moment before it stands there.
            Assert.True(game.WaitFor(s => bonuses(s).Length > 0 || BonusSlot(s) >= 0, 5));
            if (BonusSlot(game.Last) < 0)
            {
                var bonus = bonuses(game.Last)[0];
                game.Click(bonus.X + bonus.W / 2, bonus.Y + bonus.H / 2, 3);
                Assert.True(game.WaitFor(s => { watch(s); return BonusSlot(s) >= 0; }));
            }
            return BonusSlot(game.Last);
        }

        // Flies towards the nearest enemy large enough to carry a gun until it shoots; returns whether it did.
        static bool ShotAtByAnEnemy(RunningGame game)
        {
            int cx = game.Width / 2, cy = game.Height / 2;
            bool shot = game.WaitFor(s =>
            {
                var gunners = Enemies(game, s).Where(p => p.W >= 60).OrderBy(p => Math.Abs(p.X + p.W / 2 - cx) + Math.Abs(p.Y + p.H / 2 - cy)).ToArray();
                if (gunners.Length > 0 && Math.Abs(gunners[0].X - cx) + Math.Abs(gunners[0].Y - cy) > 400)
                {
                    game.Click(gunners[0].X + gunners[0].W / 2, gunners[0].Y + gunners[0].H / 2, 3);
                }
                return s.Count(Colour.EnemyShot, 50, 0, game.Width - 40, game.Height) > 0;
            }, 20);
            AimIntoTheOpen(game);
            return shot;
        }

        // A right click 200 pixels away in a direction with open ground ahead, so that the ship's shots fly in view.
        static void AimIntoTheOpen(RunningGame game)
        {
            int cx = game.Width / 2, cy = game.Height / 2;
            Screen s = game.Shot();
            var open = new[] { (1, 0), (0, 1), (-1, 0), (0, -1), (1, 1), (-1, 1), (1, -1), (-1, -1) }
                .First(d => Enumerable.Range(4, 27).All(k => s.At(cx + d.Item1 * k * 10, cy + d.Item2 * k * 10) != Colour.Obstacle));
            game.Click(cx + open.Item1 * 200, cy + open.Item2 * 200, 3);
            Thread.Sleep(1500);
        }

        static bool ShipShooting(RunningGame game, Screen s)
        {
            return s.Count(Colour.Picture, 50, 0, game.Width - 40, game.Height - 120) > 0;
        }

        // Enemies wander at random, so a run can lose the ship among them; a broken job fails every attempt.
        static void InUpToThreeGames(Action<RunningGame> play)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var game = RunningGame.Playing())
                    {
                        play(game);
                    }
                    return;
                }
                catch (Xunit.Sdk.XunitException) when (attempt < 3)
                {
                }
            }
        }

        [Fact]
        public void EnemiesWanderShootBackAndShrinkWhenTheyDieAndAWeaponMakesTheShipShoot()
        {
            InUpToThreeGames(game =>
            {
                bool shotAt = false, shrank = false;
                Action<Screen> watch = s =>
                {
                    shotAt |= s.Count(Colour.EnemyShot, 50, 0, game.Width - 40, game.Height) > 0;
                    shrank |= Shrinking(game, s);
                };
                int slot = BonusFromAnEnemy(game, watch);
                Assert.True(shrank);

                // With the ship still, an enemy (each has a size of its own) is seen in another place.
                (int X, int Y, int W, int H)[] previous = null;
                Assert.True(RunningGame.Poll(() =>
                {
                    var now = Enemies(game, game.Shot());
                    bool moved = previous != null && previous.Any(b => now.Any(a => a.W == b.W && a.H == b.H && a != b));
                    previous = now;
                    return moved;
                }, 10));
                AimIntoTheOpen(game);
                // Before the weapon is used the ship does not shoot (a picked-up picture may still be flying to its slot).
                Assert.True(game.WaitFor(s => !ShipShooting(game, s), 5));
                game.Key("1234567890qwerty".Substring(slot, 1));
                Assert.True(game.WaitFor(s => { watch(s); return !SlotHolds(s, slot, Colour.Picture) && ShipShooting(game, s); }));
                Assert.True(shotAt || ShotAtByAnEnemy(game));
            });
        }

        [Fact]
        public void APickedUpBonusFillsASlotAndAClickOnTheSlotUsesIt()
        {
            InUpToThreeGames(game =>
            {
                int slot = BonusFromAnEnemy(game, s => { });
                Assert.True(SlotHolds(game.Last, slot, Colour.Picture));
                AimIntoTheOpen(game);
                game.Click(20, slot * 45 + 20);
                Assert.True(game.WaitFor(s => !SlotHolds(s, slot, Colour.Picture)));
            });
        }
    }
}

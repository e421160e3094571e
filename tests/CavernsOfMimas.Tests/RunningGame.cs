/*
 * Starts the built game as a separate dotnet process, finds its window and moves it with xdotool,
 * and photographs the whole X display as raw RGB with ImageMagick's import. Screen reads those
 * shots by single pixels, by colour counts over rectangles and by connected patches, while
 * RunningGame sends clicks, presses and keys through xdotool. WaitFor joins the two by taking a
 * screenshot every 50 ms until a condition holds or time runs out, keeping the latest one in Last.
 * Parallel test runs are switched off for the assembly, so tests never share the display, mouse
 * and keyboard at the same time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CavernsOfMimas.Tests
{
    // The placeholder colours of shared/art.md, as 0xRRGGBB.
    public static class Colour
    {
        /// <summary>
        /// Each value packs red, green and blue into 24 bits in the same form that Screen.At
        /// returns, so pixels can be compared with ==.
        /// </summary>
        public const int Quality = 0x707070, Logo = 0xC0C0FF, Gem = 0xFF40FF, Exit = 0x00C0C0, Button = 0xA0A0A0,
            Ground = 0x805030, Obstacle = 0x303030, Push = 0x2060C0, Ship = 0xD03030, EnemyShot = 0xFFFF40,
            Picture = 0x40FF40, Instructions = 0x4040A0, QuitSign = 0xA04040, Skull = 0xC0C0C0, Life = 0xFF0000;
    }

    // One screenshot of the X display, as RGB bytes.
    public class Screen
    {
        /// <summary>
        /// Pixels are stored row by row, three bytes each, with no padding; At expects Width ×
        /// Height × 3 bytes.
        /// </summary>
        readonly byte[] m_rgb;
        public readonly int Width, Height;

        public Screen(byte[] rgb, int width, int height)
        {
            m_rgb = rgb;
            Width = width;
            Height = height;
        }

        public int At(int x, int y)
        {
            // For example, on a 1920-wide screen, pixel (10, 2) starts at byte (2·1920 + 10)·3 =
            // 11550.
            int i = (y * Width + x) * 3;
            return (m_rgb[i] << 16) | (m_rgb[i + 1] << 8) | m_rgb[i + 2];
        }

        /// <summary>
        /// right and bottom are exclusive, and a negative value means the full width or height. So
        /// Count(c) scans the whole screen, and Count(c, 0, Height - 50) scans only the bottom 50
        /// rows.
        /// </summary>
        public int Count(int colour, int left = 0, int top = 0, int right = -1, int bottom = -1)
        {
            int count = 0;
            for (int y = top; y < (bottom < 0 ? Height : bottom); y++)
            {
                for (int x = left; x < (right < 0 ? Width : right); x++)
                {
                    count += At(x, y) == colour ? 1 : 0;
                }
            }
            return count;
        }

        /// <summary>
        /// Screen never changes its pixels, so each colour's patches are computed once per
        /// screenshot and then cached.
        /// </summary>
        readonly Dictionary<int, List<(int X, int Y, int W, int H)>> m_patches = new Dictionary<int, List<(int X, int Y, int W, int H)>>();

        // Bounding boxes (x, y, width, height) of the separate patches of one colour.
        public List<(int X, int Y, int W, int H)> Patches(int colour)
        {
            if (m_patches.TryGetValue(colour, out var known))
            {
                return known;
            }
            // Uses a flood fill with an explicit stack over 4-connected neighbours. seen marks
            // each pixel once, so the whole scan grows linearly with the pixel count.
            var seen = new bool[Width * Height];
            var patches = new List<(int, int, int, int)>();
            for (int start = 0; start < Width * Height; start++)
            {
                if (seen[start] || At(start % Width, start / Width) != colour)
                {
                    continue;
                }
                int minX = Width, minY = Height, maxX = 0, maxY = 0;
                var stack = new Stack<int>();
                stack.Push(start);
                seen[start] = true;
                while (stack.Count > 0)
                {
                    int p = stack.Pop(), x = p % Width, y = p / Width;
                    minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                    foreach (int n in new[] { p - 1, p + 1, p - Width, p + Width })
                    {
                        // The column check rejects p − 1 and p + 1 when they wrap into another
                        // row: for p at x 0, p − 1 is x Width − 1 of the row above, which is more
                        // than one column away.
                        if (n >= 0 && n < Width * Height && !seen[n] && Math.Abs(n % Width - x) <= 1 && At(n % Width, n / Width) == colour)
                        {
                            seen[n] = true;
                            stack.Push(n);
                        }
                    }
                }
                // Only the bounding box is kept, so an L-shaped patch reports its enclosing
                // rectangle. Patches are listed in the order of their first pixel, top row first,
                // then left to right.
                patches.Add((minX, minY, maxX - minX + 1, maxY - minY + 1));
            }
            m_patches[colour] = patches;
            return patches;
        }
    }

    // The game started as the README starts it, in a window moved to the origin of the X display.
    public sealed class RunningGame : IDisposable
    {
        /// <summary>
        /// Reads the assembly metadata entry with key GameDir; if it is absent, First throws during
        /// type initialisation.
        /// </summary>
        static readonly string GameDir = typeof(RunningGame).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "GameDir").Value;
        readonly Process m_process;
        public readonly string Window;
        public readonly int Width, Height;

        public RunningGame()
        {
            m_process = Process.Start(new ProcessStartInfo("dotnet", "CavernsOfMimas.dll") { WorkingDirectory = GameDir, UseShellExecute = false });
            string window = "";
            // Waits up to 30 seconds for a visible window owned by the process. The search may
            // print several ids, one per line, and the last one is used.
            Poll(() => (window = Run("xdotool", "search --onlyvisible --pid " + m_process.Id).Trim()) != "", 30);
            Window = window.Split('\n').Last();
            // Moving the window to 0,0 makes window coordinates and root-screen coordinates the
            // same for clicks and screenshots.
            Run("xdotool", "windowmove " + Window + " 0 0");
            Run("xdotool", "windowfocus " + Window);
            // xdotool prints the width and height separated by a space, for example "1920 1080".
            string[] size = Run("xdotool", "getdisplaygeometry").Trim().Split(' ');
            Width = int.Parse(size[0]);
            Height = int.Parse(size[1]);
        }

        /// <summary>
        /// WaitForExit(0) returns at once, and is true only if the process has already ended.
        /// </summary>
        public bool HasExited => m_process.WaitForExit(0);

        // The game's resident memory in bytes.
        public long Memory
        {
            get
            {
                // Refresh drops cached process data, so WorkingSet64 is read again on each access.
                m_process.Refresh();
                return m_process.WorkingSet64;
            }
        }

        public static string Run(string file, string arguments)
        {
            // Latin1 maps each byte to exactly one character, so any tool output decodes without
            // error.
            return System.Text.Encoding.Latin1.GetString(RunBytes(file, arguments));
        }

        static byte[] RunBytes(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            using (Process p = Process.Start(info))
            {
                var output = new System.IO.MemoryStream();
                // Standard output is copied to its end before waiting for the tool to exit.
                p.StandardOutput.BaseStream.CopyTo(output);
                p.WaitForExit();
                return output.ToArray();
            }
        }

        /// <summary>
        /// Checks the condition at once and then every 50 ms. A condition true at the first check
        /// returns without sleeping, while seconds of 0 or less return false without any check.
        /// </summary>
        public static bool Poll(Func<bool> condition, double seconds)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        public Screen Shot()
        {
            // -window root captures the whole display, and rgb:- writes raw 8-bit RGB to standard
            // output, the layout Screen expects at the display size read at start.
            return new Screen(RunBytes("import", "-window root -depth 8 rgb:-"), Width, Height);
        }

        // Waits until a screenshot satisfies the condition; the last screenshot is kept in Last.
        public Screen Last;
        public bool WaitFor(Func<Screen, bool> condition, double seconds = 20)
        {
            // Last is assigned before the condition runs, so afterwards it holds the matching
            // screenshot, or the last one tried if time ran out.
            return Poll(() => condition(Last = Shot()), seconds);
        }

        // A press and a release with a pause between, so that the game sees both in separate updates.
        public void Click(int x, int y, int button = 1)
        {
            Run("xdotool", "mousemove " + x + " " + y + " mousedown " + button);
            Thread.Sleep(150);
            Run("xdotool", "mouseup " + button);
        }

        public void Press(int x, int y)
        {
            // Button 1 stays down until Release, so MoveTo in between drags the pointer; Dispose
            // releases it as well.
            Run("xdotool", "mousemove " + x + " " + y + " mousedown 1");
        }

        public void MoveTo(int x, int y)
        {
            Run("xdotool", "mousemove " + x + " " + y);
        }

        public void Release()
        {
            Run("xdotool", "mouseup 1");
        }

        public void Key(string key)
        {
            Run("xdotool", "keydown " + key);
            // Uses the same 150 ms hold as Click, so key down and key up reach separate updates.
            Thread.Sleep(150);
            Run("xdotool", "keyup " + key);
        }

        // The graphics-quality picture stands in the middle of the screen.
        public bool QualityPictureShown(Screen s)
        {
            // The two test points lie 120 pixels either side of centre at y 200, for example x 840
            // and 1080 on a 1920-wide display.
            return s.At(Width / 2 - 120, 200) == Colour.Quality && s.At(Width / 2 + 120, 200) == Colour.Quality;
        }

        // The pre-level panel stands with its menu strip: logo and the play button.
        public bool PanelShown(Screen s)
        {
            // Requires more than 20000 logo pixels, and the button colour at the play slice, 9/10
            // of the width and 10 pixels above the bottom.
            return s.Count(Colour.Logo) > 20000 && s.At(Width * 9 / 10, Height - 10) == Colour.Button;
        }

        // In play the panel is gone.
        public bool Playing(Screen s)
        {
            // Requires no logo pixels, no button colour in the bottom 50 rows, and at least one
            // ground pixel.
            return s.Count(Colour.Logo) == 0 && s.Count(Colour.Button, 0, Height - 50) == 0 && s.Count(Colour.Ground) > 0;
        }

        // Starts the game and picks a quality band (by its middle y) to reach the pre-level panel.
        public static RunningGame AtPanel(int bandY = 242)
        {
            var game = new RunningGame();
            Assert.True(game.WaitFor(game.QualityPictureShown));
            // The default band at y 242 is the second of the four bands that MenuTests tries.
            game.Click(game.Width / 2, bandY);
            Assert.True(game.WaitFor(game.PanelShown));
            return game;
        }

        public static RunningGame Playing()
        {
            RunningGame game = AtPanel();
            game.Key("Return");
            Assert.True(game.WaitFor(game.Playing));
            return game;
        }

        public void Dispose()
        {
            // Button 1 is released first, so a test that ends mid-press does not leave it held for
            // the next game.
            Run("xdotool", "mouseup 1");
            if (!HasExited)
            {
                // Kill(true) ends the whole process tree, and WaitForExit waits until it is gone
                // before the next test starts another game.
                m_process.Kill(true);
                m_process.WaitForExit();
            }
        }
    }
}

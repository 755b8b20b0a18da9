/*
 * Tests the game's routines one at a time, mostly inside this process against the same window the
 * program draws in, and twice by launching the built Game.exe. The program's state lives in
 * private static fields, which Get and Set read and write by reflection, so a test can set up a
 * frame, call one routine and check the fields afterwards. The mouse and keys come from xdotool,
 * and results on screen are checked by sampling single pixels after a pause for the window to
 * repaint. Sounds are checked in captured console output, because the Sound stub prints each path
 * it is asked to play. Parallel runs are switched off because every test shares the static fields,
 * the one window and the one pointer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Desktop = Microsoft.SmallBasic.Library.Desktop;
using Primitive = Microsoft.SmallBasic.Library.Primitive;
using Program = Microsoft.SmallBasic.Library.Program;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the program's own methods against its real window, on a 1920 by 1080 Xvfb screen; the mouse
/// and the keys come from xdotool, and the window is read back from the screen.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// The menu is laid out from the desktop size, so every button position below is derived from
    /// these two values.
    /// </summary>
    private static readonly double DesktopWidth = Number(Desktop.Width), DesktopHeight = Number(Desktop.Height);
    /// <summary>
    /// Worked on a 1920 wide screen: ButtonLeft = 960 - 1920 / 2.075 ≈ 34.7 and ButtonWidth = 1920
    /// / 2.35 ≈ 817.0, so a button's right end is at about 851.7.
    /// </summary>
    private static readonly double ButtonLeft = DesktopWidth / 2 - DesktopWidth / 2.075, ButtonWidth = DesktopWidth / 2.35;
    /// <summary>
    /// The colour expected where the instructions panel was, once a right click has closed it.
    /// </summary>
    private static readonly int Grey = Color.FromArgb(0x4a, 0x4a, 0x4a).ToArgb();
    /// <summary>
    /// Receives everything written to the console, including the lines the Sound stub prints.
    /// </summary>
    private readonly System.IO.StringWriter output = new System.IO.StringWriter();
    /// <summary>
    /// Set only by StartGame; Dispose kills the process if it is still running.
    /// </summary>
    private Process game;

    public GameTests()
    {
        // xUnit makes a new instance for each test, so each test's output holds only what was
        // printed during that test.
        Console.SetOut(output);
    }

    /// <summary>Ends a menu or a game that a failed test left waiting.</summary>
    public void Dispose()
    {
        Set("quit", 0);
        Set("howplay", 0);
        // game stays null in every test that runs the program inside this process.
        if (game != null && !game.HasExited)
        {
            game.Kill();
        }
    }

    [Fact]
    public void StartShowsTheMenu()
    {
        var window = StartGame();
        var origin = Run("xdotool", "getwindowgeometry --shell " + window).Split('\n');
        var left = int.Parse(origin[1].Substring(2));
        var top = int.Parse(origin[2].Substring(2));
        // The window belongs to another process, so points are offset from its position by hand
        // instead of through OnScreen. For the first button on a 1080 high screen the sample is at
        // left + 836, top + 433: (int)(851.7 - 15) and (int)(308.6 + 135 - 10).
        foreach (var buttonTop in new[] { DesktopHeight / 3.5, DesktopHeight / 2.3, DesktopHeight / 1.7 })
        {
            Assert.Equal(Color.DarkCyan.ToArgb(), ScreenPixel(new Point(left + (int)(ButtonLeft + ButtonWidth - 15), top + (int)(buttonTop + DesktopHeight / 8 - 10))));
        }
    }

    [Fact]
    public void PlayStartsARound()
    {
        var menu = ShowMenu();
        // Clicks the middle of the first button: about (443, 376) on a 1920 by 1080 screen.
        Click(ButtonLeft + ButtonWidth / 2, DesktopHeight / 3.5 + DesktopHeight / 16);
        // The menu routine returns once Play is chosen, so its thread ends.
        Assert.True(menu.Join(5000));
        Assert.Contains(Sound("click.mp3"), output.ToString());
        // Only the menu thread has ended, so the test starts the round itself.
        _SmallBasicProgram.initialise();
        // SetSize posts the new client size to the window's thread and returns at once; the pause
        // lets that change land before it is read.
        Thread.Sleep(300);
        var window = Application.OpenForms[0];
        // The form belongs to its own UI thread, so its properties are read through Invoke.
        Assert.Equal(new Size(600, 600), (Size)window.Invoke((Func<Size>)(() => window.ClientSize)));
        Assert.StartsWith("Margin Madness: ", (string)window.Invoke((Func<string>)(() => window.Text)));
        // This goes through Primitive's + operator, which joins the two as text because "Score: "
        // is not a number.
        Assert.Equal("Score: 0", "Score: " + Get("score"));
        Assert.Equal(Color.Crimson.ToArgb(), Pixel(23, 577));
    }

    [Fact]
    public void InstructionsShowAndARightClickGoesBack()
    {
        var menu = ShowMenu();
        var panelX = ButtonLeft + ButtonWidth - 15;
        // About (836.7, 910.7) on a 1920 by 1080 screen: 15 px in from the buttons' right end and
        // 15 px above DesktopHeight - DesktopHeight / 7.
        var panelY = DesktopHeight - DesktopHeight / 7 - 15;
        Click(ButtonLeft + ButtonWidth / 2, DesktopHeight / 2.3 + DesktopHeight / 16);
        Assert.Equal(Color.DarkCyan.ToArgb(), Pixel(panelX, panelY));
        // Button 3 is the right button to xdotool.
        Click(panelX, panelY, 3);
        Assert.Equal(Grey, Pixel(panelX, panelY));
        // The menu is still waiting after the panel closes, so choosing Play ends it.
        Click(ButtonLeft + ButtonWidth / 2, DesktopHeight / 3.5 + DesktopHeight / 16);
        Assert.True(menu.Join(5000));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        var window = StartGame();
        // Coordinates given with --window are relative to that window. The button is held for 0.2
        // s so that a check of the button state, made each frame, can see it down.
        Run("xdotool", $"mousemove --window {window} {(int)(ButtonLeft + ButtonWidth / 2)} {(int)(DesktopHeight / 1.7 + DesktopHeight / 16)} mousedown 1 sleep 0.2 mouseup 1");
        Assert.True(game.WaitForExit(5000));
        // The output can be read in full only once the process has exited, which WaitForExit has
        // just shown.
        Assert.Contains("/sounds/emptySound.mp3", game.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void ThePlayerFollowsAndFacesTheCursor()
    {
        _SmallBasicProgram.initialise();
        Set("playerx", 300);
        Set("playery", 300);
        MoveMouse(400, 400);
        _SmallBasicProgram.playermovement();
        Assert.Equal("320", Get("playerx").ToString());
        Assert.Equal("320", Get("playery").ToString());
        Assert.Equal(135, Number(Get("endangle")), 6);
        // 52 px from the centre along the turned long side: inside the stretched shape only; 22.6 px
        // across it: inside the plain shape only.
        Assert.Equal(Color.Teal.ToArgb(), Pixel(337, 337));
        Assert.NotEqual(Color.Teal.ToArgb(), Pixel(284, 316));
    }

    [Fact]
    public void TheCursorOnThePlayersRowKeepsTheLastTurn()
    {
        _SmallBasicProgram.initialise();
        Set("playerx", 300);
        Set("playery", 300);
        MoveMouse(400, 400);
        _SmallBasicProgram.cursorpoint();
        // The cursor's y now equals the player's, so the angle from the first call must stay.
        Set("playery", 400);
        _SmallBasicProgram.cursorpoint();
        Assert.Equal(135, Number(Get("endangle")), 6);
    }

    [Fact]
    public void TheWindowShrinksEveryTenthFrameAndGrowsAtItsEdge()
    {
        _SmallBasicProgram.initialise();
        Set("playerx", 300);
        Set("playery", 300);
        for (var frame = 0; frame < 10; frame++)
        {
            _SmallBasicProgram.timers();
            _SmallBasicProgram.shrinkscreen();
        }

        // 600 - 0.3 × 1.01^10 ≈ 600 - 0.3314 ≈ 599.669.
        var width = 600 - 0.3 * System.Math.Pow(1.01, 10);
        Assert.Equal(width, Number(Get("scrwidth")), 6);
        Thread.Sleep(300);
        var window = Application.OpenForms[0];
        // SetSize truncates to whole pixels, so 599.669 becomes a client width of 599.
        Assert.Equal(599, (int)window.Invoke((Func<int>)(() => window.ClientSize.Width)));
        // Puts the player about 10 px inside the right edge at 599.669, which makes the window
        // grow by 2 %: about 611.66.
        Set("playerx", 590);
        _SmallBasicProgram.shrinkscreen();
        Assert.Equal(width * 1.02, Number(Get("scrwidth")), 6);
        Assert.Equal("0.5", Get("shrinkspeedw").ToString());
    }

    [Fact]
    public void ASideUnder150EndsTheRound()
    {
        _SmallBasicProgram.initialise();
        Set("scrheight", 149);
        _SmallBasicProgram.shrinkscreen();
        Assert.Equal("0", Get("lives").ToString());
    }

    [Fact]
    public void TheGoldBoxComesIsJudgedAndGoes()
    {
        _SmallBasicProgram.initialise();
        GoldBoxAt(30);
        Set("playerx", Get("warningx") + 10);
        Set("playery", Get("warningy") + 10);
        GoldBoxAt(100);
        Assert.Equal("3", Get("lives").ToString());
        Assert.Contains(Sound("ding.mp3"), output.ToString());
        GoldBoxAt(150);
        Assert.Equal("0", Get("warningtimer").ToString());
        // The window has shrunk past the corner of the last box.
        Set("scrwidth", 500);
        Set("warningx", 550);
        for (var frame = 0; frame < 31; frame++)
        {
            _SmallBasicProgram.timers();
            _SmallBasicProgram.goldbox();
        }

        Assert.Equal("30", Get("warningtimer").ToString());
    }

    [Fact]
    public void AMissedGoldBoxCostsALifeAndPlaysAHitSound()
    {
        _SmallBasicProgram.initialise();
        GoldBoxAt(30);
        // 300 px to the left of the box, well outside it.
        Set("playerx", Get("warningx") - 300);
        GoldBoxAt(100);
        Assert.Equal("2", Get("lives").ToString());
        // The hit sound is picked at random from four files, so only the pattern is fixed;
        // Regex.Escape keeps the dots and slashes of the path literal.
        Assert.Matches(Regex.Escape(Sound("hit")) + "[1-4]\\.mp3", output.ToString());
    }

    [Fact]
    public void TheRedZoneCostsALifeAfter100FramesInsideAndMoves()
    {
        StandInTheRedZone();
        // 99 frames inside the zone still cost nothing; the 100th does.
        for (var frame = 0; frame < 99; frame++)
        {
            _SmallBasicProgram.barrier();
        }

        Assert.Equal("3", Get("lives").ToString());
        _SmallBasicProgram.barrier();
        Assert.Equal("2", Get("lives").ToString());
        // Once this timer is past 200, the next frame moves the zone and starts the timer again
        // from 0.
        Set("barriermovetimer", 201);
        _SmallBasicProgram.barrier();
        Assert.Equal("0", Get("barriermovetimer").ToString());
    }

    [Fact]
    public void LeavingTheRedZoneStartsItsCountAgain()
    {
        StandInTheRedZone();
        for (var frame = 0; frame < 150; frame++)
        {
            // Frame 60 alone puts the player 10 px left of the zone. Frames 0 to 59 give 60 frames
            // inside and frames 61 to 149 give 89, both under 100, so no life is lost; 150 frames
            // without the break would cost one.
            Set("playerx", Get("barrierx") + (frame == 60 ? -10 : 10));
            _SmallBasicProgram.barrier();
        }

        Assert.Equal("3", Get("lives").ToString());
    }

    [Fact]
    public void TheBallAppearsAtFrame600AndHomesIn()
    {
        _SmallBasicProgram.initialise();
        Set("playerx", 300);
        Set("playery", 300);
        // One scorechange takes the score to 600, the frame at which the ball appears; the second
        // pair of calls moves the ball once.
        Set("score", 599);
        _SmallBasicProgram.scorechange();
        _SmallBasicProgram.homingbullet();
        _SmallBasicProgram.scorechange();
        _SmallBasicProgram.homingbullet();
        Assert.Equal("5", Get("bulletx").ToString());
        Assert.Equal("5", Get("bullety").ToString());
    }

    [Fact]
    public void TheBallCostsAtMostOneLifeIn200Frames()
    {
        _SmallBasicProgram.initialise();
        Set("playerx", 300);
        Set("playery", 300);
        Set("score", 700);
        Set("bulletx", 290);
        Set("bullety", 290);
        // With the timer already at 200, a hit can count at once; the 201 frames leave exactly one
        // loss, and the 202nd frame brings the second.
        Set("bulletdamagetimer", 200);
        for (var frame = 0; frame < 201; frame++)
        {
            _SmallBasicProgram.timers();
            _SmallBasicProgram.homingbullet();
        }

        Assert.Equal("2", Get("lives").ToString());
        _SmallBasicProgram.timers();
        _SmallBasicProgram.homingbullet();
        Assert.Equal("1", Get("lives").ToString());
    }

    [Fact]
    public void ScoreHeartsAndPace()
    {
        _SmallBasicProgram.initialise();
        _SmallBasicProgram.scorechange();
        Assert.Equal("1", Get("score").ToString());
        Set("lives", 1);
        _SmallBasicProgram.updatelives();
        // With one life only the first heart is drawn: the point at x 85, where the second heart
        // would be, is not crimson.
        Assert.Equal(Color.Crimson.ToArgb(), Pixel(31, 569));
        Assert.NotEqual(Color.Crimson.ToArgb(), Pixel(85, 569));
        Set("gamespeedtimer", 3);
        var clock = Stopwatch.StartNew();
        _SmallBasicProgram.gamespeed();
        Assert.InRange(clock.ElapsedMilliseconds, 15, 200);
        Assert.Equal("18.99", Get("framedelay").ToString());
    }

    [Fact]
    public void EscapeGoesBackToTheMenu()
    {
        _SmallBasicProgram.initialise();
        MoveMouse(300, 300);
        Run("xdotool", "key Escape");
        Thread.Sleep(300);
        Assert.Equal("1", Get("quit").ToString());
        Assert.Contains(Sound("menu.mp3"), output.ToString());
    }

    [Fact]
    public void TheDeathScreenKeepsAFirstScore()
    {
        var file = Program.Directory + "/highscore.txt";
        // File.Delete does nothing if the file is missing, so the round starts with no high score
        // either way.
        System.IO.File.Delete(file.ToString());
        _SmallBasicProgram.initialise();
        Set("score", 120);
        Set("lives", 0);
        _SmallBasicProgram.deathscreen();
        Assert.Equal("120", System.IO.File.ReadAllLines(file.ToString())[0]);
        Assert.Equal("3", Get("lives").ToString());
        Assert.Contains(Sound("youDied.mp3"), output.ToString());
    }

    [Fact]
    public void ALowerScoreLeavesTheHighscore()
    {
        var file = (Program.Directory + "/highscore.txt").ToString();
        System.IO.File.WriteAllText(file, "500\n");
        _SmallBasicProgram.initialise();
        Set("score", 120);
        _SmallBasicProgram.deathscreen();
        Assert.Equal("500", System.IO.File.ReadAllLines(file)[0]);
    }

    /// <summary>Runs the gold box on the frame where its count reaches the given one.</summary>
    private static void GoldBoxAt(int count)
    {
        // timers moves the count up by one before goldbox runs, so setting count - 1 makes goldbox
        // see exactly count: GoldBoxAt(100) sets 99.
        Set("warningtimer", count - 1);
        _SmallBasicProgram.timers();
        _SmallBasicProgram.goldbox();
    }

    /// <summary>Starts a round with the player's centre 10 px inside the red zone's corner.</summary>
    private static void StandInTheRedZone()
    {
        _SmallBasicProgram.initialise();
        // Starting this timer at 0 keeps the zone from moving during the test's frames.
        Set("barriermovetimer", 0);
        Set("playerx", Get("barrierx") + 10);
        Set("playery", Get("barriery") + 10);
    }

    /// <summary>
    /// The program's variables are private static fields of _SmallBasicProgram, so they are reached
    /// through NonPublic | Static.
    /// </summary>
    private static FieldInfo Field(string name) => typeof(_SmallBasicProgram).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    private static Primitive Get(string name) => (Primitive)Field(name).GetValue(null);

    /// <summary>
    /// value is a Primitive, so ints and strings convert on the call, and expressions such as
    /// Get("barrierx") + 10 use Primitive's arithmetic.
    /// </summary>
    private static void Set(string name, Primitive value) => Field(name).SetValue(null, value);

    /// <summary>
    /// Unlike Primitive.Number, which turns text that is not a number into 0, this throws, so a
    /// test cannot pass on a value that is not a number.
    /// </summary>
    private static double Number(Primitive value) => double.Parse(value.ToString(), CultureInfo.InvariantCulture);

    /// <summary>
    /// Matches the line the Sound stub prints: Program.Directory has no trailing separator, and
    /// LocalPath turns backslashes into this system's separator.
    /// </summary>
    private static string Sound(string name) => "Sound: " + Program.Directory.ToString() + "/sounds/" + name;

    private static string Run(string command, string arguments)
    {
        using (var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            // The output is read to its end before WaitForExit, so a child that fills the pipe
            // cannot block while this process waits for it to exit.
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return text;
        }
    }

    /// <summary>Starts the built game as its own process and finds its window among the game's windows.</summary>
    private string StartGame()
    {
        // Windows that already match, such as this process's own game window, are noted so that
        // only the new one is taken.
        var before = Run("xdotool", "search --name \"^Margin Madness\"");
        game = Process.Start(new ProcessStartInfo("mono", "Game.exe") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Program.Directory.ToString() });
        string window = null;
        // Up to 20 tries, 500 ms apart: about 10 s for the game's window to appear.
        for (var tries = 0; window == null && tries < 20; tries++)
        {
            Thread.Sleep(500);
            window = Array.Find(Run("xdotool", "search --name \"^Margin Madness\"").Split('\n'), id => id != "" && !before.Contains(id));
        }

        Assert.NotNull(window);
        // Gives the new process time to draw its menu before the test samples it.
        Thread.Sleep(1000);
        return window;
    }

    /// <summary>Runs the menu as the program does at its start, on a thread of its own, since it waits for a click.</summary>
    private static Thread ShowMenu()
    {
        _SmallBasicProgram.initialise();
        Set("quit", 1);
        // A background thread cannot keep the test run alive if the menu never returns.
        var menu = new Thread(_SmallBasicProgram.menu) { IsBackground = true };
        menu.Start();
        // Leaves time for the menu to draw before the test clicks.
        Thread.Sleep(500);
        return menu;
    }

    private static Point OnScreen(double x, double y)
    {
        // The only form in this process is the stub's window, opened by the program's first
        // graphics call.
        var window = Application.OpenForms[0];
        return (Point)window.Invoke((Func<Point>)(() => window.PointToScreen(new Point((int)x, (int)y))));
    }

    private static void MoveMouse(double x, double y)
    {
        var point = OnScreen(x, y);
        Run("xdotool", $"mousemove {point.X} {point.Y}");
        Thread.Sleep(300);
    }

    private static void Click(double x, double y, int button = 1)
    {
        MoveMouse(x, y);
        // Holding for 0.2 s keeps the button's down state set long enough for the program, which
        // reads it each frame, to see it.
        Run("xdotool", $"mousedown {button} sleep 0.2 mouseup {button}");
        Thread.Sleep(300);
    }

    /// <summary>The colour on the screen at a point of the window's inner area, once the window has painted.</summary>
    private static int Pixel(double x, double y)
    {
        // The window repaints at most every 15 ms after a change, so 300 ms leaves room for the
        // new frame to reach the screen.
        Thread.Sleep(300);
        return ScreenPixel(OnScreen(x, y));
    }

    private static int ScreenPixel(Point point)
    {
        using (var bitmap = new Bitmap(1, 1))
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(point, Point.Empty, new Size(1, 1));
            }

            return bitmap.GetPixel(0, 0).ToArgb();
        }
    }
}

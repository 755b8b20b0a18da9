/*
 * Runs a Small Basic arcade game where a rectangle follows the mouse inside a window that keeps
 * shrinking, and the player loses lives to a red zone, a missed gold box and a homing circle.
 * _Main moves between a mouse-driven menu, the game loop and a death screen, steered by the shared
 * static fields quit, howplay and lives rather than by return values. Each game frame calls the
 * update methods in a fixed order and then sleeps in gamespeed, and every timer counts frames, not
 * time. initialise must run before a game so that the shapes, arrays and counters the frame
 * methods read exist and are reset.
 */
using Microsoft.SmallBasic.Library;
using Microsoft.SmallBasic.Library.Internal;

internal sealed class _SmallBasicProgram
{
    /// <summary>
    /// Logical playfield size in pixels. shrinkscreen lowers it and pushes it into GraphicsWindow
    /// every tenth frame, and the random placements of the red zone and gold box use it as their
    /// upper bound.
    /// </summary>
    private static Primitive scrwidth;
    private static Primitive scrheight;
    /// <summary>
    /// Frame counter for shrinkscreen; it is reset when it reaches 10, so the window size changes
    /// once every 10 frames.
    /// </summary>
    private static Primitive resizetimer;
    /// <summary>
    /// Per-step shrink amounts in pixels; they grow by 1% every frame and drop back to 0.5 when the
    /// player nears the matching edge.
    /// </summary>
    private static Primitive shrinkspeedw;
    private static Primitive shrinkspeedh;
    private static Primitive windowname;
    private static Primitive mousex;
    /// <summary>
    /// Milliseconds that gamespeed waits per frame.
    /// </summary>
    private static Primitive framedelay;
    private static Primitive gamespeedtimer;
    /// <summary>
    /// Frame counter for the gold box cycle; goldbox acts when it reaches 30, 100 and 150.
    /// </summary>
    private static Primitive warningtimer;
    /// <summary>
    /// Side length of the gold box, set to a third of scrwidth each time a box appears.
    /// </summary>
    private static Primitive currentsize;
    /// <summary>
    /// Opacity of the red zone: 50 while the player is outside it, rising toward 100 while the
    /// player stays inside.
    /// </summary>
    private static Primitive barrieropacity;
    private static Primitive barrierdamagetimer;
    private static Primitive barrierx;
    private static Primitive barriery;
    private static Primitive barrierobj;
    private static Primitive stretchplayer;
    private static Primitive playerheight;
    private static Primitive playerwidth;
    private static Primitive playerx;
    private static Primitive playery;
    /// <summary>
    /// Only one of the two player shapes is visible at a time; playermovement swaps them by speed,
    /// and both are rotated together.
    /// </summary>
    private static Primitive player;
    private static Primitive playerstretch;
    private static Primitive lives;
    /// <summary>
    /// Set to 1 to leave the game loop and show the menu. menuslivesscore sets it back to 0, which
    /// both starts play and ends the menu's wait loop.
    /// </summary>
    private static Primitive quit;
    /// <summary>
    /// While this is 1, instructions keeps polling for a right click; menuslivesscore clears it.
    /// </summary>
    private static Primitive howplay;
    private static Primitive score;
    private static Primitive scoreobj;
    /// <summary>
    /// 1-based array of four hit sound paths, indexed by randomhit.
    /// </summary>
    private static Primitive hitsound;
    private static Primitive life1;
    private static Primitive life2;
    private static Primitive life3;
    private static Primitive mousey;
    /// <summary>
    /// Offset of the mouse from the player, set by cursorpoint. homingbullet reuses the same fields
    /// for player minus circle, which does no harm because cursorpoint recomputes them each frame
    /// before playermovement reads them.
    /// </summary>
    private static Primitive difx;
    private static Primitive dify;
    private static Primitive angle;
    private static Primitive addangle;
    /// <summary>
    /// Heading in degrees that both player shapes are rotated to: 0 when the mouse is straight
    /// above the player, 90 when it is to the right.
    /// </summary>
    private static Primitive endangle;
    private static Primitive start;
    private static Primitive delay;
    private static Primitive barriermovetimer;
    private static Primitive bulletdamagetimer;
    private static Primitive warning;
    private static Primitive warningx;
    private static Primitive warningy;
    private static Primitive randomhit;
    private static Primitive bulletx;
    private static Primitive bullety;
    private static Primitive bulletsize;
    private static Primitive bullet;
    /// <summary>
    /// Distance in pixels between the homing circle and the player centre.
    /// </summary>
    private static Primitive dif;

    internal static void _Main()
    {
        SmallBasicApplication.BeginProgram();
        Sound.Stop(Program.Directory + "\\sounds\\emptySound.mp3");
        Sound.Play(Program.Directory + "\\sounds\\emptySound.mp3");
        initialise();
        // The first initialise builds the shapes and counters but sets quit to 0, so quit is
        // forced to 1 here to make the first pass of the loop open the menu instead of starting
        // play.
        quit = 1;
        // The loop has no exit condition; the program ends only through Program.End behind the
        // menu's QUIT button.
        while (1 == 1)
        {
            // deathscreen sets lives back to 3, so this loop runs once after each death. Lives
            // reach 0 either when all hearts are lost or when shrinkscreen finds a side below 150
            // pixels.
            while (Primitive.ConvertToBoolean(lives <= 0))
            {
                deathscreen();
            }

            // quit is 1 only at start-up or after Escape. After a death it is still 0, so the next
            // game starts straight after the death screen with no menu.
            if (Primitive.ConvertToBoolean(quit == 1))
            {
                menu();
            }

            // Each game starts from a fresh initialise, which resets the 600 by 600 window, score,
            // lives, quit and all shapes. This happens even when the menu's PLAY button has
            // already called it.
            initialise();
            // One pass is one frame. timers advances the counters that later steps compare
            // against, and playermovement sets playerx and playery before the three hazards test
            // them. gamespeed ends the frame with its delay. The loop ends when a hazard brings
            // lives to 0 or the Escape handler sets quit.
            while (Primitive.ConvertToBoolean(Primitive.op_And(lives > 0, quit == 0)))
            {
                updatelives();
                timers();
                scorechange();
                shrinkscreen();
                playermovement();
                goldbox();
                barrier();
                homingbullet();
                gamespeed();
            }
        }

        TextWindow.PauseIfVisible();
        SmallBasicApplication.EndProgram();
    }

    /// <summary>
    /// Resets the window to a fixed 600 by 600 playfield, clears everything drawn, picks a random
    /// title and resets the shrink and speed state; initialise calls it at the start of every game.
    /// </summary>
    internal static void setupgame()
    {
        scrwidth = 600;
        scrheight = 600;
        GraphicsWindow.Width = scrwidth;
        GraphicsWindow.Height = scrheight;
        GraphicsWindow.BackgroundColor = "#4a4a4a";
        // Clear runs before threats and playersetup add their shapes, so each game starts with an
        // empty window.
        GraphicsWindow.Clear();
        GraphicsWindow.CanResize = "False";
        resizetimer = 0;
        shrinkspeedw = 0.3;
        shrinkspeedh = 0.3;
        // Builds a 1-based array of nine titles. Math.GetRandomNumber(9) returns a whole number
        // from 1 to 9, so every picked index exists.
        windowname = Primitive.SetArrayValue("Boxing Day", windowname, 1);
        windowname = Primitive.SetArrayValue("Shrink Happens", windowname, 2);
        windowname = Primitive.SetArrayValue("Pushing Boundaries", windowname, 3);
        windowname = Primitive.SetArrayValue("90 Degrees Store", windowname, 4);
        windowname = Primitive.SetArrayValue("Square Off", windowname, 5);
        windowname = Primitive.SetArrayValue("Close Quarters Combat", windowname, 6);
        windowname = Primitive.SetArrayValue("Edge of Glory", windowname, 7);
        windowname = Primitive.SetArrayValue("Borderline Broken", windowname, 8);
        windowname = Primitive.SetArrayValue("Close Encounters", windowname, 9);
        GraphicsWindow.Title = "Margin Madness: " + Primitive.GetArrayValue(windowname, Math.GetRandomNumber(9));
        // Escape is handled through this key event, which fires outside the frame loop, rather
        // than being polled each frame.
        GraphicsWindow.KeyDown += keydown;
        // Starting frame delay in milliseconds; gamespeed lowers it over time.
        framedelay = 19;
        gamespeedtimer = 0;
    }

    /// <summary>
    /// Places the red 500 by 500 zone with its top-left corner at a random point inside the
    /// playfield, so the zone can reach past the right and bottom edges. It also resets the gold
    /// box counter and size and the zone opacity. Pen and brush are set first because a shape takes
    /// the current colours when it is created.
    /// </summary>
    internal static void threats()
    {
        // Starting at 1 with one step per frame, warningtimer reaches 30 after 29 frames, so the
        // first gold box appears then.
        warningtimer = 1;
        currentsize = 300;
        barrieropacity = 50;
        barrierdamagetimer = 0;
        barrierx = Math.GetRandomNumber(scrwidth);
        barriery = Math.GetRandomNumber(scrheight);
        GraphicsWindow.PenWidth = 2;
        GraphicsWindow.PenColor = "Crimson";
        GraphicsWindow.BrushColor = "#8c0d26";
        barrierobj = Shapes.AddRectangle(500, 500);
        Shapes.Move(barrierobj, barrierx, barriery);
    }

    /// <summary>
    /// Creates the two player shapes for the centre of the 600 by 600 playfield: a 50 by 80
    /// rectangle and a narrower, longer 40 by 120 one that playermovement shows while the player
    /// moves fast. playerx and playery hold the centre, not the corner.
    /// </summary>
    internal static void playersetup()
    {
        stretchplayer = 0;
        playerheight = 80;
        playerwidth = 50;
        playerx = scrwidth / 2;
        playery = scrheight / 2;
        GraphicsWindow.PenWidth = 2;
        GraphicsWindow.PenColor = "DodgerBlue";
        GraphicsWindow.BrushColor = "Teal";
        player = Shapes.AddRectangle(playerwidth, playerheight);
        playerstretch = Shapes.AddRectangle(playerwidth * 0.8, playerheight * 1.5);
    }

    /// <summary>
    /// Resets lives, score and the menu flags, then creates the score text, the hit sound array and
    /// three heart images. Setting quit and howplay to 0 here lets the menu's PLAY button end both
    /// the menu and instructions wait loops.
    /// </summary>
    internal static void menuslivesscore()
    {
        lives = 3;
        quit = 0;
        howplay = 0;
        score = 0;
        GraphicsWindow.BrushColor = "Crimson";
        GraphicsWindow.FontSize = 30;
        scoreobj = Shapes.AddText("Score: " + score);
        hitsound = Primitive.SetArrayValue(Program.Directory + "\\sounds\\hit1.mp3", hitsound, 1);
        hitsound = Primitive.SetArrayValue(Program.Directory + "\\sounds\\hit2.mp3", hitsound, 2);
        hitsound = Primitive.SetArrayValue(Program.Directory + "\\sounds\\hit3.mp3", hitsound, 3);
        hitsound = Primitive.SetArrayValue(Program.Directory + "\\sounds\\hit4.mp3", hitsound, 4);
        life1 = Shapes.AddImage(Program.Directory + "\\sprites\\heart.png");
        life2 = Shapes.AddImage(Program.Directory + "\\sprites\\heart.png");
        life3 = Shapes.AddImage(Program.Directory + "\\sprites\\heart.png");
        // The hearts start at x 0, 46 and 92, one 46-pixel step apart; updatelives moves them
        // again on every frame.
        Shapes.Move(life1, 0, scrheight - 46);
        Shapes.Move(life2, 46, scrheight - 46);
        Shapes.Move(life3, 92, scrheight - 46);
    }

    /// <summary>
    /// Runs the four setup steps. setupgame goes first because its GraphicsWindow.Clear would
    /// otherwise erase the shapes the other three create.
    /// </summary>
    internal static void initialise()
    {
        setupgame();
        threats();
        playersetup();
        menuslivesscore();
    }

    /// <summary>
    /// Key event handler. Escape plays the menu sound and sets quit to 1. The game loop sees this
    /// at the start of its next frame, and _Main then shows the menu and starts a new game through
    /// initialise.
    /// </summary>
    internal static void keydown()
    {
        if (Primitive.ConvertToBoolean(GraphicsWindow.LastKey == "Escape"))
        {
            // Stopping the clip before playing it makes a repeated press start the sound over.
            Sound.Stop(Program.Directory + "\\sounds\\menu.mp3");
            Sound.Play(Program.Directory + "\\sounds\\menu.mp3");
            quit = 1;
        }
    }

    /// <summary>
    /// Reads the mouse, stores its offset from the player in difx and dify for playermovement, and
    /// rotates both player shapes to face the mouse. The angle comes per quadrant from ArcTan of
    /// the two absolute offsets, shifted by 0, 90, 180 or 270. For example, with the mouse 50 right
    /// of and 50 above the player, the up-right branch gives ArcTan(50/50) = 45 degrees plus 0.
    /// </summary>
    internal static void cursorpoint()
    {
        mousex = GraphicsWindow.MouseX;
        mousey = GraphicsWindow.MouseY;
        difx = mousex - playerx;
        dify = mousey - playery;
        // When either offset is 0, the rotation is skipped and the shapes keep their last angle.
        // This also means each division below has a non-zero divisor.
        if (Primitive.ConvertToBoolean(Primitive.op_And(difx != 0, dify != 0)))
        {
            // Mouse above and to the left: the angle from the horizontal plus 270, so straight
            // left gives 270 and nearly straight up approaches 360.
            if (Primitive.ConvertToBoolean(Primitive.op_And(difx <= 0, dify <= 0)))
            {
                angle = Math.GetDegrees(Math.ArcTan(Math.Abs(dify) / Math.Abs(difx)));
                addangle = 270;
            }
            else
            {
                // Below and to the left: the angle from the vertical plus 180, so straight down
                // gives 180 and nearly straight left approaches 270.
                if (Primitive.ConvertToBoolean(Primitive.op_And(difx <= 0, dify >= 0)))
                {
                    angle = Math.GetDegrees(Math.ArcTan(Math.Abs(difx) / Math.Abs(dify)));
                    addangle = 180;
                }
                else
                {
                    // Below and to the right: the angle from the horizontal plus 90, so straight
                    // right gives 90.
                    if (Primitive.ConvertToBoolean(Primitive.op_And(difx >= 0, dify >= 0)))
                    {
                        angle = Math.GetDegrees(Math.ArcTan(Math.Abs(dify) / Math.Abs(difx)));
                        addangle = 90;
                    }
                    else
                    {
                        // Above and to the right: the angle from the vertical plus 0, so nearly
                        // straight up gives close to 0.
                        if (Primitive.ConvertToBoolean(Primitive.op_And(difx >= 0, dify <= 0)))
                        {
                            angle = Math.GetDegrees(Math.ArcTan(Math.Abs(difx) / Math.Abs(dify)));
                            addangle = 0;
                        }
                    }
                }
            }

            endangle = angle + addangle;
            Shapes.Rotate(player, endangle);
            Shapes.Rotate(playerstretch, endangle);
        }
    }

    /// <summary>
    /// Shows the death screen in a window sized from the desktop and stores a new high score. It
    /// then waits three seconds and sets lives back to 3, so _Main's death loop ends and the next
    /// game can start.
    /// </summary>
    internal static void deathscreen()
    {
        Sound.Stop(Program.Directory + "\\sounds\\youDied.mp3");
        Sound.Play(Program.Directory + "\\sounds\\youDied.mp3");
        GraphicsWindow.Clear();
        // The width is four fifths of the desktop width and the height half of that: on a
        // 1920-pixel-wide desktop, 1536 by 768.
        GraphicsWindow.Height = (Desktop.Width - Desktop.Width / 5) / 2;
        GraphicsWindow.Width = Desktop.Width - Desktop.Width / 5;
        if (Primitive.ConvertToBoolean(score > File.ReadLine(Program.Directory + "\\highscore.txt", 1)))
        {
            File.WriteLine(Program.Directory + "\\highscore.txt", 1, score);
        }

        GraphicsWindow.FontSize = Desktop.Width / 15;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "Crimson";
        // Text positions and font sizes are fractions of the desktop size, so the layout scales
        // with the screen.
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.15, Desktop.Height / 5, "Y O U  H A V E  D I E D");
        GraphicsWindow.FontSize = Desktop.Width / 50;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "White";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 4.25, Desktop.Height / 2.5, "Wait 3 seconds to restart...");
        GraphicsWindow.FontSize = Desktop.Width / 30;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "Crimson";
        GraphicsWindow.DrawText(0, 0, "Score: " + score);
        GraphicsWindow.FontSize = Desktop.Width / 30;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "Crimson";
        GraphicsWindow.DrawText(0, Desktop.Height / 15, "Highscore: " + File.ReadLine(Program.Directory + "\\highscore.txt", 1));
        // Program.Delay blocks for 3000 ms, during which nothing else in the game loop runs.
        Program.Delay(3000);
        lives = 3;
    }

    /// <summary>
    /// Draws the title and three buttons, then polls the mouse until quit is no longer 1. PLAY
    /// calls initialise, whose menuslivesscore sets quit to 0 and ends the loop. INSTRUCTIONS opens
    /// the instructions screen, and QUIT ends the program.
    /// </summary>
    internal static void menu()
    {
        lives = 3;
        // The window height is six sevenths of the desktop height, and its width is four fifths of
        // the desktop width divided by 1.7. scrwidth and scrheight are set as well because
        // instructions reads scrheight for its panel; initialise later sets both back to 600.
        GraphicsWindow.Height = Desktop.Height - Desktop.Height / 7;
        GraphicsWindow.Width = (Desktop.Width - Desktop.Width / 5) / 1.7;
        scrheight = (Desktop.Width - Desktop.Width / 5) / 1.5;
        scrwidth = (Desktop.Width - Desktop.Width / 5) / 1.7;
        GraphicsWindow.Clear();
        GraphicsWindow.FontSize = GraphicsWindow.Width / 7;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkSlateGray";
        // Four dark copies, each shifted slightly, are drawn before the DarkCyan copy, which lands
        // on top and gives the title a drop shadow.
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.17, Desktop.Height / 18, "M A R G I N");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.165, Desktop.Height / 18.5, "M A R G I N");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.16, Desktop.Height / 19, "M A R G I N");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.155, Desktop.Height / 19.5, "M A R G I N");
        GraphicsWindow.FontSize = GraphicsWindow.Width / 7;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkCyan";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.15, Desktop.Height / 20, "M A R G I N");
        GraphicsWindow.FontSize = GraphicsWindow.Width / 7.5;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkSlateGray";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.095, Desktop.Height / 6.8, "M A D N E S S");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.09, Desktop.Height / 6.85, "M A D N E S S");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.085, Desktop.Height / 6.9, "M A D N E S S");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.08, Desktop.Height / 6.95, "M A D N E S S");
        GraphicsWindow.FontSize = GraphicsWindow.Width / 7.5;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkCyan";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 7, "M A D N E S S");
        GraphicsWindow.PenColor = "DarkSlateGray";
        GraphicsWindow.PenWidth = 10;
        GraphicsWindow.BrushColor = "DarkCyan";
        // Each button is a filled rectangle plus an outline at the same spot. The hit tests in the
        // loop below reuse the same left edge, width and heights. On a 1920 by 1080 desktop, the
        // buttons span x from about 35 to 852 and are 135 pixels tall.
        GraphicsWindow.FillRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 3.5, Desktop.Width / 2.35, Desktop.Height / 8);
        GraphicsWindow.DrawRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 3.5, Desktop.Width / 2.35, Desktop.Height / 8);
        GraphicsWindow.FontSize = GraphicsWindow.Width / 7.5;
        GraphicsWindow.BrushColor = "DarkSlateGray";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.27, Desktop.Height / 3.5, "P   L   A   Y");
        GraphicsWindow.PenColor = "DarkSlateGray";
        GraphicsWindow.PenWidth = 10;
        GraphicsWindow.BrushColor = "DarkCyan";
        GraphicsWindow.FillRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 2.3, Desktop.Width / 2.35, Desktop.Height / 8);
        GraphicsWindow.DrawRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 2.3, Desktop.Width / 2.35, Desktop.Height / 8);
        GraphicsWindow.FontSize = GraphicsWindow.Width / 9;
        GraphicsWindow.BrushColor = "DarkSlateGray";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 2.3, "INSTRUCTIONS");
        GraphicsWindow.PenColor = "DarkSlateGray";
        GraphicsWindow.PenWidth = 10;
        GraphicsWindow.BrushColor = "DarkCyan";
        GraphicsWindow.FillRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 1.7, Desktop.Width / 2.35, Desktop.Height / 8);
        GraphicsWindow.DrawRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 1.7, Desktop.Width / 2.35, Desktop.Height / 8);
        GraphicsWindow.FontSize = GraphicsWindow.Width / 8;
        GraphicsWindow.BrushColor = "DarkSlateGray";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.27, Desktop.Height / 1.7, "Q   U   I   T");
        // This loop polls the pointer and left button without sleeping between checks.
        while (Primitive.ConvertToBoolean(quit == 1))
        {
            // PLAY button: x lies inside the shared button column, and y lies between
            // Desktop.Height/3.5 and one eighth of the height below it.
            if (Primitive.ConvertToBoolean(Primitive.op_And(GraphicsWindow.MouseX > Desktop.Width / 2 - Desktop.Width / 2.075, GraphicsWindow.MouseX < Desktop.Width / 2 - Desktop.Width / 2.075 + Desktop.Width / 2.35)))
            {
                if (Primitive.ConvertToBoolean(Primitive.op_And(GraphicsWindow.MouseY > Desktop.Height / 3.5, GraphicsWindow.MouseY < Desktop.Height / 3.5 + Desktop.Height / 8)))
                {
                    if (Primitive.ConvertToBoolean(Mouse.IsLeftButtonDown))
                    {
                        Sound.Stop(Program.Directory + "\\sounds\\click.mp3");
                        Sound.Play(Program.Directory + "\\sounds\\click.mp3");
                        // initialise sets quit to 0, so the loop ends after this pass and _Main
                        // starts the game.
                        initialise();
                    }
                }
            }

            if (Primitive.ConvertToBoolean(Primitive.op_And(GraphicsWindow.MouseX > Desktop.Width / 2 - Desktop.Width / 2.075, GraphicsWindow.MouseX < Desktop.Width / 2 - Desktop.Width / 2.075 + Desktop.Width / 2.35)))
            {
                if (Primitive.ConvertToBoolean(Primitive.op_And(GraphicsWindow.MouseY > Desktop.Height / 2.3, GraphicsWindow.MouseY < Desktop.Height / 2.3 + Desktop.Height / 8)))
                {
                    if (Primitive.ConvertToBoolean(Mouse.IsLeftButtonDown))
                    {
                        Sound.Stop(Program.Directory + "\\sounds\\click.mp3");
                        Sound.Play(Program.Directory + "\\sounds\\click.mp3");
                        // howplay must be 1 before instructions is called, or its wait loop would
                        // return at once.
                        howplay = 1;
                        instructions();
                    }
                }
            }

            if (Primitive.ConvertToBoolean(Primitive.op_And(GraphicsWindow.MouseX > Desktop.Width / 2 - Desktop.Width / 2.075, GraphicsWindow.MouseX < Desktop.Width / 2 - Desktop.Width / 2.075 + Desktop.Width / 2.35)))
            {
                if (Primitive.ConvertToBoolean(Primitive.op_And(GraphicsWindow.MouseY > Desktop.Height / 1.7, GraphicsWindow.MouseY < Desktop.Height / 1.7 + Desktop.Height / 8)))
                {
                    if (Primitive.ConvertToBoolean(Mouse.IsLeftButtonDown))
                    {
                        Program.End();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the how-to-play text over a panel and waits for a right click, which plays the click
    /// sound and calls menu again. Each such call nests inside the current one. After PLAY in the
    /// inner menu, howplay and quit are both 0, so the inner instructions loop and the outer menu
    /// loop end, and the calls unwind back to _Main.
    /// </summary>
    internal static void instructions()
    {
        GraphicsWindow.Clear();
        GraphicsWindow.FontSize = GraphicsWindow.Width / 8.5;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkSlateGray";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.17, Desktop.Height / 18, "HOW TO PLAY");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.165, Desktop.Height / 18.5, "HOW TO PLAY");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.16, Desktop.Height / 19, "HOW TO PLAY");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.155, Desktop.Height / 19.5, "HOW TO PLAY");
        GraphicsWindow.FontSize = GraphicsWindow.Width / 8.5;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkCyan";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.15, Desktop.Height / 20, "HOW TO PLAY");
        GraphicsWindow.FontSize = GraphicsWindow.Width / 12.6;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkSlateGray";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.095, Desktop.Height / 6.8, "(right click to go back)");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.09, Desktop.Height / 6.85, "(right click to go back)");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.085, Desktop.Height / 6.9, "(right click to go back)");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.08, Desktop.Height / 6.95, "(right click to go back)");
        GraphicsWindow.FontSize = GraphicsWindow.Width / 12.6;
        GraphicsWindow.FontBold = "True";
        GraphicsWindow.BrushColor = "DarkCyan";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.075, Desktop.Height / 7, "(right click to go back)");
        GraphicsWindow.PenColor = "DarkSlateGray";
        GraphicsWindow.PenWidth = 10;
        GraphicsWindow.BrushColor = "DarkCyan";
        // The panel's top and height come from scrheight, which menu set from the desktop width
        // before this screen opened.
        GraphicsWindow.FillRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, scrheight / 3, Desktop.Width / 2.35, scrheight / 1.4);
        GraphicsWindow.DrawRectangle(Desktop.Width / 2 - Desktop.Width / 2.075, scrheight / 3, Desktop.Width / 2.35, scrheight / 1.4);
        GraphicsWindow.FontSize = GraphicsWindow.Width / 17;
        GraphicsWindow.BrushColor = "DarkSlateGray";
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 3.5, "- Move your mouse to move");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 3, "   the player");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 2.6, "- Avoid the red homing circle");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 2.3, "- The red box damages you if");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 2.1, "   you stay inside for too long");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 1.9, "- Touch the screen borders");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 1.75, "   to expand them");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 1.6, "- Get into the gold box until");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 1.5, "   the ding");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 1.4, "- Press escape to go back");
        GraphicsWindow.DrawText(Desktop.Width / 2 - Desktop.Width / 2.1, Desktop.Height / 1.3, "   to the menu");
        // Polls only the right button; a left click does nothing on this screen.
        while (Primitive.ConvertToBoolean(howplay == 1))
        {
            if (Primitive.ConvertToBoolean(Mouse.IsRightButtonDown))
            {
                Sound.Stop(Program.Directory + "\\sounds\\click.mp3");
                Sound.Play(Program.Directory + "\\sounds\\click.mp3");
                menu();
            }
        }
    }

    /// <summary>
    /// Waits about framedelay ms per frame. framedelay drops by 0.01 every 3 frames, from 19 down to
    /// a floor near 0.5, so the game slowly speeds up. Going from 19 to 0.5 takes about 1850 steps,
    /// or roughly 5550 frames.
    /// </summary>
    internal static void gamespeed()
    {
        if (Primitive.ConvertToBoolean(Primitive.op_And(gamespeedtimer >= 3, framedelay > 0.5)))
        {
            framedelay = framedelay - 0.01;
            gamespeedtimer = 0;
        }

        start = Clock.ElapsedMilliseconds;
        // start is read just before this, so the elapsed time is close to 0 and the delay is about
        // framedelay.
        delay = framedelay - (Clock.ElapsedMilliseconds - start);
        // When the measured time already exceeds framedelay, the frame runs with no wait instead
        // of a negative delay.
        if (Primitive.ConvertToBoolean(delay > 0))
        {
            Program.Delay(delay);
        }
    }

    /// <summary>
    /// Moves the three hearts to the bottom-left corner of the current playfield on every frame, so
    /// they follow the bottom edge as it moves, and shows one heart per remaining life. For
    /// example, with scrheight 500 the hearts sit at y 446 and x 8, 62 and 116.
    /// </summary>
    internal static void updatelives()
    {
        Shapes.Move(life1, 0 + 8, scrheight - (46 + 8));
        Shapes.Move(life2, 46 + 8 + 8, scrheight - (46 + 8));
        Shapes.Move(life3, 92 + 8 + 8 + 8, scrheight - (46 + 8));
        // Only the values 0 to 3 are handled; any other value matches no branch and leaves the
        // hearts as they were.
        if (Primitive.ConvertToBoolean(lives == 3))
        {
            Shapes.ShowShape(life3);
            Shapes.ShowShape(life2);
            Shapes.ShowShape(life1);
        }
        else
        {
            if (Primitive.ConvertToBoolean(lives == 2))
            {
                Shapes.HideShape(life3);
                Shapes.ShowShape(life2);
                Shapes.ShowShape(life1);
            }
            else
            {
                if (Primitive.ConvertToBoolean(lives == 1))
                {
                    Shapes.HideShape(life3);
                    Shapes.HideShape(life2);
                    Shapes.ShowShape(life1);
                }
                else
                {
                    if (Primitive.ConvertToBoolean(lives == 0))
                    {
                        Shapes.HideShape(life3);
                        Shapes.HideShape(life2);
                        Shapes.HideShape(life1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// All game timing is counted in frames, not in milliseconds. Once framedelay falls to 0.51 or
    /// below, the gold box cycle counts twice as fast.
    /// </summary>
    internal static void timers()
    {
        // Each counter is set back to 0 by the method that reads it: barrier, shrinkscreen,
        // homingbullet, gamespeed or goldbox.
        barriermovetimer = barriermovetimer + 1;
        resizetimer = resizetimer + 1;
        bulletdamagetimer = bulletdamagetimer + 1;
        gamespeedtimer = gamespeedtimer + 1;
        // At the speed floor, a count starting from 0 and stepping by 2 reaches goldbox's 100
        // after 50 frames instead of 100.
        if (Primitive.ConvertToBoolean(framedelay > 0.51))
        {
            warningtimer = warningtimer + 1;
        }
        else
        {
            warningtimer = warningtimer + 2;
        }
    }

    /// <summary>
    /// Score counts frames survived, one point per pass of the game loop, so homingbullet's
    /// threshold of 600 is the 600th frame of a game.
    /// </summary>
    internal static void scorechange()
    {
        score = score + 1;
        Shapes.SetText(scoreobj, "Score: " + score);
    }

    /// <summary>
    /// Shrinks the playfield by steps that compound by 1% every frame, applying a step every 10
    /// frames. The game ends when either side falls under 150 pixels. A side widens while the
    /// player is within 50 pixels of its right or bottom edge.
    /// </summary>
    internal static void shrinkscreen()
    {
        // From 0.3, ten frames give 0.3 × 1.01^10 ≈ 0.331 pixels for the first step. Because the
        // growth compounds, the steps keep getting larger until the player nears an edge.
        shrinkspeedw = shrinkspeedw * 1.01;
        shrinkspeedh = shrinkspeedh * 1.01;
        if (Primitive.ConvertToBoolean(resizetimer == 10))
        {
            // GraphicsWindow receives the new size only here, so growth from the edge checks below
            // shows up at the next 10-frame step.
            scrheight = scrheight - shrinkspeedh;
            scrwidth = scrwidth - shrinkspeedw;
            GraphicsWindow.Width = scrwidth;
            GraphicsWindow.Height = scrheight;
            resizetimer = 0;
        }

        // Setting lives to 0 ends the game loop, and _Main then shows the death screen.
        if (Primitive.ConvertToBoolean(Primitive.op_Or(scrheight < 150, scrwidth < 150)))
        {
            lives = 0;
        }

        // Only the right and bottom edges are checked. For example, with scrwidth 500 and playerx
        // above 450, scrwidth grows by 10 to 510 on this frame, and again on each later frame the
        // player stays there; the width shrink step also drops back to 0.5.
        if (Primitive.ConvertToBoolean(playerx > scrwidth - 50))
        {
            scrwidth = scrwidth + scrwidth / 50;
            shrinkspeedw = 0.5;
        }

        if (Primitive.ConvertToBoolean(playery > scrheight - 50))
        {
            scrheight = scrheight + scrheight / 50;
            shrinkspeedh = 0.5;
        }
    }

    /// <summary>
    /// Draws the player at its current centre, then reads the mouse through cursorpoint and moves
    /// the centre a fifth of the way toward it, so the drawn position is one frame behind the
    /// stored one. The approach slows near the mouse: a 100-pixel gap becomes 80, then 64.
    /// </summary>
    internal static void playermovement()
    {
        // Subtracting half the size turns the stored centre into the top-left corner that
        // Shapes.Move takes.
        Shapes.Move(player, playerx - playerwidth / 2, playery - playerheight / 2);
        Shapes.Move(playerstretch, playerx - playerwidth * 0.8 / 2, playery - playerheight * 1.5 / 2);
        cursorpoint();
        playerx = playerx + difx / 5;
        playery = playery + dify / 5;
        // When either offset is over 80 pixels, the 40 by 120 shape replaces the normal one. The
        // hazards still test the 50 by 80 size or just the centre.
        if (Primitive.ConvertToBoolean(Primitive.op_Or(Math.Abs(difx) > 80, Math.Abs(dify) > 80)))
        {
            Shapes.HideShape(player);
            Shapes.ShowShape(playerstretch);
        }
        else
        {
            Shapes.HideShape(playerstretch);
            Shapes.ShowShape(player);
        }
    }

    /// <summary>
    /// Runs the gold box cycle on warningtimer. At 30, a box a third of the playfield width appears
    /// at half opacity with its corner at a random point. At 100 it turns nearly opaque, and the
    /// player hears a ding if overlapping it, or else loses a life. At 150 or more, the box is
    /// removed and the count restarts. For a 600-pixel playfield the box is 200 by 200.
    /// </summary>
    internal static void goldbox()
    {
        if (Primitive.ConvertToBoolean(warningtimer == 30))
        {
            currentsize = scrwidth / 3;
            GraphicsWindow.PenWidth = 2;
            GraphicsWindow.PenColor = "Gold";
            GraphicsWindow.BrushColor = "#998200";
            warning = Shapes.AddRectangle(currentsize, currentsize);
            Shapes.SetOpacity(warning, 50);
            warningx = Math.GetRandomNumber(scrwidth);
            warningy = Math.GetRandomNumber(scrheight);
            Shapes.Move(warning, warningx, warningy);
        }

        if (Primitive.ConvertToBoolean(warningtimer == 100))
        {
            Shapes.SetOpacity(warning, 90);
            // Axis-aligned overlap test between the player's unrotated 50 by 80 rectangle around
            // its centre and the box square; the shape's rotation is ignored.
            if (Primitive.ConvertToBoolean(Primitive.op_And(Primitive.op_And(Primitive.op_And(playerx - playerwidth / 2 < warningx + currentsize, playerx + playerwidth / 2 > warningx), playery - playerheight / 2 < warningy + currentsize), playery + playerheight / 2 > warningy)))
            {
                Sound.Stop(Program.Directory + "\\sounds\\ding.mp3");
                Sound.Play(Program.Directory + "\\sounds\\ding.mp3");
            }
            else
            {
                lives = lives - 1;
                // GetRandomNumber(4) returns 1 to 4, matching the four entries that
                // menuslivesscore put in hitsound.
                randomhit = Math.GetRandomNumber(4);
                Sound.Stop(Primitive.GetArrayValue(hitsound, randomhit));
                Sound.Play(Primitive.GetArrayValue(hitsound, randomhit));
            }
        }

        // Using >= instead of == also catches a count that steps past 150 by 2.
        if (Primitive.ConvertToBoolean(warningtimer >= 150))
        {
            warningtimer = 0;
            Shapes.Remove(warning);
        }

        // A box whose corner has ended up outside the shrunken window is dropped and its corner
        // cleared, so that its cycle restarts from 0.
        if (Primitive.ConvertToBoolean(Primitive.op_Or(warningx > scrwidth, warningy > scrheight)))
        {
            warningtimer = 0;
            warningx = 0;
            warningy = 0;
            Shapes.Remove(warning);
        }
    }

    /// <summary>
    /// Tests whether the player's centre is inside the 500 by 500 red zone. Each frame inside adds
    /// 0.5 to the zone's opacity, and leaving resets it to 50. Reaching 100 takes 100 frames in a
    /// row inside and costs a life before the opacity resets. The zone jumps to a new random corner
    /// point after more than 200 frames, or once its corner falls outside the shrunken playfield.
    /// </summary>
    internal static void barrier()
    {
        if (Primitive.ConvertToBoolean(Primitive.op_And(Primitive.op_And(Primitive.op_And(playerx < barrierx + 500, playerx > barrierx), playery < barriery + 500), playery > barriery)))
        {
            // Steps of 0.5 from 50 land exactly on 100, which the equality test below relies on.
            barrieropacity = barrieropacity + 0.5;
            Shapes.SetOpacity(barrierobj, barrieropacity);
        }
        else
        {
            barrieropacity = 50;
            Shapes.SetOpacity(barrierobj, barrieropacity);
        }

        if (Primitive.ConvertToBoolean(barrieropacity == 100))
        {
            lives = lives - 1;
            randomhit = Math.GetRandomNumber(4);
            Sound.Stop(Primitive.GetArrayValue(hitsound, randomhit));
            Sound.Play(Primitive.GetArrayValue(hitsound, randomhit));
            barrieropacity = 50;
            Shapes.SetOpacity(barrierobj, barrieropacity);
        }

        // barriermovetimer is counted up by timers and set back to 0 only here.
        if (Primitive.ConvertToBoolean(Primitive.op_Or(Primitive.op_Or(barriermovetimer > 200, barrierx > scrwidth), barriery > scrheight)))
        {
            barrierx = Math.GetRandomNumber(scrwidth);
            barriery = Math.GetRandomNumber(scrheight);
            Shapes.Move(barrierobj, barrierx, barriery);
            barriermovetimer = 0;
        }
    }

    /// <summary>
    /// On the 600th frame of a game, spawns a 25-pixel red circle at the top-left corner. On each
    /// later frame it moves a sixtieth of its distance toward the player centre, so it closes in
    /// fast from far away and slowly near the player. A hit needs a centre distance under 50 pixels
    /// and bulletdamagetimer above 200, so the circle takes at most one life per 201 frames.
    /// </summary>
    internal static void homingbullet()
    {
        if (Primitive.ConvertToBoolean(score == 600))
        {
            bulletx = 0;
            bullety = 0;
            bulletsize = 25;
            GraphicsWindow.PenWidth = 2;
            GraphicsWindow.PenColor = "Crimson";
            GraphicsWindow.BrushColor = "#8c0d26";
            bullet = Shapes.AddEllipse(bulletsize, bulletsize);
            bulletdamagetimer = 0;
        }

        // For example, with the player 300 pixels right of and 400 below the circle, dif is 500
        // and the circle moves 5 right and about 6.7 down this frame.
        if (Primitive.ConvertToBoolean(score > 600))
        {
            difx = playerx - bulletx;
            dify = playery - bullety;
            // dif is measured before the move, so the hit test below uses the distance at the
            // start of the frame.
            dif = Math.SquareRoot(Math.Power(difx, 2) + Math.Power(dify, 2));
            bulletx = bulletx + difx / 60;
            bullety = bullety + dify / 60;
            // Subtracting half the size turns the stored centre into the corner that Shapes.Move
            // takes.
            Shapes.Move(bullet, bulletx - bulletsize / 2, bullety - bulletsize / 2);
            if (Primitive.ConvertToBoolean(Primitive.op_And(dif < 50, bulletdamagetimer > 200)))
            {
                lives = lives - 1;
                bulletdamagetimer = 0;
                randomhit = Math.GetRandomNumber(4);
                Sound.Stop(Primitive.GetArrayValue(hitsound, randomhit));
                Sound.Play(Primitive.GetArrayValue(hitsound, randomhit));
            }
        }
    }
}

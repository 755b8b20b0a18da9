// Replacement for the Small Basic runtime library, which no registry serves: written from the calls
// in src/_SmallBasicProgram.cs, with only the members that it uses. The window is a real Windows
// Forms window on a thread of its own; the calls change a scene that the window paints.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.SmallBasic.Library
{
    public delegate void SmallBasicCallback();

    public static class GraphicsWindow
    {
        private static Color brush = Color.SlateBlue;
        private static Color pen = Color.Black;
        private static float penWidth = 2;
        private static float fontSize = 12;
        private static bool fontBold = true;
        private static SmallBasicCallback keyDown;

        public static Primitive Width
        {
            get => Window.Get().width;
            set => Window.Get().SetSize(value.Number, Window.Get().height);
        }

        public static Primitive Height
        {
            get => Window.Get().height;
            set => Window.Get().SetSize(Window.Get().width, value.Number);
        }

        public static Primitive Title
        {
            set => Window.Get().Post(window => window.Text = value.ToString());
        }

        public static Primitive BackgroundColor
        {
            set => Window.Get().Change(window => window.background = ColorTranslator.FromHtml(value.ToString()));
        }

        public static Primitive CanResize
        {
            set => Window.Get().Post(window =>
            {
                window.FormBorderStyle = Primitive.ConvertToBoolean(value) ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
                window.MaximizeBox = Primitive.ConvertToBoolean(value);
                window.SetSize(window.width, window.height);
            });
        }

        public static Primitive PenWidth
        {
            set => penWidth = (float)value.Number;
        }

        public static Primitive PenColor
        {
            set => pen = ColorTranslator.FromHtml(value.ToString());
        }

        public static Primitive BrushColor
        {
            set => brush = ColorTranslator.FromHtml(value.ToString());
        }

        public static Primitive FontSize
        {
            set => fontSize = (float)value.Number;
        }

        public static Primitive FontBold
        {
            set => fontBold = Primitive.ConvertToBoolean(value);
        }

        public static Primitive MouseX => Window.Get().mouseX;

        public static Primitive MouseY => Window.Get().mouseY;

        public static Primitive LastKey { get; private set; }

        /// <summary>Holds one handler: a later one replaces the one before.</summary>
        public static event SmallBasicCallback KeyDown
        {
            add => keyDown = value;
            remove => keyDown = null;
        }

        internal static void OnKeyDown(string key)
        {
            LastKey = key;
            keyDown?.Invoke();
        }

        public static void Clear() => Window.Get().Change(window =>
        {
            window.drawings.Clear();
            window.shapes.Clear();
        });

        public static void DrawText(Primitive x, Primitive y, Primitive text)
        {
            var textBrush = new SolidBrush(brush);
            var font = Font();
            Window.Get().Change(window => window.drawings.Add(graphics => graphics.DrawString(text.ToString(), font, textBrush, (float)x.Number, (float)y.Number)));
        }

        public static void FillRectangle(Primitive x, Primitive y, Primitive width, Primitive height)
        {
            var fill = new SolidBrush(brush);
            Window.Get().Change(window => window.drawings.Add(graphics => graphics.FillRectangle(fill, (float)x.Number, (float)y.Number, (float)width.Number, (float)height.Number)));
        }

        public static void DrawRectangle(Primitive x, Primitive y, Primitive width, Primitive height)
        {
            var outline = new Pen(pen, penWidth);
            Window.Get().Change(window => window.drawings.Add(graphics => graphics.DrawRectangle(outline, (float)x.Number, (float)y.Number, (float)width.Number, (float)height.Number)));
        }

        private static Font Font() => new Font(FontFamily.GenericSansSerif, System.Math.Max(1, fontSize), fontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);

        /// <summary>A shape that takes the brush, pen and font of this moment.</summary>
        internal static Shape NewShape(string kind) => new Shape { Kind = kind, Brush = brush, Pen = pen, PenWidth = penWidth, Font = Font() };
    }

    public static class Shapes
    {
        private static int count;

        public static Primitive AddRectangle(Primitive width, Primitive height) => Add("Rectangle", (float)width.Number, (float)height.Number);

        public static Primitive AddEllipse(Primitive width, Primitive height) => Add("Ellipse", (float)width.Number, (float)height.Number);

        public static Primitive AddText(Primitive text) => Add("Text", 0, 0, text.ToString());

        /// <summary>
        /// Here AddImage only reads a file from disk, through LocalPath; Small Basic's own
        /// Shapes.AddImage also takes the name of an image loaded by ImageList or a web address.
        /// </summary>
        public static Primitive AddImage(Primitive imageName)
        {
            var image = Image.FromFile(Program.LocalPath(imageName));
            return Add("Image", image.Width, image.Height, null, image);
        }

        private static Primitive Add(string kind, float width, float height, string text = null, Image image = null)
        {
            var shape = GraphicsWindow.NewShape(kind);
            shape.Name = kind + Interlocked.Increment(ref count);
            shape.Width = width;
            shape.Height = height;
            shape.Text = text;
            shape.Image = image;
            Window.Get().Change(window => window.shapes.Add(shape));
            return shape.Name;
        }

        public static void Move(Primitive shapeName, Primitive x, Primitive y) => Change(shapeName, shape =>
        {
            shape.X = (float)x.Number;
            shape.Y = (float)y.Number;
        });

        public static void Rotate(Primitive shapeName, Primitive angle) => Change(shapeName, shape => shape.Angle = (float)angle.Number);

        public static void SetOpacity(Primitive shapeName, Primitive level) => Change(shapeName, shape => shape.Opacity = (int)System.Math.Max(0, System.Math.Min(100, level.Number)));

        public static void ShowShape(Primitive shapeName) => Change(shapeName, shape => shape.Hidden = false);

        public static void HideShape(Primitive shapeName) => Change(shapeName, shape => shape.Hidden = true);

        public static void SetText(Primitive shapeName, Primitive text) => Change(shapeName, shape => shape.Text = text.ToString());

        public static void Remove(Primitive shapeName) => Window.Get().Change(window => window.shapes.RemoveAll(shape => shape.Name == shapeName.ToString()));

        /// <summary>A name that no longer exists is ignored.</summary>
        private static void Change(Primitive shapeName, Action<Shape> change) => Window.Get().Change(window =>
        {
            var shape = window.shapes.Find(each => each.Name == shapeName.ToString());
            if (shape != null)
            {
                change(shape);
            }
        });
    }

    public static class Mouse
    {
        public static Primitive IsLeftButtonDown => Primitive.FromBoolean(Window.Get().leftDown);

        public static Primitive IsRightButtonDown => Primitive.FromBoolean(Window.Get().rightDown);
    }

    public static class Desktop
    {
        public static Primitive Width => Window.Get().desktopWidth;

        public static Primitive Height => Window.Get().desktopHeight;
    }

    internal sealed class Shape
    {
        internal string Name, Kind, Text;
        internal float X, Y, Width, Height, Angle, PenWidth;
        internal int Opacity = 100;
        internal bool Hidden;
        internal Color Brush, Pen;
        internal Font Font;
        internal Image Image;

        internal Shape Copy() => (Shape)MemberwiseClone();

        /// <summary>Paints the shape with its top-left corner at X, Y, turned about its centre.</summary>
        internal void Paint(Graphics graphics)
        {
            graphics.TranslateTransform(X + Width / 2, Y + Height / 2);
            graphics.RotateTransform(Angle);
            graphics.TranslateTransform(-Width / 2, -Height / 2);
            var alpha = Opacity * 255 / 100;
            using (var fill = new SolidBrush(Color.FromArgb(alpha, Brush)))
            using (var outline = new Pen(Color.FromArgb(alpha, Pen), PenWidth))
            {
                if (Image != null)
                {
                    graphics.DrawImage(Image, 0, 0, Width, Height);
                }
                else if (Text != null)
                {
                    graphics.DrawString(Text, Font, fill, 0, 0);
                }
                else if (Kind == "Ellipse")
                {
                    graphics.FillEllipse(fill, 0, 0, Width, Height);
                    graphics.DrawEllipse(outline, 0, 0, Width, Height);
                }
                else
                {
                    graphics.FillRectangle(fill, 0, 0, Width, Height);
                    graphics.DrawRectangle(outline, 0, 0, Width, Height);
                }
            }

            graphics.ResetTransform();
        }
    }

    /// <summary>
    /// The window, opened on first use. Drawings and shapes are kept under a lock and painted at
    /// most every 15 ms, so that the program's own thread never waits for the window.
    /// </summary>
    internal sealed class Window : Form
    {
        private static readonly object starting = new object();
        private static volatile Window current;
        private volatile bool changed = true;
        internal readonly List<Action<Graphics>> drawings = new List<Action<Graphics>>();
        internal readonly List<Shape> shapes = new List<Shape>();
        internal Color background = Color.White;
        internal double width = 624, height = 444;
        internal volatile int mouseX, mouseY;
        internal volatile bool leftDown, rightDown;
        internal readonly int desktopWidth = Screen.PrimaryScreen.Bounds.Width, desktopHeight = Screen.PrimaryScreen.Bounds.Height;

        private Window()
        {
            DoubleBuffered = true;
            ClientSize = new Size((int)width, (int)height);
            var timer = new System.Windows.Forms.Timer { Interval = 15, Enabled = true };
            timer.Tick += delegate
            {
                var cursor = PointToClient(MousePosition);
                mouseX = cursor.X;
                mouseY = cursor.Y;
                if (changed)
                {
                    changed = false;
                    Invalidate();
                }
            };
            MouseMove += (sender, e) =>
            {
                mouseX = e.X;
                mouseY = e.Y;
            };
            MouseDown += (sender, e) => SetButton(e.Button, true);
            MouseUp += (sender, e) => SetButton(e.Button, false);
            KeyDown += (sender, e) => GraphicsWindow.OnKeyDown(e.KeyCode.ToString());
            FormClosed += delegate { Environment.Exit(0); };
        }

        internal static Window Get()
        {
            if (current == null)
            {
                lock (starting)
                {
                    if (current == null)
                    {
                        var ready = new ManualResetEvent(false);
                        var thread = new Thread(() =>
                        {
                            var window = new Window();
                            window.Shown += delegate
                            {
                                current = window;
                                ready.Set();
                            };
                            Application.Run(window);
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        ready.WaitOne();
                    }
                }
            }

            return current;
        }

        private void SetButton(MouseButtons button, bool down)
        {
            if (button == MouseButtons.Left)
            {
                leftDown = down;
            }
            else if (button == MouseButtons.Right)
            {
                rightDown = down;
            }
        }

        /// <summary>Runs a change of the scene under its lock; the window repaints soon after.</summary>
        internal void Change(Action<Window> change)
        {
            lock (shapes)
            {
                change(this);
                changed = true;
            }
        }

        /// <summary>Runs a change of the form itself on the window's thread, without waiting.</summary>
        internal void Post(Action<Window> change) => BeginInvoke((Action)(() => change(this)));

        /// <summary>Sets the inner area's size, which reads back at once.</summary>
        internal void SetSize(double newWidth, double newHeight)
        {
            width = newWidth;
            height = newHeight;
            Post(window => window.ClientSize = new Size((int)newWidth, (int)newHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            List<Action<Graphics>> drawn;
            List<Shape> shown;
            lock (shapes)
            {
                drawn = new List<Action<Graphics>>(drawings);
                shown = shapes.FindAll(shape => !shape.Hidden).ConvertAll(shape => shape.Copy());
            }

            e.Graphics.Clear(background);
            drawn.ForEach(drawing => drawing(e.Graphics));
            shown.ForEach(shape => shape.Paint(e.Graphics));
        }
    }
}

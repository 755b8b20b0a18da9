// Replacement for the Small Basic runtime library, which no registry serves: written from the calls
// in src/_SmallBasicProgram.cs, with only the members that it uses.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.SmallBasic.Library
{
    public static class Math
    {
        private static readonly Random random = new Random();

        /// <summary>A whole number from 1 to maxNumber.</summary>
        public static Primitive GetRandomNumber(Primitive maxNumber)
        {
            lock (random)
            {
                return random.Next(System.Math.Max(1, (int)maxNumber.Number)) + 1;
            }
        }

        public static Primitive ArcTan(Primitive tangent) => System.Math.Atan(tangent.Number);

        public static Primitive GetDegrees(Primitive angle) => angle.Number * 180 / System.Math.PI;

        public static Primitive Abs(Primitive number) => System.Math.Abs(number.Number);

        public static Primitive SquareRoot(Primitive number) => System.Math.Sqrt(number.Number);

        public static Primitive Power(Primitive baseNumber, Primitive exponent) => System.Math.Pow(baseNumber.Number, exponent.Number);
    }

    public static class Clock
    {
        public static Primitive ElapsedMilliseconds => (DateTime.Now - new DateTime(1900, 1, 1)).TotalMilliseconds;
    }

    public static class Program
    {
        /// <summary>The folder of the running program, without a separator at its end.</summary>
        public static Primitive Directory => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

        public static void Delay(Primitive milliseconds) => Thread.Sleep(TimeSpan.FromMilliseconds(milliseconds.Number));

        public static void End() => Environment.Exit(0);

        /// <summary>The program writes paths with backslashes; this system may want another separator.</summary>
        internal static string LocalPath(Primitive path) => path.ToString().Replace('\\', System.IO.Path.DirectorySeparatorChar);
    }

    public static class File
    {
        /// <summary>Line lineNumber of the file, or the empty text when the file or the line is missing.</summary>
        public static Primitive ReadLine(Primitive filePath, Primitive lineNumber)
        {
            var lines = Lines(filePath);
            var index = (int)lineNumber.Number - 1;
            return index >= 0 && index < lines.Count ? lines[index] : "";
        }

        /// <summary>Sets line lineNumber of the file, making the file and the lines before it if needed.</summary>
        public static void WriteLine(Primitive filePath, Primitive lineNumber, Primitive contents)
        {
            var lines = Lines(filePath);
            var index = (int)lineNumber.Number - 1;
            while (lines.Count <= index)
            {
                lines.Add("");
            }

            lines[index] = contents.ToString();
            System.IO.File.WriteAllLines(Program.LocalPath(filePath), lines);
        }

        private static List<string> Lines(Primitive filePath)
        {
            var path = Program.LocalPath(filePath);
            return new List<string>(System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path) : new string[0]);
        }
    }

    /// <summary>
    /// Stand-in for the sound device, which this machine lacks: Play writes the file it was given on
    /// standard output, and Stop has nothing to stop.
    /// </summary>
    public static class Sound
    {
        public static void Play(Primitive filePath) => Console.WriteLine("Sound: " + Program.LocalPath(filePath));

        public static void Stop(Primitive filePath)
        {
        }
    }

    public static class TextWindow
    {
        /// <summary>This program shows no text window, so there is nothing to pause for.</summary>
        public static void PauseIfVisible()
        {
        }
    }
}

namespace Microsoft.SmallBasic.Library.Internal
{
    public static class SmallBasicApplication
    {
        public static void BeginProgram()
        {
        }

        public static void EndProgram()
        {
        }
    }
}

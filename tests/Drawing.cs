using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Opens a drawing file written from the given lines, as the host opens a drawing.</summary>
    public static class Drawing
    {
        public static Document Open(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), "drawing-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(path, lines);
            return Application.DocumentManager.Open(path);
        }

        /// <summary>Answers the command-line prompts that follow with these lines.</summary>
        public static void Answer(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        }
    }
}

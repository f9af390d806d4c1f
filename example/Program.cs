using System.IO;

namespace Example
{
    /// <summary>
    /// The start: loads the plug-in into the stand-in game and runs it from a script file, or
    /// from standard input without one. Usage: [script] [--config DIR] (default BepInEx/config).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string script = null, config = Path.Combine("BepInEx", "config");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--config" && i + 1 < args.Length) config = args[++i];
                else script = args[i];
            }
            var host = new Host(World.Start(config));
            using (TextReader input = script == null ? System.Console.In : File.OpenText(script))
                host.Run(input, System.Console.Out);
            return 0;
        }
    }
}

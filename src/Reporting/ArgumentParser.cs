/*
 * Checks that the command line names a server instance, a catalog and a cube, copies them into the
 * caller's ArgumentOptions, and prints a usage line otherwise.
 */
using System;

namespace Reporting
{
    public class ArgumentOptions
    {
        public string ServerInstanceName;
        public string CatalogName;
        public string CubeName;
    }

    public static class ArgumentParser
    {
        public static bool WellFormed(string[] args, ArgumentOptions options)
        {
            // Arguments past the third are ignored, and an empty string counts as missing; on
            // false, options is left untouched.
            if (args.Length < 3 || string.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]) || string.IsNullOrEmpty(args[2]))
            {
                Console.WriteLine("Usage: CubeManager <server instance> <catalog> <cube name>");
                return false;
            }
            options.ServerInstanceName = args[0];
            options.CatalogName = args[1];
            options.CubeName = args[2];
            return true;
        }
    }
}

using System;

namespace Reporting
{
    public class ArgumentOptions
    {
        public string ay;
        public string az;
        public string ba;
    }

    public static class ArgumentParser
    {
        public static bool WellFormed(string[] args, ArgumentOptions options)
        {
            if (args.Length < 3 || string.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]) || string.IsNullOrEmpty(args[2]))
            {
                Console.WriteLine("Usage: CubeManager <server instance> <catalog> <cube name>");
                return false;
            }
            options.ay = args[0];
            options.az = args[1];
            options.ba = args[2];
            return true;
        }
    }
}

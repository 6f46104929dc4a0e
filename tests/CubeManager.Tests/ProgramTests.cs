/*
 * Starts the program through its entry point, found by reflection on the assembly that holds
 * MdxScriptProcessor, and checks what it returns for an incomplete and a complete command line.
 * The second test copies stubs/ExampleServer into a temp folder and runs there, so the example
 * files themselves are never rewritten.
 */
using System;
using System.IO;
using App.Processing;
using Xunit;

namespace CubeManager.Tests
{
    public class ProgramTests
    {
        static int Main(params string[] args)
        {
            try
            {
                // Wrapping args in an object[] makes Invoke pass it as the single string[]
                // parameter rather than spread it out. The int cast needs an entry point that
                // returns int.
                return (int)typeof(MdxScriptProcessor).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }

        [Fact]
        public void StartWithAMissingArgumentReturnsMinusOne()
        {
            Assert.Equal(-1, Main("ExampleServer", "Sales"));
        }

        [Fact]
        public void StartOnTheExampleServerInjectsTheRecordsRows()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until a parent holds stubs/ExampleServer.
            while (!Directory.Exists(Path.Combine(root, "stubs", "ExampleServer")))
                root = Path.GetDirectoryName(root);
            string scratch = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string example = Path.Combine(root, "stubs", "ExampleServer");
            foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
            {
                // The + 1 skips the separator after the example folder and leaves the path
                // relative to it.
                string copy = Path.Combine(scratch, "ExampleServer", file.Substring(example.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string directory = Environment.CurrentDirectory;
            // Server.Connect here opens the server name as a folder, so ExampleServer resolves
            // against the current directory, which the finally block restores.
            Environment.CurrentDirectory = scratch;
            try
            {
                Assert.Equal(0, Main("ExampleServer", "Sales", "Sales"));
            }
            finally
            {
                Environment.CurrentDirectory = directory;
            }
            Assert.Contains("<InjectionBegin UniqueId='Products'/>[Product].[Product].&[Bikes], [Product].[Product].&[Helmets], [Product].[Product].&[Gloves]<InjectionEnd UniqueId='Products'/>",
                File.ReadAllText(Path.Combine(scratch, "ExampleServer", "Sales", "Sales.mdx")));
        }
    }
}

// Stand-in for the Analysis Services client library and its server, which can't be had here.
// It keeps a server as a folder: each subfolder is a database, each <cube>.mdx file in it is
// that cube's calculation script, and each <name>.ds file holds the connection string of the
// data source <name>; a data source's ID is its name. Only the members that the program calls are here.
using System;
using System.IO;

namespace Microsoft.AnalysisServices
{
    public class AmoException : Exception
    {
        public AmoException(string message) : base(message)
        {
        }
    }

    public class Server
    {
        public string Name { get; private set; }
        public DatabaseCollection Databases { get; private set; }

        /// <summary>
        /// This stub reads the connection string as a folder path and never opens a session, unlike
        /// Analysis Services, where Server.Connect takes a connection string and connects to that
        /// server instance.
        /// </summary>
        public void Connect(string connectionString)
        {
            DirectoryInfo folder = new DirectoryInfo(connectionString);
            if (!folder.Exists)
                throw new AmoException("Server folder not found: " + connectionString);
            Name = folder.Name;
            Databases = new DatabaseCollection(folder.FullName);
        }
    }

    public class DatabaseCollection
    {
        private readonly string path;

        internal DatabaseCollection(string path)
        {
            this.path = path;
        }

        public Database GetByName(string name)
        {
            string folder = Path.Combine(path, name);
            if (!Directory.Exists(folder))
                throw new AmoException("Database not found: " + name);
            return new Database(folder);
        }
    }

    public class Database
    {
        public CubeCollection Cubes { get; private set; }
        public DataSourceCollection DataSources { get; private set; }

        internal Database(string folder)
        {
            Cubes = new CubeCollection(folder);
            DataSources = new DataSourceCollection(folder);
        }
    }

    public class CubeCollection
    {
        private readonly string folder;

        internal CubeCollection(string folder)
        {
            this.folder = folder;
        }

        public Cube GetByName(string name)
        {
            string file = Path.Combine(folder, name + ".mdx");
            if (!File.Exists(file))
                throw new AmoException("Cube not found: " + name);
            Cube cube = new Cube();
            cube.MdxScripts.Add(new MdxScript(file));
            return cube;
        }
    }

    public class Cube
    {
        public MdxScriptCollection MdxScripts { get; private set; }

        public Cube()
        {
            MdxScripts = new MdxScriptCollection();
        }
    }

    public class MdxScriptCollection : System.Collections.ObjectModel.Collection<MdxScript>
    {
    }

    public class MdxScript
    {
        private readonly string file;
        public CommandCollection Commands { get; private set; }

        internal MdxScript(string file)
        {
            this.file = file;
            Commands = new CommandCollection();
            Commands.Add(new Command { Text = File.ReadAllText(file) });
        }

        /// <summary>
        /// This stub writes only the first command's text back to the .mdx file, unlike Analysis
        /// Services, where MdxScript.Update sends the script's changes to the server.
        /// </summary>
        public void Update()
        {
            File.WriteAllText(file, Commands[0].Text);
        }
    }

    public class CommandCollection : System.Collections.ObjectModel.Collection<Command>
    {
    }

    public class Command
    {
        public string Text { get; set; }
    }

    public class DataSourceCollection
    {
        private readonly string folder;

        internal DataSourceCollection(string folder)
        {
            this.folder = folder;
        }

        public bool ContainsName(string name)
        {
            return File.Exists(Path.Combine(folder, name + ".ds"));
        }

        public bool Contains(string id)
        {
            return ContainsName(id);
        }

        public DataSource GetByName(string name)
        {
            return new DataSource { ConnectionString = File.ReadAllText(Path.Combine(folder, name + ".ds")).Trim() };
        }

        public DataSource this[string id]
        {
            get { return GetByName(id); }
        }
    }

    public class DataSource
    {
        public string ConnectionString { get; set; }
    }
}

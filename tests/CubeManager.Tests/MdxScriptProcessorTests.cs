/*
 * Runs MdxScriptProcessor from start to end against a server kept as a folder. Each test builds
 * the Db/Cube.mdx script from commented injection records and their begin and end tags, runs the
 * processor, and reads the file back to check which tags got new rows and which records were saved
 * as Completed or Failed. Run sets up the processor and its StatusMsg event and reads the exit
 * code from the process-wide Environment.ExitCode before resetting it. That shared state is why
 * the tests don't run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using App.Events;
using App.Injection.Models;
using App.Processing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CubeManager.Tests
{
    // Each test keeps a stand-in server folder <temp>/Srv with database Db and cube Cube.
    public class MdxScriptProcessorTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random temp
        /// folder, and no script is shared between tests.
        /// </summary>
        readonly string server = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Srv");
        /// <summary>
        /// Collects every status event raised during Run, so tests can look for an error by its
        /// level and text.
        /// </summary>
        readonly List<StatusEventArgs> messages = new List<StatusEventArgs>();

        string ScriptFile { get { return Path.Combine(server, "Db", "Cube.mdx"); } }

        void WriteScript(string script)
        {
            Directory.CreateDirectory(Path.Combine(server, "Db"));
            File.WriteAllText(ScriptFile, script);
        }

        /// <summary>
        /// Builds one injection record as XML inside an MDX block comment, ended by a newline. The
        /// format, query and connection string are XML-escaped, so the default format &lt;{0}&gt;
        /// is stored as &amp;lt;{0}&amp;gt; and deserializes back to &lt;{0}&gt;. The id and
        /// delimiter go in as given.
        /// </summary>
        static string Record(string id, string connectionString, string query, string format = "<{0}>", string delimiter = ",")
        {
            return string.Format(
                "/*<InjectionRecord UniqueId=\"{0}\"><DelimiterString>{1}</DelimiterString><RowItemStringFormat>{2}</RowItemStringFormat>"
                + "<ProcessStatus>Idle</ProcessStatus><QueryCommand>{3}</QueryCommand><ConnectionString>{4}</ConnectionString></InjectionRecord>*/\n",
                id, delimiter, SecurityElement.Escape(format), SecurityElement.Escape(query), SecurityElement.Escape(connectionString));
        }

        /// <summary>
        /// The default content "old" lets a test see that a record that failed kept its previous
        /// rows between the tags.
        /// </summary>
        static string Tags(string id, string rows = "old")
        {
            return string.Format("<InjectionBegin UniqueId='{0}'/>{1}<InjectionEnd UniqueId='{0}'/>\n", id, rows);
        }

        /// <summary>
        /// Every run uses Incremental mode. The finally block resets the exit code to 0, so a -1
        /// from one run can't carry over into the next test.
        /// </summary>
        int Run(string cube = "Cube")
        {
            MdxScriptProcessor processor = new MdxScriptProcessor();
            processor.ServerInstanceName = server;
            processor.CatalogName = "Db";
            processor.CubeName = cube;
            processor.ProcessMethode = ProcessMethod.Incremental;
            processor.StatusMsg += (s, e) => messages.Add(e);
            try
            {
                processor.RunScript();
                return Environment.ExitCode;
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }

        InjectionRecord Saved(string id)
        {
            // The lazy match stops at the first closing tag, so a neighbouring record isn't
            // swallowed. The id goes into the pattern unescaped. If nothing matches, Value is
            // empty and Deserialize throws.
            Match record = Regex.Match(File.ReadAllText(ScriptFile), "<InjectionRecord UniqueId=\"" + id + "\">[\\s\\S]*?</InjectionRecord>");
            return (InjectionRecord)new XmlSerializer(typeof(InjectionRecord)).Deserialize(new StringReader(record.Value));
        }

        [Fact]
        public void MissingCubeEndsWithMinusOneAndLeavesTheScript()
        {
            // The script holds a valid record, so a file that is unchanged afterwards shows the
            // run stopped before any injection.
            string script = Record("A", "Faking2;", "x") + Tags("A");
            WriteScript(script);

            Assert.Equal(-1, Run("Nope"));
            Assert.Equal(script, File.ReadAllText(ScriptFile));
            Assert.Contains(messages, m => m.Level == StatusLevel.Error && m.Message.Contains("Nope"));
        }

        [Fact]
        public void RecordsAreAllFoundAndABrokenOneIsReported()
        {
            // Record Bad has a ProcessStatus that is not a ProcessState value. It must be reported
            // as an error while the records around it are still injected. Each row goes through
            // its record's format and is joined by the delimiter: a1,a2 with <{0}> and "," gives
            // <a1>,<a2>.
            WriteScript(Record("A", "Faking2;", "a1,a2") + Tags("A")
                + "/*<InjectionRecord UniqueId=\"Bad\"><ProcessStatus>NoSuchState</ProcessStatus></InjectionRecord>*/\n"
                + Record("B", "Faking2;", "b1", "[{0}]") + Tags("B")
                + Record("C", "Faking2;", "c1") + Tags("C") + Record("D", "Faking2;", "d1") + Tags("D"));

            // A record that can't be read still leaves the exit code at 0.
            Assert.Equal(0, Run());

            string script = File.ReadAllText(ScriptFile);
            Assert.Contains(Tags("A", "<a1>,<a2>"), script);
            Assert.Contains(Tags("B", "[b1]"), script);
            Assert.Contains(Tags("D", "<d1>"), script);
            Assert.Equal(ProcessState.Completed, Saved("A").ProcessStatus);
            Assert.Equal(ProcessState.Completed, Saved("B").ProcessStatus);
            Assert.Contains(messages, m => m.Level == StatusLevel.Error && m.Message.Contains("NoSuchState"));
        }

        [Fact]
        public void FailedRecordsAreWrittenBackAndFoundByTheNextRun()
        {
            // These connection strings are paths of XML files, and the query //@v selects every v
            // attribute, so once items.xml holds two items its rows come out as <1>,<2>.
            string xmlFile = Path.Combine(server, "Faking;items.xml");
            string brokenFile = Path.Combine(server, "Faking;broken.xml");
            // The run has three ways to fail: Broken points at a file that isn't well-formed XML,
            // File at a file not yet written, and NoEnd has a begin tag with no end tag.
            WriteScript(Record("Broken", brokenFile, "//@v") + Tags("Broken") + Record("File", xmlFile, "//@v") + Tags("File")
                + Record("NoEnd", "Faking2;", "x") + "<InjectionBegin UniqueId='NoEnd'/>\n");

            File.WriteAllText(brokenFile, "<r><i v='1'/>");
            Run();

            // Failed records are written back into the script with their status and message, while
            // their tags keep the old rows.
            Assert.Equal(ProcessState.Failed, Saved("Broken").ProcessStatus);
            Assert.Equal(ProcessState.Failed, Saved("File").ProcessStatus);
            Assert.Contains("not exist", Saved("File").StatusMessage);
            Assert.Contains(Tags("File"), File.ReadAllText(ScriptFile));
            Assert.Equal(ProcessState.Failed, Saved("NoEnd").ProcessStatus);

            File.WriteAllText(xmlFile, "<r><i v='1'/><i v='2'/></r>");
            // The second run picks up the record saved as Failed. Now that the file exists, it
            // injects the rows and clears StatusMessage to an empty string.
            Run();

            Assert.Contains(Tags("File", "<1>,<2>"), File.ReadAllText(ScriptFile));
            Assert.Equal("", Saved("File").StatusMessage);
        }

        [Fact]
        public void DatabaseRowsAreInjectedThroughTheCubesDataSource()
        {
            string folder = Path.Combine(server, "Db");
            Directory.CreateDirectory(folder);
            // Builds a SQLite table through ODBC with two products, which needs a SQLite3 ODBC
            // driver on the machine.
            using (OdbcConnection connection = new OdbcConnection("Driver=SQLite3;Database=" + Path.Combine(folder, "Srv.db")))
            {
                connection.Open();
                OdbcCommand command = new OdbcCommand("CREATE TABLE Product (Id INTEGER, Name TEXT)", connection);
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO Product VALUES (?, ?)";
                command.Parameters.Add("Id", OdbcType.Int);
                command.Parameters.Add("Name", OdbcType.VarChar);
                string[] names = { "Bikes", "Gloves" };
                for (int id = 0; id < names.Length; id++)
                {
                    command.Parameters[0].Value = id;
                    command.Parameters[1].Value = names[id];
                    command.ExecuteNonQuery();
                }
            }
            // the server's name, Srv, takes the place of DataSource
            File.WriteAllText(Path.Combine(folder, "Warehouse.ds"),
                "Driver=SQLite3;Database=" + Path.Combine(folder, "DataSource.db") + ";Extended Properties=KŇɀ͂");
            // These records give the data source name Warehouse instead of a connection string, so
            // the connection string is taken from Db/Warehouse.ds.
            WriteScript(Record("Names", "Warehouse", "SELECT Name FROM Product ORDER BY Name") + Tags("Names")
                + Record("Ids", "Warehouse", "SELECT Id FROM Product") + Tags("Ids")
                + Record("NoTable", "Warehouse", "SELECT Name FROM Nope") + Tags("NoTable")
                + Record("SqlServer", "Data Source=localhost;Connect Timeout=1", "SELECT Name FROM Product") + Tags("SqlServer"));

            Run();

            string script = File.ReadAllText(ScriptFile);
            // ORDER BY Name gives Bikes before Gloves.
            Assert.Contains(Tags("Names", "<Bikes>,<Gloves>"), script);
            Assert.Contains(Tags("Ids"), script);
            // Ids, NoTable and SqlServer are each expected to end as Failed and keep their old
            // rows. The message for Ids must name the record.
            Assert.Equal(ProcessState.Failed, Saved("Ids").ProcessStatus);
            Assert.Contains("Ids", Saved("Ids").StatusMessage);
            Assert.Equal(ProcessState.Failed, Saved("NoTable").ProcessStatus);
            Assert.Equal(ProcessState.Failed, Saved("SqlServer").ProcessStatus);
        }
    }
}

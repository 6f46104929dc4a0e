/*
 * Console entry point that prints version details and parses the command-line arguments. When they
 * are well formed, it configures a script processor for an incremental run against the named
 * server, catalog and cube. Status events from the processor go to ShowStatusMessage, which writes
 * timestamped text and stops or restarts a console activity indicator around it. The process exit
 * code is whatever System.Environment.ExitCode holds after the run, which the data sources set on
 * failure, or -1 when the arguments are rejected.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;
using App.Events;
using App.Injection.Settings;
using App.Processing;
using App.Injection.Models;
using App.Injection.Providers;
using Reporting;

namespace App.Injection
{
  class Program
  {
    static System.Threading.Thread threadBusy;
    static ThreadRunner cursorTool = new ThreadRunner();
    static ElapsedTimer elapsedTimer = new ElapsedTimer();

    enum RunState : int
    {
      Idle = 0,
      Running,
      Stopped
    }

    static int Main(string[] args)
    {
      StringBuilder arguments = new StringBuilder();
      #region Initialize ()
      MdxScriptProcessor processor = new MdxScriptProcessor();
      ShowVersion();

      ArgumentOptions options = new ArgumentOptions();

      #region Deserialize ...
      if (ArgumentParser.WellFormed(args, options))
      {
        // Subscribed before any setting or run, so status raised during RunScript reaches the
        // console.
        processor.StatusMsg +=
          new StatusMessageHandler(ShowStatusMessage);

        processor.ServerInstanceName = options.ServerInstanceName;
        processor.CatalogName = options.CatalogName;
        processor.CubeName = options.CubeName;
        processor.ProcessMethode =
          ProcessMethod.Incremental;

        arguments.AppendLine(String.Format("ServerInstance a_CubeAdress:{0}", options.ServerInstanceName));
        arguments.AppendLine(String.Format("Catalog a_CatalogName:{0}", options.CatalogName));
        arguments.AppendLine(String.Format("CubeName a_CubeName:{0}", options.CubeName));
        arguments.AppendLine("");

        // Echoes the parsed targets before the run starts, so they appear ahead of any status
        // output.
        Console.WriteLine(arguments);

        processor.RunScript();
        new CodeRequest();

        // Returns the exit code accumulated during the run; it stays 0 unless something set it,
        // such as a provider error code or -100 from a data source.
        return System.Environment.ExitCode;
      }
      
      #endregion

      return -1;
      #endregion
    }

    private static void ShowVersion()
    {
      StringBuilder sb = new StringBuilder();
      Assembly currentProcessAssembly =
          System.Reflection.Assembly.GetExecutingAssembly();
      string Copyright = ((AssemblyCopyrightAttribute)
          currentProcessAssembly.GetCustomAttributes(
          typeof(AssemblyCopyrightAttribute), true)[0]).Copyright;
      string Version = currentProcessAssembly.GetName().Version.ToString();
      sb.AppendLine("");
      sb.AppendLine("CubeManager v1.0.0.0");
      sb.AppendLine(string.Format("{0} {1}", Copyright, Version));
      sb.AppendLine("");
      // IntPtr.Size is 4 or 8 bytes, so this prints 32 or 64 for the bitness of the running
      // process.
      sb.AppendLine("executable runs under " + (IntPtr.Size * 8).ToString() + StringDecoder.Decode("aūɵ"));
      sb.AppendLine("");
      sb.AppendLine();
      Console.WriteLine(sb);
    }

    /// <summary>
    /// Only Trace restarts the activity indicator after writing. Error and Information write and
    /// leave it stopped, Detail stops it without writing anything, and other levels are ignored.
    /// </summary>
    static void ShowStatusMessage(object s, StatusEventArgs e)
    {
      switch (e.Level)
      {
        case StatusLevel.Trace:
          // The indicator is stopped before writing so its frames do not interleave with the
          // message text.
          cursorTool.Stop();
          Console.Write(
            String.Format("{0} {1}",
            System.DateTime.Now.ToString(),
            e.Message));
          cursorTool.Start();
          return;
        case StatusLevel.Detail:
          cursorTool.Stop();
          return;
        case StatusLevel.Error:
          cursorTool.Stop();
          Console.Write(
            String.Format("{0}<FATAL>\n {1}",
            System.DateTime.Now.ToString(),
            e.Message));
          return;
        case StatusLevel.Information:
          cursorTool.Stop();
          Console.Write(
            String.Format("{0}\n {1}",
            System.DateTime.Now.ToString(),
            e.Message));
          break;
      }
    }
  }
}

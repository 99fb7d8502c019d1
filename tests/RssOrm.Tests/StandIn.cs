using System;
using System.IO;
using System.Linq;

namespace RssOrm.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in in this process with a database of its own on a free port,
    /// and points RSSORM_CONNECTION at it. The setting is process-wide, so the tests that use it
    /// share one collection and never run in parallel.
    /// </summary>
    static class StandIn
    {
        public const string Collection = "RSSORM_CONNECTION";

        public static void Connect(params string[] scripts)
        {
            PointAt(SqlServer.Program.Start(0, scripts.Select(s => Path.Combine(AppContext.BaseDirectory, "sql", s)).ToArray()));
        }

        public static void PointAt(int port)
        {
            Environment.SetEnvironmentVariable("RSSORM_CONNECTION", $"Data Source=127.0.0.1,{port};User ID=sa;Password=x;Connect Timeout=2");
        }
    }
}

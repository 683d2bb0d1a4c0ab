/*
 * Provides a fact attribute that skips database tests on processors with no native SQLite library,
 * and a builder that gives each test its own database. Create copies the seed file into a new
 * temporary directory and points DataDirectory at it. It then runs the base script and each
 * numbered upgrade script, and stamps the version.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace FenvaRen.Tests
{
    /// <summary>
    /// A fact that needs the local SQLite database; skipped where no native SQLite library is served.
    /// </summary>
    public sealed class DatabaseFactAttribute : FactAttribute
    {
        public DatabaseFactAttribute()
        {
            // Only x64 and x86 processes run these tests; on Arm64, for example, the fact is
            // reported as skipped.
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64 && RuntimeInformation.ProcessArchitecture != Architecture.X86)
            {
                Skip = "No System.Data.SQLite package served here has a native library for " + RuntimeInformation.ProcessArchitecture;
            }
        }
    }

    /// <summary>
    /// Builds a fresh database the way App.InitializeDatabase does: the seed copied to DataDirectory,
    /// dbScript-0 run statement by statement, then the numbered scripts up to databaseVersion.
    /// </summary>
    public static class TestDatabase
    {
        public static string Create()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string directory = Path.Combine(Path.GetTempPath(), "FenvaRenTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            File.Copy(Path.Combine(baseDirectory, "OriginalDatabase", "FenvaRen.db"), Path.Combine(directory, "FenvaRen.db"));
            // DataDirectory is set for the whole AppDomain, so the latest Create call decides the
            // directory that every later lookup of it sees.
            AppDomain.CurrentDomain.SetData("DataDirectory", directory);

            int latestVersion = Convert.ToInt32(ConfigurationManager.AppSettings["databaseVersion"]);
            using (var connection = new SQLiteConnection(ConfigurationManager.ConnectionStrings["SQLiteDbConnectionString"].ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // The base script is split on every ';', and each piece runs as its own command.
                string[] queries = File.ReadAllText(Path.Combine(baseDirectory, "DbScripts", "dbScript-0.txt")).Split(';');
                for (int i = 0; i < queries.Length; i++)
                {
                    command.CommandText = queries[i];
                    // A SQLiteException is ignored only for pieces at odd positions (the second,
                    // the fourth and so on). A failure at an even position, or any other
                    // exception, fails Create.
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SQLiteException) when (i % 2 == 1)
                    {
                    }
                }
                // Scripts 1 to databaseVersion each run as one command, in order. With a version
                // of 0, none of them run.
                for (int version = 1; version <= latestVersion; version++)
                {
                    command.CommandText = File.ReadAllText(Path.Combine(baseDirectory, "DbScripts", $"dbScript-{version}.txt"));
                    command.ExecuteNonQuery();
                }
                command.CommandText = "UPDATE AppSettings SET DatabaseVersion = @version";
                command.Parameters.AddWithValue("@version", latestVersion);
                command.ExecuteNonQuery();
            }
            return directory;
        }
    }
}

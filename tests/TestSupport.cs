using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

// The readers and imports use the working directory and one shared database: run tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestSupport
    {
        // The SQL Server stand-in that .ci/run starts.
        public static readonly string DataSource = "127.0.0.1," + (Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "14330");

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mt-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Writes the shipped MT.exe.prog.config into a new folder with the given children changed
        // (pairs of name, value) and makes that folder the working directory, where the readers look.
        public static string UseConfig(params string[] changes)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MT.exe.prog.config"));
            for (int i = 0; i < changes.Length; i += 2)
            {
                doc.SelectSingleNode("//xImport/" + changes[i]).InnerText = changes[i + 1];
            }
            string dir = NewFolder();
            doc.Save(Path.Combine(dir, "MT.exe.prog.config"));
            Directory.SetCurrentDirectory(dir);
            return dir;
        }

        // The first column of the first row; values are bound to @p0, @p1, ...
        public static object Scalar(string catalog, string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection("Data Source=" + DataSource + ";Initial Catalog=" + catalog + ";User=test;Password=test;Connect Timeout=30"))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}

// Tests of rfimg2tif: each runs the built program as its user does, in its own process, on its own copy
// of the program and its config, with its own fax folder (RFCOMAPI_FAXDIR) and output folder, against
// the SQL Server stand-in that .ci/run started (TestSupport.DataSource).
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temp tree from the
    /// constructor, and Dispose deletes all of it.
    /// </summary>
    public class Rfimg2tifTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no dashes) keeps instances from sharing folders.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rfimg2tif-" + Guid.NewGuid().ToString("N"));

        private string ExeDir { get { return Path.Combine(_dir, "bin"); } }
        private string FaxDir { get { return Path.Combine(_dir, "faxes"); } }
        private string OutDir { get { return Path.Combine(_dir, "out"); } }
        /// <summary>
        /// The config copy that Setup rewrites before a run and that LastFaxId reads back after the
        /// program has updated it.
        /// </summary>
        private string Config { get { return Path.Combine(ExeDir, "rfimg2tif.exe.config"); } }

        public Rfimg2tifTests()
        {
            // Fails early, with a clear message, if the build did not place the program beside the
            // test binaries.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rfimg2tif.exe")), "rfimg2tif.exe is not beside the tests");
            Directory.CreateDirectory(ExeDir);
            Directory.CreateDirectory(FaxDir);
            Directory.CreateDirectory(OutDir);
            // The program, its config and RFCOMAPILib.dll are copied together, so the program
            // finds its library and writes config changes only into this test's copy.
            foreach (string name in new[] { "rfimg2tif.exe", "rfimg2tif.exe.config", "RFCOMAPILib.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(ExeDir, name));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void MovesEachFaxsFirstAttachmentAndSavesLastFaxId()
        {
            // LastFaxId 100, at most 10 records, and three handles in Documents; 102 gets no fax
            // folder.
            Setup(100, 10, 101, 102, 103);
            AddFax(101, "1.tif", "2.tif");
            AddFax(103, "1.tif", "2.tif");

            string console = Run();

            // Only each fax's first attachment is moved, renamed to <handle>.tif.
            Assert.Equal(new[] { "101.tif", "103.tif" }, Directory.GetFiles(OutDir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("fax 101 1.tif", File.ReadAllText(Path.Combine(OutDir, "101.tif")));
            Assert.Equal("fax 103 1.tif", File.ReadAllText(Path.Combine(OutDir, "103.tif")));
            // The second attachment stays behind in the fax folder.
            Assert.Equal(new[] { "2.tif" }, Directory.GetFiles(Path.Combine(FaxDir, "101")).Select(Path.GetFileName));
            Assert.Equal(new[] { "2.tif" }, Directory.GetFiles(Path.Combine(FaxDir, "103")).Select(Path.GetFileName));
            // One log line per handle, in order; 102's line has the " - 102 - " form and no file
            // name.
            string[] log = LogLines();
            Assert.Equal(3, log.Length);
            Assert.EndsWith(" - 101.tif", log[0]);
            Assert.Contains(" - 102 - ", log[1]);
            Assert.EndsWith(" - 103.tif", log[2]);
            // The same line is also written to standard output.
            Assert.Contains(log[2], console);
            Assert.Equal("103", LastFaxId());

            // Nothing in Documents is above 103 now, so this run moves nothing and adds no log
            // line.
            Run();

            Assert.Equal(2, Directory.GetFiles(OutDir).Length);
            Assert.Equal(3, LogLines().Length);
            Assert.Equal("103", LastFaxId());
        }

        [Fact]
        public void MaxRecordsOneMovesOneFaxARun()
        {
            // MaxRecords 1 with two waiting faxes.
            Setup(200, 1, 201, 202);
            AddFax(201, "1.tif");
            AddFax(202, "1.tif");

            Run();
            Assert.Equal(new[] { "201.tif" }, Directory.GetFiles(OutDir).Select(Path.GetFileName));
            // After one run only 201 is done, and LastFaxId marks where the next run starts.
            Assert.Equal("201", LastFaxId());

            Run();
            Assert.Equal(new[] { "201.tif", "202.tif" }, Directory.GetFiles(OutDir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("202", LastFaxId());
        }

        [Fact]
        public void FaxWhoseDestinationExistsIsLoggedAndSkipped()
        {
            Setup(300, 10, 301);
            AddFax(301, "1.tif");
            // An existing destination file that the program must not overwrite.
            File.WriteAllText(Path.Combine(OutDir, "301.tif"), "earlier");

            Run();

            Assert.Equal("earlier", File.ReadAllText(Path.Combine(OutDir, "301.tif")));
            Assert.True(File.Exists(Path.Combine(FaxDir, "301", "1.tif")));
            Assert.Contains(" - 301 - Destination file already exists: ", LogLines().Single());
            // LastFaxId stays at 300: a skipped fax does not move it forward.
            Assert.Equal("300", LastFaxId());
        }

        [Fact]
        public void FaxWhoseSourceFileIsMissingIsLoggedAndSkipped()
        {
            Setup(400, 10, 401);
            // The program runs with MONO_IOMAP=all, so it reads a backslash as a folder separator: this
            // attachment names the file 1.tif in a folder "gone" that does not exist. touch, not File,
            // makes it, as this process may map the backslash too.
            Directory.CreateDirectory(Path.Combine(FaxDir, "401"));
            // WaitForExit makes sure the file exists before Run starts the program.
            Process.Start("touch", "\"" + Path.Combine(FaxDir, "401", @"gone\1.tif") + "\"").WaitForExit();

            Run();

            Assert.Empty(Directory.GetFiles(OutDir));
            Assert.Contains(" - 401 - Source file does not exist: ", LogLines().Single());
            // The missing source also leaves LastFaxId at 400.
            Assert.Equal("400", LastFaxId());
        }

        // Writes this copy's config (output folder, LastFaxId, MaxRecords, the stand-in's port) and
        // leaves Documents holding only the given handles.
        private void Setup(long lastFaxId, int maxRecords, params int[] handles)
        {
            XDocument doc = XDocument.Load(Config);
            SetSetting(doc, "LastFaxId", lastFaxId.ToString());
            SetSetting(doc, "MaxRecords", maxRecords.ToString());
            SetSetting(doc, "OutputPath", OutDir);
            // Only the data source is replaced; the catalog and credentials of the shipped
            // connection string stay, and the same InitialCatalog is used below for the Documents
            // rows.
            XElement cs = doc.Root.Element("connectionStrings").Elements("add").Single(e => (string)e.Attribute("name") == "RightFaxConnectString");
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder((string)cs.Attribute("connectionString"));
            builder.DataSource = TestSupport.DataSource;
            cs.SetAttributeValue("connectionString", builder.ConnectionString);
            doc.Save(Config);

            // Documents is emptied first, so only the handles given exist; Scalar returns null for
            // these statements and the value is ignored.
            TestSupport.Scalar(builder.InitialCatalog, "DELETE FROM Documents");
            foreach (int handle in handles)
                TestSupport.Scalar(builder.InitialCatalog, "INSERT INTO Documents (handle) VALUES (@p0)", handle);
        }

        private static void SetSetting(XDocument doc, string key, string value)
        {
            // Single throws if the key is missing or appears twice, so a changed config layout
            // fails here and not inside the program.
            doc.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
        }

        private void AddFax(int handle, params string[] attachments)
        {
            // Each file's text names its fax and attachment, so tests can tell which file was
            // moved.
            string dir = Directory.CreateDirectory(Path.Combine(FaxDir, handle.ToString())).FullName;
            foreach (string name in attachments)
                File.WriteAllText(Path.Combine(dir, name), "fax " + handle + " " + name);
        }

        private string Run()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "rfimg2tif.exe")
            {
                WorkingDirectory = ExeDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Makes the program read backslashes as folder separators, as described at
            // FaxWhoseSourceFileIsMissingIsLoggedAndSkipped.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["RFCOMAPI_FAXDIR"] = FaxDir;
            using (Process p = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to the
                // end, so the child cannot block on a full pipe while the test waits on the other
                // one.
                var error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                // A 60-second limit stops a hung program from stalling the test run.
                Assert.True(p.WaitForExit(60000), "rfimg2tif did not finish");
                // On a nonzero exit, both outputs go into the failure message.
                Assert.True(p.ExitCode == 0, output + error.Result);
                return output;
            }
        }

        private string[] LogLines()
        {
            // Reads all rfimg2tif*.log files in the program folder, in name order, and joins their
            // lines into one list.
            return Directory.GetFiles(ExeDir, "rfimg2tif*.log").OrderBy(f => f).SelectMany(File.ReadAllLines).ToArray();
        }

        private string LastFaxId()
        {
            // Single throws if LastFaxId is missing or duplicated in the config.
            return XDocument.Load(Config).Root.Element("appSettings").Elements("add")
                .Single(e => (string)e.Attribute("key") == "LastFaxId").Attribute("value").Value;
        }
    }
}

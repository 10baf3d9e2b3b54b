/*
 * Moves stored fax documents from a fax server into TIFF files in a configured folder, resuming
 * after the last processed handle. Settings are read once at construction. InternalProcess queries
 * up to MaxRecords document handles above LastFaxId, closes the database connection, then opens a
 * fax server session and handles each row in ascending order. After each successful move, that
 * handle is saved to the config file as the new LastFaxId so the next run starts after it. A
 * failure is only logged, and the loop goes on to the next row.
 */
using RFCOMAPILib;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace rfimg2tif
{
    public class ImgRender
    {
        /// <summary>
        /// Only handles greater than this are queried. It is loaded from config and is not changed
        /// in memory during a run.
        /// </summary>
        private long _lastFaxId;
        private long _maxRecords;
        private string _connectString;
        private string _outputPath;
        private string _rfserver;
        private string _rfuser;
        private string _rfpassword;

        /// <summary>
        /// Puts the log beside the executable and adds today's date as yyyyMMdd to the name, so
        /// each day gets a new file.
        /// </summary>
        private string LogFile
        {
            get
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(path, "rfimg2tif" + String.Format("{0:0000}{1:00}{2:00}", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day) + ".log");
            }
        }

        /// <summary>
        /// Private, so instances are made only through Process. A missing or non-numeric LastFaxId
        /// or MaxRecords makes Int64.Parse throw here, before any work starts.
        /// </summary>
        private ImgRender()
        {
            _lastFaxId = Int64.Parse(ConfigurationManager.AppSettings["LastFaxId"]);
            _maxRecords = Int64.Parse(ConfigurationManager.AppSettings["MaxRecords"]);
            _outputPath = ConfigurationManager.AppSettings["OutputPath"];
            _rfserver = ConfigurationManager.AppSettings["RightFaxServer"];
            _rfuser = ConfigurationManager.AppSettings["RFUser"];
            _rfpassword = ConfigurationManager.AppSettings["RFPassword"];
            _connectString = ConfigurationManager.ConnectionStrings["RightFaxConnectString"].ConnectionString;
        }

        /// <summary>
        /// Uses an explicit user ID and password over TCP/IP rather than Windows authentication.
        /// </summary>
        private FaxServer GetServer()
        {
            FaxServer server = new FaxServerClass();
            server.ServerName = _rfserver;
            server.Protocol = CommunicationProtocolType.cpTCPIP;
            server.UseNTAuthentication = BoolType.False;
            server.AuthorizationUserID = _rfuser;
            server.AuthorizationUserPassword = _rfpassword;

            return server;
        }

        private void InternalProcess()
        {
            DataTable table = new DataTable();

            string queryString =
                "SELECT TOP (@maxRecords) handle as FaxId FROM Documents WHERE handle > @lastFaxId ORDER BY handle";

            // All rows are loaded into the DataTable before the fax server is used, so the SQL
            // connection is not held open while files are moved.
            using (SqlConnection connection =
                       new SqlConnection(_connectString))
            {
                connection.Open();
                try
                {

                    using (SqlCommand command = new SqlCommand(queryString, connection))
                    {
                        command.Parameters.AddWithValue("@maxRecords", _maxRecords);
                        command.Parameters.AddWithValue("@lastFaxId", _lastFaxId.ToString());

                        SqlDataAdapter adapter = new SqlDataAdapter(command);
                        adapter.Fill(table);
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            FaxServer server = GetServer();

            // Rows arrive in ascending handle order, so each saved LastFaxId is the highest handle
            // moved so far. A failed handle that lies below a later successful one is not queried
            // again.
            foreach (DataRow row in table.Rows)
            {
                string faxId = row["FaxId"].ToString();

                try
                {
                    Log(Path.GetFileName(RenderDocument(server, faxId)));
                    // This runs only after the move succeeded; if RenderDocument throws, LastFaxId
                    // keeps its old value.
                    UpdateAppSetting("LastFaxId", faxId);
                }
                catch (Exception ex)
                {
                    Log(faxId + " - " + ex.Message);
                }
                
            }
        }

        private void Log(string msg)
        {
            // The file is opened and closed for each message, so every line reaches disk at once.
            StreamWriter log = File.Exists(LogFile) ? File.AppendText(LogFile) : File.CreateText(LogFile);
            try
            {
                string s = DateTime.Now.ToString() + " - " + msg;
                log.WriteLine(s);
                Console.WriteLine(s);
            }
            finally
            {
                log.Close();
            }
        }

        public static void Process()
        {
            new ImgRender().InternalProcess();
            
        }

        /// <summary>
        /// Moves the fax's attachment file to OutputPath/&lt;faxId&gt;.tif and returns that path.
        /// It throws when the source is missing or the target already exists, and the caller logs
        /// that.
        /// </summary>
        private string RenderDocument(FaxServer server, string faxId)
        {

            string dstFileName = Path.Combine(_outputPath, faxId + ".tif");

            Fax fax = (Fax)server.get_CreateObject(CreateObjectType.coFax);
            Attachment attach = (Attachment)server.get_CreateObject(CreateObjectType.coAttachment);

            // Fetching the fax or its attachment is retried once after 200 ms. A second failure
            // goes to the caller.
            try
            {
                fax = server.get_Fax(faxId);
                attach = fax.Attachments[1];
            }
            catch
            {
                System.Threading.Thread.Sleep(200);
                fax = server.get_Fax(faxId);
                attach = fax.Attachments[1];

            }
            

            string srcFileName = attach.FileName;

            if (!File.Exists(srcFileName))
            {
                throw new ApplicationException("Source file does not exist: " + srcFileName);
            }
            if (File.Exists(dstFileName))
            {
                throw new ApplicationException("Destination file already exists: " + dstFileName);
            }

            System.Threading.Thread.Sleep(100);
            // Because the source is moved rather than copied, the same document cannot be moved
            // again by a rerun.
            File.Move(srcFileName, dstFileName);
            return dstFileName;
        }

        /// <summary>
        /// Writes the value to the executable's config file and reloads appSettings, so later
        /// ConfigurationManager reads see it. It throws if the key is not already present.
        /// </summary>
        void UpdateAppSetting(string keyName, string keyValue)
        {
            Configuration oConfiguration = ConfigurationManager.OpenExeConfiguration(
                        Assembly.GetExecutingAssembly().Location);

            // Get appSetting node
            oConfiguration.AppSettings.Settings[keyName].Value = keyValue;

            // Update configuration file
            oConfiguration.Save(ConfigurationSaveMode.Modified);

            // Refresh ConfigurationManager
            ConfigurationManager.RefreshSection("appSettings");
        }

    }
}

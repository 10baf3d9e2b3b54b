/*
 * Appends timestamped lines to an import log and reads the user's import choices from an XML
 * program config. logCreate writes one line per call to ImportLog.txt in the folder it is given.
 * mtConfigReader loads MT.exe.prog.config from the current working directory and returns 17 option
 * strings in a fixed order. If the config fails to load or parse, the process ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Runtime;

namespace MigrationTool_01
{
    public partial class ImportWelsaRix
    {
        /// <summary>
        /// Opens the log in append mode, creating it if absent, so each call adds exactly one line.
        /// If opening or writing fails, the exception reaches the caller instead of returning
        /// false.
        /// </summary>
        public static bool logCreate(string logStr, string xSourcePath)
        {
            // Convert.ToString formats the timestamp with the current culture, so the date layout
            // in the log can differ between machines.
            DateTime now = System.DateTime.Now;
            //create a log file 
            System.IO.StreamWriter MigrationLogFile;

            // The ASCII encoding turns any non-ASCII character in logStr into '?'.
            MigrationLogFile = new System.IO.StreamWriter(xSourcePath + "\\ImportLog.txt", true, System.Text.Encoding.ASCII);
            MigrationLogFile.Write(System.Convert.ToString(now) + " " + logStr + "\r\n");

            // Closing flushes the line and releases the file so the next call can open it again.
            MigrationLogFile.Close();

            return true;

        }
        //********************************************************

        //this is an API to let the application know what the user wants to import
        public string[] mtConfigReader()
        {

            //reading the import metadata so we know what user wants to do!
            //strat reading the ext config
            string xWorkDir = System.IO.Directory.GetCurrentDirectory();
            //reading user options from the program config file!
            string xImportDomain="false";
            // These defaults are returned unchanged when the config has no xImport element. Flags
            // default to "false" and the transmit start position defaults to "1".
            string xImportUser = "false";
            string xImportDomainAddrBook = "false";
            string xImportUserAddrBook = "false";
            string xImportContactGrp = "false";
            string xImportUserGrp = "false";
            string xImportUserGrpList = "false";
            string xImportMsgFolder = "false";
            string xImportMsg = "false";
            string xImportMsgDoc = "false";
            string xImportXsact = "false";
            string xImportSpare = "false";
            string xImportXmit = "false";
            string xImportXmitStartAt = "1";
            string xImportIBRoute = "false";
            string xImportDomainEmailMap = "false";
            string xImportNetworkPrinter = "false";
            
            try
            {
                // The config is found through the working directory, not the executable's folder,
                // so launching from elsewhere changes which file is read.
                XmlDocument xConfiguration = new XmlDocument();
                xConfiguration.Load(xWorkDir + "\\MT.exe.prog.config");
                XmlElement xRoot = xConfiguration.DocumentElement;
                // "//xImport" matches at any depth. Each match overwrites the same variables, so
                // with several elements the last one wins.
                XmlNodeList xImportNodes = xRoot.SelectNodes("//xImport");
                foreach (XmlNode xImportNode in xImportNodes)
                {
                    // A missing child element makes the indexer return null, and reading InnerText
                    // then throws. The catch below handles it, so every listed child must exist.
                    xImportDomain = xImportNode["xImportDomain"].InnerText;
                    xImportUser = xImportNode["xImportUser"].InnerText;
                    xImportDomainAddrBook = xImportNode["xImportDomainAddrBook"].InnerText;
                    xImportUserAddrBook = xImportNode["xImportUserAddrBook"].InnerText;
                    xImportContactGrp = xImportNode["xImportContactGrp"].InnerText;
                    xImportUserGrp = xImportNode["xImportUserGrp"].InnerText;
                    xImportUserGrpList = xImportNode["xImportUserGrpList"].InnerText;
                    xImportMsgFolder = xImportNode["xImportMsgFolder"].InnerText;
                    xImportMsg = xImportNode["xImportMsg"].InnerText;
                    xImportMsgDoc = xImportNode["xImportMsgDoc"].InnerText;
                    xImportXsact = xImportNode["xImportXsact"].InnerText;
                    xImportXmit = xImportNode["xImportXmit"].InnerText;
                    xImportXmitStartAt = xImportNode["xImportXmitStartAt"].InnerText;
                    xImportIBRoute = xImportNode["xImportIBRoute"].InnerText;
                    xImportDomainEmailMap = xImportNode["xImportDomainEmailMap"].InnerText;
                    xImportNetworkPrinter = xImportNode["xImportNetworkPrinter"].InnerText;

                }
            }
            catch (Exception exceptionObject)
            {
                //show the error message to the user and then exit
                MessageBox.Show(exceptionObject.Message);
                // Exiting here means callers never receive an array built from a partial read.
                Environment.Exit(1);

            }

            // Callers read options by position. Index 11 (xImportSpare) is never read from the
            // config and stays "false". Index 13 is the start position, kept as a string.
            string[] xImportUserOptions = { xImportDomain,
                                         xImportUser,
                                         xImportDomainAddrBook,
                                         xImportUserAddrBook, 
                                         xImportContactGrp,
                                         xImportUserGrp,
                                         xImportUserGrpList,
                                         xImportMsgFolder,
                                         xImportMsg,
                                         xImportMsgDoc,
                                          xImportXsact,           
                                         xImportSpare,
                                         xImportXmit,
                                         xImportXmitStartAt,
                                         xImportIBRoute,
                                         xImportDomainEmailMap,
                                         xImportNetworkPrinter
                                         };
            return xImportUserOptions;
        }

    }//eof 
}

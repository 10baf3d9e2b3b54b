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
        /// Opens and closes the file on every call; the result is always true, and an I/O failure
        /// surfaces as an exception instead.
        /// </summary>
        public static bool logCreate(string logStr, string xSourcePath)
        {
            DateTime now = System.DateTime.Now;
            //create a log file 
            System.IO.StreamWriter MigrationLogFile;

            // Opens in append mode, so each call adds one line and creates the file if absent.
            // ASCII encoding replaces non-ASCII characters in logStr with '?'.
            MigrationLogFile = new System.IO.StreamWriter(xSourcePath + "\\ImportLog.txt", true, System.Text.Encoding.ASCII);
            // The timestamp uses the current culture's date format, so line layout differs between
            // machines.
            MigrationLogFile.Write(System.Convert.ToString(now) + " " + logStr + "\r\n");

            MigrationLogFile.Close();

            return true;

        }
        //********************************************************

        //this is an API to let the application know what the user wants to import
        public string[] mtConfigReader()
        {

            //reading the import metadata so we know what user wants to do!
            string[] xMtUserOptions = null;
            //strat reading the ext config
            string AppPath = System.IO.Directory.GetCurrentDirectory();
            //reading user options from the program config file!
            string xImportDomain="false";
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
                XmlDocument xConfiguration = new XmlDocument();
                // Resolved against the current working directory, not the executable's folder, so
                // launching from elsewhere fails to find the file.
                xConfiguration.Load(AppPath + "\\MT.exe.prog.config");
                XmlElement xRoot = xConfiguration.DocumentElement;
                // Every xImport element in the document is visited, and each one overwrites all
                // values, so the last element wins. With no xImport element the defaults below are
                // returned unchanged.
                XmlNodeList xAddresses = xRoot.SelectNodes("//xImport");
                foreach (XmlNode xAddress in xAddresses)
                {
                    // A missing child element makes the indexer return null, and InnerText then
                    // throws; the catch below turns that into a message box and process exit.
                    xImportDomain = xAddress["xImportDomain"].InnerText;
                    xImportUser = xAddress["xImportUser"].InnerText;
                    xImportDomainAddrBook = xAddress["xImportDomainAddrBook"].InnerText;
                    xImportUserAddrBook = xAddress["xImportUserAddrBook"].InnerText;
                    xImportContactGrp = xAddress["xImportContactGrp"].InnerText;
                    xImportUserGrp = xAddress["xImportUserGrp"].InnerText;
                    xImportUserGrpList = xAddress["xImportUserGrpList"].InnerText;
                    xImportMsgFolder = xAddress["xImportMsgFolder"].InnerText;
                    xImportMsg = xAddress["xImportMsg"].InnerText;
                    xImportMsgDoc = xAddress["xImportMsgDoc"].InnerText;
                    xImportXsact = xAddress["xImportXsact"].InnerText;
                    xImportXmit = xAddress["xImportXmit"].InnerText;
                    xImportXmitStartAt = xAddress["xImportXmitStartAt"].InnerText;
                    xImportIBRoute = xAddress["xImportIBRoute"].InnerText;
                    xImportDomainEmailMap = xAddress["xImportDomainEmailMap"].InnerText;
                    xImportNetworkPrinter = xAddress["xImportNetworkPrinter"].InnerText;

                }
            }
            catch (Exception exceptionObject)
            {
                //show the error message to the user and then exit
                MessageBox.Show((exceptionObject.Message).ToString());
                // Exit code 1 ends the whole process here, so callers never see a partial or
                // default array after a load or parse failure.
                Environment.Exit(1);

            }

            // Positional contract: callers read options by index, so this order is fixed. Index 11
            // (xImportSpare) is never read from the file and stays "false"; index 13 is the
            // transmission start value, default "1".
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
            xMtUserOptions = xImportUserOptions;
            return xMtUserOptions;
        }

    }//eof 
}

/*
 * Gives the import code its database and value-mapping helpers. sysSeqGet reserves sequence values
 * through a stored procedure, and dbSQLTableDrop removes the import working tables, temporary
 * procedures and a temporary index. Both open their own connection from
 * ImportConnString(DataSource) and close it before returning. The static methods map legacy codes
 * and strings to new IDs, statuses and route expressions. Each gives a fixed fallback such as 0,
 * -1 or an empty string when nothing matches. elementCountGet counts matching elements in an XML
 * file on disk.
 */
using System;
using System.Data.SqlClient;
using System.Xml;

namespace MigrationTool_01
{
    public partial class ImportWelsaRix
    {
        /// <summary>
        /// Runs the stored procedure whose name comes from ImportWelsaRixSQL.fxspSysSeqGet() with
        /// the sequence ID and increment, and returns the value the procedure writes to its output
        /// parameter.
        /// </summary>
        public long sysSeqGet(int SeqID, int SeqIncrementValue, string DataSource)
        {
            SqlConnection sysCfgCnn = new SqlConnection(ImportConnString(DataSource));

            SqlCommand sysCfgCmd = new SqlCommand(ImportWelsaRixSQL.fxspSysSeqGet(), sysCfgCnn);

            sysCfgCnn.Open();

            sysCfgCmd.CommandType = System.Data.CommandType.StoredProcedure;
            sysCfgCmd.Parameters.Add("@xSeqID", System.Data.SqlDbType.Int).Value = SeqID;
            sysCfgCmd.Parameters.Add("@xSeqIncrementValue", System.Data.SqlDbType.Int).Value = SeqIncrementValue;
            sysCfgCmd.Parameters.Add("@xSeqValue", System.Data.SqlDbType.BigInt);
            // Marking @xSeqValue as Output is what lets the server's value be read back from the
            // parameter after ExecuteNonQuery.
            sysCfgCmd.Parameters["@xSeqValue"].Direction = System.Data.ParameterDirection.Output;

            sysCfgCmd.ExecuteNonQuery();
            // Index 2 is @xSeqValue only because it was the third parameter added, so reordering
            // the Add calls changes what is read here. If the procedure leaves the output as
            // DBNull, this unboxing cast throws InvalidCastException.
            long xSeqValue = (long)sysCfgCmd.Parameters[2].Value;
            sysCfgCmd.Parameters.Clear();
            sysCfgCmd.Dispose();
            sysCfgCnn.Close();
            sysCfgCnn.Dispose();

            return xSeqValue;
        }



        /// <summary>
        /// Drops the import link and document tables, then the temporary procedures and the
        /// temporary index on fxtb_Messages_Owners, all over one connection.
        /// </summary>
        public void dbSQLTableDrop(string DataSource)
        {
            SqlConnection sysCfgCnn = new SqlConnection(ImportConnString(DataSource));

            SqlCommand cmd01 = new SqlCommand("DROP TABLE dbo.tb_Imp_Domains_Links",
                sysCfgCnn);
            SqlCommand cmd02 = new SqlCommand("DROP TABLE dbo.tb_Imp_Domains_Docs",
                sysCfgCnn);
            SqlCommand cmd03 = new SqlCommand("DROP TABLE dbo.tb_Imp_Users_Docs_Folders",
                sysCfgCnn);
            SqlCommand cmd04 = new SqlCommand("DROP TABLE dbo.tb_Imp_Contacts_AddrBooks",
                sysCfgCnn);
            SqlCommand cmd05 = new SqlCommand("DROP TABLE dbo.tb_Imp_Contacts_AddrBooks_Default",
                sysCfgCnn);
            SqlCommand cmd06 = new SqlCommand("DROP TABLE dbo.tb_Imp_Users_Docs",
                sysCfgCnn);
            SqlCommand cmd07 = new SqlCommand("DROP TABLE dbo.tb_Imp_Contacts_Links",
                sysCfgCnn);
            SqlCommand cmd08 = new SqlCommand("DROP TABLE dbo.tb_Imp_Contacts_Addr_Links",
                sysCfgCnn);
            SqlCommand cmd09 = new SqlCommand("DROP TABLE dbo.tb_Imp_Msg_Links",
                sysCfgCnn);
            SqlCommand cmd10 = new SqlCommand("DROP TABLE dbo.tb_Imp_PFolder_Links",
                sysCfgCnn);
            SqlCommand cmd11 = new SqlCommand("DROP TABLE dbo.tb_Imp_MsgXsact_Links",
                sysCfgCnn);


            // Each of these statements checks sys.objects or sys.indexes first, so it does nothing
            // when the object is already gone and needs no try/catch.
            SqlCommand cmd21 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_OB_cr]') AND type in (N'P', N'PC'))\r\n" +
                    "                    DROP PROCEDURE dbo.tmpsp_Msg_OB_cr", sysCfgCnn);
            SqlCommand cmd22 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_IB_cr]') AND type in (N'P', N'PC'))\r\n" +
                    "                    DROP PROCEDURE dbo.tmpsp_Msg_IB_cr", sysCfgCnn);
            SqlCommand cmd23 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_OB_Transact_cr]') AND type in (N'P', N'PC'))\r\n" +
                    "                    DROP PROCEDURE dbo.tmpsp_Msg_OB_Transact_cr", sysCfgCnn);
            SqlCommand cmd24 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_IB_Transact_cr]') AND type in (N'P', N'PC'))\r\n" +
                    "                    DROP PROCEDURE dbo.tmpsp_Msg_IB_Transact_cr", sysCfgCnn);
            SqlCommand cmd25 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_FolderCtrl]') AND type in (N'P', N'PC'))\r\n" +
                    "                    DROP PROCEDURE dbo.tmpsp_Msg_FolderCtrl", sysCfgCnn);
            // Unlike the others, this one checks sys.indexes by index name on
            // fxtb_Messages_Owners, and it drops only that index, not the table.
            SqlCommand cmd26 = new SqlCommand("IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[fxtb_Messages_Owners]') AND name = N'fxtb_Messages_Owners_tmp_idx_01')\r\n" +
                    "                    DROP INDEX [fxtb_Messages_Owners_tmp_idx_01] ON [dbo].[fxtb_Messages_Owners] WITH ( ONLINE = OFF )", sysCfgCnn);
            SqlCommand cmd27 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_Doc_Cr]') AND type in (N'P', N'PC'))\r\n" +
                    "                    DROP PROCEDURE dbo.tmpsp_Msg_Doc_Cr", sysCfgCnn);







            sysCfgCnn.Open();
            // Each table drop sits in its own try/catch so that a failure, for example a table
            // that does not exist, is discarded and the later drops still run.
            try { cmd01.ExecuteNonQuery(); }
            catch (Exception ) { }

            try {cmd02.ExecuteNonQuery();}
            catch (Exception ) {}

            try { cmd03.ExecuteNonQuery(); }
            catch (Exception ) { }

            try {cmd04.ExecuteNonQuery();}
            catch (Exception ) {}

            try {cmd05.ExecuteNonQuery();}
            catch (Exception ) {}

            try {cmd06.ExecuteNonQuery();}
            catch (Exception ) {}

            try {cmd07.ExecuteNonQuery();}
            catch (Exception ) {}

            try {cmd08.ExecuteNonQuery();}
            catch (Exception ) {}

            try {cmd09.ExecuteNonQuery();}
            catch (Exception ) {}

            try {cmd10.ExecuteNonQuery();}
            catch (Exception ) {}

            try {cmd11.ExecuteNonQuery();}
            catch (Exception ) {}







            // These run unguarded, so any error from them propagates to the caller and the
            // remaining statements in the list are not run.
            cmd21.ExecuteNonQuery();
            cmd22.ExecuteNonQuery();
            cmd23.ExecuteNonQuery();
            cmd24.ExecuteNonQuery();
            cmd25.ExecuteNonQuery();
            cmd26.ExecuteNonQuery();
            cmd27.ExecuteNonQuery();


            
            cmd01.Dispose();
            cmd02.Dispose();
            cmd03.Dispose();
            cmd04.Dispose();
            cmd05.Dispose();
            cmd06.Dispose();
            cmd07.Dispose();
            cmd08.Dispose();
            cmd09.Dispose();
            cmd10.Dispose();
            cmd11.Dispose();


            cmd21.Dispose();
            cmd22.Dispose();
            cmd23.Dispose();
            cmd24.Dispose();
            cmd25.Dispose();
            cmd26.Dispose();
            cmd27.Dispose();

            sysCfgCnn.Close();
            sysCfgCnn.Dispose();
        }

        /// <summary>
        /// Maps a legacy address type code "1" to "8" to a new address type ID. For example, "2"
        /// gives 10 and "6" gives 9. Any other string, including null or a padded " 1", gives 0.
        /// </summary>
        public static int NewAddressTypeIDGet(string inStr)
        {

            int xReturn = 0;

            if (inStr == "1") { xReturn = 1; }
            else if (inStr == "2") { xReturn = 10; }
            else if (inStr == "3") { xReturn = 2; }
            else if (inStr == "4") { xReturn = 3; }
            else if (inStr == "5") { xReturn = 4; }
            else if (inStr == "6") { xReturn = 9; }
            else if (inStr == "7") { xReturn = 5; }
            else if (inStr == "8") { xReturn = 6; }
            else
            {
                xReturn = 0;
            }


            return xReturn;
        }


        /// <summary>
        /// The message type picks the base folder: "0" gives 1001, "1" gives 1003, and anything
        /// else gives -1.
        /// </summary>
        public static long SystemFolderIDGet(string inMsgTypeID, string xProcessFlags)
        {

            long xReturn = -1;

            if (inMsgTypeID == "0") { xReturn = 1001; }
            else if (inMsgTypeID == "1") { xReturn = 1003; }

            // The process flags are checked after the type and override it. For example, ("1",
            // "8") returns 1007, and so does ("x", "12").
            if (xProcessFlags == "8" || xProcessFlags == "12") { xReturn = 1007; }





            return xReturn;
        }


        /// <summary>
        /// Folds the flag values "0" and "8" to 1, and "4" and "12" to 2. Any other value is parsed
        /// and returned unchanged, so "3" gives 3. Null gives 0, and a non-numeric string throws
        /// FormatException.
        /// </summary>
        public static int ProcessSignsGet(string inPSignID)
        {

            int xReturn = -1;

            if (inPSignID == "0") { xReturn = 1; }
            else if (inPSignID == "4") { xReturn = 2; }
            else if (inPSignID == "8") { xReturn = 1; }
            else if (inPSignID == "12") { xReturn = 2; }
            else
            {
                xReturn = Convert.ToInt32(inPSignID);
            }


            return xReturn;
        }

        /// <summary>
        /// Same folding as ProcessSignsGet, but onto 5 and 6: "0"/"8" give 5 and "4"/"12" give 6.
        /// Other values pass through Convert.ToInt32 the same way, so "7" gives 7.
        /// </summary>
        public static int fwdRecvProcessSignsGet(string inPSignID)
        {

            int xReturn = -1;

            if (inPSignID == "0") { xReturn = 5; }
            else if (inPSignID == "4") { xReturn = 6; }
            else if (inPSignID == "8") { xReturn = 5; }
            else if (inPSignID == "12") { xReturn = 6; }
            else
            {
                xReturn = Convert.ToInt32(inPSignID);
            }


            return xReturn;
        }



        /// <summary>
        /// Translates the seven listed old template IDs to new ones. For example, "100008" gives
        /// 1004. Any unlisted value keeps -1.
        /// </summary>
        public static long NewSysTemplIDGet(string OldSysTemplID)
        {
     
     
            long xReturn = -1;

            switch (OldSysTemplID)
            {
                case "100001":
                    xReturn = 1001; break;
                case "100005":
                    xReturn = 1010; break;
                case "100006":
                    xReturn = 1011; break;
                case "100008":
                    xReturn = 1004; break;
                case "100009":
                    xReturn = 1005; break;
                case "100010":
                    xReturn = 1002; break;
                case "100011":
                    xReturn = 1003; break;
                default:
                    break;
            }//end switch (OldSysTemplID)

            return xReturn;

        }

        /// <summary>
        /// Builds a route condition from a placeholder token for the route type plus the expression
        /// appended as is, with no quoting or escaping. For example, ("PORT", "3") gives
        /// "$$MESSAGE.XSACT.XMIT.PORT_NO$$ = 3". An unknown type returns an empty string.
        /// </summary>
        public static string RouteStrGet(string xRouteTypeID, string xRouteExpr)
        {
            string xRouteStr = "";
            if(xRouteTypeID == "BARCODE")
            {
                xRouteStr = "$$MESSAGE.XSACT.BARCODE$$ = " + xRouteExpr;
            }
            else if(xRouteTypeID == "DIGITS")
            {
                xRouteStr = "$$MESSAGE.XSACT.XMIT.ROUTE_DIGITS$$ = " + xRouteExpr;
            }
            else if (xRouteTypeID == "PORT")
            {
                xRouteStr = "$$MESSAGE.XSACT.XMIT.PORT_NO$$ = " + xRouteExpr;
            }
            else if (xRouteTypeID == "RMCALLERID")
            {
                xRouteStr = "$$MESSAGE.XSACT.XMIT.CALLER_ID$$ = " + xRouteExpr;
            }
            else if (xRouteTypeID == "RMCSID")
            {
                xRouteStr = "$$MESSAGE.XSACT.XMIT.REMOTE_CSID$$ = " + xRouteExpr;
            }
            else if (xRouteTypeID == "LCNUMBER")
            {
                // LCNUMBER produces the same ROUTE_DIGITS token as DIGITS, so the two types yield
                // identical strings for the same expression.
                xRouteStr = "$$MESSAGE.XSACT.XMIT.ROUTE_DIGITS$$ = " + xRouteExpr;
            }

            return xRouteStr;

        
        }


        /// <summary>
        /// Maps visibility 0 to 4, while 1 and 2 keep their values. Any other input returns -1.
        /// </summary>
        public static int VisibilityGet(int x4370VisibilityID)
        {
            int xReturn = -1;

            if(x4370VisibilityID == 0){xReturn = 4;}
            else if(x4370VisibilityID == 1){xReturn = 1;}
            else if(x4370VisibilityID == 2){xReturn = 2;}

            return xReturn;
        }


        /// <summary>
        /// Removes every occurrence of " FMT=TIF" and " FMT=PDF", with case-sensitive matching and
        /// the leading space required. For example, "abc FMT=TIF" becomes "abc", but "abc fmt=tif"
        /// is unchanged. A null address throws NullReferenceException.
        /// </summary>
        public static string DisplayAddressGet(string xCanonicalAddress)
        {
            string xReturn = "";

            xReturn = xCanonicalAddress.Replace(" FMT=TIF", "");
            xReturn = xReturn.Replace(" FMT=PDF", "");


            return xReturn;
        }

        /// <summary>
        /// Matches the status text exactly and case-sensitively, so "complete" gives 0 but
        /// "Complete" or "complete " falls to the default and returns -1. Several texts share a
        /// code. For example, every "on hold" or "pending" step other than delivery maps to 23, and
        /// the delivery ones map to 19.
        /// </summary>
        public static int statusReplace(string xStatusStr)
        {
            int xReturn = -1;

            switch (xStatusStr)
            {
                case "cancelled":
                case "cancelled (partially)":
                    xReturn = 15; break;
                case "complete":
                    xReturn = 0; break;
                case "delivery on hold":
                case "delivery pending":
                case "pending":
                    xReturn = 19; break;
                case "failed":
                case "failed (partially)":
                    xReturn = 1; break;
                case "generating":
                case "initializing":
                    xReturn = 3; break;
                case "initialize on hold":
                case "initialize pending":
                case "merge on hold":
                case "merge pending":
                case "parse on hold":
                case "parse pending":
                case "render on hold":
                case "render pending":
                    xReturn = 23; break;
                case "merging":
                case "parsing":
                case "rendering":
                    xReturn = 9; break;
                case "receiving":
                    xReturn = 8; break;
                case "scheduled":
                    xReturn = 6; break;
                case "sending":
                    xReturn = 7; break;

                default:
                    break;
            }

            return xReturn;
        }

        /// <summary>
        /// Loads the whole file and counts elements with the given tag name at any depth, then adds
        /// one. For example, 3 matches return 4 and no matches return 1. A missing file or
        /// malformed XML throws from Load.
        /// </summary>
        public static int elementCountGet(string xFullPath, string xElementTagName)
        {

            XmlDocument topDoc = new XmlDocument();
            // With a null resolver, Load does not fetch external resources such as a referenced
            // DTD or external entities while parsing.
            topDoc.XmlResolver = null;
            topDoc.Load(xFullPath);   
            XmlNodeList nodeList = topDoc.GetElementsByTagName(xElementTagName);

            return nodeList.Count + 1;
        }


    }
}

/*
 * Imports a folder of XML export files into a SQL Server database in fixed stages: domains, users,
 * domain and user address books with their contacts and addresses, group contacts, group users and
 * their lists, personal message folders, messages with extra owners, message documents, msgXsact
 * rows, msgXmit rows, inbound routes, email maps and network printers. Each stage runs only when
 * its flag from mtConfigReader is true, streams its file with an XmlTextReader and, for each
 * element, runs a stored procedure or SQL text from the SQL helper class. Source ids become new
 * ids through link tables that earlier stages write and later stages read, so stage order and
 * surviving link rows matter. Stages up to personal folders share one connection; later stages
 * open one per record, and the caller's ProgressBar and Label track progress throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace MigrationTool_01
{
    public partial class ImportWelsaRix
    {
        /// <summary>
        /// Runs every enabled stage in order. xmlFilePath is treated as a folder: each export file
        /// name and the log destination are built by appending a backslash and a fixed name to it.
        /// DataSource is handed to ImportConnString, sysSeqGet and the table drop and create
        /// helpers. When clearDatabase is true, dbSQLTableDrop and then dbSQLTableCreate run before
        /// anything is read; when delTempResources is true, dbSQLTableDrop runs again after the
        /// last stage.
        /// </summary>
        public int ImportSourceWelsaRix(string xmlFilePath, string DataSource, System.Windows.Forms.ProgressBar progressBar, System.Windows.Forms.Label progressLabel, Boolean clearDatabase, Boolean delTempResources)
        {
            // These ids start at -2 and are shared across elements and stages rather than reset
            // per record, so a value set while handling one element is what the following elements
            // use. For example, newdomainid set by a domain element is the domain the next
            // domConfig writes to, and newdocfolderid set by a user or userDocFolder element is
            // the folder the next userDoc is filed in. The message stage resets newmsgid to -2 on
            // every node and tests for -2 to tell that no message was created.
            long newdomainid = -2;
            long newuserid = -2;
            long olduserid = -2;
            long newmsgid = -2;
            long newcontactid = -2;
            long newxsactid = -2;
            long newmsgtransmitid = -2;
            int newdocfolderid = -2;

            // retval is changed to -1 only inside the catch block, which then calls
            // Environment.Exit, so whenever this method returns it returns 1.
            int retval = 1;
            long newpfolderid = -2;
            long oldpfolderid = -2;
            int newaddrbookid = -2;
            // Holds the record count written to the log for the current stage. It is always one
            // less than the Maximum that elementCountGet gave the bar, matching the bar's starting
            // Value of 1.
            int gcount = 0;
            int xMsgType = -2;
            int xMigToFolderID = -2;
            long xMappedDomainID = 0;
            // Set from xmlFilePath below. It is both the folder that holds every export file and
            // the destination passed to every logCreate call.
            string logFileDest = "";
            long docid = 0;
            // Filled by mtConfigReader once the connection is open. Each stage tests one entry by
            // position with Convert.ToBoolean, so a flag entry must read "True" or "False" in any
            // letter case; other text throws FormatException, and the catch handler then ends the
            // import. Entry 13 is converted with Convert.ToInt32 instead, as the first msgXmit
            // type to import.
            string[] iConfig = null;

            // The import runs on the thread that owns these controls, so each Application.DoEvents
            // call pumps pending window messages. This lets the label and bar repaint between long
            // database steps; without it the form would not redraw until the method returns.
            progressLabel.Text = "Current progress : Connecting to database ...";
            Application.DoEvents();
            //=================================================
            // 1. CREATE()
            //=================================================
            if (clearDatabase)
            {
                progressLabel.Text = "Current progress : Clear database ...";
                Application.DoEvents();
                // Runs before the connection opens and outside the try block, so a failure in
                // dbSQLTableDrop or dbSQLTableCreate reaches the caller as an exception instead of
                // being logged and ending the process.
                dbSQLTableDrop(DataSource);

                progressLabel.Text = "Current progress : Create temporary resources ...";
                Application.DoEvents();
                dbSQLTableCreate(DataSource);
            }

            //=================================================
            // 2. PROCESS Domain and User() - INITIALIZATION
            //=================================================
            Application.DoEvents();
            // Moves the bar once before the first stage resets Value to 1 and sets its own
            // Maximum.
            progressBar.Value = 5;
            Application.DoEvents();

            progressLabel.Text = "Current progress : Load xml files ...";
            Application.DoEvents();
            // Every stage builds its path as logFileDest plus a backslash plus a fixed file name,
            // so xmlFilePath must name the folder that holds all the export files, not a single
            // file.
            logFileDest = xmlFilePath;
            // The header line goes to logCreate before the connection is opened.
            logCreate("[MIGRATION TOOL VERSION] : MT_20090612_[web.090611]\r\n", logFileDest);

            // This one connection serves every stage up to and including personal folders. It is
            // closed before the message stage, which opens a new connection for each record
            // instead.
            using (SqlConnection welsarix2007 = new SqlConnection(ImportConnString(DataSource)))
            {
                // Opened before the try block, so a failure to connect goes to the caller rather
                // than to the catch handler below.
                welsarix2007.Open();

                // From here on, any exception ends in the catch handler: a bad attribute value, a
                // missing link row or a database error. The handler logs the message, shows it in
                // a MessageBox and exits the process with code 1. The commands run without a
                // SqlTransaction, so the handler does not roll back work that earlier commands
                // already did.
                try
                {
                    //==============================
                    //Check DB Patch
                    //==============================
                    SqlCommand dbPatchVersion = new SqlCommand("SELECT xVersionNo FROM dbo.fxtb_System_Ver WHERE xVersionName = N'GARTEVIO2007_db_PATCH';", welsarix2007);
                    // Read moves to the first row. If the version query returns no row, GetValue
                    // throws InvalidOperationException and the import stops through the catch
                    // handler, so that row must exist before anything is imported.
                    SqlDataReader dbPatchVersionReader = dbPatchVersion.ExecuteReader();
                    dbPatchVersionReader.Read();
                    String dbPatch = Convert.ToString(dbPatchVersionReader.GetValue(0));
                    dbPatchVersion.Parameters.Clear();
                    dbPatchVersion.Dispose();
                    // Each reader is closed before the next command runs on the same connection. A
                    // SqlConnection without MultipleActiveResultSets allows only one open reader,
                    // and running another command while one is open throws. The same
                    // close-before-next pattern follows every lookup in this method.
                    dbPatchVersionReader.Close();
                    dbPatchVersionReader.Dispose();

                    // The patch version is only written to the log; nothing below compares it, so
                    // the import goes on whatever value it holds.
                    logCreate("[WELSARIX 2007 DB PATCH VERSION] : " + dbPatch + "\r\n", logFileDest);

                    progressLabel.Text = "Current progress : Importing process started ...";
                    Application.DoEvents();
                    // Reads the first column of the first row for storage id 101. As with the
                    // patch query, an empty result throws at GetValue and stops the import.
                    SqlCommand sqlCmdRoot = new SqlCommand(ImportWelsaRixSQL.ImpAddrRootPathGet(), welsarix2007);
                    sqlCmdRoot.Parameters.Add("@xStorageID", SqlDbType.Int).Value = 101;
                    SqlDataReader sqlReadRoot = sqlCmdRoot.ExecuteReader();
                    sqlReadRoot.Read();
                    String strStoragePath = Convert.ToString(sqlReadRoot.GetValue(0));

                    sqlCmdRoot.Parameters.Clear();
                    sqlCmdRoot.Dispose();
                    sqlReadRoot.Close();
                    sqlReadRoot.Dispose();

                    // Entries are used by position: 0 domains, 1 users, 2 domain address books, 3
                    // user address books, 4 group contacts, 5 group users, 6 group user lists, 7
                    // personal folders, 8 messages, 9 message documents, 10 msgXsact, 12 msgXmit
                    // (with 13 as the first type), 14 inbound routes, 15 email maps and 16 network
                    // printers. A disabled stage is skipped entirely, but later stages still query
                    // the link tables it would have filled, so those rows must exist from an
                    // earlier run.
                    iConfig = mtConfigReader();

                    //Domain
                    if (Convert.ToBoolean(iConfig[0]))
                    {
                        // XmlTextReader streams the file forward only, one node at a time. Each
                        // element must therefore be handled while the reader is on it, and its
                        // attributes are read through the indexer, either by name or by position.
                        XmlTextReader xmlImp_domain = new XmlTextReader(logFileDest + @"\WelsaRix4370_DOMAIN.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Domains ...";
                        Application.DoEvents();
                        // Maximum comes from elementCountGet over the same file and element name;
                        // Value starts at 1 and grows by one per counted element. ProgressBar
                        // throws ArgumentOutOfRangeException if Value passes Maximum, so the count
                        // must cover every element that moves the bar. Every stage below repeats
                        // this setup.
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_DOMAIN.xml", "domain");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT DOMAIN] : Starting... Record Count = " + gcount, logFileDest);
                        // Read visits every node, including text, whitespace and end tags; only
                        // element nodes are acted on. Several element kinds share this file and
                        // are told apart by LocalName. DoEvents runs once per node, not once per
                        // element.
                        while (xmlImp_domain.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp_domain.NodeType == XmlNodeType.Element)
                            {
                                if (xmlImp_domain.LocalName.Equals("domain"))
                                {
                                    // These attributes are read by name. A missing attribute comes
                                    // back as null: Convert.ToInt64 turns null into 0 and
                                    // Convert.ToBoolean turns it into false, while malformed text
                                    // throws FormatException.
                                    String vxDomainID = xmlImp_domain.GetAttribute("xDomainID");
                                    String vxDbCrDate = xmlImp_domain.GetAttribute("xDbCrDate");
                                    String vxIsActive = xmlImp_domain.GetAttribute("xIsActive");
                                    String vxIsSystemDomain = xmlImp_domain.GetAttribute("xIsSystemDomain");
                                    String vxName = xmlImp_domain.GetAttribute("xName");
                                    String vxDesc = xmlImp_domain.GetAttribute("xDesc");
                                    String vxParentDomainID = xmlImp_domain.GetAttribute("xParentDomainID");
                                    String vxSyncSourceID = xmlImp_domain.GetAttribute("xSyncSourceID");
                                    String vxSyncObjectID = xmlImp_domain.GetAttribute("xSyncObjectID");
                                    String vxSyncDT = xmlImp_domain.GetAttribute("xSyncDT");
                                    String vxSyncLogID = xmlImp_domain.GetAttribute("xSyncLogID");
                                    String vxSyncObjectName = xmlImp_domain.GetAttribute("xSyncObjectName");

                                    // Domains with source id "0" or "1110" are not created. Their
                                    // existing row is updated in place with the source values and
                                    // keeps the same id, so the link written below maps each of
                                    // them to itself. Every other domain is created new under its
                                    // mapped parent.
                                    if (vxDomainID == "0" || vxDomainID == "1110")
                                    {
                                        // ROOT or Old Welsarix Domain Update Begin - START
                                        SqlCommand xUpdateDomain = new SqlCommand(ImportWelsaRixSQL.fxtbDomainsUpdate(), welsarix2007);
                                        xUpdateDomain.Parameters.Add("@xParentDomainID", SqlDbType.BigInt).Value = Convert.ToInt64(vxParentDomainID);
                                        xUpdateDomain.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = Convert.ToInt64(vxDomainID);
                                        xUpdateDomain.Parameters.Add("@xDbCrDate", SqlDbType.DateTime).Value = Convert.ToDateTime(vxDbCrDate);
                                        xUpdateDomain.Parameters.Add("@xIsActive", SqlDbType.Bit).Value = Convert.ToBoolean(vxIsActive);
                                        xUpdateDomain.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 255).Value = (vxSyncObjectID);

                                        xUpdateDomain.ExecuteNonQuery();
                                        // In the in-place branch the new id equals the source id;
                                        // for example, source "0" gives newdomainid 0.
                                        newdomainid = Convert.ToInt64(vxDomainID);

                                        xUpdateDomain.Dispose();
                                        //Domain Update - END
                                    }
                                    else
                                    {
                                        xMappedDomainID = -3;

                                        // The parent is translated through the domain link table,
                                        // which holds only domains already processed. Every parent
                                        // must therefore appear earlier in the file than its
                                        // children, or come from an earlier run; a missing row
                                        // makes GetValue throw. Example: root "0" links to 0.
                                        // Domain "5" with parent "0" gets parent 0, is created as,
                                        // say, 42, and links 5 to 42. A domain whose parent is "5"
                                        // then gets parent 42.
                                        SqlCommand IEDomain7 = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksSelect(), welsarix2007);
                                        IEDomain7.Parameters.Add("@xOldParentDomainID", SqlDbType.BigInt).Value = Convert.ToInt64(vxParentDomainID);
                                        SqlDataReader IEDomain7Reader = IEDomain7.ExecuteReader();
                                        IEDomain7Reader.Read();
                                        xMappedDomainID = Convert.ToInt64(IEDomain7Reader.GetValue(0));

                                        IEDomain7.Dispose();
                                        IEDomain7Reader.Close();
                                        IEDomain7Reader.Dispose();

                                        // Outputs are later read by position, so the order of the
                                        // Add calls is part of the logic. @xDomainID is the fifth
                                        // parameter added, index 4, and it receives the new id as
                                        // an output.
                                        SqlCommand IEDomain = new SqlCommand(ImportWelsaRixSQL.fxspDomainCr(), welsarix2007);
                                        IEDomain.CommandType = CommandType.StoredProcedure;
                                        IEDomain.Parameters.Add("@xParentDomainID", SqlDbType.BigInt).Value = xMappedDomainID;
                                        IEDomain.Parameters.Add("@xDomainName", SqlDbType.NVarChar, 100).Value = vxName;
                                        IEDomain.Parameters.Add("@xDomainDesc", SqlDbType.NVarChar, 100).Value = vxDesc;
                                        IEDomain.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 255).Value = vxSyncObjectID;
                                        IEDomain.Parameters.Add("@xDomainID", SqlDbType.BigInt);
                                        IEDomain.Parameters["@xDomainID"].Direction = ParameterDirection.Output;
                                        IEDomain.Parameters.Add("@xResultID", SqlDbType.Int);
                                        IEDomain.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        IEDomain.ExecuteNonQuery();
                                        // The cast unboxes the Int64 that SqlClient returns for a
                                        // BigInt output; a DBNull output here would throw
                                        // InvalidCastException.
                                        newdomainid = (long)IEDomain.Parameters[4].Value;
                                        IEDomain.Dispose();

                                        //Update Domain CreateDT
                                        SqlCommand xUpdateDomainCrDate = new SqlCommand(ImportWelsaRixSQL.fxtbDomainDateUpdate(), welsarix2007);
                                        xUpdateDomainCrDate.Parameters.Add("@xOldCrDate", SqlDbType.DateTime).Value = Convert.ToDateTime(vxDbCrDate);
                                        xUpdateDomainCrDate.Parameters.Add("@xNewDomainID", SqlDbType.BigInt).Value = (newdomainid);

                                        xUpdateDomainCrDate.ExecuteNonQuery();
                                        xUpdateDomainCrDate.Dispose();
                                        //Domain Update - END
                                    }
                                    //domainLink
                                    SqlCommand AddDmLink = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksInsert(), welsarix2007);
                                    AddDmLink.Parameters.Add("@xNewDomainID", SqlDbType.BigInt).Value = newdomainid;
                                    AddDmLink.Parameters.Add("@xOldDomainID", SqlDbType.BigInt).Value = Convert.ToInt64(vxDomainID);

                                    AddDmLink.ExecuteNonQuery();
                                    AddDmLink.Dispose();
                                    //end domainLink

                                    progressBar.Value = progressBar.Value + 1;
                                    Application.DoEvents();
                                }
                                // Applies to newdomainid, the domain from the most recent domain
                                // element, so each domConfig must follow its own domain in the
                                // file. A domConfig placed before any domain element would be sent
                                // with the initial -2.
                                if (xmlImp_domain.LocalName.Equals("domConfig"))
                                {
                                    // Domain Config (begin)
                                    string[] domainSP = { "AUTH.EXT.ON"
,"COMPANY.ADDR.CITY"
,"COMPANY.ADDR.COUNTRY"
,"COMPANY.ADDR.POSTAL"
,"COMPANY.ADDR.STATE"
,"COMPANY.ADDR.STREET1"
,"COMPANY.ADDR.STREET2"
,"COMPANY.ADDR.STREET3"
,"COMPANY.NAME"
,"CULTURE.DATE.FORMAT"
,"CULTURE.LANGUAGE"
,"CULTURE.TIME.FORMAT"
,"DOC.CTRL.DOMAIN.UPLOAD.ALLOW"
,"DOC.CTRL.DOMAIN.UPLOAD.QUOTA"
,"DOC.CTRL.USER.UPLOAD.ALLOW"
,"DOC.CTRL.USER.UPLOAD.QUOTA"
,"FAX.RECV.ALLOW.PARTIAL"
,"FAX.RECV.FORWARD.ATTACH.MAXBYTES_1"
,"FAX.RECV.FORWARD.ATTACH_1"
,"FAX.RECV.UNASSIGNED.USER"
,"FAX.SEND.DIAL.PREFIX"
,"FAX.SEND.DIAL.SUFFIX"
,"FAX.SEND.LOCAL.CALLER.ID"
,"FAX.SEND.LOCAL.CSID"
,"FAX.SEND.LOCAL.NUMBER"
,"FAX.SEND.XMIT.COLOR"
,"FAX.SEND.XMIT.FOOTER"
,"FAX.SEND.XMIT.HEADER"
,"FAX.SEND.XMIT.PROTOCOL"
,"FAX.SEND.XMIT.RESO"
,"FAX.SEND.XMIT.SPEED"
,"GARTEVIO.HTTP.MODE"
,"GARTEVIO.PORT"
,"GARTEVIO.SERVER"
,"GENERAL.DELIVERY.FROM"
,"GENERAL.NOTIFICATION.FROM"
,"GENERAL.PWD.SENDER.FROM"
,"RECV.CTRL.DOMAIN.FORWARD.ATTACH.MAXBYTES_1"
,"RECV.CTRL.DOMAIN.FORWARD.ATTACH_1"
,"RECV.CTRL.DOMAIN.FORWARD_1"
,"RECV.CTRL.DOMAIN.FORWARD_2"
,"RECV.CTRL.DOMAIN.FORWARD_3"
,"RECV.CTRL.DOMAIN.FORWARD_4"
,"RECV.CTRL.DOMAIN.FORWARD_5"
,"RECV.CTRL.DOMAIN.FORWARD_6"
,"RECV.CTRL.USER.FORWARD.ATTACH.MAXBYTES_1"
,"RECV.CTRL.USER.FORWARD.ATTACH_1"
,"RECV.CTRL.USER.FORWARD_1"
,"RECV.CTRL.USER.FORWARD_2"
,"RECV.CTRL.USER.FORWARD_3"
,"RECV.CTRL.USER.FORWARD_4"
,"RECV.CTRL.USER.FORWARD_5"
,"RECV.CTRL.USER.FORWARD_6"
,"RENDER.EMAIL.ATTACHMENT.FORMAT"
,"RENDER.INTERNAL"
,"SEND.CTRL.DOMAIN.ON"
,"SEND.CTRL.DOMAIN_1"
,"SEND.CTRL.DOMAIN_2"
,"SEND.CTRL.DOMAIN_2.COLOR"
,"SEND.CTRL.DOMAIN_2.INTL"
,"SEND.CTRL.DOMAIN_3"
,"SEND.CTRL.DOMAIN_4"
,"SEND.CTRL.DOMAIN_5"
,"SEND.CTRL.DOMAIN_6"
,"SEND.CTRL.USER.ON"
,"SEND.CTRL.USER_1"
,"SEND.CTRL.USER_2"
,"SEND.CTRL.USER_2.COLOR"
,"SEND.CTRL.USER_2.INTL"
,"SEND.CTRL.USER_3"
,"SEND.CTRL.USER_4"
,"SEND.CTRL.USER_5"
,"SEND.CTRL.USER_6"
,"SUPPORT.ADDRESS"
,"SUPPORT.COMPANY"
,"SUPPORT.EMAIL.FROM"
,"SUPPORT.PHONE"
,"SUPPORT.REQUEST.EMAIL"
,"SUPPORT.REQUEST.URL"
,"SUPPORT.WEBSITE"
,"TELCO.DIAL.RULES.AREA.CODE"
,"TELCO.DIAL.RULES.COUNTRY.CODE"
,"USER.ADDRBOOK.EDIT"
,"USER.ADDRBOOK.EDIT.PRIV"
,"USER.ADVANCED.EVENTS"
,"USER.ADVANCED.SEND"
,"USER.AUTO.LOGON"
,"USER.MSG.ASSIGN"
,"USER.DEFAULT.COVER.PAGE"
};

                                    // One command is reused for every key. Parameters.Clear after
                                    // each call empties it, so the next pass sends only its own
                                    // three fresh parameters.
                                    SqlCommand xDomConfigInsert = new SqlCommand(ImportWelsaRixSQL.fxspDomainCfgUpd(), welsarix2007);
                                    xDomConfigInsert.CommandType = CommandType.StoredProcedure;

                                    for (int i = 0; i < domainSP.Length; i++)
                                    {
                                        xDomConfigInsert.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = (newdomainid);
                                        xDomConfigInsert.Parameters.Add("@xConfigID", SqlDbType.NVarChar, 50).Value = domainSP[i];
                                        // Positional access throws ArgumentOutOfRangeException
                                        // when the element has fewer attributes than the array has
                                        // keys. Every key is sent even when its attribute text is
                                        // empty, unlike the user config loop further down, which
                                        // skips empty values.
                                        xDomConfigInsert.Parameters.Add("@xValue", SqlDbType.NVarChar, 2000).Value = xmlImp_domain[i];
                                        xDomConfigInsert.ExecuteNonQuery();
                                        xDomConfigInsert.Parameters.Clear();
                                    }
                                    xDomConfigInsert.Dispose();

                                    //Update Notify Setting
                                    SqlCommand updNotifySetting = new SqlCommand(ImportWelsaRixSQL.UpdateDomainNotifySetting(), welsarix2007);
                                    updNotifySetting.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = (newdomainid);
                                    updNotifySetting.ExecuteNonQuery();
                                    updNotifySetting.Parameters.Clear();
                                    updNotifySetting.Dispose();

                                    // External authentication is imported only when xExtAuthDomain
                                    // has text. An absent attribute reads as null, which is not
                                    // equal to "", so only an attribute that is present but empty
                                    // skips this block.
                                    if (xmlImp_domain["xExtAuthDomain"] != "")
                                    {
                                        // Import Domain External Authentication
                                        SqlCommand impDomExtAuth = new SqlCommand(ImportWelsaRixSQL.fxsp_Domain_ExtAuth_Profile_cr(), welsarix2007);
                                        impDomExtAuth.CommandType = CommandType.StoredProcedure;
                                        impDomExtAuth.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = newdomainid;
                                        // Only the exact value "E" turns external authentication
                                        // on; "e", "1", empty text or a missing attribute all give
                                        // false.
                                        if (xmlImp_domain["xIsExtAuthOn"] == "E")
                                        {
                                            impDomExtAuth.Parameters.Add("@xIsExtAuthOn", SqlDbType.Bit).Value = true;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xIsExtAuthOn", SqlDbType.Bit).Value = false;
                                        }
                                        // Server, domain, user name and password are copied as
                                        // they stand. NVarChar parameters with a Size cut longer
                                        // input text to that size when sent.
                                        impDomExtAuth.Parameters.Add("@xExtAuthServer", SqlDbType.NVarChar, 100).Value = xmlImp_domain["xExtAuthServer"];
                                        impDomExtAuth.Parameters.Add("@xExtAuthDomain", SqlDbType.NVarChar, 255).Value = xmlImp_domain["xExtAuthDomain"];
                                        impDomExtAuth.Parameters.Add("@xExtAuthUserName", SqlDbType.NVarChar, 100).Value = xmlImp_domain["xExtAuthUserName"];
                                        impDomExtAuth.Parameters.Add("@xExtAuthPwd", SqlDbType.NVarChar, 100).Value = xmlImp_domain["xExtAuthPwd"];
                                        // The authentication type, the sync type and the default
                                        // prefer address type are fixed values here, not read from
                                        // the export.
                                        impDomExtAuth.Parameters.Add("@xExtAuthType", SqlDbType.NVarChar, 50).Value = "None";
                                        // Empty provider text falls back to "AD.LDAP". A missing
                                        // attribute is null rather than String.Empty, so it skips
                                        // the fallback and is passed as null; SqlClient does not
                                        // send a parameter whose Value is null.
                                        if (xmlImp_domain["xExtAuthProvider"] == String.Empty)
                                        {
                                            impDomExtAuth.Parameters.Add("@xExtAuthProvider", SqlDbType.NVarChar, 25).Value = "AD.LDAP";
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xExtAuthProvider", SqlDbType.NVarChar, 25).Value = xmlImp_domain["xExtAuthProvider"];
                                        }
                                        impDomExtAuth.Parameters.Add("@xExtAuthOrgUnit", SqlDbType.NVarChar, 255).Value = xmlImp_domain["xExtAuthOrgUnit"];
                                        impDomExtAuth.Parameters.Add("@xExtAuthSecGroup", SqlDbType.NVarChar, 255).Value = xmlImp_domain["xExtAuthSecGroup"];
                                        impDomExtAuth.Parameters.Add("@xExtAuthFilter", SqlDbType.NVarChar, 255).Value = xmlImp_domain["xExtAuthFilter"];
                                        // xSyncMode and xPriority go through Convert.ToInt32. A
                                        // missing attribute gives 0, but present empty text throws
                                        // FormatException and ends the import.
                                        impDomExtAuth.Parameters.Add("@xSyncMode", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xSyncMode"]);
                                        impDomExtAuth.Parameters.Add("@xSyncType", SqlDbType.Int).Value = 1;
                                        // Only "1" turns auto sync on, and the same rule applies
                                        // to including subdomains just below; "True" and "0" both
                                        // give false.
                                        if (xmlImp_domain["xIsAutoSyncActive"] == "1")
                                        {
                                            impDomExtAuth.Parameters.Add("@xIsAutoSyncActive", SqlDbType.Bit).Value = true;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xIsAutoSyncActive", SqlDbType.Bit).Value = false;
                                        }
                                        if (xmlImp_domain["xIsIncludeSubDomain"] == "1")
                                        {
                                            impDomExtAuth.Parameters.Add("@xIsIncludeSubDomain", SqlDbType.Bit).Value = true;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xIsIncludeSubDomain", SqlDbType.Bit).Value = false;
                                        }
                                        impDomExtAuth.Parameters.Add("@xDefaultUserPwd", SqlDbType.NVarChar, 50).Value = xmlImp_domain["xDefaultUserPwd"];
                                        impDomExtAuth.Parameters.Add("@xDefaultPreferAddrTypeID", SqlDbType.Int).Value = 1;
                                        impDomExtAuth.Parameters.Add("@xIntervalType", SqlDbType.NVarChar, 10).Value = ""; // Default = blank
                                        impDomExtAuth.Parameters.Add("@xIntervalValue", SqlDbType.NVarChar, 10).Value = ""; // Default = blank
                                        // The next auto-sync date is the local clock at the moment
                                        // this domain is imported, not a value taken from the
                                        // export.
                                        impDomExtAuth.Parameters.Add("@xAutoSyncNextDate", SqlDbType.DateTime).Value = DateTime.Now;
                                        impDomExtAuth.Parameters.Add("@xCustomAttr", SqlDbType.NVarChar, 255).Value = xmlImp_domain["xCustomAttr"];
                                        impDomExtAuth.Parameters.Add("@xPriority", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xPriority"]);
                                        impDomExtAuth.Parameters.Add("@xPrefixAppend", SqlDbType.NVarChar, 255).Value = xmlImp_domain["xPrefixAppend"];
                                        // Empty xMaxLength text becomes 0. A missing attribute
                                        // also ends as 0, because Convert.ToInt32 of null returns
                                        // 0.
                                        if (xmlImp_domain["xMaxLength"] == string.Empty)
                                        {
                                            impDomExtAuth.Parameters.Add("@xMaxLength", SqlDbType.Int).Value = 0;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xMaxLength", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xMaxLength"]);
                                        }

                                        // Source values "1" and "2" both become 2, and any other
                                        // value, such as "0", empty or missing, becomes 1. The
                                        // existing-user handle just below is collapsed the same
                                        // way.
                                        if (xmlImp_domain["xNewUserIBRHandle"] == "1" || xmlImp_domain["xNewUserIBRHandle"] == "2")
                                        {
                                            impDomExtAuth.Parameters.Add("@xNewUserIBRHandle", SqlDbType.Int).Value = 2;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xNewUserIBRHandle", SqlDbType.Int).Value = 1;
                                        }
                                        if (xmlImp_domain["xExistUserIBRHandle"] == "1" || xmlImp_domain["xExistUserIBRHandle"] == "2")
                                        {
                                            impDomExtAuth.Parameters.Add("@xExistUserIBRHandle", SqlDbType.Int).Value = 2;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xExistUserIBRHandle", SqlDbType.Int).Value = 1;
                                        }
                                        // Empty text gives 1; otherwise the source number is
                                        // raised by one, so "0" gives 1 and "1" gives 2. A missing
                                        // attribute skips the first branch, but Convert.ToInt32 of
                                        // null is 0, so it also gives 1.
                                        if (xmlImp_domain["xDelUserHandle"] == "")
                                        {
                                            impDomExtAuth.Parameters.Add("@xDelUserHandle", SqlDbType.Int).Value = 1;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xDelUserHandle", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xDelUserHandle"]) + 1;
                                        }
                                        impDomExtAuth.Parameters.Add("@xDelDomainHandle", SqlDbType.Int).Value = 1;
                                        // "-1" and "1" map to format 2; every other value,
                                        // including "0" and empty text, maps to 1.
                                        if (xmlImp_domain["xUserNameFormat"] == "-1" || xmlImp_domain["xUserNameFormat"] == "1")
                                        {
                                            impDomExtAuth.Parameters.Add("@xUserNameFormat", SqlDbType.Int).Value = 2;
                                        }
                                        else
                                        {
                                            impDomExtAuth.Parameters.Add("@xUserNameFormat", SqlDbType.Int).Value = 1;
                                        }

                                        // The Exchange server and version are sent empty and
                                        // @xFbaEnable is sent as 0 for every imported domain; none
                                        // of them is read from the export.
                                        impDomExtAuth.Parameters.Add("@xExchangeServer", SqlDbType.NVarChar, 255).Value = "";
                                        impDomExtAuth.Parameters.Add("@xExchangeVersion", SqlDbType.NVarChar, 15).Value = "";
                                        impDomExtAuth.Parameters.Add("@xFbaEnable", SqlDbType.Bit).Value = 0;
                                        impDomExtAuth.Parameters.Add("@xResultID", SqlDbType.Int);
                                        impDomExtAuth.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                        impDomExtAuth.ExecuteNonQuery();
                                        impDomExtAuth.Dispose();

                                        // Import Domain External Authentication - END
                                    }


                                    xmlImp_domain.MoveToElement();
                                }
                                if (xmlImp_domain.LocalName.Equals("domDoc"))
                                {
                                    //Document
                                    Int64 xSeqno = sysSeqGet(8, 1, DataSource);

                                    SqlCommand impDomainDoc = new SqlCommand(ImportWelsaRixSQL.fxspDocCr(), welsarix2007);
                                    impDomainDoc.CommandType = CommandType.StoredProcedure;
                                    impDomainDoc.Parameters.Add("@xDocumentID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domain["xServDocumentID"]);
                                    impDomainDoc.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domain["xOwnerID"]);
                                    // Domain documents get folder -1, while user documents further
                                    // down get the current newdocfolderid.
                                    impDomainDoc.Parameters.Add("@xDocFolderID", SqlDbType.BigInt).Value = -1;
                                    impDomainDoc.Parameters.Add("@xDocTypeID", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xDirectoryDocumentType"]);
                                    impDomainDoc.Parameters.Add("@xDocName", SqlDbType.NVarChar, 255).Value = xmlImp_domain["xName"];
                                    impDomainDoc.Parameters.Add("@xDocFileExt", SqlDbType.NVarChar, 20).Value = xmlImp_domain["xFileExtension"];
                                    // Stored paths are relative. Each document, render, attachment
                                    // and Xsact file path in this method is the source relative
                                    // path prefixed with migrateFile\, and each is given storage
                                    // id 107.
                                    impDomainDoc.Parameters.Add("@xUploadPath", SqlDbType.NVarChar, 1000).Value = @"migrateFile\" + xmlImp_domain["xUploadPath"];
                                    impDomainDoc.Parameters.Add("@xIsMerge", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_domain["xIsMerge"]);
                                    impDomainDoc.Parameters.Add("@xDesc", SqlDbType.NVarChar, 100).Value = xmlImp_domain["xDesc"];
                                    // Visibility and size are converted up front, so empty text
                                    // throws FormatException here, before the procedure runs.
                                    impDomainDoc.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xVisibility"]);
                                    impDomainDoc.Parameters.Add("@xSizeBytes", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xSizeBytes"]);
                                    impDomainDoc.Parameters.Add("@xStorageID", SqlDbType.Int).Value = 107;
                                    impDomainDoc.Parameters.Add("@xResultID", SqlDbType.Int);
                                    impDomainDoc.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                    impDomainDoc.ExecuteNonQuery();
                                    impDomainDoc.Parameters.Clear();
                                    impDomainDoc.Dispose();

                                    // The link pairs the sequence value taken above with the
                                    // source xDocumentID, not with xServDocumentID.
                                    SqlCommand inDomainsDocs = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsDocsInsert(), welsarix2007);
                                    inDomainsDocs.Parameters.Add("@xNewDocID", SqlDbType.BigInt).Value = xSeqno;
                                    inDomainsDocs.Parameters.Add("@xOldDocID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domain["xDocumentID"]);
                                    inDomainsDocs.ExecuteNonQuery();
                                    inDomainsDocs.Parameters.Clear();
                                    inDomainsDocs.Dispose();
                                    //Document - END
                                }
                                // The link lookup needs the domDoc with the same xDocumentID to
                                // have been processed already; without a link row, GetValue throws
                                // and the import stops. The render row itself is keyed by
                                // xServDocumentID, the same id passed to the document create call.
                                if (xmlImp_domain.LocalName.Equals("domDocRender"))
                                {
                                    //Document
                                    SqlCommand chkDomainDoc = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsDocsSelect(), welsarix2007);
                                    chkDomainDoc.Parameters.Add("@xOldDocID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domain["xDocumentID"]);
                                    SqlDataReader chkDomainDocReader = chkDomainDoc.ExecuteReader();
                                    chkDomainDocReader.Read();
                                    docid = Convert.ToInt64(chkDomainDocReader.GetValue(0));
                                    chkDomainDoc.Parameters.Clear();
                                    chkDomainDoc.Dispose();
                                    chkDomainDocReader.Close();
                                    chkDomainDocReader.Dispose();

                                    SqlCommand inDomainsRendDoc = new SqlCommand(ImportWelsaRixSQL.fxtbWFRenderInsert(), welsarix2007);
                                    // The creation date goes in as raw attribute text into a
                                    // DateTime parameter. SqlClient converts it when the command
                                    // executes, so unparsable text fails at ExecuteNonQuery rather
                                    // than on this line.
                                    inDomainsRendDoc.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = xmlImp_domain["xDBCreateDT"];
                                    inDomainsRendDoc.Parameters.Add("@xSourceID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domain["xServDocumentID"]);
                                    inDomainsRendDoc.Parameters.Add("@xOpFileName", SqlDbType.NVarChar, 100).Value = xmlImp_domain["xStorageAddress"];
                                    inDomainsRendDoc.Parameters.Add("@xOpSizeBytes", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xSizeBytes"]);
                                    inDomainsRendDoc.Parameters.Add("@xPageCount", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_domain["xPageCount"]);
                                    // Size and page count are converted with Convert.ToInt32, so
                                    // empty text throws; the output path gets the same
                                    // migrateFile\ prefix as the document paths.
                                    inDomainsRendDoc.Parameters.Add("@xFullPath", SqlDbType.NVarChar, 1000).Value = @"migrateFile\" + xmlImp_domain["xNewDynamicPath"];
                                    inDomainsRendDoc.Parameters.Add("@xStorageID", SqlDbType.Int).Value = 107;
                                    inDomainsRendDoc.ExecuteNonQuery();
                                    inDomainsRendDoc.Parameters.Clear();
                                    inDomainsRendDoc.Dispose();
                                    //Document - END
                                }
                            }
                        }
                        xmlImp_domain.Close();
                        logCreate("[IMPORT DOMAIN] : Done" + "\r\n", logFileDest);
                    }
                    //Domain - END

                    //User
                    if (Convert.ToBoolean(iConfig[1]))
                    {
                        // Users are resolved against the domain links, so this stage needs domains
                        // imported first, either in this run or in an earlier run whose link rows
                        // were not dropped.
                        XmlTextReader xmlImp_user = new XmlTextReader(logFileDest + @"\WelsaRix4370_USER.xml");
                        // fxtbUserDel runs once, before the first user element is read, and only
                        // when the user stage is enabled.
                        SqlCommand delUserTemp = new SqlCommand(ImportWelsaRixSQL.fxtbUserDel(), welsarix2007);
                        delUserTemp.ExecuteNonQuery();
                        delUserTemp.Dispose();

                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Users ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_USER.xml", "user");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT USER] : Starting... Record Count = " + gcount, logFileDest);
                        while (xmlImp_user.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp_user.NodeType == XmlNodeType.Element)
                            {
                                if (xmlImp_user.LocalName.Equals("user"))
                                {
                                    // The role comes from the user name and xPrivLevel: "ADMIN"
                                    // with 30 gives 1, any other name with 30 gives 2, 20 gives 3
                                    // and 10 gives 4. Any other level leaves the initial -2. The
                                    // name test is case-sensitive, so "admin" with 30 gets role 2.
                                    Int16 newroleid = -2;
                                    // The source id is kept in olduserid because the following
                                    // userConfig elements and the link writes below are keyed by
                                    // it.
                                    olduserid = Convert.ToInt64(xmlImp_user["xUserID"]);
                                    if (xmlImp_user["xUserName"] == "ADMIN" && xmlImp_user["xPrivLevel"] == "30")
                                    {
                                        newroleid = 1;
                                    }
                                    else if (xmlImp_user["xUserName"] != "ADMIN" && xmlImp_user["xPrivLevel"] == "30")
                                    {
                                        newroleid = 2;
                                    }
                                    else if (xmlImp_user["xPrivLevel"] == "20")
                                    {
                                        newroleid = 3;
                                    }
                                    else if (xmlImp_user["xPrivLevel"] == "10")
                                    {
                                        newroleid = 4;
                                    }

                                    // The owner domain is translated through the domain links. The
                                    // attribute text is handed to a BigInt parameter and converted
                                    // when the command runs.
                                    SqlCommand IEUser2 = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksSelect(), welsarix2007);
                                    IEUser2.Parameters.Add("@xOldParentDomainID", SqlDbType.BigInt).Value = xmlImp_user["xOwnerID"];
                                    SqlDataReader IEUser2Reader = IEUser2.ExecuteReader();
                                    IEUser2Reader.Read();
                                    xMappedDomainID = Convert.ToInt64(IEUser2Reader.GetValue(0));
                                    IEUser2.Parameters.Clear();
                                    IEUser2.Dispose();
                                    IEUser2Reader.Close();
                                    IEUser2Reader.Dispose();

                                    SqlCommand IEUser = new SqlCommand(ImportWelsaRixSQL.fxspUserCr(), welsarix2007);
                                    IEUser.CommandType = CommandType.StoredProcedure;
                                    IEUser.Parameters.Add("@xNewDomainID", SqlDbType.BigInt).Value = xMappedDomainID;
                                    IEUser.Parameters.Add("@xNewUserName", SqlDbType.NVarChar, 100).Value = xmlImp_user["xUserName"];
                                    IEUser.Parameters.Add("@xNewUserPwd", SqlDbType.NVarChar, 50).Value = xmlImp_user["xPassword"];
                                    IEUser.Parameters.Add("@xNewRoleID", SqlDbType.TinyInt).Value = newroleid;
                                    // The external-auth and active flags go through
                                    // Convert.ToBoolean, so they must read "True" or "False"; text
                                    // such as "1" throws FormatException.
                                    IEUser.Parameters.Add("@xIsExternalAuth", SqlDbType.Int).Value = Convert.ToBoolean(xmlImp_user["xIsAuthExternal"]);
                                    IEUser.Parameters.Add("@xIsUserActive", SqlDbType.Int).Value = Convert.ToBoolean(xmlImp_user["xIsActive"]);
                                    IEUser.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 100).Value = xmlImp_user["xSyncObjectID"];
                                    // The e-mail check is always sent empty; the sync object id
                                    // and sync name come from the export.
                                    IEUser.Parameters.Add("@xEmailExistChk", SqlDbType.NVarChar, 255).Value = "";
                                    IEUser.Parameters.Add("@xSyncUserName", SqlDbType.NVarChar, 255).Value = xmlImp_user["xSyncObjectName"];
                                    IEUser.Parameters.Add("@xNewUserID", SqlDbType.BigInt);
                                    IEUser.Parameters["@xNewUserID"].Direction = ParameterDirection.Output;
                                    IEUser.Parameters.Add("@xNewAddrBookID", SqlDbType.Int);
                                    IEUser.Parameters["@xNewAddrBookID"].Direction = ParameterDirection.Output;
                                    IEUser.Parameters.Add("@xResultID", SqlDbType.Int);
                                    IEUser.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                    IEUser.ExecuteNonQuery();

                                    // Indexes 9 and 10 are @xNewUserID and @xNewAddrBookID by Add
                                    // order; adding or removing a parameter above them shifts
                                    // these reads.
                                    newuserid = (long)IEUser.Parameters[9].Value;
                                    newaddrbookid = (int)IEUser.Parameters[10].Value;
                                    IEUser.Parameters.Clear();
                                    IEUser.Dispose();

                                    // Import Personal Address Book - Start
                                    SqlCommand sqlPersonalBook = new SqlCommand("SELECT xAddrBookID FROM dbo.fxtb_Contact_AddrBooks WITH (NOLOCK) WHERE xUserID = @xNewUserID", welsarix2007);
                                    sqlPersonalBook.Parameters.Add("@xNewUserID", SqlDbType.BigInt).Value = newuserid;
                                    SqlDataReader PersonalBookReader = sqlPersonalBook.ExecuteReader();
                                    PersonalBookReader.Read();
                                    newaddrbookid = Convert.ToInt32(PersonalBookReader.GetValue(0));
                                    sqlPersonalBook.Parameters.Clear();
                                    sqlPersonalBook.Dispose();
                                    PersonalBookReader.Close();
                                    PersonalBookReader.Dispose();

                                    // Records the source user id with this book. Contacts whose
                                    // book attribute is "0" later use this pair to land in their
                                    // owner's book.
                                    SqlCommand cntAddrID = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookDefaultInsert(), welsarix2007);
                                    cntAddrID.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = olduserid;
                                    cntAddrID.Parameters.Add("@xNewAddrBookID", SqlDbType.Int).Value = newaddrbookid;
                                    cntAddrID.ExecuteNonQuery();
                                    cntAddrID.Parameters.Clear();
                                    cntAddrID.Dispose();

                                    // Import Personal Address Book - End

                                    // Import Personal Doc Folder - Start
                                    SqlCommand sqlDocFolder = new SqlCommand("SELECT xDocFolderID FROM dbo.fxtb_Documents_Folders WITH (NOLOCK) WHERE xUserID = @xNewUserID", welsarix2007);
                                    sqlDocFolder.Parameters.Add("@xNewUserID", SqlDbType.BigInt).Value = newuserid;
                                    SqlDataReader DocFolderReader = sqlDocFolder.ExecuteReader();
                                    DocFolderReader.Read();
                                    newdocfolderid = Convert.ToInt32(DocFolderReader.GetValue(0));
                                    sqlDocFolder.Parameters.Clear();
                                    sqlDocFolder.Dispose();
                                    DocFolderReader.Close();
                                    DocFolderReader.Dispose();
                                    // Import Personal Doc Folder - End

                                    //cmd - update tblUser
                                    SqlCommand inUser2 = new SqlCommand(ImportWelsaRixSQL.fxtbUserUpd(), welsarix2007);
                                    inUser2.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = olduserid;
                                    inUser2.Parameters.Add("@xNewUserID", SqlDbType.BigInt).Value = newuserid;
                                    inUser2.ExecuteNonQuery();
                                    inUser2.Parameters.Clear();
                                    inUser2.Dispose();
                                    //cmd - update tblUser - END

                                    //cmd - update tblUserConfig
                                    SqlCommand inUser8 = new SqlCommand(ImportWelsaRixSQL.fxtbUserCfgUpd(), welsarix2007);
                                    inUser8.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = olduserid;
                                    inUser8.Parameters.Add("@xNewUserID", SqlDbType.BigInt).Value = newuserid;
                                    inUser8.ExecuteNonQuery();
                                    inUser8.Parameters.Clear();
                                    inUser8.Dispose();
                                    //cmd - update tblUserConfig - END

                                    //cmd - update tblUserAddrBooks
                                    SqlCommand inUser7 = new SqlCommand(ImportWelsaRixSQL.fxtbUserAddrBookUpd(), welsarix2007);
                                    inUser7.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = olduserid;
                                    inUser7.Parameters.Add("@xNewUserID", SqlDbType.BigInt).Value = newuserid;
                                    inUser7.ExecuteNonQuery();
                                    inUser7.Parameters.Clear();
                                    inUser7.Dispose();
                                    //cmd - update tblUserAddrBooks - END

                                    //cmd - update tblUserDocFolders
                                    SqlCommand inUser6 = new SqlCommand(ImportWelsaRixSQL.fxtbUserDocFolderUpd(), welsarix2007);
                                    inUser6.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = olduserid;
                                    inUser6.Parameters.Add("@xNewUserID", SqlDbType.BigInt).Value = newuserid;
                                    inUser6.ExecuteNonQuery();
                                    inUser6.Parameters.Clear();
                                    inUser6.Dispose();
                                    //cmd - update tblUserDocFolders - END

                                    progressBar.Value = progressBar.Value + 1;
                                    Application.DoEvents();
                                }
                                // Applies to olduserid, the source id of the most recent user
                                // element, so each userConfig must follow its user in the file.
                                // Keys pair with attributes by position, as in the domain config
                                // loop.
                                if (xmlImp_user.LocalName.Equals("userConfig"))
                                {
                                    string[] userSP = { "AUTH.EXT.ON"
,"CULTURE.DATE.FORMAT"
,"CULTURE.LANGUAGE"
,"CULTURE.TIME.FORMAT"
,"DOC.CTRL.USER.UPLOAD.ALLOW"
,"DOC.CTRL.USER.UPLOAD.QUOTA"
,"RECV.CTRL.USER.FORWARD.ATTACH.MAXBYTES_1"
,"RECV.CTRL.USER.FORWARD.ATTACH_1"
,"RECV.CTRL.USER.FORWARD_1"
,"RECV.CTRL.USER.FORWARD_2"
,"RECV.CTRL.USER.FORWARD_3"
,"RECV.CTRL.USER.FORWARD_4"
,"RECV.CTRL.USER.FORWARD_5"
,"RECV.CTRL.USER.FORWARD_6"
,"SEND.CTRL.USER.ON"
,"SEND.CTRL.USER_1"
,"SEND.CTRL.USER_2"
,"SEND.CTRL.USER_2.COLOR"
,"SEND.CTRL.USER_2.INTL"
,"SEND.CTRL.USER_3"
,"SEND.CTRL.USER_4"
,"SEND.CTRL.USER_5"
,"SEND.CTRL.USER_6"
,"USER.ADDRBOOK.EDIT"
,"USER.ADDRBOOK.EDIT.PRIV"
,"USER.ADVANCED.EVENTS"
,"USER.ADVANCED.SEND"
,"USER.AUTO.LOGON"
,"USER.MSG.ASSIGN"
,"COMPANY.ADDR.CITY"
,"COMPANY.ADDR.COUNTRY"
,"COMPANY.ADDR.POSTAL"
,"COMPANY.ADDR.STATE"
,"COMPANY.ADDR.STREET1"
,"COMPANY.ADDR.STREET2"
,"COMPANY.ADDR.STREET3"
,"COMPANY.NAME"
,"USER.DEFAULT.COVER.PAGE"};
                                    SqlCommand inUser9 = new SqlCommand(ImportWelsaRixSQL.fxspUserCfgUpd(), welsarix2007);
                                    inUser9.CommandType = CommandType.StoredProcedure;

                                    for (int i = 0; i < userSP.Length; i++)
                                    {
                                        // Empty values are skipped, so the procedure is called
                                        // only for keys whose attribute has text. An element with
                                        // fewer attributes than keys throws
                                        // ArgumentOutOfRangeException.
                                        if (xmlImp_user[i] != string.Empty)
                                        {
                                            inUser9.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = (olduserid);
                                            inUser9.Parameters.Add("@xConfigID", SqlDbType.NVarChar, 50).Value = userSP[i];
                                            inUser9.Parameters.Add("@xValue", SqlDbType.NVarChar, 1000).Value = xmlImp_user[i];
                                            inUser9.ExecuteNonQuery();
                                            inUser9.Parameters.Clear();
                                        }
                                    }
                                    inUser9.Dispose();
                                    //userconfig

                                    // Configure New User Notify Setting
                                    SqlCommand updUserNotifySetting = new SqlCommand(ImportWelsaRixSQL.UpdateUserNotifySetting(), welsarix2007);
                                    updUserNotifySetting.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = (olduserid);
                                    updUserNotifySetting.ExecuteNonQuery();
                                    updUserNotifySetting.Parameters.Clear();
                                    updUserNotifySetting.Dispose();


                                    xmlImp_user.MoveToElement();
                                }
                                if (xmlImp_user.LocalName.Equals("userDocFolder"))
                                {
                                    // A first attribute other than "0" creates a folder owned by
                                    // xOwnerID and makes it the current newdocfolderid. With "0",
                                    // no folder is created, and the source xFolderID is linked to
                                    // whatever newdocfolderid already holds, which right after a
                                    // user element is that user's own folder. Example: a user
                                    // element, then a userDocFolder "0" with xFolderID 7, links 7
                                    // to that user's folder.
                                    if (xmlImp_user[0] != "0")
                                    {
                                        //import tblDocFolder
                                        SqlCommand inUser3 = new SqlCommand(ImportWelsaRixSQL.fxspDocFolderCr(), welsarix2007);
                                        inUser3.CommandType = CommandType.StoredProcedure;
                                        inUser3.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = xmlImp_user["xOwnerID"];
                                        inUser3.Parameters.Add("@xDocFolderName", SqlDbType.NVarChar, 150).Value = xmlImp_user["xName"];
                                        inUser3.Parameters.Add("@xDocFolderID", SqlDbType.Int);
                                        inUser3.Parameters["@xDocFolderID"].Direction = ParameterDirection.Output;
                                        inUser3.Parameters.Add("@xResultID", SqlDbType.Int);
                                        inUser3.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        inUser3.ExecuteNonQuery();
                                        // Index 2 is @xDocFolderID by Add order; the Int output is
                                        // unboxed as int.
                                        newdocfolderid = (int)inUser3.Parameters[2].Value;

                                        inUser3.Parameters.Clear();
                                        inUser3.Dispose();
                                    }
                                    //import tb_Imp_Users_Docs_Folders
                                    SqlCommand inUser4 = new SqlCommand(ImportWelsaRixSQL.tbImpUserDocFolderInsert(), welsarix2007);
                                    inUser4.Parameters.Add("@xOldDocFolderID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_user["xFolderID"]);
                                    inUser4.Parameters.Add("@xNewDocFolderID", SqlDbType.BigInt).Value = (newdocfolderid);
                                    inUser4.ExecuteNonQuery();
                                    inUser4.Parameters.Clear();
                                    inUser4.Dispose();

                                    xmlImp_user.MoveToElement();
                                }
                                // Filed in newdocfolderid, the folder from the latest user or
                                // userDocFolder element, so each userDoc must follow the folder it
                                // belongs in. As with domain documents, the link records the
                                // sequence value taken first, not xServDocumentID.
                                if (xmlImp_user.LocalName.Equals("userDoc"))
                                {
                                    //Document
                                    Int64 xSeqno = sysSeqGet(8, 1, DataSource);

                                    SqlCommand impUserDoc = new SqlCommand(ImportWelsaRixSQL.fxspDocCr(), welsarix2007);
                                    impUserDoc.CommandType = CommandType.StoredProcedure;
                                    impUserDoc.Parameters.Add("@xDocumentID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_user["xServDocumentID"]);
                                    impUserDoc.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_user["xOwnerID"]);
                                    impUserDoc.Parameters.Add("@xDocFolderID", SqlDbType.Int).Value = newdocfolderid;
                                    impUserDoc.Parameters.Add("@xDocTypeID", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_user["xDirectoryDocumentType"]);
                                    impUserDoc.Parameters.Add("@xDocName", SqlDbType.NVarChar, 150).Value = xmlImp_user["xName"];
                                    impUserDoc.Parameters.Add("@xDocFileExt", SqlDbType.NVarChar, 10).Value = xmlImp_user["xFileExtension"];
                                    impUserDoc.Parameters.Add("@xUploadPath", SqlDbType.NVarChar, 1000).Value = @"migrateFile\" + xmlImp_user["xUploadPath"];
                                    impUserDoc.Parameters.Add("@xIsMerge", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_user["xIsMerge"]);
                                    impUserDoc.Parameters.Add("@xDesc", SqlDbType.NVarChar, 100).Value = xmlImp_user["xDesc"];
                                    // Visibility goes in as raw attribute text and is converted
                                    // when the command runs, whereas the domain document branch
                                    // converts it up front with Convert.ToInt32.
                                    impUserDoc.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = xmlImp_user["xVisibility"];
                                    impUserDoc.Parameters.Add("@xSizeBytes", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_user["xSizeBytes"]);
                                    impUserDoc.Parameters.Add("@xStorageID", SqlDbType.Int).Value = 107;
                                    impUserDoc.Parameters.Add("@xResultID", SqlDbType.Int);
                                    impUserDoc.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                    impUserDoc.ExecuteNonQuery();
                                    impUserDoc.Parameters.Clear();
                                    impUserDoc.Dispose();

                                    SqlCommand inUserDocs = new SqlCommand(ImportWelsaRixSQL.tbImpUserDocsInsert(), welsarix2007);
                                    inUserDocs.Parameters.Add("@xOldDocID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_user["xDocumentID"]);
                                    inUserDocs.Parameters.Add("@xNewDocID", SqlDbType.BigInt).Value = xSeqno;

                                    inUserDocs.ExecuteNonQuery();
                                    inUserDocs.Parameters.Clear();
                                    inUserDocs.Dispose();
                                    //Document - END

                                    xmlImp_user.MoveToElement();
                                }
                                // Needs the matching userDoc to have been processed first, for the
                                // same reason as domain render rows: a missing link throws at
                                // GetValue.
                                if (xmlImp_user.LocalName.Equals("userDocRender"))
                                {
                                    //Document
                                    SqlCommand chkUserDoc = new SqlCommand(ImportWelsaRixSQL.tbImpUserDocsSelect(), welsarix2007);
                                    chkUserDoc.Parameters.Add("@xOldDocID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_user["xDocumentID"]);
                                    SqlDataReader chkUserDocReader = chkUserDoc.ExecuteReader();
                                    chkUserDocReader.Read();
                                    docid = Convert.ToInt64(chkUserDocReader.GetValue(0));
                                    chkUserDoc.Parameters.Clear();
                                    chkUserDoc.Dispose();
                                    chkUserDocReader.Close();
                                    chkUserDocReader.Dispose();

                                    SqlCommand inUsersRendDoc = new SqlCommand(ImportWelsaRixSQL.fxtbWFRenderInsert(), welsarix2007);
                                    inUsersRendDoc.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = xmlImp_user["xDBCreateDT"];
                                    inUsersRendDoc.Parameters.Add("@xSourceID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_user["xServDocumentID"]);
                                    inUsersRendDoc.Parameters.Add("@xOpFileName", SqlDbType.NVarChar, 100).Value = xmlImp_user["xStorageAddress"];
                                    inUsersRendDoc.Parameters.Add("@xOpSizeBytes", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_user["xSizeBytes"]);
                                    inUsersRendDoc.Parameters.Add("@xPageCount", SqlDbType.Int).Value = Convert.ToInt32(xmlImp_user["xPageCount"]);
                                    inUsersRendDoc.Parameters.Add("@xFullPath", SqlDbType.NVarChar, 1000).Value = @"migrateFile\" + xmlImp_user["xNewDynamicPath"];
                                    inUsersRendDoc.Parameters.Add("@xStorageID", SqlDbType.Int).Value = 107;
                                    inUsersRendDoc.ExecuteNonQuery();
                                    inUsersRendDoc.Parameters.Clear();
                                    inUsersRendDoc.Dispose();
                                    //Document - END
                                }
                            }
                        }
                        xmlImp_user.Close();
                        logCreate("[IMPORT USER] : Done" + "\r\n", logFileDest);
                    }

                    // Update Admin Doc 
                    SqlCommand updAdminDoc = new SqlCommand(ImportWelsaRixSQL.fxtbAdminDocUpd(), welsarix2007);
                    updAdminDoc.ExecuteNonQuery();
                    updAdminDoc.Dispose();

                    // Move the user ID sequence past the highest user ID
                    SqlCommand updMaxUserID = new SqlCommand(ImportWelsaRixSQL.UpdateMaxUserID(), welsarix2007);
                    updMaxUserID.ExecuteNonQuery();
                    updMaxUserID.Dispose();

                    //==========================================================================
                    // 3. PROCESS Domain Address Books() - INFORMATION(addressBook, addressContact, addressBookAddr)
                    //==========================================================================
                    //Domain Address Book
                    if (Convert.ToBoolean(iConfig[2]))
                    {
                        // Domain address books, their contacts and the contacts' addresses share
                        // one file, and the element name picks the branch. Only domainAddrBook
                        // elements were counted for the bar.
                        XmlTextReader xmlImp_domaddr = new XmlTextReader(logFileDest + @"\WelsaRix4370_DOMAIN_ADDRBOOKS.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Domains Address Books ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_DOMAIN_ADDRBOOKS.xml", "domainAddrBook");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT DOMAIN ADDRESS BOOKS] : Starting... Record Count = " + gcount, logFileDest);

                        while (xmlImp_domaddr.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp_domaddr.NodeType == XmlNodeType.Element)
                            {
                                if (xmlImp_domaddr.LocalName.Equals("domainAddrBook"))
                                {
                                    // A book whose source id is "0" is not created and gets no
                                    // link. Contacts whose book attribute is "0" go to their
                                    // owner's book through the rule further down.
                                    if (xmlImp_domaddr[0] != "0")
                                    {
                                        Boolean bAddrBookIsExt = true;
                                        int iAddrBookConnTypeID = -1;

                                        SqlCommand IEDomAddrBook8 = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksSelect(), welsarix2007);
                                        // Attribute 4 is the owning source domain, translated to
                                        // the new domain through the domain links.
                                        IEDomAddrBook8.Parameters.Add("@xOldParentDomainID", SqlDbType.BigInt).Value = xmlImp_domaddr[4];
                                        SqlDataReader IEDomAddrBook8Reader = IEDomAddrBook8.ExecuteReader();
                                        IEDomAddrBook8Reader.Read();
                                        xMappedDomainID = Convert.ToInt64(IEDomAddrBook8Reader.GetValue(0));
                                        IEDomAddrBook8.Parameters.Clear();
                                        IEDomAddrBook8.Dispose();
                                        IEDomAddrBook8Reader.Close();
                                        IEDomAddrBook8Reader.Dispose();

                                        SqlCommand IEDomAddrBook = new SqlCommand(ImportWelsaRixSQL.fxsp_Contact_AddrBook_Dm_cr(), welsarix2007);
                                        IEDomAddrBook.CommandType = CommandType.StoredProcedure;
                                        IEDomAddrBook.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = xMappedDomainID;
                                        // Both the domain parameter and the user parameter receive
                                        // the mapped domain id.
                                        IEDomAddrBook.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = xMappedDomainID;
                                        IEDomAddrBook.Parameters.Add("@xAddrBookName", SqlDbType.NVarChar, 100).Value = xmlImp_domaddr[5];
                                        IEDomAddrBook.Parameters.Add("@xAddrBookDesc", SqlDbType.NVarChar, 100).Value = xmlImp_domaddr[6];
                                        // VisibilityGet turns the source visibility number in
                                        // attribute 2 into the value sent.
                                        IEDomAddrBook.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = VisibilityGet(Convert.ToInt32(xmlImp_domaddr[2]));

                                        // Attribute 3 "INTERNAL" marks the book as not external,
                                        // with connection type -1. Any other value, including the
                                        // same word in another case, makes it external with
                                        // connection type 1. The connection string and query from
                                        // attributes 7 and 8 are sent either way.
                                        if (xmlImp_domaddr[3] == "INTERNAL")
                                        {
                                            bAddrBookIsExt = false;
                                            iAddrBookConnTypeID = -1;
                                        }
                                        else
                                        {
                                            iAddrBookConnTypeID = 1;
                                        }

                                        IEDomAddrBook.Parameters.Add("@xIsAddrBookExt", SqlDbType.Bit).Value = bAddrBookIsExt;
                                        IEDomAddrBook.Parameters.Add("@xAddrBookConnTypeID", SqlDbType.Int).Value = iAddrBookConnTypeID;
                                        IEDomAddrBook.Parameters.Add("@xAddrBookConnStr", SqlDbType.NVarChar, 1000).Value = xmlImp_domaddr[7];
                                        IEDomAddrBook.Parameters.Add("@xQueryExpr", SqlDbType.NVarChar, 3000).Value = xmlImp_domaddr[8];
                                        IEDomAddrBook.Parameters.Add("@xNewAddrBookID", SqlDbType.Int);
                                        IEDomAddrBook.Parameters["@xNewAddrBookID"].Direction = ParameterDirection.Output;
                                        IEDomAddrBook.Parameters.Add("@xResultID", SqlDbType.Int);
                                        IEDomAddrBook.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        IEDomAddrBook.ExecuteNonQuery();
                                        // Index 9 is @xNewAddrBookID by Add order.
                                        newaddrbookid = (int)IEDomAddrBook.Parameters[9].Value;
                                        IEDomAddrBook.Parameters.Clear();
                                        IEDomAddrBook.Dispose();

                                        // The address book link maps source book ids to new ones.
                                        // The domain and user book stages both write to it, and
                                        // contacts with a non-zero book attribute read it.
                                        SqlCommand inDomAddrBook1 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookInsert(), welsarix2007);
                                        inDomAddrBook1.Parameters.Add("@xOldAddrBookID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[0]);
                                        inDomAddrBook1.Parameters.Add("@xNewAddrBookID", SqlDbType.BigInt).Value = newaddrbookid;
                                        inDomAddrBook1.ExecuteNonQuery();
                                        inDomAddrBook1.Parameters.Clear();
                                        inDomAddrBook1.Dispose();
                                    }
                                    else
                                    {
                                        xmlImp_domaddr.MoveToElement();
                                    }
                                    // The bar advances for every domainAddrBook, including "0"
                                    // ones that create nothing.
                                    progressBar.Value = progressBar.Value + 1;
                                    Application.DoEvents();
                                }
                                else if (xmlImp_domaddr.LocalName.Equals("domainContact"))
                                {
                                    // Contact type "2" becomes an ordinary contact, type 0,
                                    // flagged view-only; every other value is used as a number,
                                    // and 1 is sent to the group procedure below. Example: "2"
                                    // gives 0 and true, "0" gives 0 and false, "1" gives 1 and
                                    // false. Text that is not a number throws FormatException.
                                    int iContactType = -2;
                                    Boolean bIsViewOnlyGrpCnt = false;
                                    if (xmlImp_domaddr[3] == "2")
                                    {
                                        iContactType = 0;
                                        bIsViewOnlyGrpCnt = true;
                                    }
                                    else
                                    {
                                        iContactType = Convert.ToInt32(xmlImp_domaddr[3]);
                                    }

                                    // Attribute 13 is the source book. "0" looks up the book
                                    // recorded during the user stage for the source user in
                                    // attribute 6; any other value goes through the address book
                                    // links. Either lookup throws when no row is found.
                                    if (xmlImp_domaddr[13] == "0")
                                    {
                                        SqlCommand ieContactAB4 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookDefaultSelect(), welsarix2007);
                                        ieContactAB4.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[6]);
                                        SqlDataReader ieContactAB4Reader = ieContactAB4.ExecuteReader();
                                        ieContactAB4Reader.Read();
                                        newaddrbookid = Convert.ToInt32(ieContactAB4Reader.GetValue(0));
                                        ieContactAB4.Parameters.Clear();
                                        ieContactAB4.Dispose();
                                        ieContactAB4Reader.Close();
                                        ieContactAB4Reader.Dispose();
                                    }
                                    else
                                    {
                                        SqlCommand ieContactAB5 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookSelect(), welsarix2007);
                                        ieContactAB5.Parameters.Add("@xOldAddrBookID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[13]);
                                        SqlDataReader ieContactAB5Reader = ieContactAB5.ExecuteReader();
                                        ieContactAB5Reader.Read();
                                        newaddrbookid = Convert.ToInt32(ieContactAB5Reader.GetValue(0));
                                        ieContactAB5.Parameters.Clear();
                                        ieContactAB5.Dispose();
                                        ieContactAB5Reader.Close();
                                        ieContactAB5Reader.Dispose();
                                    }

                                    if (iContactType == 1)
                                    {
                                        SqlCommand IECont4 = new SqlCommand(ImportWelsaRixSQL.fxspContactGroupCr(), welsarix2007);
                                        IECont4.CommandType = CommandType.StoredProcedure;
                                        IECont4.Parameters.Add("@xAddrBookID", SqlDbType.Int).Value = newaddrbookid;
                                        // The user id is the source value from attribute 6, passed
                                        // without translation.
                                        IECont4.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[6]);
                                        IECont4.Parameters.Add("@xContactGrpName", SqlDbType.NVarChar, 50).Value = xmlImp_domaddr[7];
                                        IECont4.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = 1;
                                        IECont4.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 255).Value = "";
                                        IECont4.Parameters.Add("@xDesc", SqlDbType.NVarChar, 100).Value = xmlImp_domaddr[12];
                                        IECont4.Parameters.Add("@xGroupContactID", SqlDbType.BigInt);
                                        IECont4.Parameters["@xGroupContactID"].Direction = ParameterDirection.Output;
                                        IECont4.Parameters.Add("@xResultID", SqlDbType.BigInt);
                                        IECont4.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        IECont4.ExecuteNonQuery();
                                        // Index 6 is @xGroupContactID.
                                        newcontactid = (long)IECont4.Parameters[6].Value;
                                        IECont4.Parameters.Clear();
                                        IECont4.Dispose();
                                    }
                                    else
                                    {
                                        SqlCommand IECont5 = new SqlCommand(ImportWelsaRixSQL.fxspContactCr(), welsarix2007);
                                        IECont5.CommandType = CommandType.StoredProcedure;
                                        IECont5.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[6]);
                                        IECont5.Parameters.Add("@xAddrBookID", SqlDbType.Int).Value = newaddrbookid;
                                        // Attribute 2, the self-contact flag, must read "True" or
                                        // "False".
                                        IECont5.Parameters.Add("@xIsSelfContact", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_domaddr[2]);
                                        IECont5.Parameters.Add("@xDisplayName", SqlDbType.NVarChar, 50).Value = xmlImp_domaddr[7];
                                        IECont5.Parameters.Add("@xFirstName", SqlDbType.NVarChar, 50).Value = xmlImp_domaddr[9];
                                        IECont5.Parameters.Add("@xMiddleName", SqlDbType.NVarChar, 50).Value = xmlImp_domaddr[10];
                                        IECont5.Parameters.Add("@xLastName", SqlDbType.NVarChar, 50).Value = xmlImp_domaddr[8];
                                        IECont5.Parameters.Add("@xCompName", SqlDbType.NVarChar, 200).Value = xmlImp_domaddr[11];
                                        IECont5.Parameters.Add("@xIsContactGrpViewOnly", SqlDbType.Bit).Value = bIsViewOnlyGrpCnt;
                                        IECont5.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = 1;
                                        // NewAddressTypeIDGet maps the source address type in
                                        // attribute 4 to the preferred address type that is sent.
                                        IECont5.Parameters.Add("@xPreferAddressTypeID", SqlDbType.Int).Value = NewAddressTypeIDGet(xmlImp_domaddr[4]);
                                        IECont5.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 255).Value = "";
                                        // Attributes 14 and 15 are converted to numbers for bit
                                        // parameters, so they must be numeric text.
                                        IECont5.Parameters.Add("@xIsRRFOn", SqlDbType.Bit).Value = Convert.ToInt32(xmlImp_domaddr[14]);
                                        IECont5.Parameters.Add("@xIsRRSOn", SqlDbType.Bit).Value = Convert.ToInt32(xmlImp_domaddr[15]);
                                        IECont5.Parameters.Add("@xDesc", SqlDbType.NVarChar, 100).Value = xmlImp_domaddr[12];
                                        IECont5.Parameters.Add("@xNewContactID", SqlDbType.BigInt);
                                        IECont5.Parameters["@xNewContactID"].Direction = ParameterDirection.Output;

                                        IECont5.ExecuteNonQuery();
                                        // Index 15 is @xNewContactID, the sixteenth parameter
                                        // added.
                                        newcontactid = (long)IECont5.Parameters[15].Value;
                                        IECont5.Parameters.Clear();
                                        IECont5.Dispose();
                                    }

                                    // Groups and ordinary contacts share this link table, so a
                                    // lookup by source contact id finds either kind. Contact
                                    // addresses resolve their contact here, and group contact rows
                                    // resolve both the group and the member here.
                                    SqlCommand inContLink2 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksInsert(), welsarix2007);
                                    inContLink2.Parameters.Add("@xOldContactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[0]);
                                    inContLink2.Parameters.Add("@xNewContactID", SqlDbType.BigInt).Value = newcontactid;
                                    inContLink2.ExecuteNonQuery();
                                    inContLink2.Parameters.Clear();
                                    inContLink2.Dispose();

                                }
                                else if (xmlImp_domaddr.LocalName.Equals("domainContactAddr"))
                                {
                                    // The owning contact in attribute 5 must already be linked,
                                    // either from earlier in this file or from a previous run; a
                                    // missing row makes GetValue throw.
                                    long xNewAddrID = -2;
                                    SqlCommand inAddr1 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksSelect(), welsarix2007);
                                    inAddr1.Parameters.Add("@xOldContactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[5]);
                                    SqlDataReader inAddrReader = inAddr1.ExecuteReader();
                                    inAddrReader.Read();
                                    newcontactid = Convert.ToInt64(inAddrReader.GetValue(0));
                                    inAddr1.Parameters.Clear();
                                    inAddr1.Dispose();
                                    inAddrReader.Close();
                                    inAddrReader.Dispose();

                                    SqlCommand inCont7 = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(), welsarix2007);
                                    inCont7.CommandType = CommandType.StoredProcedure;
                                    inCont7.Parameters.Add("@xContactID", SqlDbType.BigInt).Value = newcontactid;
                                    // NewAddressTypeIDGet converts the address type in attribute
                                    // 3.
                                    inCont7.Parameters.Add("@xAddressTypeID", SqlDbType.Int).Value = NewAddressTypeIDGet(xmlImp_domaddr[3]);
                                    // xIsPrimary is read by name, while the two notify flags next
                                    // to it are read by positions 7 and 8; all three must read
                                    // "True" or "False".
                                    inCont7.Parameters.Add("@xIsPrimary", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_domaddr["xIsPrimary"]);
                                    inCont7.Parameters.Add("@xUseInInboundNotify", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_domaddr[7]);
                                    inCont7.Parameters.Add("@xUseInOutboundNotify", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_domaddr[8]);
                                    // The display form comes from DisplayAddressGet, while the canonical
                                    // form keeps the raw value.
                                    inCont7.Parameters.Add("@xDisplayAddress", SqlDbType.NVarChar, 255).Value = DisplayAddressGet(xmlImp_domaddr[9]);
                                    inCont7.Parameters.Add("@xCanonicalAddress", SqlDbType.NVarChar, 255).Value = xmlImp_domaddr[9];
                                    // Domain contact addresses are always sent as not synced; user
                                    // contact addresses take xIsSync from the export instead.
                                    inCont7.Parameters.Add("@xIsSync", SqlDbType.Bit).Value = false;
                                    inCont7.Parameters.Add("@xAddressID", SqlDbType.BigInt);
                                    inCont7.Parameters["@xAddressID"].Direction = ParameterDirection.Output;

                                    inCont7.ExecuteNonQuery();
                                    // Index 8 is @xAddressID.
                                    xNewAddrID = (long)inCont7.Parameters[8].Value;
                                    inCont7.Parameters.Clear();
                                    inCont7.Dispose();

                                    // The address link maps source address ids to new ones. The
                                    // group contact stage needs it for every member address, and
                                    // an unlinked address makes that stage skip the entry.
                                    SqlCommand inCont6 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsAddrLinksInsert(), welsarix2007);
                                    inCont6.Parameters.Add("@xOldAddrID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_domaddr[0]);
                                    inCont6.Parameters.Add("@xNewAddrID", SqlDbType.BigInt).Value = (xNewAddrID);
                                    inCont6.ExecuteNonQuery();
                                    inCont6.Parameters.Clear();
                                    inCont6.Dispose();
                                }
                            }
                        }
                        xmlImp_domaddr.Close();
                        logCreate("[IMPORT DOMAIN ADDRESS BOOKS] : Done" + "\r\n", logFileDest);
                    }

                    //User Address Book
                    if (Convert.ToBoolean(iConfig[3]))
                    {
                        // Same layout as the domain address book file, but books are created for a
                        // user taken from attribute 5, and only userAddrBookFolder elements count
                        // toward the bar.
                        XmlTextReader xmlImp_useraddr = new XmlTextReader(logFileDest + @"\WelsaRix4370_CONTACT.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Users Address Books ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_CONTACT.xml", "userAddrBookFolder");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT USER ADDRESS BOOK] : Starting... Record Count = " + gcount, logFileDest);

                        while (xmlImp_useraddr.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp_useraddr.NodeType == XmlNodeType.Element)
                            {
                                if (xmlImp_useraddr.LocalName.Equals("userAddrBookFolder"))
                                {
                                    // Books whose source id is "0" are skipped and left unlinked,
                                    // as in the domain stage.
                                    if (xmlImp_useraddr[0] != "0")
                                    {
                                        SqlCommand inUserAB1 = new SqlCommand(ImportWelsaRixSQL.fxspContactAddrBookCr(), welsarix2007);
                                        inUserAB1.CommandType = CommandType.StoredProcedure;
                                        // The owner is the source user id in attribute 5, passed
                                        // without translation.
                                        inUserAB1.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[5]);
                                        inUserAB1.Parameters.Add("@xAddrBookName", SqlDbType.NVarChar, 100).Value = xmlImp_useraddr[6];
                                        inUserAB1.Parameters.Add("@xAddrBookDesc", SqlDbType.NVarChar, 100).Value = xmlImp_useraddr[7];
                                        inUserAB1.Parameters.Add("@xNewAddrBookID", SqlDbType.Int);
                                        inUserAB1.Parameters["@xNewAddrBookID"].Direction = ParameterDirection.Output;
                                        inUserAB1.Parameters.Add("@xResultID", SqlDbType.Int);
                                        inUserAB1.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        inUserAB1.ExecuteNonQuery();
                                        // Index 3 is @xNewAddrBookID.
                                        newaddrbookid = (int)inUserAB1.Parameters[3].Value;
                                        inUserAB1.Parameters.Clear();
                                        inUserAB1.Dispose();

                                        // Written to the same link table as domain books, so
                                        // contacts in either file can resolve a book from either
                                        // stage.
                                        SqlCommand inUserAB3 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookInsert(), welsarix2007);
                                        inUserAB3.Parameters.Add("@xOldAddrBookID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[0]);
                                        inUserAB3.Parameters.Add("@xNewAddrBookID", SqlDbType.BigInt).Value = newaddrbookid;
                                        inUserAB3.ExecuteNonQuery();
                                        inUserAB3.Parameters.Clear();
                                        inUserAB3.Dispose();
                                    }
                                    else
                                    {
                                        xmlImp_useraddr.MoveToElement();
                                    }

                                    progressBar.Value = progressBar.Value + 1;
                                    Application.DoEvents();
                                }
                                else if (xmlImp_useraddr.LocalName.Equals("userContact"))
                                {
                                    // Type and view-only flag follow the same rule as for domain
                                    // contacts: "2" gives an ordinary contact flagged view-only.
                                    Int32 iContactType = -2;
                                    Boolean bIsViewOnlyGrpCnt = false;
                                    if (xmlImp_useraddr[3] == "2")
                                    {
                                        iContactType = 0;
                                        bIsViewOnlyGrpCnt = true;
                                    }
                                    else
                                    {
                                        iContactType = Convert.ToInt32(xmlImp_useraddr[3]);
                                    }

                                    // The book is chosen in one of three ways. Book "0" and not a
                                    // self contact: the owner's book recorded in the user stage.
                                    // Book "0" and a self contact (attribute 2 true): book id 0,
                                    // with no lookup. Any other book: the address book link.
                                    // Example: attribute 13 "0" with attribute 2 "True" sends
                                    // @xAddrBookID 0.
                                    if (xmlImp_useraddr[13] == "0" && Convert.ToBoolean(xmlImp_useraddr[2]) == false)
                                    {
                                        SqlCommand inUserAB4 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookDefaultSelect(), welsarix2007);
                                        inUserAB4.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[6]);
                                        SqlDataReader inUserAB4Reader = inUserAB4.ExecuteReader();
                                        inUserAB4Reader.Read();
                                        newaddrbookid = Convert.ToInt32(inUserAB4Reader.GetValue(0));
                                        inUserAB4.Parameters.Clear();
                                        inUserAB4.Dispose();
                                        inUserAB4Reader.Close();
                                        inUserAB4Reader.Dispose();
                                    }
                                    else if (xmlImp_useraddr[13] == "0" && Convert.ToBoolean(xmlImp_useraddr[2]) == true)
                                    {
                                        newaddrbookid = 0;
                                    }
                                    else
                                    {
                                        SqlCommand inUserAB5 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookSelect(), welsarix2007);
                                        inUserAB5.Parameters.Add("@xOldAddrBookID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[13]);
                                        SqlDataReader inUserAB5Reader = inUserAB5.ExecuteReader();
                                        inUserAB5Reader.Read();
                                        newaddrbookid = Convert.ToInt32(inUserAB5Reader.GetValue(0));
                                        inUserAB5.Parameters.Clear();
                                        inUserAB5.Dispose();
                                        inUserAB5Reader.Close();
                                        inUserAB5Reader.Dispose();
                                    }
                                    // Type 1 goes to the group procedure with visibility 1 and an
                                    // empty sync id; other types go to the contact procedure,
                                    // which also receives the self-contact flag and the view-only
                                    // flag.
                                    if (iContactType == 1)
                                    {
                                        SqlCommand inCont2 = new SqlCommand(ImportWelsaRixSQL.fxspContactGroupCr(), welsarix2007);
                                        inCont2.CommandType = CommandType.StoredProcedure;
                                        inCont2.Parameters.Add("@xAddrBookID", SqlDbType.Int).Value = newaddrbookid;
                                        inCont2.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[6]);
                                        inCont2.Parameters.Add("@xContactGrpName", SqlDbType.NVarChar, 50).Value = xmlImp_useraddr[7];
                                        inCont2.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = 1;
                                        inCont2.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 255).Value = "";
                                        inCont2.Parameters.Add("@xDesc", SqlDbType.NVarChar, 100).Value = xmlImp_useraddr[12];
                                        inCont2.Parameters.Add("@xGroupContactID", SqlDbType.BigInt);
                                        inCont2.Parameters["@xGroupContactID"].Direction = ParameterDirection.Output;
                                        inCont2.Parameters.Add("@xResultID", SqlDbType.BigInt);
                                        inCont2.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        inCont2.ExecuteNonQuery();
                                        newcontactid = (long)inCont2.Parameters[6].Value;
                                        inCont2.Parameters.Clear();
                                        inCont2.Dispose();
                                    }
                                    else
                                    {
                                        SqlCommand inCont = new SqlCommand(ImportWelsaRixSQL.fxspContactCr(), welsarix2007);
                                        inCont.CommandType = CommandType.StoredProcedure;
                                        inCont.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[6]);
                                        inCont.Parameters.Add("@xAddrBookID", SqlDbType.Int).Value = newaddrbookid;
                                        inCont.Parameters.Add("@xIsSelfContact", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_useraddr[2]);
                                        inCont.Parameters.Add("@xDisplayName", SqlDbType.NVarChar, 50).Value = xmlImp_useraddr[7];
                                        inCont.Parameters.Add("@xFirstName", SqlDbType.NVarChar, 50).Value = xmlImp_useraddr[9];
                                        inCont.Parameters.Add("@xMiddleName", SqlDbType.NVarChar, 50).Value = xmlImp_useraddr[10];
                                        inCont.Parameters.Add("@xLastName", SqlDbType.NVarChar, 50).Value = xmlImp_useraddr[8];
                                        inCont.Parameters.Add("@xCompName", SqlDbType.NVarChar, 200).Value = xmlImp_useraddr[11];
                                        inCont.Parameters.Add("@xIsContactGrpViewOnly", SqlDbType.Bit).Value = bIsViewOnlyGrpCnt;
                                        inCont.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = 1;
                                        inCont.Parameters.Add("@xPreferAddressTypeID", SqlDbType.Int).Value = NewAddressTypeIDGet(xmlImp_useraddr[4]);
                                        inCont.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 255).Value = "";
                                        inCont.Parameters.Add("@xIsRRFOn", SqlDbType.Bit).Value = Convert.ToInt32(xmlImp_useraddr[14]);
                                        inCont.Parameters.Add("@xIsRRSOn", SqlDbType.Bit).Value = Convert.ToInt32(xmlImp_useraddr[15]);
                                        inCont.Parameters.Add("@xDesc", SqlDbType.NVarChar, 100).Value = xmlImp_useraddr[12];
                                        inCont.Parameters.Add("@xNewContactID", SqlDbType.BigInt);
                                        inCont.Parameters["@xNewContactID"].Direction = ParameterDirection.Output;

                                        inCont.ExecuteNonQuery();
                                        newcontactid = (long)inCont.Parameters[15].Value;
                                        inCont.Parameters.Clear();
                                        inCont.Dispose();
                                    }

                                    // Writes to the same contact link as domain contacts.
                                    SqlCommand inContLink1 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksInsert(), welsarix2007);
                                    inContLink1.Parameters.Add("@xOldContactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[0]);
                                    inContLink1.Parameters.Add("@xNewContactID", SqlDbType.BigInt).Value = newcontactid;
                                    inContLink1.ExecuteNonQuery();
                                    inContLink1.Parameters.Clear();
                                    inContLink1.Dispose();

                                }
                                else if (xmlImp_useraddr.LocalName.Equals("userContactAddr"))
                                {
                                    // Handled like domain contact addresses, except that xIsSync
                                    // comes from the export.
                                    Int64 xNewAddrID = -2;
                                    SqlCommand inAddr1 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksSelect(), welsarix2007);
                                    inAddr1.Parameters.Add("@xOldContactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[5]);
                                    SqlDataReader inAddrReader = inAddr1.ExecuteReader();
                                    inAddrReader.Read();
                                    newcontactid = Convert.ToInt64(inAddrReader.GetValue(0));
                                    inAddr1.Parameters.Clear();
                                    inAddr1.Dispose();
                                    inAddrReader.Close();
                                    inAddrReader.Dispose();

                                    SqlCommand inCont7 = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(), welsarix2007);
                                    inCont7.CommandType = CommandType.StoredProcedure;
                                    inCont7.Parameters.Add("@xContactID", SqlDbType.BigInt).Value = newcontactid;
                                    inCont7.Parameters.Add("@xAddressTypeID", SqlDbType.Int).Value = NewAddressTypeIDGet(xmlImp_useraddr[3]);
                                    inCont7.Parameters.Add("@xIsPrimary", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_useraddr["xIsPrimary"]);
                                    inCont7.Parameters.Add("@xUseInInboundNotify", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_useraddr[7]);
                                    inCont7.Parameters.Add("@xUseInOutboundNotify", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_useraddr[8]);
                                    inCont7.Parameters.Add("@xDisplayAddress", SqlDbType.NVarChar, 255).Value = DisplayAddressGet(xmlImp_useraddr[9]);
                                    inCont7.Parameters.Add("@xCanonicalAddress", SqlDbType.NVarChar, 255).Value = xmlImp_useraddr[9];
                                    inCont7.Parameters.Add("@xIsSync", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp_useraddr["xIsSync"]);
                                    inCont7.Parameters.Add("@xAddressID", SqlDbType.BigInt);
                                    inCont7.Parameters["@xAddressID"].Direction = ParameterDirection.Output;

                                    inCont7.ExecuteNonQuery();
                                    xNewAddrID = (long)inCont7.Parameters[8].Value;
                                    inCont7.Parameters.Clear();
                                    inCont7.Dispose();

                                    SqlCommand inCont6 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsAddrLinksInsert(), welsarix2007);
                                    inCont6.Parameters.Add("@xOldAddrID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_useraddr[0]);
                                    inCont6.Parameters.Add("@xNewAddrID", SqlDbType.BigInt).Value = (xNewAddrID);
                                    inCont6.ExecuteNonQuery();
                                    inCont6.Parameters.Clear();
                                    inCont6.Dispose();
                                }
                            }
                        }
                        xmlImp_useraddr.Close();
                        logCreate("[IMPORT USER ADDRESS BOOK] : Done" + "\r\n", logFileDest);
                    }

                    //===============================================
                    // 4. Group Contact - Information (groupContactList)
                    //===============================================
                    if (Convert.ToBoolean(iConfig[4]))
                    {
                        // Each groupContactList element names a group, a member contact and one
                        // address, all by source id. Both contact stages must therefore have
                        // filled the contact and address links first.
                        XmlTextReader xmlImp_groupconv = new XmlTextReader(logFileDest + @"\WelsaRix4370_CONTACT_GROUP.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Group Contacts ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_CONTACT_GROUP.xml", "groupContactList"); //Counting total element
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT GROUP CONTACT] : Starting... Record Count = " + gcount, logFileDest);
                        while (xmlImp_groupconv.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp_groupconv.NodeType == XmlNodeType.Element && xmlImp_groupconv.LocalName.Equals("groupContactList"))
                            {
                                long groupcontactid = -2;
                                long toContactid = -2;
                                long xNewAddrID = -2;
                                Boolean dataFound = false;

                                // The group's source id is in attribute 2. An unknown id gives 0
                                // instead of throwing, unlike most lookups in this method.
                                SqlCommand inGrpCont1 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksSelect(), welsarix2007);
                                inGrpCont1.Parameters.Add("@xOldContactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_groupconv[2]);
                                SqlDataReader inGrpCont1Reader = inGrpCont1.ExecuteReader();
                                inGrpCont1Reader.Read();
                                // HasRows reports whether the query returned any row,
                                // independently of Read, so an empty result is caught before
                                // GetValue could throw.
                                dataFound = inGrpCont1Reader.HasRows;
                                if (dataFound == false)
                                {
                                    groupcontactid = 0;
                                }
                                else
                                {
                                    groupcontactid = Convert.ToInt64(inGrpCont1Reader.GetValue(0));
                                }
                                inGrpCont1.Parameters.Clear();
                                inGrpCont1.Dispose();
                                inGrpCont1Reader.Close();
                                inGrpCont1Reader.Dispose();

                                // The member's source contact id is in attribute 3; an unknown id
                                // also gives 0.
                                SqlCommand inGrpCont2 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksSelect(), welsarix2007);
                                inGrpCont2.Parameters.Add("@xOldContactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_groupconv[3]);
                                SqlDataReader inGrpCont2Reader = inGrpCont2.ExecuteReader();
                                inGrpCont2Reader.Read();
                                dataFound = inGrpCont2Reader.HasRows;
                                if (dataFound == false)
                                {
                                    toContactid = 0;
                                }
                                else
                                {
                                    toContactid = Convert.ToInt64(inGrpCont2Reader.GetValue(0));
                                }
                                inGrpCont2.Parameters.Clear();
                                inGrpCont2.Dispose();
                                inGrpCont2Reader.Close();
                                inGrpCont2Reader.Dispose();

                                // The new address id comes back through an output parameter rather
                                // than a reader.
                                SqlCommand inGrpCont3 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsAddrLinksSelect(), welsarix2007);
                                inGrpCont3.Parameters.Add("@xOldAddrID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_groupconv[4]);
                                inGrpCont3.Parameters.Add("@xNewAddrID", SqlDbType.BigInt);
                                inGrpCont3.Parameters["@xNewAddrID"].Direction = ParameterDirection.Output;
                                inGrpCont3.ExecuteNonQuery();
                                // A NULL output comes back as DBNull, whose ToString is empty, so
                                // an unknown source address sets -1.
                                if (inGrpCont3.Parameters[1].Value.ToString() == String.Empty)
                                {
                                    xNewAddrID = -1;
                                }
                                else
                                {
                                    xNewAddrID = (long)inGrpCont3.Parameters[1].Value;
                                }
                                inGrpCont3.Parameters.Clear();
                                inGrpCont3.Dispose();

                                // Only the address decides whether an entry is written. Example:
                                // group found, member unknown and address found writes an entry
                                // with contact 0; group and member found but address unknown
                                // writes nothing.
                                if (xNewAddrID != -1)
                                {
                                    SqlCommand inGrpCont6 = new SqlCommand(ImportWelsaRixSQL.fxspContactGroupListCr(), welsarix2007);
                                    inGrpCont6.CommandType = CommandType.StoredProcedure;
                                    inGrpCont6.Parameters.Add("@xGroupContactID", SqlDbType.BigInt).Value = groupcontactid;
                                    inGrpCont6.Parameters.Add("@xContactID", SqlDbType.BigInt).Value = toContactid;
                                    inGrpCont6.Parameters.Add("@xAddressID", SqlDbType.BigInt).Value = xNewAddrID;

                                    inGrpCont6.ExecuteNonQuery();
                                    inGrpCont6.Parameters.Clear();
                                    inGrpCont6.Dispose();
                                }

                                // Counted for every groupContactList element, whether written or
                                // skipped.
                                progressBar.Value = progressBar.Value + 1;
                                Application.DoEvents();
                            }
                        }
                        xmlImp_groupconv.Close();
                        logCreate("[IMPORT GROUP CONTACT] : Done" + "\r\n", logFileDest);
                    }
                    //================================================
                    // 5. Group User - Information
                    //=================================================
                    if (Convert.ToBoolean(iConfig[5]))
                    {
                        XmlTextReader xmlImp_groupuser = new XmlTextReader(logFileDest + @"\WelsaRix4370_USER_GROUP.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Group Users ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_USER_GROUP.xml", "userGroup"); //Counting total element
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT GROUP USER] : Starting... Record Count = " + gcount, logFileDest);
                        while (xmlImp_groupuser.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp_groupuser.NodeType == XmlNodeType.Element && xmlImp_groupuser.LocalName.Equals("userGroup"))
                            {
                                long groupid = -2;

                                // The owning source domain in attribute 2 is translated through
                                // the domain links. newdomainid is reused here only to hold the
                                // result.
                                SqlCommand inGrpUser1 = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksSelect(), welsarix2007);
                                inGrpUser1.Parameters.Add("@xOldParentDomainID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_groupuser[2]);
                                SqlDataReader inGrpUser1Reader = inGrpUser1.ExecuteReader();
                                inGrpUser1Reader.Read();
                                newdomainid = Convert.ToInt64(inGrpUser1Reader.GetValue(0));
                                inGrpUser1.Parameters.Clear();
                                inGrpUser1.Dispose();
                                inGrpUser1Reader.Close();
                                inGrpUser1Reader.Dispose();

                                // Name and description come from attributes 3 and 4; index 3 is
                                // @xGroupID.
                                SqlCommand inGrpUser2 = new SqlCommand(ImportWelsaRixSQL.fxspUserGrpCr(), welsarix2007);
                                inGrpUser2.CommandType = CommandType.StoredProcedure;
                                inGrpUser2.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = newdomainid;
                                inGrpUser2.Parameters.Add("@xGroupName", SqlDbType.NVarChar, 255).Value = xmlImp_groupuser[3];
                                inGrpUser2.Parameters.Add("@xGroupDesc", SqlDbType.NVarChar, 100).Value = xmlImp_groupuser[4];
                                inGrpUser2.Parameters.Add("@xGroupID", SqlDbType.BigInt);
                                inGrpUser2.Parameters["@xGroupID"].Direction = ParameterDirection.Output;
                                inGrpUser2.Parameters.Add("@xResultID", SqlDbType.Int);
                                inGrpUser2.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                inGrpUser2.ExecuteNonQuery();
                                groupid = (long)inGrpUser2.Parameters[3].Value;
                                inGrpUser2.Parameters.Clear();
                                inGrpUser2.Dispose();

                                // The new group id and the source group id from attribute 0 go to
                                // fxtbUserUpd, the same update the user stage runs with its source
                                // and new user ids.
                                SqlCommand inGrpUser3 = new SqlCommand(ImportWelsaRixSQL.fxtbUserUpd(), welsarix2007);
                                inGrpUser3.Parameters.Add("@xNewUserID", SqlDbType.BigInt).Value = groupid;
                                inGrpUser3.Parameters.Add("@xOldUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_groupuser[0]);
                                inGrpUser3.ExecuteNonQuery();
                                inGrpUser3.Parameters.Clear();
                                inGrpUser3.Dispose();

                                progressBar.Value = progressBar.Value + 1;
                                Application.DoEvents();
                            }
                        }
                        xmlImp_groupuser.Close();
                        logCreate("[IMPORT GROUP USER] : Done" + "\r\n", logFileDest);
                    }
                    //===============================================
                    // 6. Group User List - Information
                    //=================================================
                    if (Convert.ToBoolean(iConfig[6]))
                    {
                        XmlTextReader xmlImp_groupuserlist = new XmlTextReader(logFileDest + @"\WelsaRix4370_USER_GROUP_LIST.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Group Users List ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_USER_GROUP_LIST.xml", "userGroupList");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT GROUP USER LIST] : Starting... Record Count = " + gcount, logFileDest);
                        while (xmlImp_groupuserlist.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp_groupuserlist.NodeType == XmlNodeType.Element && xmlImp_groupuserlist.LocalName.Equals("userGroupList"))
                            {
                                SqlCommand inGrpUserlist = new SqlCommand(ImportWelsaRixSQL.fxspUserGrpEntryCr(), welsarix2007);
                                inGrpUserlist.CommandType = CommandType.StoredProcedure;
                                // Group and user ids are sent exactly as read from attributes 0
                                // and 1, with no link lookups.
                                inGrpUserlist.Parameters.Add("@xGroupID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_groupuserlist[0]);
                                inGrpUserlist.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_groupuserlist[1]);
                                inGrpUserlist.ExecuteNonQuery();
                                inGrpUserlist.Parameters.Clear();
                                inGrpUserlist.Dispose();

                                progressBar.Value = progressBar.Value + 1;
                                Application.DoEvents();
                            }
                        }
                        xmlImp_groupuserlist.Close();
                        logCreate("[IMPORT GROUP USER LIST] : Done" + "\r\n", logFileDest);
                    }
                    //===============================================
                    // 6.5. Import (msgFolders)
                    //=================================================
                    if (Convert.ToBoolean(iConfig[7]))
                    {
                        // Each personal message folder is created under the same fixed parent
                        // folder, 1009; no parent is read from the export.
                        XmlTextReader xmlImp_userfolder = new XmlTextReader(logFileDest + @"\WelsaRix4370_MSG_PFOLDERS.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Users Folders ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_MSG_PFOLDERS.xml", "msgFolder");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT PERSONAL FOLDER] : Starting... Record Count = " + gcount, logFileDest);

                        while (xmlImp_userfolder.Read())
                        {
                            if (xmlImp_userfolder.NodeType == XmlNodeType.Element && xmlImp_userfolder.LocalName.Equals("msgFolder"))
                            {
                                SqlCommand inPFolder1 = new SqlCommand(ImportWelsaRixSQL.fxspPFolderCr(), welsarix2007);
                                inPFolder1.CommandType = CommandType.StoredProcedure;
                                // The owner is the source user id in attribute 5 and the name is
                                // in attribute 6.
                                inPFolder1.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp_userfolder[5]);
                                inPFolder1.Parameters.Add("@xNewFolderName", SqlDbType.NVarChar, 100).Value = xmlImp_userfolder[6];
                                inPFolder1.Parameters.Add("@xNewParentFolderID", SqlDbType.Int).Value = 1009;
                                inPFolder1.Parameters.Add("@xNewFolderID", SqlDbType.Int);
                                inPFolder1.Parameters["@xNewFolderID"].Direction = ParameterDirection.Output;
                                inPFolder1.Parameters.Add("@xResultID", SqlDbType.Int);
                                inPFolder1.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                inPFolder1.ExecuteNonQuery();
                                // Index 3 is @xNewFolderID; the Int output is unboxed as int and
                                // then widened into the long variable.
                                newpfolderid = (int)inPFolder1.Parameters[3].Value;
                                inPFolder1.Parameters.Clear();
                                inPFolder1.Dispose();

                                oldpfolderid = Convert.ToInt64(xmlImp_userfolder[0]);

                                // Import: tb_Imp_PFolder_Links
                                SqlCommand inPFolder2 = new SqlCommand(ImportWelsaRixSQL.tbImpPFolderLinksInsert(), welsarix2007);
                                inPFolder2.Parameters.Add("@xOldPFolderID", SqlDbType.BigInt).Value = oldpfolderid;
                                inPFolder2.Parameters.Add("@xNewPFolderID", SqlDbType.BigInt).Value = newpfolderid;
                                inPFolder2.ExecuteNonQuery();
                                inPFolder2.Parameters.Clear();
                                inPFolder2.Dispose();


                                progressBar.Value = progressBar.Value + 1;
                                Application.DoEvents();
                            }
                        }
                        xmlImp_userfolder.Close();
                        logCreate("[IMPORT PERSONAL FOLDER] : Done" + "\r\n", logFileDest);
                    }
                    //===============================
                    // 7. Message - Information
                    //===============================
                    welsarix2007.Close();
                    welsarix2007.Dispose();
                    if (Convert.ToBoolean(iConfig[8]))
                    {
                        progressBar.Value = 1;
                        Application.DoEvents();
                        // Message files are numbered from 1 and read in order until the first
                        // missing number. With .1, .2 and .4 present, only .1 and .2 are imported.
                        int fileNo = 1;

                        while (new FileInfo(logFileDest + @"\WelsaRix4370_MSG." + fileNo + @".xml").Exists)
                        {
                            XmlTextReader xmlImp7 = new XmlTextReader(logFileDest + @"\WelsaRix4370_MSG." + fileNo + @".xml");

                            progressBar.Value = 1;
                            progressLabel.Text = "Current importing : WelsaRix 4370 Messages Part 1." + fileNo.ToString() + " ...";
                            // Only msg elements are counted; msgExtraOwner elements in the same
                            // file do not move the bar.
                            progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_MSG." + fileNo + @".xml", "msg"); //Counting total element
                            gcount = progressBar.Maximum - 1;

                            logCreate("[IMPORT MESSAGE." + fileNo + "] : Starting... Record Count = " + gcount, logFileDest);

                            while (xmlImp7.Read())
                            {
                                // Reset on every node, so after a msg element newmsgid is -2
                                // unless one of the two create branches ran for that element.
                                newmsgid = -2;
                                xMsgType = -2;
                                Application.DoEvents();

                                if (xmlImp7.NodeType == XmlNodeType.Element)
                                {
                                    if (xmlImp7.LocalName.Equals("msg"))
                                    {
                                        // Classification "0" goes to the IB procedure and "1" to
                                        // the OB one. Any other value creates nothing, leaves
                                        // newmsgid at -2 and skips the folder step below.
                                        if (xmlImp7["xClassification"] == "0")
                                        {
                                            using (SqlConnection myConnLive2 = new SqlConnection(ImportConnString(DataSource)))
                                            {
                                                myConnLive2.Open();
                                                //1. Incoming
                                                SqlCommand inMsgTemp2 = new SqlCommand(ImportWelsaRixSQL.tmpspMsgIBCr(), myConnLive2);
                                                inMsgTemp2.CommandType = CommandType.StoredProcedure;
                                                // The sender display name is sent both as
                                                // @xRemoteCSID and as @xCallingNumber.
                                                inMsgTemp2.Parameters.Add("@xRemoteCSID", SqlDbType.NVarChar, 100).Value = xmlImp7["xSenderDisplayName"];
                                                inMsgTemp2.Parameters.Add("@xCallingNumber", SqlDbType.NVarChar, 100).Value = xmlImp7["xSenderDisplayName"];
                                                if (xmlImp7["xDBCreateDT"] == String.Empty)
                                                {
                                                    // An empty creation date is sent as SQL NULL;
                                                    // Convert.ToDateTime would throw a
                                                    // FormatException on it.
                                                    inMsgTemp2.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = System.DBNull.Value;
                                                }
                                                else
                                                {
                                                    inMsgTemp2.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp7["xDBCreateDT"]);
                                                }
                                                inMsgTemp2.Parameters.Add("@xTrackValue", SqlDbType.NVarChar, 255).Value = xmlImp7["xTrackValue"];
                                                // The source message id goes in as @xOldMessageID.
                                                // The msgExtraOwner, document and msgXsact steps
                                                // later find new message ids by that same source id
                                                // through tbImpMsgLinksSelect.
                                                inMsgTemp2.Parameters.Add("@xMsgNo", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xMessageNbr"]);
                                                inMsgTemp2.Parameters.Add("@xOldMessageID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xMessageID"]);
                                                inMsgTemp2.Parameters.Add("@xIBStoragePath", SqlDbType.NVarChar, 255);
                                                inMsgTemp2.Parameters["@xIBStoragePath"].Direction = ParameterDirection.Output;
                                                inMsgTemp2.Parameters.Add("@xStorageID", SqlDbType.Int);
                                                inMsgTemp2.Parameters["@xStorageID"].Direction = ParameterDirection.Output;
                                                inMsgTemp2.Parameters.Add("@xMaskPath", SqlDbType.NVarChar, 500);
                                                inMsgTemp2.Parameters["@xMaskPath"].Direction = ParameterDirection.Output;
                                                inMsgTemp2.Parameters.Add("@xNewMessageID", SqlDbType.BigInt);
                                                inMsgTemp2.Parameters["@xNewMessageID"].Direction = ParameterDirection.Output;
                                                inMsgTemp2.Parameters.Add("@xResultID", SqlDbType.Int);
                                                inMsgTemp2.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                                inMsgTemp2.ExecuteNonQuery();
                                                string strIBStorageDir = (string)inMsgTemp2.Parameters["@xIBStoragePath"].Value;
                                                // The new id is unboxed straight to long, and
                                                // xMsgType records the branch taken.
                                                newmsgid = (long)inMsgTemp2.Parameters["@xNewMessageID"].Value;
                                                xMsgType = 0;
                                                inMsgTemp2.Parameters.Clear();
                                                inMsgTemp2.Dispose();
                                            }
                                        }
                                        if (xmlImp7["xClassification"] == "1")
                                        {
                                            using (SqlConnection myConnLive1 = new SqlConnection(ImportConnString(DataSource)))
                                            {
                                                myConnLive1.Open();
                                                //2. Outgoing
                                                SqlCommand inMsgTemp1 = new SqlCommand(ImportWelsaRixSQL.tmpspMsgOBCr(), myConnLive1);
                                                inMsgTemp1.CommandType = CommandType.StoredProcedure;
                                                // The initial owner is the source user id from
                                                // xInitOwnerID, passed without translation.
                                                inMsgTemp1.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xInitOwnerID"]);

                                                // With no schedule date, the creation date is sent
                                                // as the schedule date instead.
                                                if (xmlImp7["xScheduleDT"] == String.Empty)
                                                {
                                                    inMsgTemp1.Parameters.Add("@xScheduleDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp7["xDBCreateDT"]);
                                                }
                                                else
                                                {
                                                    inMsgTemp1.Parameters.Add("@xScheduleDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp7["xScheduleDT"]);
                                                }
                                                inMsgTemp1.Parameters.Add("@xSenderCompName", SqlDbType.NVarChar, 200).Value = xmlImp7["xSenderCompName"];
                                                inMsgTemp1.Parameters.Add("@xSenderName", SqlDbType.NVarChar, 100).Value = xmlImp7["xSenderDisplayName"];
                                                inMsgTemp1.Parameters.Add("@xSubject", SqlDbType.NVarChar, 255).Value = xmlImp7["xSubject"];
                                                inMsgTemp1.Parameters.Add("@xNote", SqlDbType.NVarChar, 1000).Value = xmlImp7["xNote"];
                                                // The overflow note, the merge flag and the overall
                                                // status are fixed values, not read from the export.
                                                inMsgTemp1.Parameters.Add("@xOverflowNote", SqlDbType.NVarChar, 4000).Value = "";
                                                inMsgTemp1.Parameters.Add("@xBillingCode", SqlDbType.NVarChar, 256).Value = xmlImp7["xBillingCode"];
                                                inMsgTemp1.Parameters.Add("@xWithMergeDoc", SqlDbType.Bit).Value = true;
                                                inMsgTemp1.Parameters.Add("@xPriority", SqlDbType.Int).Value = Convert.ToInt32(xmlImp7["xPriority"]);
                                                inMsgTemp1.Parameters.Add("@xMsgOverallStatus", SqlDbType.Int).Value = -1;
                                                // An empty completion date is sent as SQL NULL
                                                // rather than parsed.
                                                if (xmlImp7["xCompleteDT"] == String.Empty)
                                                {
                                                    inMsgTemp1.Parameters.Add("@xCompleteDate", SqlDbType.DateTime).Value = System.DBNull.Value;
                                                }
                                                else
                                                {
                                                    inMsgTemp1.Parameters.Add("@xCompleteDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp7["xCompleteDT"]);
                                                }
                                                inMsgTemp1.Parameters.Add("@xTrackValue", SqlDbType.NVarChar, 255).Value = xmlImp7["xTrackValue"];
                                                inMsgTemp1.Parameters.Add("@xMsgNo", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xMessageNbr"]);
                                                // The creation date is required here: empty text
                                                // throws FormatException, unlike the IB branch,
                                                // which sends NULL.
                                                inMsgTemp1.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp7["xDBCreateDT"]);
                                                inMsgTemp1.Parameters.Add("@xOldMessageID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xMessageID"]);
                                                // Passed as raw text into a one-character VarChar
                                                // parameter.
                                                inMsgTemp1.Parameters.Add("@xIsInitOwnerStillOwn", SqlDbType.VarChar, 1).Value = (xmlImp7["xIsInitOwnerStillOwn"]);
                                                inMsgTemp1.Parameters.Add("@xMessageID", SqlDbType.BigInt);
                                                inMsgTemp1.Parameters["@xMessageID"].Direction = ParameterDirection.Output;
                                                inMsgTemp1.Parameters.Add("@xAttachStoragePath", SqlDbType.NVarChar, 1000);
                                                inMsgTemp1.Parameters["@xAttachStoragePath"].Direction = ParameterDirection.Output;
                                                inMsgTemp1.Parameters.Add("@xStorageID", SqlDbType.Int);
                                                inMsgTemp1.Parameters["@xStorageID"].Direction = ParameterDirection.Output;
                                                inMsgTemp1.Parameters.Add("@xMaskPath", SqlDbType.NVarChar, 500);
                                                inMsgTemp1.Parameters["@xMaskPath"].Direction = ParameterDirection.Output;
                                                inMsgTemp1.Parameters.Add("@xResultID", SqlDbType.Int);
                                                inMsgTemp1.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                                inMsgTemp1.ExecuteNonQuery();

                                                newmsgid = (long)inMsgTemp1.Parameters["@xMessageID"].Value;
                                                string strAttachStorageDir = (string)inMsgTemp1.Parameters["@xAttachStoragePath"].Value;
                                                xMsgType = 1;
                                                inMsgTemp1.Parameters.Clear();
                                                inMsgTemp1.Dispose();
                                            }
                                        }

                                        // The folder step runs only when a message was created for
                                        // this element and xIsInitOwnerStillOwn is exactly "1".
                                        if (newmsgid != -2 && xmlImp7["xIsInitOwnerStillOwn"] == "1")
                                        {
                                            using (SqlConnection myConnLive5 = new SqlConnection(ImportConnString(DataSource)))
                                            {
                                                myConnLive5.Open();

                                                //3. Update Message Control Table
                                                SqlCommand upMsgCtrl = new SqlCommand(ImportWelsaRixSQL.tmpspMsgFolderCtrl(), myConnLive5);
                                                upMsgCtrl.CommandType = CommandType.StoredProcedure;
                                                upMsgCtrl.Parameters.Add("@xOldPFolderID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xFolderID"]);
                                                // xClassification is sent as the message type id and
                                                // the raw xProcessFlags number as the process sign
                                                // id; the source folder id and owner are passed
                                                // untranslated.
                                                upMsgCtrl.Parameters.Add("@xMsgTypeID", SqlDbType.Int).Value = Convert.ToInt32(xmlImp7["xClassification"]);
                                                upMsgCtrl.Parameters.Add("@xProcessSignID", SqlDbType.Int).Value = Convert.ToInt32(xmlImp7["xProcessFlags"]);
                                                upMsgCtrl.Parameters.Add("@xMessageID", SqlDbType.BigInt).Value = newmsgid;
                                                upMsgCtrl.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xInitOwnerID"]);

                                                upMsgCtrl.ExecuteNonQuery();
                                                upMsgCtrl.Parameters.Clear();
                                                upMsgCtrl.Dispose();
                                            }
                                        }

                                        progressBar.Value = progressBar.Value + 1;
                                    }
                                    else if (xmlImp7.LocalName.Equals("msgExtraOwner"))
                                    {
                                        // Each msgExtraOwner adds an owner for the user in xUserID
                                        // to a message found by its source xMessageID. Its msg
                                        // element must therefore come earlier in this file or in a
                                        // lower-numbered one.
                                        using (SqlConnection myConnLive6 = new SqlConnection(ImportConnString(DataSource)))
                                        {
                                            myConnLive6.Open();
                                            //4. Hard Link
                                            SqlCommand inMsg5 = new SqlCommand(ImportWelsaRixSQL.tbImpMsgLinksSelect(), myConnLive6);
                                            inMsg5.Parameters.Add("@xOldMsgID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xMessageID"]);
                                            inMsg5.Parameters.Add("@xNewMsgID", SqlDbType.BigInt);
                                            inMsg5.Parameters["@xNewMsgID"].Direction = ParameterDirection.Output;
                                            inMsg5.Parameters.Add("@xMsgTypeID", SqlDbType.Int);
                                            inMsg5.Parameters["@xMsgTypeID"].Direction = ParameterDirection.Output;
                                            inMsg5.ExecuteNonQuery();
                                            // An extra owner of a message that was not migrated is skipped.
                                            if (inMsg5.Parameters[1].Value == DBNull.Value)
                                            {
                                                inMsg5.Dispose();
                                                // Leaving through continue still disposes the
                                                // connection, because the using block is exited. The
                                                // bar does not move, since these elements are not
                                                // counted.
                                                continue;
                                            }
                                            newmsgid = (long)inMsg5.Parameters[1].Value;
                                            // The message type stored with the link drives the
                                            // default folder choice below.
                                            xMsgType = (int)inMsg5.Parameters[2].Value;
                                            inMsg5.Parameters.Clear();
                                            inMsg5.Dispose();

                                            // SystemFolderIDGet picks a folder from the type and
                                            // the process flags. A non-zero xFolderID replaces it
                                            // with the personal folder linked in the personal
                                            // folder stage, and a missing link there throws at
                                            // GetValue.
                                            xMigToFolderID = (int)SystemFolderIDGet(xMsgType.ToString(), xmlImp7["xProcessFlags"]);

                                            if (xmlImp7["xFolderID"] != "0")
                                            {
                                                SqlCommand inMsg6 = new SqlCommand(ImportWelsaRixSQL.tbImpPFolderLinksSelect(), myConnLive6);
                                                inMsg6.Parameters.Add("@xOldPFolderID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xFolderID"]);
                                                SqlDataReader inMsg6Reader = inMsg6.ExecuteReader();
                                                inMsg6Reader.Read();
                                                xMigToFolderID = Convert.ToInt32(inMsg6Reader.GetValue(0));
                                                inMsg6.Parameters.Clear();
                                                inMsg6.Dispose();
                                                inMsg6Reader.Close();
                                                inMsg6Reader.Dispose();
                                            }

                                            SqlCommand inMsgRecp = new SqlCommand(ImportWelsaRixSQL.fxspMsgOwnerCr(), myConnLive6);
                                            inMsgRecp.CommandType = CommandType.StoredProcedure;
                                            inMsgRecp.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xUserID"]);
                                            inMsgRecp.Parameters.Add("@xMessageID", SqlDbType.BigInt).Value = newmsgid;
                                            // Every extra owner is granted with owner type 1.
                                            inMsgRecp.Parameters.Add("@xGrantOwnerType", SqlDbType.Int).Value = 1;
                                            inMsgRecp.Parameters.Add("@xFolderID", SqlDbType.Int).Value = xMigToFolderID;

                                            inMsgRecp.ExecuteNonQuery();
                                            inMsgRecp.Parameters.Clear();
                                            inMsgRecp.Dispose();

                                            SqlCommand updMsgOwn = new SqlCommand(ImportWelsaRixSQL.UpdateMsgOwnerProcessSign(), myConnLive6);
                                            // ProcessSignsGet converts the raw xProcessFlags into
                                            // the sign written for this owner, keyed by the new
                                            // message id and the owner's source user id.
                                            updMsgOwn.Parameters.Add("@xProcessSignID", SqlDbType.Int).Value = ProcessSignsGet(xmlImp7["xProcessFlags"]);
                                            updMsgOwn.Parameters.Add("@xMessageID", SqlDbType.BigInt).Value = newmsgid;
                                            updMsgOwn.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp7["xUserID"]);
                                            updMsgOwn.ExecuteNonQuery();
                                            updMsgOwn.Parameters.Clear();
                                            updMsgOwn.Dispose();
                                        }
                                        Application.DoEvents();
                                    }
                                }
                            }
                            xmlImp7.Close();
                            logCreate("[IMPORT MESSAGE." + fileNo + "] : Done" + "\r\n", logFileDest);
                            // Moves on to the next numbered file; the outer loop stops at the
                            // first number with no file.
                            fileNo++;
                        }

                        // UpdateMaxMsgNo runs once, after all message files, and only when the
                        // message stage ran.
                        using (SqlConnection myConnLive1 = new SqlConnection(ImportConnString(DataSource)))
                        {
                            myConnLive1.Open();
                            SqlCommand updMaxMsgNo = new SqlCommand(ImportWelsaRixSQL.UpdateMaxMsgNo(), myConnLive1);
                            updMaxMsgNo.ExecuteNonQuery();
                            updMaxMsgNo.Dispose();
                        }
                    }

                    // UpdateMaxDocID runs every time, after the message stage and before the
                    // message document stage, which draws its document ids from sysSeqGet.
                    using (SqlConnection myConnLive1 = new SqlConnection(ImportConnString(DataSource)))
                    {
                        myConnLive1.Open();
                        SqlCommand updMaxDocID = new SqlCommand(ImportWelsaRixSQL.UpdateMaxDocID(), myConnLive1);
                        updMaxDocID.ExecuteNonQuery();
                        updMaxDocID.Dispose();
                    }
                    //=====================================
                    // 7.5 Message Document - Information (msgDoc)
                    //=====================================
                    if (Convert.ToBoolean(iConfig[9]))
                    {
                        progressBar.Value = 1;
                        Application.DoEvents();

                        int fileNo = 1;

                        // Same numbering rule as the message files: read from .1 upward, stopping
                        // at the first gap.
                        while (System.IO.File.Exists(logFileDest + @"\WelsaRix4370_MSG_DOC." + fileNo + @".xml"))
                        {
                            XmlTextReader xmlImp8 = new XmlTextReader(logFileDest + @"\WelsaRix4370_MSG_DOC." + fileNo + @".xml");
                            progressBar.Value = 1;
                            progressLabel.Text = "Current importing : WelsaRix 4370 Messages Part 2." + fileNo.ToString() + " ...";
                            progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_MSG_DOC." + fileNo + @".xml", "msgDoc"); //Counting total element
                            gcount = progressBar.Maximum - 1;
                            logCreate("[IMPORT MESSAGE ATTACHMENT DOC." + fileNo + "] : Starting... Record Count = " + gcount, logFileDest);

                            while (xmlImp8.Read())
                            {
                                Application.DoEvents();
                                if (xmlImp8.NodeType == XmlNodeType.Element)
                                {
                                    if (xmlImp8.LocalName.Equals("msgDoc"))
                                    {
                                        using (SqlConnection myConnLive13 = new SqlConnection(ImportConnString(DataSource)))
                                        {
                                            myConnLive13.Open();
                                            // 1. Set Message ID
                                            SqlCommand inMsgDoc1 = new SqlCommand(ImportWelsaRixSQL.tbImpMsgLinksSelect(), myConnLive13);
                                            inMsgDoc1.Parameters.Add("@xOldMsgID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp8["xMessageID"]);
                                            inMsgDoc1.Parameters.Add("@xNewMsgID", SqlDbType.BigInt);
                                            inMsgDoc1.Parameters["@xNewMsgID"].Direction = ParameterDirection.Output;
                                            inMsgDoc1.Parameters.Add("@xMsgTypeID", SqlDbType.Int);
                                            inMsgDoc1.Parameters["@xMsgTypeID"].Direction = ParameterDirection.Output;
                                            inMsgDoc1.ExecuteNonQuery();

                                            // A document whose message has no link gets a DBNull
                                            // output, whose text is empty, and is skipped; the bar
                                            // still advances for it.
                                            if (inMsgDoc1.Parameters[1].Value.ToString() != String.Empty)
                                            {
                                                newmsgid = (long)inMsgDoc1.Parameters[1].Value;
                                                xMsgType = (int)inMsgDoc1.Parameters[2].Value;
                                                // Here the sequence value itself is the new document
                                                // id passed to the create call, whereas domain and
                                                // user documents record it only in a link.
                                                docid = sysSeqGet(8, 1, DataSource);

                                                SqlCommand impMsgDoc = new SqlCommand(ImportWelsaRixSQL.tmpsp_Msg_Doc_Cr(), myConnLive13);
                                                impMsgDoc.CommandType = CommandType.StoredProcedure;
                                                impMsgDoc.Parameters.Add("@xDocumentID", SqlDbType.BigInt).Value = docid;
                                                impMsgDoc.Parameters.Add("@xMessageID", SqlDbType.BigInt).Value = newmsgid;
                                                // The merge and ad hoc flags must read "True" or
                                                // "False", and xNumPages must be numeric.
                                                impMsgDoc.Parameters.Add("@xIsMerge", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp8["xIsMerge"]);
                                                impMsgDoc.Parameters.Add("@xIsAdHocAttach", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp8["xIsAdHocAttach"]);
                                                impMsgDoc.Parameters.Add("@xFileName", SqlDbType.NVarChar, 125).Value = xmlImp8["xFileName"];
                                                impMsgDoc.Parameters.Add("@xFileExt", SqlDbType.NVarChar, 10).Value = xmlImp8["xFileExtension"];
                                                impMsgDoc.Parameters.Add("@xPageCount", SqlDbType.Int).Value = Convert.ToInt32(xmlImp8["xNumPages"]);
                                                impMsgDoc.Parameters.Add("@xAttachSourcePath", SqlDbType.NVarChar, 1000).Value = @"migrateFile\" + xmlImp8["xStorageAddress"];
                                                impMsgDoc.Parameters.Add("@xStorageID", SqlDbType.Int).Value = 107;
                                                impMsgDoc.ExecuteNonQuery();
                                                impMsgDoc.Parameters.Clear();
                                                impMsgDoc.Dispose();
                                            }

                                            inMsgDoc1.Parameters.Clear();
                                            inMsgDoc1.Dispose();
                                        }

                                        // Counted for every msgDoc element, created or skipped.
                                        progressBar.Value = progressBar.Value + 1;
                                        Application.DoEvents();
                                    }
                                }
                            }
                            xmlImp8.Close();
                            logCreate("[IMPORT MESSAGE ATTACHMENT DOC." + fileNo + "] : Done" + "\r\n", logFileDest);
                            fileNo++;
                        }
                    }
                    //===================================================

                    // 7.8 Message Verification (msgXsact) - Information (msgXsact)
                    if (Convert.ToBoolean(iConfig[10]))
                    {
                        progressBar.Value = 1;
                        Application.DoEvents();

                        // Same numbering rule as the other message file families.
                        int fileNo = 1;
                        while (System.IO.File.Exists(logFileDest + @"\WelsaRix4370_MSG_XSACT." + fileNo + @".xml"))
                        {
                            XmlTextReader xmlImp9 = new XmlTextReader(logFileDest + @"\WelsaRix4370_MSG_XSACT." + fileNo + @".xml");
                            progressBar.Value = 1;
                            progressLabel.Text = "Current importing : WelsaRix 4370 Messages Part 3." + fileNo.ToString() + " ...";
                            progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_MSG_XSACT." + fileNo + @".xml", "msgXsact"); //Counting total element
                            gcount = progressBar.Maximum - 1;
                            logCreate("[IMPORT MESSAGE TRANSACTION." + fileNo + "] : Starting... Record Count = " + gcount, logFileDest);

                            while (xmlImp9.Read())
                            {
                                // Reset on every node, so a msgXsact whose message is not linked
                                // keeps type -1 and matches neither branch below.
                                int xXsactType = -1;
                                long xXsactMsgID = -1;
                                long xNewXsactID = -1;
                                if (xmlImp9.NodeType == XmlNodeType.Element && xmlImp9.LocalName.Equals("msgXsact"))
                                {
                                    using (SqlConnection myConnLive10 = new SqlConnection(ImportConnString(DataSource)))
                                    {
                                        myConnLive10.Open();
                                        // 1. Set Message ID
                                        SqlCommand inMsgXsact3 = new SqlCommand(ImportWelsaRixSQL.tbImpMsgLinksSelect(), myConnLive10);
                                        inMsgXsact3.Parameters.Add("@xOldMsgID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp9["xMessageID"]);
                                        inMsgXsact3.Parameters.Add("@xNewMsgID", SqlDbType.BigInt);
                                        inMsgXsact3.Parameters["@xNewMsgID"].Direction = ParameterDirection.Output;
                                        inMsgXsact3.Parameters.Add("@xMsgTypeID", SqlDbType.Int);
                                        inMsgXsact3.Parameters["@xMsgTypeID"].Direction = ParameterDirection.Output;
                                        inMsgXsact3.ExecuteNonQuery();
                                        if (inMsgXsact3.Parameters["@xNewMsgID"].Value.ToString() != string.Empty)
                                        {
                                            xXsactMsgID = (long)inMsgXsact3.Parameters["@xNewMsgID"].Value;
                                            xXsactType = (int)inMsgXsact3.Parameters["@xMsgTypeID"].Value;
                                        }
                                        inMsgXsact3.Parameters.Clear();
                                        inMsgXsact3.Dispose();

                                        // Type 1 rows go to the OB procedure and type 0 rows to
                                        // the IB one; the type is the one stored with the message
                                        // link, not a value from this element.
                                        if (xXsactType == 1)
                                        {
                                            // Message Out
                                            SqlCommand inMsgXsactOut1 = new SqlCommand(ImportWelsaRixSQL.tmpspMsgOBXsactCr(), myConnLive10);
                                            inMsgXsactOut1.CommandType = CommandType.StoredProcedure;
                                            // The owner is the source xOwnerID, passed without
                                            // translation.
                                            inMsgXsactOut1.Parameters.Add("@xUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp9["xOwnerID"]);
                                            inMsgXsactOut1.Parameters.Add("@xMessageID", SqlDbType.BigInt).Value = xXsactMsgID;
                                            // statusReplace turns xIsErroredOverall into the
                                            // status that is sent; the transact-as type is fixed
                                            // at 301.
                                            inMsgXsactOut1.Parameters.Add("@xTransactStatus", SqlDbType.Int).Value = statusReplace(xmlImp9["xIsErroredOverall"]);
                                            inMsgXsactOut1.Parameters.Add("@xTransactAsTypeID", SqlDbType.Int).Value = 301;
                                            inMsgXsactOut1.Parameters.Add("@xRecpCompName", SqlDbType.NVarChar, 200).Value = xmlImp9["xAddressCompany"];
                                            inMsgXsactOut1.Parameters.Add("@xRecpName", SqlDbType.NVarChar, 150).Value = xmlImp9["xAddressName"];
                                            inMsgXsactOut1.Parameters.Add("@xMsgDisplayAddr", SqlDbType.NVarChar, 255).Value = xmlImp9["xDisplayAddress"];
                                            inMsgXsactOut1.Parameters.Add("@xMsgCanonicalAddr", SqlDbType.NVarChar, 255).Value = xmlImp9["xCanonicalAddress"];
                                            inMsgXsactOut1.Parameters.Add("@xAddressTypeID", SqlDbType.Int).Value = NewAddressTypeIDGet(xmlImp9["xAddrTypeID"]);
                                            inMsgXsactOut1.Parameters.Add("@xIncludeRawDoc", SqlDbType.Bit).Value = false;
                                            inMsgXsactOut1.Parameters.Add("@xFaxDialString", SqlDbType.NVarChar, 50).Value = xmlImp9["xFaxDialString"];
                                            // The source xDeliveryID goes in as @xOldXsactID; the
                                            // msgXmit stage later looks the new id up by that same
                                            // source id.
                                            inMsgXsactOut1.Parameters.Add("@xOldXsactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp9["xDeliveryID"]);
                                            // The creation date is required in both branches;
                                            // empty text throws FormatException.
                                            inMsgXsactOut1.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp9["xDBCreateDT"]);
                                            // An empty completion date is sent as SQL NULL.
                                            if (xmlImp9["xCompleteDT"] == String.Empty)
                                            {
                                                inMsgXsactOut1.Parameters.Add("@xCompleteDate", SqlDbType.DateTime).Value = System.DBNull.Value;
                                            }
                                            else
                                            {
                                                inMsgXsactOut1.Parameters.Add("@xCompleteDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp9["xCompleteDT"]);
                                            }
                                            inMsgXsactOut1.Parameters.Add("@xOpFileName", SqlDbType.NVarChar, 255).Value = xmlImp9["xDocFileName"];
                                            inMsgXsactOut1.Parameters.Add("@xOpSizeBytes", SqlDbType.Int).Value = Convert.ToInt32(xmlImp9["xSizeBytes"]);
                                            inMsgXsactOut1.Parameters.Add("@xPageCount", SqlDbType.Int).Value = Convert.ToInt32(xmlImp9["xPageCount"]);
                                            inMsgXsactOut1.Parameters.Add("@xFullPath", SqlDbType.NVarChar, 1000).Value = @"migrateFile\" + xmlImp9["xNewDynamicPath"];
                                            inMsgXsactOut1.Parameters.Add("@xMsgTransactID", SqlDbType.BigInt);
                                            inMsgXsactOut1.Parameters["@xMsgTransactID"].Direction = ParameterDirection.Output;
                                            inMsgXsactOut1.Parameters.Add("@xIsNotifyTransaction", SqlDbType.Bit);
                                            inMsgXsactOut1.Parameters["@xIsNotifyTransaction"].Direction = ParameterDirection.Output;
                                            inMsgXsactOut1.Parameters.Add("@xTemplateID", SqlDbType.BigInt);
                                            inMsgXsactOut1.Parameters["@xTemplateID"].Direction = ParameterDirection.Output;
                                            inMsgXsactOut1.ExecuteNonQuery();
                                            // Only @xMsgTransactID is read back; the notify and
                                            // template outputs are not read here.
                                            xNewXsactID = (long)inMsgXsactOut1.Parameters["@xMsgTransactID"].Value;
                                            inMsgXsactOut1.Parameters.Clear();
                                            inMsgXsactOut1.Dispose();
                                        }
                                        else if (xXsactType == 0)
                                        {
                                            // The IB branch sends address, type, dates, status and
                                            // output file details only; owner, recipient names and
                                            // dial string go only to the OB procedure.
                                            SqlCommand inMsgIn1 = new SqlCommand(ImportWelsaRixSQL.tmpspMsgIBXsactCr(), myConnLive10);
                                            inMsgIn1.CommandType = CommandType.StoredProcedure;
                                            inMsgIn1.Parameters.Add("@xMessageID", SqlDbType.BigInt).Value = xXsactMsgID;
                                            inMsgIn1.Parameters.Add("@xMsgDisplayAddr", SqlDbType.NVarChar, 255).Value = xmlImp9["xDisplayAddress"];
                                            inMsgIn1.Parameters.Add("@xAddressTypeID", SqlDbType.Int).Value = NewAddressTypeIDGet(xmlImp9["xAddrTypeID"]);
                                            inMsgIn1.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp9["xDBCreateDT"]);
                                            inMsgIn1.Parameters.Add("@xOldXsactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp9["xDeliveryID"]);
                                            inMsgIn1.Parameters.Add("@xTransactStatus", SqlDbType.Int).Value = statusReplace(xmlImp9["xIsErroredOverall"]);
                                            inMsgIn1.Parameters.Add("@xOpFileName", SqlDbType.NVarChar, 255).Value = xmlImp9["xDocFileName"];
                                            inMsgIn1.Parameters.Add("@xOpSizeBytes", SqlDbType.Int).Value = Convert.ToInt32(xmlImp9["xSizeBytes"]);
                                            inMsgIn1.Parameters.Add("@xPageCount", SqlDbType.Int).Value = Convert.ToInt32(xmlImp9["xPageCount"]);
                                            inMsgIn1.Parameters.Add("@xFullPath", SqlDbType.NVarChar, 1000).Value = @"migrateFile\" + xmlImp9["xNewDynamicPath"];
                                            inMsgIn1.Parameters.Add("@xMsgTransactID", SqlDbType.BigInt);
                                            inMsgIn1.Parameters["@xMsgTransactID"].Direction = ParameterDirection.Output;
                                            inMsgIn1.ExecuteNonQuery();
                                            xNewXsactID = (long)inMsgIn1.Parameters["@xMsgTransactID"].Value;
                                        }
                                    }

                                    // The bar advances for every msgXsact element, including those
                                    // with no linked message.
                                    progressBar.Value = progressBar.Value + 1;
                                    Application.DoEvents();
                                }
                            }
                            xmlImp9.Close();
                            System.Windows.Forms.Application.DoEvents();
                            logCreate("[IMPORT MESSAGE TRANSACTION." + fileNo + "] : Done" + "\r\n", logFileDest);
                            fileNo++;
                        }
                    }
                    //===================================================

                    if (Convert.ToBoolean(iConfig[12]))
                    {
                        // Entry 12 of the config enables this stage, and entry 13 gives the first
                        // type to import.
                        progressBar.Value = 1;
                        Application.DoEvents();

                        int fileNo = 1;
                        // Both values carry over between rows, files and types; xXmitMsgID in
                        // particular keeps its last value when a lookup finds nothing.
                        int xBaseAddrTypeID = -1;
                        long xXmitMsgID = -1;

                        // Starts at the transmit type held in iConfig[13] and runs up to type 7.
                        // This lets an interrupted run start again at a later type. Each type i
                        // reads the files WelsaRix4370_MSG_XMIT_DEL{i}.1.xml, .2.xml and so on.
                        for (int i = Convert.ToInt32(iConfig[13]); i < 8; i++)
                        {
                            // File numbering restarts at 1 for each type.
                            fileNo = 1;
                            xBaseAddrTypeID = i;
                            // Type 7 is written as type 2, so type-7 files land in the same
                            // tables as type 2. The SQL text and @xBaseAddrTypeID both come from
                            // xBaseAddrTypeID, not from i.
                            if (xBaseAddrTypeID == 7) { xBaseAddrTypeID = 2; }

                            progressBar.Value = 1;
                            Application.DoEvents();

                            XmlTextReader xmlImp10 = new XmlTextReader(logFileDest + @"\WelsaRix4370_MSG_XMIT_DEL" + i.ToString() + "." + (fileNo) + @".xml");

                            // A type with no .1 file is skipped, and the loop moves on to the next
                            // type.
                            while (File.Exists(logFileDest + @"\WelsaRix4370_MSG_XMIT_DEL" + i.ToString() + "." + (fileNo) + @".xml"))
                            {
                                progressBar.Value = 1;
                                progressLabel.Text = "Current importing : WelsaRix 4370 Messages Part 5." + i.ToString() + "." + fileNo.ToString() + " ...";
                                xmlImp10 = new XmlTextReader(logFileDest + @"\WelsaRix4370_MSG_XMIT_DEL" + i.ToString() + "." + fileNo + @".xml");

                                progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_MSG_XMIT_DEL" + i.ToString() + "." + fileNo + @".xml", "msgXmit"); //Counting total element
                                gcount = progressBar.Maximum - 1;
                                logCreate("[IMPORT XMIT Type " + i + "." + fileNo + "] : Starting... Record Count = " + gcount, logFileDest);

                                while (xmlImp10.Read())
                                {
                                    Application.DoEvents();
                                    if (xmlImp10.NodeType == XmlNodeType.Element && xmlImp10.LocalName.Equals("msgXmit"))
                                    {

                                        using (SqlConnection myConnLive11 = new SqlConnection(ImportConnString(DataSource)))
                                        {
                                            myConnLive11.Open();
                                            // Set Transaction ID
                                            newxsactid = -1;
                                            //Exclude Transmit from non-Migrate Transaction.
                                            SqlCommand inMsgXmit2 = new SqlCommand(ImportWelsaRixSQL.tbImpMsgXsactLinksSelect(), myConnLive11);
                                            // Attribute 12 holds the source xsact id; every
                                            // msgXmit attribute is read by a fixed position.
                                            inMsgXmit2.Parameters.Add("@xOldXsactID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp10[12]);
                                            inMsgXmit2.Parameters.Add("@xNewXsactID", SqlDbType.BigInt);
                                            inMsgXmit2.Parameters["@xNewXsactID"].Direction = ParameterDirection.Output;
                                            inMsgXmit2.ExecuteNonQuery();
                                            // An unlinked xsact leaves a DBNull output, whose text
                                            // is empty, so newxsactid stays -1 and the row is
                                            // skipped.
                                            if (inMsgXmit2.Parameters[1].Value.ToString() != string.Empty)
                                            {
                                                newxsactid = (long)inMsgXmit2.Parameters[1].Value;
                                            }
                                            inMsgXmit2.Parameters.Clear();
                                            inMsgXmit2.Dispose();

                                            if (newxsactid != -1)
                                            {
                                                // A new transmit id from sysSeqGet is used for both
                                                // the insert and the TransmitAll call for this row.
                                                newmsgtransmitid = sysSeqGet(12, 1, DataSource);
                                                int xTransmitStatus = 0;
                                                // Status is 0 unless attribute 25 is not "0". For
                                                // type-7 files a non-zero xFaxErrorCode also sets 1,
                                                // and the check uses i, not the base type. Example:
                                                // attribute 25 "0" with xFaxErrorCode "3" gives 1 in
                                                // a type-7 file and 0 in a type-2 file.
                                                if (xmlImp10[25] != "0") { xTransmitStatus = 1; }
                                                if (i == 7 && xmlImp10["xFaxErrorCode"] != "0") { xTransmitStatus = 1; }

                                                // The SQL text depends on the base type string
                                                // passed in, so each base type is written by its own
                                                // statement.
                                                SqlCommand TransmitAllInsert = new SqlCommand(ImportWelsaRixSQL.fxtbMsgXmitInsert(xBaseAddrTypeID.ToString()), myConnLive11);
                                                TransmitAllInsert.Parameters.Add("@xMsgTransmitID", SqlDbType.BigInt).Value = newmsgtransmitid;
                                                TransmitAllInsert.Parameters.Add("@xMsgTransactID", SqlDbType.BigInt).Value = newxsactid;
                                                // Positions used below: 1 creation date, 7 priority,
                                                // 11 attempts, 24 completion date, 28 schedule date,
                                                // 29 to 37 fax details and 40 pages. An element with
                                                // fewer attributes throws
                                                // ArgumentOutOfRangeException.
                                                TransmitAllInsert.Parameters.Add("@xCrDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp10[1]);
                                                // An empty schedule date becomes NULL, unlike the OB
                                                // message branch, which falls back to the creation
                                                // date.
                                                if (xmlImp10[28] == string.Empty)
                                                {
                                                    TransmitAllInsert.Parameters.Add("@xScheduleDate", SqlDbType.DateTime).Value = System.DBNull.Value;
                                                }
                                                else
                                                {
                                                    TransmitAllInsert.Parameters.Add("@xScheduleDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp10[28]);
                                                }
                                                TransmitAllInsert.Parameters.Add("@xPriority", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[7]);
                                                // Attribute 11 supplies both the attempt maximum and
                                                // the attempt number, and attribute 40 supplies both
                                                // page counts.
                                                TransmitAllInsert.Parameters.Add("@xAttemptMaxNo", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[11]);
                                                TransmitAllInsert.Parameters.Add("@xAttemptNo", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[11]);
                                                TransmitAllInsert.Parameters.Add("@xPageCountInit", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[40]);
                                                TransmitAllInsert.Parameters.Add("@xPageCountSent", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[40]);
                                                TransmitAllInsert.Parameters.Add("@xTransmitStatus", SqlDbType.Int).Value = xTransmitStatus;
                                                if (xmlImp10[24] == string.Empty)
                                                {
                                                    TransmitAllInsert.Parameters.Add("@xCompleteDate", SqlDbType.DateTime).Value = System.DBNull.Value;
                                                }
                                                else
                                                {
                                                    TransmitAllInsert.Parameters.Add("@xCompleteDate", SqlDbType.DateTime).Value = Convert.ToDateTime(xmlImp10[24]);
                                                }
                                                TransmitAllInsert.Parameters.Add("@xFaxProtocol", SqlDbType.NVarChar, 20).Value = xmlImp10[29];
                                                TransmitAllInsert.Parameters.Add("@xTransmitSpeed", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[30]);
                                                TransmitAllInsert.Parameters.Add("@xCallDuration", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[31]);
                                                TransmitAllInsert.Parameters.Add("@xTransmitDuraction", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[32]);
                                                TransmitAllInsert.Parameters.Add("@xFaxResolution", SqlDbType.NVarChar, 25).Value = xmlImp10[33];
                                                TransmitAllInsert.Parameters.Add("@xRemoteCSID", SqlDbType.NVarChar, 100).Value = xmlImp10[35];
                                                TransmitAllInsert.Parameters.Add("@xRoutingInfo", SqlDbType.NVarChar, 100).Value = xmlImp10[36];
                                                TransmitAllInsert.Parameters.Add("@xCompressionMode", SqlDbType.NVarChar, 256).Value = xmlImp10[37];
                                                // xFaxErrorCode and xFaxErrorInfo are read by name;
                                                // an empty or missing error code cannot go through
                                                // the earlier type-7 check unchanged, and empty text
                                                // here throws FormatException.
                                                TransmitAllInsert.Parameters.Add("@xErrorID", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10["xFaxErrorCode"]);
                                                TransmitAllInsert.Parameters.Add("@xErrorInfo", SqlDbType.NVarChar, 150).Value = xmlImp10["xFaxErrorInfo"];
                                                TransmitAllInsert.ExecuteNonQuery();
                                                TransmitAllInsert.Dispose();

                                                // Writes the attempt maximum again, keyed by the new
                                                // xsact id rather than the new transmit id.
                                                SqlCommand TransmitMaxAttemptUpdate = new SqlCommand(ImportWelsaRixSQL.fxtbMsgXmitMaxAttemptUpdate(xBaseAddrTypeID.ToString()), myConnLive11);
                                                TransmitMaxAttemptUpdate.Parameters.Add("@xAttemptMaxNo", SqlDbType.Int).Value = Convert.ToInt32(xmlImp10[11]);
                                                TransmitMaxAttemptUpdate.Parameters.Add("@xMsgTransactID", SqlDbType.BigInt).Value = newxsactid;
                                                TransmitMaxAttemptUpdate.ExecuteNonQuery();
                                                TransmitMaxAttemptUpdate.Parameters.Clear();
                                                TransmitMaxAttemptUpdate.Dispose();

                                                // Finds the message that holds the new xsact id, for
                                                // the TransmitAll call below.
                                                SqlCommand msgIDGetByXsact = new SqlCommand(ImportWelsaRixSQL.tbMsgIDGetByXsactIDSelect(), myConnLive11);
                                                msgIDGetByXsact.Parameters.Add("@xMsgTransactID", SqlDbType.BigInt).Value = newxsactid;
                                                msgIDGetByXsact.Parameters.Add("@xMsgID", SqlDbType.BigInt);
                                                msgIDGetByXsact.Parameters["@xMsgID"].Direction = ParameterDirection.Output;
                                                msgIDGetByXsact.ExecuteNonQuery();
                                                // If no message matches the transaction, xXmitMsgID
                                                // keeps the value from the previous row.
                                                if (msgIDGetByXsact.Parameters["@xMsgID"].Value.ToString() != string.Empty)
                                                {
                                                    xXmitMsgID = (long)msgIDGetByXsact.Parameters["@xMsgID"].Value;
                                                }
                                                msgIDGetByXsact.Parameters.Clear();
                                                msgIDGetByXsact.Dispose();

                                                // Runs last for the row, once the insert, the
                                                // attempt update and the message lookup are done,
                                                // with the same transmit id and base type.
                                                SqlCommand TransmitAllUpdate = new SqlCommand(ImportWelsaRixSQL.fxspMsgTransmitAllCr(), myConnLive11);
                                                TransmitAllUpdate.CommandType = CommandType.StoredProcedure;
                                                TransmitAllUpdate.Parameters.Add("@xMsgTransmitID", SqlDbType.BigInt).Value = newmsgtransmitid;
                                                TransmitAllUpdate.Parameters.Add("@xMsgTransactID", SqlDbType.BigInt).Value = newxsactid;
                                                TransmitAllUpdate.Parameters.Add("@xBaseAddrTypeID", SqlDbType.Int).Value = xBaseAddrTypeID;
                                                TransmitAllUpdate.Parameters.Add("@xMessageID", SqlDbType.BigInt).Value = xXmitMsgID;
                                                TransmitAllUpdate.ExecuteNonQuery();
                                                TransmitAllUpdate.Parameters.Clear();
                                                TransmitAllUpdate.Dispose();
                                            }
                                        }

                                        // The bar advances for every msgXmit element, including
                                        // skipped ones.
                                        progressBar.Value = progressBar.Value + 1;
                                        Application.DoEvents();
                                    }
                                }
                                xmlImp10.Close();
                                System.Windows.Forms.Application.DoEvents();

                                logCreate("[IMPORT XMIT Type " + i + "." + fileNo + "] : Done" + "\r\n", logFileDest);
                                fileNo++;
                            }


                        }
                    }

                    //=====================================================
                    // 8. Route IB - Initialization
                    //=====================================================
                    if (Convert.ToBoolean(iConfig[14]))
                    {
                        // Inbound route rules: each ibRoute element becomes one rule, with no ids
                        // translated.
                        XmlTextReader xmlImp16 = new XmlTextReader(logFileDest + @"\WelsaRix4370_ROUTE_IB.xml");

                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Routing Rules ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_ROUTE_IB.xml", "ibRoute"); //Record Count = rows
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT ROUTE IB] : Starting... Record Count = " + gcount, logFileDest);
                        while (xmlImp16.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp16.NodeType == XmlNodeType.Element && xmlImp16.LocalName.Equals("ibRoute"))
                            {
                                // Each rule gets its own connection, opened and disposed around
                                // the single procedure call.
                                using (SqlConnection myConnLive12 = new SqlConnection(ImportConnString(DataSource)))
                                {
                                    myConnLive12.Open();
                                    SqlCommand ibRuleCr = new SqlCommand(ImportWelsaRixSQL.fxsp_Route_IB_cr(), myConnLive12);
                                    ibRuleCr.CommandType = CommandType.StoredProcedure;
                                    // Active and restrict flags must read "True" or "False";
                                    // priority must be numeric.
                                    ibRuleCr.Parameters.Add("@xIsActive", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp16[2]);
                                    ibRuleCr.Parameters.Add("@xPriority", SqlDbType.Int).Value = Convert.ToInt32(xmlImp16[4]);
                                    // Attribute 9 "9" gives destination type 11 and any other
                                    // value gives 12; the destination expression in attribute 10
                                    // is sent unchanged.
                                    if (xmlImp16[9] == "9")
                                    {
                                        ibRuleCr.Parameters.Add("@xDestTypeID", SqlDbType.TinyInt).Value = 11;
                                    }
                                    else
                                    {
                                        ibRuleCr.Parameters.Add("@xDestTypeID", SqlDbType.TinyInt).Value = 12;
                                    }
                                    ibRuleCr.Parameters.Add("@xDestExpr", SqlDbType.NVarChar, 255).Value = xmlImp16[10];
                                    // RouteStrGet builds the route-by string from attributes 8 and
                                    // 11.
                                    ibRuleCr.Parameters.Add("@xRouteByString", SqlDbType.NVarChar, 1000).Value = RouteStrGet(xmlImp16[8], xmlImp16[11]);
                                    ibRuleCr.Parameters.Add("@xIsRestrict", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp16[3]);
                                    ibRuleCr.Parameters.Add("@xSyncObjectID", SqlDbType.NVarChar, 255).Value = xmlImp16[12];
                                    // Valid day, begin time and end time are passed as raw text,
                                    // cut to 15, 5 and 5 characters when sent.
                                    ibRuleCr.Parameters.Add("@xValidDay", SqlDbType.NVarChar, 15).Value = xmlImp16[5];
                                    ibRuleCr.Parameters.Add("@xValidBeginTime", SqlDbType.NVarChar, 5).Value = xmlImp16[6];
                                    ibRuleCr.Parameters.Add("@xValidEndTime", SqlDbType.NVarChar, 5).Value = xmlImp16[7];
                                    // Loop-back is always sent as off.
                                    ibRuleCr.Parameters.Add("@xAllowLoopBack", SqlDbType.Bit).Value = 0;
                                    ibRuleCr.Parameters.Add("@xResultID", SqlDbType.Int);
                                    ibRuleCr.Parameters["@xResultID"].Direction = ParameterDirection.Output;
                                    ibRuleCr.ExecuteNonQuery();
                                    ibRuleCr.Parameters.Clear();
                                    ibRuleCr.Dispose();
                                }

                                progressBar.Value = progressBar.Value + 1;
                                Application.DoEvents();
                            }
                        }
                        xmlImp16.Close();
                        logCreate("[IMPORT ROUTE IB] : Done" + "\r\n", logFileDest);
                    }
                    // Email Mapping

                    if (Convert.ToBoolean(iConfig[15]))
                    {
                        // Email maps: each domainEmailMap element creates one map for its
                        // translated domain.
                        XmlTextReader xmlImp21 = new XmlTextReader(logFileDest + @"\WelsaRix4370_EMAIL_MAPS.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Domains Email Mapping ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_EMAIL_MAPS.xml", "domainEmailMap");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT DOMAIN EMAIL MAPS] : Starting... Record Count = " + gcount, logFileDest);

                        while (xmlImp21.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp21.NodeType == XmlNodeType.Element)
                            {
                                if (xmlImp21.LocalName.Equals("domainEmailMap"))
                                {
                                    using (SqlConnection myConnLive18 = new SqlConnection(ImportConnString(DataSource)))
                                    {
                                        myConnLive18.Open();

                                        // The procedure command is built first and its parameters
                                        // are added after the domain lookup. Both share this
                                        // record's connection, and the lookup reader is closed
                                        // before the procedure runs.
                                        SqlCommand inDomEmlMap = new SqlCommand(ImportWelsaRixSQL.fxsp_Domain_EmlMap_cr(), myConnLive18);
                                        inDomEmlMap.CommandType = CommandType.StoredProcedure;
                                        inDomEmlMap.Parameters.Add("@xIsActive", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp21["xIsActive"]);

                                        SqlCommand inDomEmlMapDom = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksSelect(), myConnLive18);
                                        inDomEmlMapDom.Parameters.Add("@xOldParentDomainID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp21["xDomainID"]);
                                        SqlDataReader inDomEmlMapDomReader = inDomEmlMapDom.ExecuteReader();
                                        inDomEmlMapDomReader.Read();
                                        newdomainid = Convert.ToInt64(inDomEmlMapDomReader.GetValue(0));
                                        inDomEmlMapDom.Parameters.Clear();
                                        inDomEmlMapDom.Dispose();
                                        inDomEmlMapDomReader.Close();
                                        inDomEmlMapDomReader.Dispose();

                                        inDomEmlMap.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = newdomainid;
                                        inDomEmlMap.Parameters.Add("@xExtDomain", SqlDbType.NVarChar, 256).Value = xmlImp21["xExtDomain"];
                                        inDomEmlMap.Parameters.Add("@xIsAllowSubDomainSrch", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp21["xIsSearchSubDomain"]);
                                        inDomEmlMap.Parameters.Add("@xIsAllowAnonymousUser", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp21["xIsAllowAnonymousUsers"]);
                                        // The anonymous user id is the source value, passed
                                        // without translation; the flags around it must read
                                        // "True" or "False".
                                        inDomEmlMap.Parameters.Add("@xAnonymousUserID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp21["xAnonymousUserID"]);
                                        inDomEmlMap.Parameters.Add("@xMapID", SqlDbType.Int);
                                        inDomEmlMap.Parameters["@xMapID"].Direction = ParameterDirection.Output;
                                        inDomEmlMap.Parameters.Add("@xResultID", SqlDbType.Int);
                                        inDomEmlMap.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        inDomEmlMap.ExecuteNonQuery();
                                        inDomEmlMap.Parameters.Clear();
                                        inDomEmlMap.Dispose();
                                    }

                                    progressBar.Value = progressBar.Value + 1;
                                    Application.DoEvents();
                                }
                            }
                        }
                        xmlImp21.Close();
                        logCreate("[IMPORT DOMAIN EMAIL MAPS] : Done" + "\r\n", logFileDest);
                    }
                    // Network Printer

                    if (Convert.ToBoolean(iConfig[16]))
                    {
                        // Network printers: each netPrinter element creates one printer in its
                        // translated domain.
                        XmlTextReader xmlImp22 = new XmlTextReader(logFileDest + @"\WelsaRix4370_NETWORK_PRINTER.xml");
                        progressBar.Value = 1;
                        progressLabel.Text = "Current importing : WelsaRix 4370 Network Printer ...";
                        Application.DoEvents();
                        progressBar.Maximum = elementCountGet(logFileDest + @"\WelsaRix4370_NETWORK_PRINTER.xml", "netPrinter");
                        gcount = progressBar.Maximum - 1;
                        logCreate("[IMPORT NETWORK PRINTER] : Starting... Record Count = " + gcount, logFileDest);


                        while (xmlImp22.Read())
                        {
                            Application.DoEvents();
                            if (xmlImp22.NodeType == XmlNodeType.Element)
                            {
                                if (xmlImp22.LocalName.Equals("netPrinter"))
                                {
                                    using (SqlConnection myConnLive19 = new SqlConnection(ImportConnString(DataSource)))
                                    {
                                        myConnLive19.Open();

                                        SqlCommand npPrinterCr = new SqlCommand(ImportWelsaRixSQL.fxsp_Printer_cr(), myConnLive19);
                                        npPrinterCr.CommandType = CommandType.StoredProcedure;

                                        // The printer's owner is the source domain in xOwnerID,
                                        // translated through the domain links; a missing link
                                        // throws.
                                        SqlCommand npPrinterDom = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksSelect(), myConnLive19);
                                        npPrinterDom.Parameters.Add("@xOldParentDomainID", SqlDbType.BigInt).Value = Convert.ToInt64(xmlImp22["xOwnerID"]);
                                        SqlDataReader npPrinterDomReader = npPrinterDom.ExecuteReader();
                                        npPrinterDomReader.Read();
                                        newdomainid = Convert.ToInt64(npPrinterDomReader.GetValue(0));
                                        npPrinterDom.Parameters.Clear();
                                        npPrinterDom.Dispose();
                                        npPrinterDomReader.Close();
                                        npPrinterDomReader.Dispose();

                                        npPrinterCr.Parameters.Add("@xDomainID", SqlDbType.BigInt).Value = newdomainid;
                                        npPrinterCr.Parameters.Add("@xPrinterLabel", SqlDbType.NVarChar, 256).Value = xmlImp22["xName"];
                                        // Every imported printer is set active, whatever the
                                        // export holds.
                                        npPrinterCr.Parameters.Add("@xIsActive", SqlDbType.Bit).Value = true;
                                        // VisibilityGet converts the source visibility, as for
                                        // domain address books.
                                        npPrinterCr.Parameters.Add("@xVisibilityID", SqlDbType.Int).Value = VisibilityGet(Convert.ToInt32(xmlImp22["xVisibility"]));
                                        npPrinterCr.Parameters.Add("@xServerName", SqlDbType.NVarChar, 256).Value = xmlImp22["xServerName"];
                                        npPrinterCr.Parameters.Add("@xPrinterName", SqlDbType.NVarChar, 256).Value = xmlImp22["xPrinterName"];
                                        npPrinterCr.Parameters.Add("@xPageSize", SqlDbType.NVarChar, 25).Value = xmlImp22["xPageSize"];
                                        npPrinterCr.Parameters.Add("@xFontName", SqlDbType.NVarChar, 50).Value = xmlImp22["xFontName"];
                                        npPrinterCr.Parameters.Add("@xFontSize", SqlDbType.Int).Value = Convert.ToInt32(xmlImp22["xFontSize"]);
                                        npPrinterCr.Parameters.Add("@xFontWeight", SqlDbType.Int).Value = Convert.ToInt32(xmlImp22["xFontWeight"]);
                                        npPrinterCr.Parameters.Add("@xHorizontalMargin", SqlDbType.NVarChar, 10).Value = xmlImp22["xHorizontalMargin"];
                                        npPrinterCr.Parameters.Add("@xVerticalMargin", SqlDbType.NVarChar, 10).Value = xmlImp22["xVerticalMargin"];
                                        // Font size, weight and duplex must be numeric, and the
                                        // banner flag must read "True" or "False".
                                        npPrinterCr.Parameters.Add("@xPrintDuplex", SqlDbType.Int).Value = Convert.ToInt32(xmlImp22["xPrintDuplex"]);
                                        npPrinterCr.Parameters.Add("@xNetDomainName", SqlDbType.NVarChar, 256).Value = xmlImp22["xNetDomainName"];
                                        npPrinterCr.Parameters.Add("@xNetUserName", SqlDbType.NVarChar, 100).Value = xmlImp22["xNetUserName"];
                                        npPrinterCr.Parameters.Add("@xNetUserPwd", SqlDbType.NVarChar, 50).Value = xmlImp22["xNetUserPwd"];
                                        npPrinterCr.Parameters.Add("@xAllowBannerPage", SqlDbType.Bit).Value = Convert.ToBoolean(xmlImp22["xAllowBannerPage"]);
                                        npPrinterCr.Parameters.Add("@xBannerPageValue", SqlDbType.NVarChar, 4000).Value = xmlImp22["xBannerPage"];
                                        npPrinterCr.Parameters.Add("@xDesc", SqlDbType.NVarChar, 100).Value = xmlImp22["xDesc"];
                                        npPrinterCr.Parameters.Add("@xResultID", SqlDbType.Int);
                                        npPrinterCr.Parameters["@xResultID"].Direction = ParameterDirection.Output;

                                        npPrinterCr.ExecuteNonQuery();
                                        npPrinterCr.Parameters.Clear();
                                        npPrinterCr.Dispose();
                                    }

                                    progressBar.Value = progressBar.Value + 1;
                                    Application.DoEvents();
                                }
                            }
                        }
                        xmlImp22.Close();
                        // Runs once, after all printers are created, on a fresh connection.
                        using (SqlConnection myConnLive20 = new SqlConnection(ImportConnString(DataSource)))
                        {
                            myConnLive20.Open();
                            // Contact addresses with type id 6 whose canonical address equals a
                            // printer label get a bar and that printer's id appended: "Floor2"
                            // matching printer 15 becomes "Floor2|15". An updated address no
                            // longer equals the label, so a second run does not append to the same
                            // row again.
                            SqlCommand updNP = new SqlCommand(@"UPDATE dbo.fxtb_Contact_Addresses 
                                        SET xCanonicalAddress = xCanonicalAddress + '|' + CONVERT(nvarchar(50),p.xPrinterID)
                                        FROM dbo.fxtb_Contact_Addresses a WITH (NOLOCK) 
                                            INNER JOIN dbo.fxtb_Printers p WITH (NOLOCK) ON (a.xCanonicalAddress = p.xPrinterLabel)
                                        WHERE a.xAddressTypeID = 6", myConnLive20);
                            updNP.ExecuteNonQuery();
                            updNP.Dispose();
                        }

                        logCreate("[IMPORT NETWORK PRINTER] : Done" + "\r\n", logFileDest);
                    }

                    System.Windows.Forms.Application.DoEvents();

                    //Drop MT resources from fax database
                    if (delTempResources)
                    {
                        // When delTempResources is true, the same drop helper used at the start
                        // runs after every stage has finished; it is inside the try block, so a
                        // failure here ends the process.
                        dbSQLTableDrop(DataSource);
                    }
                }
                catch (Exception ex)
                {
                    // Reached from any exception thrown after the try begins, in any stage.
                    retval = -1;
                    logCreate(ex.Message, logFileDest);
                    MessageBox.Show(ex.Message);
                    // Environment.Exit ends the whole process with code 1, so control never
                    // returns to the caller, and the using block's Dispose, which runs as a
                    // finally, is not executed.
                    Environment.Exit(1);
                }
            }
            // Reached only when every stage succeeded, with retval still 1.
            return retval;
        }
    }
}

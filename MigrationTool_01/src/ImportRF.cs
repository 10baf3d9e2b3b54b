/*
 * Migrates an exported set of XML files into a SQL Server database, with ImportSourceRF driving
 * the whole run. Setup either rebuilds everything or only recreates the temporary procedures. A
 * rebuild drops the helper link tables, recreates them, purges earlier migrated rows and recreates
 * the temporary stored procedures. mtConfigReader then supplies per-section switches and starting
 * file numbers. Each enabled section reads its XML files and calls stored procedures per record.
 * Sections run in a fixed order because link tables mapping old IDs to new ones are filled by
 * earlier sections and read by later ones. Progress goes to a WinForms bar and label, and
 * logCreate appends each step to ImportLog.txt in the source folder.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace MigrationTool_01 {
	/// <summary>
	/// Has no fields. Every method works only from its parameters, the database and files on disk.
	/// The static helpers need no instance, and the instance methods share nothing between calls.
	/// </summary>
	internal class ImportRF{

		/// <summary>
		/// Runs the whole import on the calling UI thread and returns 1 once it reaches the end.
		/// xmlFilePath is the folder holding the exported XML files and the log. imageSourcePath
		/// holds the .tif images moved during the transaction section. clearDatabase requests a
		/// full rebuild of helper tables before importing, and delTempResources drops them
		/// afterwards. An exception that no per-record handler catches ends the process through
		/// Environment.Exit, so a caller only receives a value after a run that completed.
		/// </summary>
		public int ImportSourceRF(string xmlFilePath,string DataSource,string dbName,System.Windows.Forms.ProgressBar progressBar,System.Windows.Forms.Label progressLabel,bool clearDatabase,bool delTempResources,string imageSourcePath)  {
			// ID holders shared by all sections. The value -2 is only their starting value, and
			// each is overwritten for a record before it is read. xNewContactID and isExistsChk
			// are reused by several sections, so each section sets them again before use.
			long xNewDomainID = -2;
			long xGroupDomainID = -2;
			int iReturn = 1;
			int xNewAddrBookID = -2;
			long xNewContactID = -2;
			long xNewGroupContactID = -2;
			long xUserID = -2;
			long xNewFolderID = -2;
			long xNewPFolderID = -2;
			long xOldPFolderID = -2;
			string xsrcPath = "";
			long xRecordCount = 0;                
			// mtCfg receives the twenty positional strings returned by mtConfigReader; their
			// meaning by index is listed where the array is filled.
			string[] mtCfg;
			// sysStr is set to a short description before each step, so the catch blocks can name
			// the step that failed in the log and the message box.
			string sysStr = "";
			string xFmtSuffix = "";
			long xNewMsgID = -2;
			bool isExistsChk = false;			
			// DoEvents after each label or bar change lets the form repaint. This method blocks
			// the UI thread for the whole import, so nothing would redraw otherwise.
			progressLabel.Text = "Current progress : Connecting to database ...";	
			System.Windows.Forms.Application.DoEvents();
			xsrcPath = xmlFilePath;
			// A full rebuild first drops any leftover helper tables and procedures, then creates
			// them fresh. dbSQLTableCreate also deletes earlier migrated rows and recreates the
			// procedures. The drop must come first, because CREATE TABLE fails when a table of
			// that name already exists.
			if (clearDatabase) {
				try {
					progressLabel.Text = "Current progress : Clear database ...";
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Calling method to clear all existing data in gartevio database";
					this.dbSQLTableDrop(DataSource,dbName,xsrcPath);
					progressLabel.Text = "Current progress : Create temporary resources ...";
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Calling method to create temporary TB,FN,SP and etc";
					this.dbSQLTableCreate(DataSource,dbName,progressBar,xsrcPath);
				}
				catch (Exception ex) {
					// A setup failure is logged, shown and ends the process, because every section
					// below depends on the tables and procedures that setup creates.
					ImportRF.logCreate("[ERROR] ##" + sysStr + "## "  + ex.Message,xsrcPath) ;
					System.Windows.Forms.MessageBox.Show("[ERROR] ## " + sysStr + " ## " + ex.Message);
					// Exit code 1 ends the process at once, so nothing after this point, including
					// the return statement, runs after a setup failure.
					System.Environment.Exit(1);
				}
			}
			else {
				// Without a rebuild, the link tables from an earlier run stay in place. Records
				// already mapped are then updated or skipped instead of created twice. Only the
				// temporary procedures are dropped and recreated, so their latest text is in
				// place.
				this.dbSQLSPUpdate(DataSource,dbName,xsrcPath);
			}
			System.Windows.Forms.Application.DoEvents();
			progressBar.Value = 5;
			System.Windows.Forms.Application.DoEvents();			
			progressLabel.Text = "Current progress : Load xml files ...";
			System.Windows.Forms.Application.DoEvents();
			// This connection serves the sections from groups through personal folders and is
			// closed before the message sections. Those sections open a new connection for each
			// record instead.
			using (SqlConnection sourceConnection = new  SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
			try {
				sourceConnection.Open();
				SqlDataReader ReturnResult;
				// Reads the target database's patch version only to write it to the log. If the
				// query returns no row, GetValue throws and the outer catch ends the run.
				SqlCommand MyCommand2 = new SqlCommand("SELECT xVersionNo FROM dbo.fxtb_System_Ver WHERE xVersionName = N'GARTEVIO2007_db_PATCH';", sourceConnection);
				ReturnResult = MyCommand2.ExecuteReader();
				ReturnResult.Read();
				string gartevioVer = System.Convert.ToString(ReturnResult.GetValue(0));
				MyCommand2.Parameters.Clear();
				MyCommand2.Dispose();
				ReturnResult.Close();
				ReturnResult.Dispose();
				logCreate("[WELSARIX 2007 DB PATCH VERSION] : " + gartevioVer + "\r\n",xsrcPath);
				progressLabel.Text = "Current progress : Importing process started ...";
				sysStr = progressLabel.Text;
				System.Windows.Forms.Application.DoEvents();				
				// Reads the first column of the first row returned for storage 101. Read() is not
				// checked, so an empty result throws into the outer catch just as the version
				// query does.
				SqlCommand MyCommand = new SqlCommand(ImportWelsaRixSQL.ImpAddrRootPathGet(),sourceConnection);
				MyCommand.Parameters.Add("@xStorageID",System.Data.SqlDbType.Int).Value = 101;					        
				SqlDataReader MyReader = MyCommand.ExecuteReader(); 
				MyReader.Read();
				string ROOT_PATH = System.Convert.ToString(MyReader.GetValue(0));
				MyCommand.Parameters.Clear() ;
				MyCommand.Dispose() ;
				MyReader.Close();
				MyReader.Dispose() ;				
				// mtCfg is positional. Index 0 is groups, 1 users, 3 user contacts, 4 contact
				// group lists, 7 personal folders, 8 messages, 10 transactions, 12 transmissions
				// and 16 network printers. Indexes 17, 18 and 19 hold the first file number for
				// messages, transactions and transmissions. Convert.ToBoolean accepts only "true"
				// or "false" in any letter case, so other text throws at the section test.
				mtCfg = mtConfigReader();
				// Groups become domains. Each group is looked up by its old Handle in
				// tb_Imp_Domains_Links. An unseen group gets a new top-level domain and a link
				// row, while a known one only has its name refreshed. The user section needs these
				// links to place each user in a domain.
				if (System.Convert.ToBoolean(mtCfg[0])) {	        
					XmlTextReader TreadGroup = new XmlTextReader(xsrcPath + "\\RF_GROUP.xml");
					progressBar.Value = 1;
					progressLabel.Text = "Current importing : RightFax Groups ...";
					System.Windows.Forms.Application.DoEvents();
					// elementCountGet returns the element count plus one, and the bar starts at 1
					// and gains 1 per record, so it ends exactly at Maximum. For 3 group elements
					// Maximum is 4, the bar moves 1, 2, 3, 4, and xRecordCount logs 3.
					progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_GROUP.xml","group");
					xRecordCount = progressBar.Maximum - 1;
					logCreate("[IMPORT DOMAIN] : Starting... Record Count = " + xRecordCount,xsrcPath);						
					// XmlTextReader walks the file node by node. Only start tags named group are
					// handled, and their Handle and GroupID attributes give the old domain ID and
					// the domain name.
					while (TreadGroup.Read()) {                              
						System.Windows.Forms.Application.DoEvents();
						if ((TreadGroup.NodeType == XmlNodeType.Element) && (TreadGroup.LocalName.Equals("group"))) {																	
							string xOldFxtbDomainID = TreadGroup.GetAttribute("Handle");
							string xFxtbDomainName = TreadGroup.GetAttribute("GroupID");
							SqlCommand dCmd = new SqlCommand("SELECT xNewDomainID FROM dbo.tb_Imp_Domains_Links WHERE xOldDomainID = @xOldDomainID",sourceConnection);
							// The Handle string goes into a BigInt parameter and is converted when
							// the command executes, so a non-numeric Handle fails there and ends
							// the run.
							dCmd.Parameters.Add("@xOldDomainID",System.Data.SqlDbType.BigInt).Value = xOldFxtbDomainID;
							dCmd.CommandTimeout = 300;
							dCmd.ExecuteNonQuery();
							// The reader must stay open until the existing-domain branch has read
							// the new ID with GetValue. That is why each branch closes the reader
							// itself instead of closing it here.
							SqlDataReader dReader = dCmd.ExecuteReader();							
							dReader.Read();
							isExistsChk = dReader.HasRows;
							if (!isExistsChk) {								
								dCmd.Parameters.Clear();
								dCmd.Dispose();
								dReader.Close();
								dReader.Dispose();															
								// Creates the domain with parent 0 and a description carrying the
								// old ID. The new domain ID is then read from the @xDomainID
								// output parameter.
								SqlCommand dMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspDomainCr(),sourceConnection);
								dMyCommand.CommandType = CommandType.StoredProcedure;
								dMyCommand.Parameters.Add("@xParentDomainID",System.Data.SqlDbType.BigInt).Value = 0;
								dMyCommand.Parameters.Add("@xDomainName",System.Data.SqlDbType.NVarChar,100).Value = xFxtbDomainName;
								dMyCommand.Parameters.Add("@xDomainDesc",System.Data.SqlDbType.NVarChar,100).Value = "Migrated From RightFax | ID:" + xOldFxtbDomainID;
								dMyCommand.Parameters.Add("@xSyncObjectID",System.Data.SqlDbType.NVarChar,255).Value = "";
								dMyCommand.Parameters.Add("@xDomainID",System.Data.SqlDbType.BigInt);
								dMyCommand.Parameters["@xDomainID"].Direction = System.Data.ParameterDirection.Output;
								dMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								dMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;						
								dMyCommand.CommandTimeout = 300;
								dMyCommand.ExecuteNonQuery();
								xGroupDomainID = System.Convert.ToInt64(dMyCommand.Parameters["@xDomainID"].Value);
								dMyCommand.Dispose();
								// Records old ID to new. A later run, and the user section's
								// domain lookup, can then find this domain by the group's old
								// Handle.
								SqlCommand dMyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksInsert(),sourceConnection);
								dMyCommand2.Parameters.Add("@xNewDomainID",System.Data.SqlDbType.BigInt).Value = xGroupDomainID;
								dMyCommand2.Parameters.Add("@xOldDomainID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(xOldFxtbDomainID);
								dMyCommand2.CommandTimeout = 300;
								dMyCommand2.ExecuteNonQuery();
								dMyCommand2.Parameters.Clear();
								dMyCommand2.Dispose();	
							}
							else {
								// A known group keeps its domain; only the name is replaced with
								// the current GroupID. A renamed group in the export therefore
								// does not produce a second domain.
								xGroupDomainID = System.Convert.ToInt64(dReader.GetValue(0));
								dCmd.Parameters.Clear();
								dCmd.Dispose();
								dReader.Close();
								dReader.Dispose();	
								SqlCommand dMyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxtbDomainNameUpdate(),sourceConnection);
								dMyCommand2.Parameters.Add("@xDomainName",System.Data.SqlDbType.NVarChar,100).Value = xFxtbDomainName;
								dMyCommand2.Parameters.Add("@xNewDomainID",System.Data.SqlDbType.BigInt).Value = xGroupDomainID;
								dMyCommand2.CommandTimeout = 300;
								dMyCommand2.ExecuteNonQuery();
								dMyCommand2.Parameters.Clear();
								dMyCommand2.Dispose();								
							}
							progressBar.Value += 1;
							System.Windows.Forms.Application.DoEvents();
						}
					}	
					TreadGroup.Close();
					logCreate("[IMPORT DOMAIN] : Done\r\n",xsrcPath);
				}					
				// Users keep their old Handle as their new user ID. The section works as mark and
				// sweep: every user above 2114 is first marked inactive, and each user found in
				// the file is created or reactivated. Those still inactive afterwards are deleted
				// with their dependent rows. Contacts, addresses, group lists and routing rules of
				// migrated IDs are cleared first and rebuilt per user.
				if (System.Convert.ToBoolean(mtCfg[1])) {
					XmlTextReader TreadUser = new XmlTextReader(xsrcPath + "\\RF_USER.xml");
					progressBar.Value = 1;
					progressLabel.Text = "Current importing : RightFax Users ...";
					System.Windows.Forms.Application.DoEvents();
					progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_USER.xml","user");
					xRecordCount = progressBar.Maximum - 1;
					logCreate("[IMPORT USER] : Starting... Record Count = " + xRecordCount,xsrcPath);
					// This reader only served the element count. The rows themselves are loaded
					// through a DataSet below.
					TreadUser.Close();								
					sysStr = "System Update User Profile";
					// Marking every user above 2114 inactive is what lets the sweep after the loop
					// find users missing from the file. The loop sets xIsUserActive back to 1 for
					// each user it meets, either through the create procedure or through the
					// update of an existing user.
					SqlCommand dMyCmd = new SqlCommand("UPDATE dbo.fxtb_Users SET xIsUserActive = 0 WHERE xUserID > 2114",sourceConnection);
					dMyCmd.CommandTimeout = 300;
					dMyCmd.ExecuteNonQuery();
					dMyCmd.Parameters.Clear();
					dMyCmd.Dispose();
					bool isExists = false;
					string userFileName = xsrcPath + "\\RF_USER.xml";          
					DataSet userDs =new DataSet();
					userDs.ReadXml(userFileName);        
					// These deletes empty what the loop recreates: contact addresses and contacts
					// above 2000000008, all contact group lists, all of tb_Imp_Contacts_Links, and
					// routing rules whose destination is above 2114. Addresses go before the
					// contacts they belong to. Because the contact links are emptied here, the
					// group list section finds nothing to join unless the contact section also
					// runs.
					SqlCommand tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Contact_Addresses WHERE xContactID > 2000000008",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.tb_Imp_Contacts_Links",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Contact_GroupList",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Contacts WHERE xContactID > 2000000008",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear() ;
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Route_IB_Rules WHERE xDestExpr > 2114",sourceConnection);
					// Role 4 is the default role, and role 1 is given only to the user named
					// ADMINISTRATOR.
					Int16 tUserRoleID = 4;
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear() ;
					tMyCommand0.Dispose();

					// One stored-procedure command serves every new user. Its parameter list is
					// cleared after each call, so the next user adds a fresh set.
					SqlCommand tMyCommand = new SqlCommand(ImportWelsaRixSQL.tmpspUserCr(),sourceConnection);
					tMyCommand.CommandType = CommandType.StoredProcedure;
					//Load the data and convert into DataTable
					if(userDs.Tables.Count > 0) {
						foreach(DataRow drUser in userDs.Tables[0].Rows){
							// The role is reset at the top of each row, so an administrator row
							// does not carry role 1 into the users that follow it.
							tUserRoleID = 4;
							// The old Handle becomes the new user ID unchanged. Messages, folders
							// and contacts in later files can therefore refer to users by their
							// old IDs.
							xUserID = System.Convert.ToInt64(drUser["Handle"].ToString());
							if (drUser["xUserName"].ToString() == "ADMINISTRATOR") {
								tUserRoleID = 1;
							}
							sysStr = "Reading New Domain ID";
							// Maps the user's old group to the domain created by the group
							// section. A user whose group has no link row makes GetValue throw,
							// which ends the whole run.
							SqlCommand tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpDomainsLinksSelect(),sourceConnection);
							tMyCommand2.Parameters.Add("@xOldParentDomainID",System.Data.SqlDbType.BigInt).Value = drUser["xGroupID"].ToString();
							tMyCommand2.CommandTimeout = 300;
							SqlDataReader tReader = tMyCommand2.ExecuteReader();
							tReader.Read();
							// Convert.ToInt64 also throws on a DBNull value, so a link row with a
							// null new ID ends the run too.
							xNewDomainID = System.Convert.ToInt64(tReader.GetValue(0));							
							tMyCommand2.Parameters.Clear();
							tMyCommand2.Dispose();
							tReader.Close();
							tReader.Dispose() ;	
							// Decides between creating the user and reactivating an existing one.
							// HasRows is read before the reader is closed.
							SqlCommand tMyCommand3 = new SqlCommand("SELECT xUserID FROM dbo.fxtb_Users WHERE xUserID = @xUserID",sourceConnection);
							tMyCommand3.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = xUserID;
							tMyCommand3.CommandTimeout = 300;
							tMyCommand3.ExecuteNonQuery();
							tReader = tMyCommand3.ExecuteReader();		
							tReader.Read() ;
							isExists = tReader.HasRows;
							tMyCommand3.Parameters.Clear();
							tMyCommand3.Dispose();
							tReader.Close();
							tReader.Dispose() ;	
							if (!isExists) {
								sysStr = "Calling SP to create user. RF UserID : " + System.Convert.ToString(xUserID);
								tMyCommand.Parameters.Add("@xNewUserID",System.Data.SqlDbType.BigInt).Value = xUserID;
								tMyCommand.Parameters.Add("@xNewDomainID",System.Data.SqlDbType.BigInt).Value = xNewDomainID;
								tMyCommand.Parameters.Add("@xNewUserName",System.Data.SqlDbType.NVarChar,100).Value = drUser["xUserName"];
								// A new user gets a random password. 24 random bytes encode to 32
								// Base64 characters (24 / 3 × 4), which fits the 50-character
								// parameter. The procedure stores it through dbo.fxfn_Encrypt.
								byte[] pwdBytes = new byte[24];
								System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(pwdBytes);
								tMyCommand.Parameters.Add("@xNewUserPwd",System.Data.SqlDbType.NVarChar,50).Value = System.Convert.ToBase64String(pwdBytes);
								tMyCommand.Parameters.Add("@xNewRoleID",System.Data.SqlDbType.TinyInt).Value = tUserRoleID;
								tMyCommand.Parameters.Add("@xIsExternalAuth",System.Data.SqlDbType.Int).Value = 0;
								tMyCommand.Parameters.Add("@xIsUserActive",System.Data.SqlDbType.Int).Value = 1;
								// xBill1 becomes the user's description. A DBNull passes through,
								// and the procedure turns NULL into an empty string.
								tMyCommand.Parameters.Add("@xDesc",System.Data.SqlDbType.NVarChar,255).Value = drUser["xBill1"];
								tMyCommand.Parameters.Add("@xNewAddrBookID",System.Data.SqlDbType.Int);
								tMyCommand.Parameters["@xNewAddrBookID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.CommandTimeout = 300;
								tMyCommand.ExecuteNonQuery();
								// A null result skips the rest of this user: config, self contact,
								// addresses and routing. The bar still advances, so its final
								// value matches the record count.
								if (tMyCommand.Parameters["@xResultID"].Value == System.DBNull.Value) {
									tMyCommand.Parameters.Clear();
									tMyCommand.Dispose();
									progressBar.Value += 1;
									System.Windows.Forms.Application.DoEvents();
									continue;
								}
								// The new default address book ID is stored against the old user
								// ID, and the contact section reads it to place each contact. A
								// contact owned by a user without this row makes that later lookup
								// throw.
								xNewAddrBookID = (Int32)tMyCommand.Parameters["@xNewAddrBookID"].Value;
								tMyCommand.Parameters.Clear();
								tMyCommand.Dispose();	
								sysStr = "Insert default Address Book ID into temp table";
								tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookDefaultInsert(),sourceConnection);
								tMyCommand2.Parameters.Add("@xOldUserID",System.Data.SqlDbType.BigInt).Value = xUserID;
								tMyCommand2.Parameters.Add("@xNewAddrBookID",System.Data.SqlDbType.Int).Value = xNewAddrBookID;
								tMyCommand2.CommandTimeout = 300;
								tMyCommand2.ExecuteNonQuery();
								tMyCommand2.Parameters.Clear();
								tMyCommand2.Dispose();	
							}
							else {
								// An existing user is only reactivated. Its password and the
								// address book link saved when it was first created are left as
								// they are.
								sysStr = "Manage existing User's profile and contacts";
								SqlCommand dMyCommand = new SqlCommand("UPDATE dbo.fxtb_Users SET xIsUserActive = 1 WHERE xUserID = @xUserID",sourceConnection);
								dMyCommand.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = xUserID;
								dMyCommand.CommandTimeout = 300;
								dMyCommand.ExecuteNonQuery();
								dMyCommand.Parameters.Clear();
								dMyCommand.Dispose();	
								
							}
							sysStr = "Update User's config value";
							// The four config keys are also the column names in the user rows. A
							// key whose value is empty is skipped, so the user keeps whatever
							// value it already has for that setting.
							string[] strConfig = new string[4] {"COMPANY.ADDR.STATE","COMPANY.NAME","FAX.SEND.LOCAL.CALLER.ID","FAX.SEND.LOCAL.NUMBER"};
							SqlCommand IN_fxsp_User_Cfg_Update = new SqlCommand(ImportWelsaRixSQL.fxspUserCfgUpd(),sourceConnection);
							IN_fxsp_User_Cfg_Update.CommandType = CommandType.StoredProcedure;
							// The same command runs once per non-empty key. Parameters are cleared
							// after each call so the next key does not add a second @xUserID.
							for (int a = 0; a < strConfig.Length; a++) {
								if (drUser[strConfig[a]].ToString() != string.Empty) {
									IN_fxsp_User_Cfg_Update.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = xUserID;
									IN_fxsp_User_Cfg_Update.Parameters.Add("@xConfigID",System.Data.SqlDbType.NVarChar,50).Value = strConfig[a];
									IN_fxsp_User_Cfg_Update.Parameters.Add("@xValue",System.Data.SqlDbType.NVarChar,1000).Value = drUser[strConfig[a]].ToString();
									IN_fxsp_User_Cfg_Update.Parameters.Add("@xIsSet",System.Data.SqlDbType.Bit).Value = false;
									IN_fxsp_User_Cfg_Update.CommandTimeout = 300;
									IN_fxsp_User_Cfg_Update.ExecuteNonQuery();
									IN_fxsp_User_Cfg_Update.Parameters.Clear();
								}
							}
							IN_fxsp_User_Cfg_Update.Dispose();	
							// Runs a per-user notification update after the config values. No
							// timeout is set, so the default of 30 seconds applies.
							tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.UpdateUserNotifySetting(),sourceConnection);
							tMyCommand2.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = xUserID;
							tMyCommand2.ExecuteNonQuery();
							tMyCommand2.Parameters.Clear();
							tMyCommand2.Dispose() ;				
							sysStr = "Create User's self contact profile";
							// Creates the user's self contact, with address book 0 and the self
							// flag set, from the display and company names in the user row. The
							// new contact ID comes from the output parameter and is used by every
							// address below. The (long) cast needs a non-null output.
							tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxspContactCr(),sourceConnection);
							tMyCommand2.CommandType = CommandType.StoredProcedure;
							tMyCommand2.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = xUserID;
							tMyCommand2.Parameters.Add("@xAddrBookID",System.Data.SqlDbType.Int).Value = 0;
							tMyCommand2.Parameters.Add("@xIsSelfContact",System.Data.SqlDbType.Bit).Value = 1;
							// Input strings longer than a parameter's declared size are cut to
							// that size by SqlClient, here 50 characters for the display name.
							tMyCommand2.Parameters.Add("@xDisplayName",System.Data.SqlDbType.NVarChar,50).Value = drUser["xDisplayName"];
							tMyCommand2.Parameters.Add("@xFirstName",System.Data.SqlDbType.NVarChar,50).Value = "";
							tMyCommand2.Parameters.Add("@xMiddleName",System.Data.SqlDbType.NVarChar,50).Value = "";
							tMyCommand2.Parameters.Add("@xLastName",System.Data.SqlDbType.NVarChar,50).Value = "";
							tMyCommand2.Parameters.Add("@xCompName",System.Data.SqlDbType.NVarChar,200).Value = drUser["COMPANY.NAME"];
							tMyCommand2.Parameters.Add("@xIsContactGrpViewOnly",System.Data.SqlDbType.Bit).Value = 0;
							tMyCommand2.Parameters.Add("@xVisibilityID",System.Data.SqlDbType.Int).Value = 1;
							tMyCommand2.Parameters.Add("@xPreferAddressTypeID",System.Data.SqlDbType.Int).Value = 1;
							tMyCommand2.Parameters.Add("@xSyncObjectID",System.Data.SqlDbType.NVarChar,255).Value = "";
							tMyCommand2.Parameters.Add("@xIsRRFOn",System.Data.SqlDbType.Bit).Value = 1;
							tMyCommand2.Parameters.Add("@xIsRRSOn",System.Data.SqlDbType.Bit).Value = 1;
							tMyCommand2.Parameters.Add("@xDesc",System.Data.SqlDbType.NVarChar,255).Value = "";
							tMyCommand2.Parameters.Add("@xNewContactID",System.Data.SqlDbType.BigInt);
							tMyCommand2.Parameters["@xNewContactID"].Direction = System.Data.ParameterDirection.Output;
							tMyCommand2.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
							tMyCommand2.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
							tMyCommand2.CommandTimeout = 300;
							tMyCommand2.ExecuteNonQuery();
							xNewContactID = (long)tMyCommand2.Parameters["@xNewContactID"].Value;
							tMyCommand2.Parameters.Clear() ;	
							tMyCommand2.Dispose();	
							//email
							if (drUser["xEmail"].ToString() != string.Empty) {   
								sysStr = "Create user email address";
								xFmtSuffix = "";
								// The route format adds a suffix to the canonical address only:
								// "2" gives " FMT=TIF", "5" gives " FMT=PDF", and anything else
								// gives none. For an email value E with format "5", the display
								// address stays E and the canonical address becomes E followed by
								// " FMT=PDF".
								if (drUser["xRouteFmt"].ToString() == "2") {
									xFmtSuffix = " FMT=TIF"; 
								}
								if (drUser["xRouteFmt"].ToString() == "5") {
									xFmtSuffix = " FMT=PDF"; 
								}
								tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
								tMyCommand2.CommandType = CommandType.StoredProcedure;
								tMyCommand2.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
								tMyCommand2.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 1;
								tMyCommand2.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 1;
								tMyCommand2.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 1;
								tMyCommand2.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 1;
								tMyCommand2.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xEmail"];
								tMyCommand2.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xEmail"] + xFmtSuffix;
								tMyCommand2.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
								tMyCommand2.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand2.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.CommandTimeout = 300;
								tMyCommand2.ExecuteNonQuery();
								tMyCommand2.Parameters.Clear() ;
								tMyCommand2.Dispose();
							}
							//mobile
							if (drUser["xMobile"].ToString() != string.Empty) {
								sysStr = "Create user mobile address";
								tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
								tMyCommand2.CommandType = CommandType.StoredProcedure;
								tMyCommand2.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
								// Mobile numbers use address type 7, the same ID that
								// NewAddressTypeIDGet returns for source code "1".
								tMyCommand2.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 7;
								tMyCommand2.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xMobile"];
								tMyCommand2.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xMobile"];
								tMyCommand2.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
								tMyCommand2.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand2.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.CommandTimeout = 300;
								tMyCommand2.ExecuteNonQuery();
								tMyCommand2.Parameters.Clear() ;
								tMyCommand2.Dispose();
							}
							//fax
							if (drUser["xFaxNo"].ToString() != string.Empty) {
								sysStr = "Create user fax address";
								tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
								tMyCommand2.CommandType = CommandType.StoredProcedure;
								tMyCommand2.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
								// Fax numbers use address type 2, matching what
								// NewAddressTypeIDGet returns for source codes "0" and "2".
								tMyCommand2.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 2;
								tMyCommand2.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xFaxNo"];
								tMyCommand2.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xFaxNo"];
								tMyCommand2.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
								tMyCommand2.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand2.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.CommandTimeout = 300;
								tMyCommand2.ExecuteNonQuery();
								tMyCommand2.Parameters.Clear() ;
								tMyCommand2.Dispose();
							}
							//phone
							if (drUser["xPhoneNo"].ToString() != string.Empty) {
								sysStr = "Create user phone address";
								tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
								tMyCommand2.CommandType = CommandType.StoredProcedure;
								tMyCommand2.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
								// Phone numbers use address type 10.
								tMyCommand2.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 10;
								tMyCommand2.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xPhoneNo"];
								tMyCommand2.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drUser["xPhoneNo"];
								tMyCommand2.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
								tMyCommand2.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand2.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.CommandTimeout = 300;
								tMyCommand2.ExecuteNonQuery();
								tMyCommand2.Parameters.Clear() ;
								tMyCommand2.Dispose();
							}
							//routedigit
							if (drUser["xRouteDigit"].ToString() != string.Empty) {
								sysStr = "Create user inbound routing record";
								tMyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxsp_Route_IB_cr(),sourceConnection);
								tMyCommand2.CommandType = CommandType.StoredProcedure;
								tMyCommand2.Parameters.Add("@xIsActive",System.Data.SqlDbType.Bit).Value = 1 ;
								tMyCommand2.Parameters.Add("@xPriority",System.Data.SqlDbType.Int).Value = 100 ;
								tMyCommand2.Parameters.Add("@xDestTypeID",System.Data.SqlDbType.Int).Value = 11 ;
								tMyCommand2.Parameters.Add("@xDestExpr",System.Data.SqlDbType.NVarChar,255).Value = xUserID;
								tMyCommand2.Parameters.Add("@xRouteByString",System.Data.SqlDbType.NVarChar,1000).Value = "$$MESSAGE.XSACT.XMIT.ROUTE_DIGITS$$ = " + drUser["xRouteDigit"];
								tMyCommand2.Parameters.Add("@xIsRestrict",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xSyncObjectID",System.Data.SqlDbType.NVarChar,255).Value = ""  ;
								tMyCommand2.Parameters.Add("@xValidDay",System.Data.SqlDbType.NVarChar,15).Value = "";
								tMyCommand2.Parameters.Add("@xValidBeginTime",System.Data.SqlDbType.Int).Value = 0;
								tMyCommand2.Parameters.Add("@xValidEndTime",System.Data.SqlDbType.Int).Value = 0;
								tMyCommand2.Parameters.Add("@xAllowLoopBack",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand2.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand2.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand2.CommandTimeout = 300;
								tMyCommand2.ExecuteNonQuery();
								tMyCommand2.Parameters.Clear();
								tMyCommand2.Dispose(); 
							}
							progressBar.Value += 1;
							System.Windows.Forms.Application.DoEvents();
						}
					}						
					// Clearing and disposing the DataSet releases the user rows before the sweep
					// queries run.
					userDs.Clear();
					userDs.Dispose();	
					// Runs once after the loop, when every user row from the file exists.
					SqlCommand tMyCommand4 = new SqlCommand(ImportWelsaRixSQL.UpdateMaxUserID(),sourceConnection);
					tMyCommand4.ExecuteNonQuery();
					tMyCommand4.Dispose();	
					// The sweep starts by refilling tb_Imp_InActive_Users with users above 2114
					// that are still inactive. Every delete that follows reads this list, so it
					// must be filled first.
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.tb_Imp_InActive_Users",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("INSERT INTO dbo.tb_Imp_InActive_Users SELECT xUserID FROM dbo.fxtb_Users WHERE xIsUserActive = 0 AND xUserID > 2114",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					// Addresses are found through the contacts they belong to. They must therefore
					// be deleted before those contacts, or the join would find nothing.
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Contact_Addresses WHERE xContactID IN (SELECT xContactID FROM dbo.fxtb_Contacts c INNER JOIN dbo.tb_Imp_InActive_Users iu ON (c.xUserID = iu.xUserID))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Contacts WHERE xContactID IN (SELECT xContactID FROM dbo.fxtb_Contacts c INNER JOIN dbo.tb_Imp_InActive_Users iu ON (c.xUserID = iu.xUserID))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					// Address books, document folders, documents, personal folders, config rows
					// and group entries of the listed users go next. Their user rows are removed
					// only after every table holding their ID has been cleared.
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Contact_AddrBooks WHERE xUserID IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();						
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Documents_Folders WHERE xUserID IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();	
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Documents WHERE xUserID IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_PersonalFolder WHERE xUserID IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Users_Cfg WHERE xUserID IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Users_Group_Entrys WHERE xUserID IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Users WHERE xUserID IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();
					// Routing rules are matched by their destination expression holding a listed
					// user ID, the same field the routing rules above were created with.
					tMyCommand0 = new SqlCommand("DELETE FROM dbo.fxtb_Route_IB_Rules WHERE xDestExpr IN (SELECT xUserID FROM dbo.tb_Imp_InActive_Users WITH (NOLOCK))",sourceConnection);
					tMyCommand0.CommandTimeout = 300;
					tMyCommand0.ExecuteNonQuery();
					tMyCommand0.Parameters.Clear();		
					tMyCommand0.Dispose();	
					logCreate("[IMPORT USER] : Done\r\n",xsrcPath);
				}					
				// Builds user contacts and contact groups from RF_CONTACT.xml. Each row first
				// finds its owner's default address book saved by the user section. Type "0"
				// creates a contact with up to four addresses, and any other type creates a
				// contact group. Every row records its old contact ID and new ID in
				// tb_Imp_Contacts_Links for the group list section.
				if (System.Convert.ToBoolean(mtCfg[3])) {
					XmlTextReader TreadContact = new XmlTextReader(xsrcPath + "\\RF_CONTACT.xml");
					progressBar.Value = 1;
					progressLabel.Text = "Current importing : RightFax Users Contacts ...";
					System.Windows.Forms.Application.DoEvents();
					progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_CONTACT.xml","userContact");
					xRecordCount = progressBar.Maximum - 1;
					logCreate("[IMPORT USER CONTACT] : Starting... Record Count = " + xRecordCount,xsrcPath);
					TreadContact.Close();	
					string contactFileName = xsrcPath + "\\RF_CONTACT.xml";            
					DataSet contactDs =new DataSet();
					contactDs.ReadXml(contactFileName);          
					//Load the data and convert into DataTable
					if(contactDs.Tables.Count > 0) {
						foreach(DataRow drContact in contactDs.Tables[0].Rows){            
							sysStr = "Read User's New Address Book ID";
							MyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpContactAddrBookDefaultSelect(),sourceConnection);
							// xOwnerID must name a user with a saved default address book.
							// Otherwise GetValue throws and the whole run ends.
							MyCommand2.Parameters.Add("@xOldUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drContact["xOwnerID"]);
							ReturnResult = MyCommand2.ExecuteReader();
							ReturnResult.Read();
							xNewAddrBookID = System.Convert.ToInt32(ReturnResult.GetValue(0));
							MyCommand2.Parameters.Clear() ;
							MyCommand2.Dispose();
							ReturnResult.Close();
							ReturnResult.Dispose();							
							// xContactTypeID "0" means an individual contact; every other value,
							// including an empty one, is treated as a group.
							if (drContact["xContactTypeID"].ToString() == "0") {
								sysStr = "Create User's contact";
								SqlCommand tMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspContactCr(),sourceConnection);
								tMyCommand.CommandType = CommandType.StoredProcedure;
								tMyCommand.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drContact["xOwnerID"]);
								tMyCommand.Parameters.Add("@xAddrBookID",System.Data.SqlDbType.Int).Value = xNewAddrBookID;
								tMyCommand.Parameters.Add("@xIsSelfContact",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand.Parameters.Add("@xDisplayName",System.Data.SqlDbType.NVarChar,50).Value = drContact["xDisplayName"];
								tMyCommand.Parameters.Add("@xFirstName",System.Data.SqlDbType.NVarChar,50).Value = "";
								tMyCommand.Parameters.Add("@xMiddleName",System.Data.SqlDbType.NVarChar,50).Value = "";
								tMyCommand.Parameters.Add("@xLastName",System.Data.SqlDbType.NVarChar,50).Value = "";
								tMyCommand.Parameters.Add("@xCompName",System.Data.SqlDbType.NVarChar,200).Value = drContact["xCompanyName"];
								tMyCommand.Parameters.Add("@xIsContactGrpViewOnly",System.Data.SqlDbType.Bit).Value = 0;
								tMyCommand.Parameters.Add("@xVisibilityID",System.Data.SqlDbType.Int).Value = 1;
								// Ordinary contacts prefer address type 2, while a user's self
								// contact prefers type 1.
								tMyCommand.Parameters.Add("@xPreferAddressTypeID",System.Data.SqlDbType.Int).Value = 2;
								tMyCommand.Parameters.Add("@xSyncObjectID",System.Data.SqlDbType.NVarChar,255).Value = "";
								tMyCommand.Parameters.Add("@xIsRRFOn",System.Data.SqlDbType.Bit).Value = 1;
								tMyCommand.Parameters.Add("@xIsRRSOn",System.Data.SqlDbType.Bit).Value = 1;
								tMyCommand.Parameters.Add("@xDesc",System.Data.SqlDbType.NVarChar,255).Value = "RF Migrated Contact";
								tMyCommand.Parameters.Add("@xNewContactID",System.Data.SqlDbType.BigInt);
								tMyCommand.Parameters["@xNewContactID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.CommandTimeout = 300;
								tMyCommand.ExecuteNonQuery();
								xNewContactID = (long)tMyCommand.Parameters["@xNewContactID"].Value;
								tMyCommand.Parameters.Clear() ;	
								tMyCommand.Dispose();	
								// Each address is added only when its column is non-empty. Type
								// IDs and flags match those used for the user's own addresses, and
								// email alone is primary.
								if (drContact["xFax"].ToString() != string.Empty) {
									sysStr = "Create user contact fax address";
									tMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
									tMyCommand.CommandType = CommandType.StoredProcedure;
									tMyCommand.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
									tMyCommand.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 2;
									tMyCommand.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xFax"];
									tMyCommand.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xFax"];
									tMyCommand.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
									tMyCommand.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
									tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.CommandTimeout = 300;
									tMyCommand.ExecuteNonQuery();
									tMyCommand.Parameters.Clear() ;
									tMyCommand.Dispose();
								}
								//email
								if (drContact["xEmail"].ToString() != string.Empty) {
									sysStr = "Create user email address";
									xFmtSuffix = "";
									if (drContact["xRouteFmt"].ToString() == "2") {
										xFmtSuffix = " FMT=TIF"; 
									}
									if (drContact["xRouteFmt"].ToString() == "5") {
										xFmtSuffix = " FMT=PDF"; 
									}
									tMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
									tMyCommand.CommandType = CommandType.StoredProcedure;
									tMyCommand.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
									tMyCommand.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 1;
									tMyCommand.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 1;
									tMyCommand.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 1;
									tMyCommand.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 1;
									tMyCommand.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xEmail"];
									// The same format suffix rule as for users applies, so only
									// the canonical email carries " FMT=TIF" or " FMT=PDF".
									tMyCommand.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xEmail"] + xFmtSuffix;
									tMyCommand.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
									tMyCommand.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
									tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.CommandTimeout = 300;
									tMyCommand.ExecuteNonQuery();
									tMyCommand.Parameters.Clear() ;
									tMyCommand.Dispose();
								}
								//mobile
								if (drContact["xMobile"].ToString() != string.Empty) {
									sysStr = "Create user contact mobile address";
									tMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
									tMyCommand.CommandType = CommandType.StoredProcedure;
									tMyCommand.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
									tMyCommand.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 7;
									tMyCommand.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xMobile"];
									tMyCommand.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xMobile"];
									tMyCommand.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
									tMyCommand.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
									tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.CommandTimeout = 300;
									tMyCommand.ExecuteNonQuery();
									tMyCommand.Parameters.Clear() ;
									tMyCommand.Dispose();
								}
								//phone
								if (drContact["xPhone"].ToString() != string.Empty) {
									sysStr = "Create user contact phone address";
									tMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspContactAddressCr(),sourceConnection);
									tMyCommand.CommandType = CommandType.StoredProcedure;
									tMyCommand.Parameters.Add("@xContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
									tMyCommand.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.TinyInt).Value = 10;
									tMyCommand.Parameters.Add("@xIsPrimary",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xUseInInboundNotify",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xUseInOutboundNotify",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xDisplayAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xPhone"];
									tMyCommand.Parameters.Add("@xCanonicalAddress",System.Data.SqlDbType.NVarChar,255).Value = drContact["xPhone"];
									tMyCommand.Parameters.Add("@xIsSync",System.Data.SqlDbType.Bit).Value = 0;
									tMyCommand.Parameters.Add("@xAddressID",System.Data.SqlDbType.BigInt);
									tMyCommand.Parameters["@xAddressID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
									tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
									tMyCommand.CommandTimeout = 300;
									tMyCommand.ExecuteNonQuery();
									tMyCommand.Parameters.Clear() ;
									tMyCommand.Dispose();
								}
							}
							else {
								sysStr = "Create User's contact group";
								// A contact group is created in the owner's default address book,
								// with its name taken from xDisplayName and cut to 50 characters.
								SqlCommand tMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspContactGroupCr(),sourceConnection);
								tMyCommand.CommandType = CommandType.StoredProcedure;
								tMyCommand.Parameters.Add("@xAddrBookID",System.Data.SqlDbType.Int).Value = xNewAddrBookID;
								tMyCommand.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drContact["xOwnerID"]);
								tMyCommand.Parameters.Add("@xContactGrpName",System.Data.SqlDbType.NVarChar,50).Value = drContact["xDisplayName"];
								tMyCommand.Parameters.Add("@xVisibilityID",System.Data.SqlDbType.Int).Value = 1;
								tMyCommand.Parameters.Add("@xDesc",System.Data.SqlDbType.NVarChar,255).Value = "RF Migrated Contact Group";
								tMyCommand.Parameters.Add("@xSyncObjectID",System.Data.SqlDbType.NVarChar,255).Value = "";
								tMyCommand.Parameters.Add("@xGroupContactID",System.Data.SqlDbType.BigInt);
								tMyCommand.Parameters["@xGroupContactID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.BigInt);
								tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.CommandTimeout = 300;
								tMyCommand.ExecuteNonQuery();
								// Result 220 is the only value taken as success. Any other result
								// leaves xNewContactID at 0, which is still written to the link
								// table, so the group list section treats the group as missing.
								xNewContactID = 0;
								if (System.Convert.ToInt32(tMyCommand.Parameters["@xResultID"].Value) == 220) {
									xNewContactID = (long)tMyCommand.Parameters["@xGroupContactID"].Value;													
								}
								tMyCommand.Parameters.Clear() ;	
								tMyCommand.Dispose();	
							}
							sysStr = "Insert new and old Contact ID into temp table";
							// Contacts and groups are both linked here. dbSQLTableCreate makes
							// xOldContactID the primary key, so an old ID seen twice makes this
							// insert throw and ends the run.
							MyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksInsert(),sourceConnection);
							MyCommand2.Parameters.Add("@xOldContactID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drContact["xContactID"]);
							MyCommand2.Parameters.Add("@xNewContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
							MyCommand2.ExecuteNonQuery();
							MyCommand2.Parameters.Clear() ;
							MyCommand2.Dispose() ;									
							progressBar.Value += 1;
							System.Windows.Forms.Application.DoEvents();
						}
					}									
					contactDs.Clear();
					contactDs.Dispose();					
					TreadContact.Close();
					logCreate("[IMPORT USER CONTACT] : Done\r\n",xsrcPath);
				}
				// Builds group membership. Each row pairs an old group ID with an old member
				// contact ID, and both are mapped through tb_Imp_Contacts_Links. An entry is
				// written only when both map to non-zero new IDs. Members or groups that were
				// never created, or that hold 0 from a failed group creation, are passed over
				// without a log line.
				if (System.Convert.ToBoolean(mtCfg[4])) {
					XmlTextReader TreadContactList = new XmlTextReader(xsrcPath + "\\RF_CONTACT_GROUP.xml");
					progressBar.Value = 1;
					progressLabel.Text = "Current importing : RightFax Contact Groups List ...";
					System.Windows.Forms.Application.DoEvents();
					progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_CONTACT_GROUP.xml","groupContactList");
					xRecordCount = progressBar.Maximum - 1;
					logCreate("[IMPORT CONTACT GROUP LIST] : Starting... Record Count = " + xRecordCount,xsrcPath);
					TreadContactList.Close();	
					string contactFileName = xsrcPath + "\\RF_CONTACT_GROUP.xml";          
					DataSet contactDs =new DataSet();
					contactDs.ReadXml(contactFileName);          
					//Load the data and convert into DataTable
					if(contactDs.Tables.Count > 0) {
						foreach(DataRow drContact in contactDs.Tables[0].Rows){   	
							sysStr = "Read User's New Contact Group ID";
							MyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksSelect(),sourceConnection);
							// A missing link row sets the new group ID to 0 here instead of
							// throwing, unlike the lookups in the earlier sections.
							MyCommand2.Parameters.Add("@xOldContactID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drContact["xContactGroupID"]);
							ReturnResult = MyCommand2.ExecuteReader();							
							ReturnResult.Read();
							isExistsChk = ReturnResult.HasRows;
							if (!isExistsChk) {
								xNewGroupContactID = 0;	
							}
							else {
								xNewGroupContactID = System.Convert.ToInt64(ReturnResult.GetValue(0));
							}
							MyCommand2.Parameters.Clear() ;
							MyCommand2.Dispose();
							ReturnResult.Close();
							ReturnResult.Dispose();																				
							sysStr = "Read User's New Contact ID";
							MyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpContactsLinksSelect(),sourceConnection);
							MyCommand2.Parameters.Add("@xOldContactID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drContact["xItemContactID"]);
							ReturnResult = MyCommand2.ExecuteReader();							
							ReturnResult.Read();
							isExistsChk = ReturnResult.HasRows;
							if (!isExistsChk) {
								xNewContactID = 0;								
							}
							else {
								xNewContactID = System.Convert.ToInt64(ReturnResult.GetValue(0));
							}
							MyCommand2.Parameters.Clear() ;
							MyCommand2.Dispose();
							ReturnResult.Close();
							ReturnResult.Dispose();						
							// The bar advances only for rows that produce an entry, so it can stop
							// short of Maximum when some pairs are not mapped.
							if ((xNewGroupContactID != 0) && (xNewContactID != 0)) {
								sysStr = "Create User's Contact Group Entry";
								MyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxtbContactGroupListInsert(),sourceConnection);
								MyCommand2.Parameters.Add("@xNewGroupContactID",System.Data.SqlDbType.BigInt).Value = xNewGroupContactID;
								MyCommand2.Parameters.Add("@xNewContactID",System.Data.SqlDbType.BigInt).Value = xNewContactID;
								MyCommand2.ExecuteNonQuery();
								MyCommand2.Dispose() ;	
								progressBar.Value += 1;
								System.Windows.Forms.Application.DoEvents();
							}
						}
					}					
					contactDs.Clear();
					contactDs.Dispose();	
					logCreate("[IMPORT CONTACT GROUP LIST] : Done\r\n",xsrcPath);					
				}				
				// Recreates personal folders per user. The parent is mapped through
				// tb_Imp_PFolder_Links by old folder ID and user, falling back to folder 1009 when
				// no link exists. A folder is created only when it has no link yet. Parents must
				// come before their children in the file, or a child is placed under 1009.
				if (System.Convert.ToBoolean(mtCfg[7])) {
					XmlTextReader TreadUFolder = new XmlTextReader(xsrcPath + "\\RF_USER_MSG_FOLDER.xml");
					progressBar.Value = 1;
					progressLabel.Text = "Current importing : RightFax Users Folders ...";
					System.Windows.Forms.Application.DoEvents();
					progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_USER_MSG_FOLDER.xml","userFolder");
					xRecordCount = progressBar.Maximum - 1;
					logCreate("[IMPORT PERSONAL FOLDER] : Starting... Record Count = " + xRecordCount,xsrcPath);
					TreadUFolder.Close();	
					bool isExistsP = false;
					string ufolderFileName = xsrcPath + "\\RF_USER_MSG_FOLDER.xml";            
					DataSet folderDs =new DataSet();
					folderDs.ReadXml(ufolderFileName);      
					//Load the data and convert into DataTable
					if(folderDs.Tables.Count > 0) {
						foreach(DataRow drFolder in folderDs.Tables[0].Rows){              
							sysStr = "Read User's message parent folder ID";
							MyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpPFolderLinksUserSelect(),sourceConnection);
							// The parent lookup matches on the user as well as the old folder ID,
							// because the link table has no key and holds folders of every user.
							MyCommand2.Parameters.Add("@xOldPFolderID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drFolder["xParentFolderID"]);
							MyCommand2.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drFolder["xUserID"]);
							ReturnResult = MyCommand2.ExecuteReader();							
							ReturnResult.Read();
							isExistsChk = ReturnResult.HasRows;
							if (!isExistsChk) {
								xNewPFolderID = 1009;								
							}
							else {
								xNewPFolderID = System.Convert.ToInt64(ReturnResult.GetValue(0));
							}
							MyCommand2.Parameters.Clear() ;
							MyCommand2.Dispose();
							ReturnResult.Close();
							ReturnResult.Dispose();	
							xOldPFolderID = System.Convert.ToInt64(drFolder["xFolderID"]);
							// This second lookup, on the folder's own old ID, makes a rerun skip
							// folders created earlier.
							SqlCommand TMyCommand2 = new SqlCommand("SELECT xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WHERE xOldPFolderID = @xOldPFolderID AND xUserID = @xUserID",sourceConnection);
							TMyCommand2.Parameters.Add("@xOldPFolderID",System.Data.SqlDbType.BigInt).Value = xOldPFolderID;
							TMyCommand2.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drFolder["xUserID"]);
							TMyCommand2.CommandTimeout = 300;
							TMyCommand2.ExecuteNonQuery();
							ReturnResult = TMyCommand2.ExecuteReader() ;		
							ReturnResult.Read();
							isExistsP = ReturnResult.HasRows;
							TMyCommand2.Parameters.Clear() ;
							TMyCommand2.Dispose();
							ReturnResult.Close();
							ReturnResult.Dispose()	;
							if (!isExistsP) {
								sysStr = "Create User's message folder";
								SqlCommand tMyCommand = new SqlCommand(ImportWelsaRixSQL.fxspPFolderCr(),sourceConnection);
								tMyCommand.CommandType = CommandType.StoredProcedure;
								tMyCommand.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drFolder["xUserID"]);
								tMyCommand.Parameters.Add("@xNewFolderName",System.Data.SqlDbType.NVarChar,100).Value = drFolder["xName"];
								// The mapped parent goes into an Int parameter, so a new folder ID
								// above the Int range would fail here.
								tMyCommand.Parameters.Add("@xNewParentFolderID",System.Data.SqlDbType.Int).Value = xNewPFolderID;
								tMyCommand.Parameters.Add("@xNewFolderID",System.Data.SqlDbType.Int);
								tMyCommand.Parameters["@xNewFolderID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								tMyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								tMyCommand.ExecuteNonQuery();
								// Result 30 is the only value treated as success, and only then is
								// the old-to-new link stored. A failed folder is therefore tried
								// again on the next run, and its children fall back to 1009.
								if (System.Convert.ToInt32(tMyCommand.Parameters["@xResultID"].Value) == 30) {
									xNewFolderID = System.Convert.ToInt64(tMyCommand.Parameters["@xNewFolderID"].Value);
									tMyCommand.Parameters.Clear() ;	
									tMyCommand.Dispose();	
									sysStr = "Insert User's message old & new folder ID into temp table";
									MyCommand2 = new SqlCommand(ImportWelsaRixSQL.tbImpPFolderLinksUserInsert(),sourceConnection);
									MyCommand2.Parameters.Add("@xOldPFolderID",System.Data.SqlDbType.BigInt).Value = xOldPFolderID;
									MyCommand2.Parameters.Add("@xNewPFolderID",System.Data.SqlDbType.BigInt).Value = xNewFolderID;
									MyCommand2.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drFolder["xUserID"]);
									MyCommand2.ExecuteNonQuery();
								}
								MyCommand2.Parameters.Clear() ;
								MyCommand2.Dispose();
							}	
							progressBar.Value += 1;
							System.Windows.Forms.Application.DoEvents();
						}
					}					
					folderDs.Clear();
					folderDs.Dispose();				
					logCreate("[IMPORT PERSONAL FOLDER] : Done\r\n",xsrcPath); 
				}					
				// Closes the shared connection. Every remaining section opens its own connections.
				sourceConnection.Close();
				sourceConnection.Dispose();
				// Messages are split across RF_MSG.1.xml, RF_MSG.2.xml and so on. Numbering starts
				// at mtCfg[17] when that is above 1 and goes up by one while the next file exists,
				// so a gap ends the section. Starting at 3 with files 3, 4 and 6, only 3 and 4 are
				// imported.
				if (System.Convert.ToBoolean(mtCfg[8])) {
					progressBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					int xMsgFileNo = 1;
					if (System.Convert.ToInt32(mtCfg[17]) > 1) {
						xMsgFileNo = System.Convert.ToInt32(mtCfg[17]);
					}
					while (System.IO.File.Exists(xsrcPath + "\\RF_MSG." + (xMsgFileNo) + ".xml")) {
						XmlTextReader TreadMsg = new XmlTextReader(xsrcPath + "\\RF_MSG." + (xMsgFileNo) + ".xml");
						System.Windows.Forms.Application.DoEvents();
						progressBar.Value = 1;
						progressLabel.Text = "Current importing : RightFax Messages Part 1." + xMsgFileNo + " ...";
						progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_MSG." + (xMsgFileNo) + ".xml","msg");
						xRecordCount = progressBar.Maximum - 1;						
						logCreate("[IMPORT MESSAGE." + xMsgFileNo + "] : Starting... Record Count = " + xRecordCount,xsrcPath);
						TreadMsg.Close();
						string msgFileName = xsrcPath + "\\RF_MSG." + (xMsgFileNo) + ".xml";            
						DataSet msgDs =new DataSet();
						msgDs.ReadXml(msgFileName); 
						if(msgDs.Tables.Count > 0) {
							foreach(DataRow drMsg in msgDs.Tables[0].Rows){
								System.Windows.Forms.Application.DoEvents();
								sysStr = "Create Message record";
								// xIsIB "1" marks an inbound message, and any other value is
								// treated as outbound. Each message gets its own connection,
								// opened and disposed inside the using block.
								if (drMsg["xIsIB"].ToString() == "1") {
									sysStr = "Create IB Message record";
									using (SqlConnection myConnection = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
										myConnection.Open();
										MyCommand = new SqlCommand(ImportWelsaRixSQL.tmpspMsgIBCr(),myConnection);
										MyCommand.CommandType = CommandType.StoredProcedure;
										MyCommand.Parameters.Add("@xRemoteCSID",System.Data.SqlDbType.NVarChar,100).Value = drMsg["xRemoteCSID"];
										MyCommand.Parameters.Add("@xCallingNumber",System.Data.SqlDbType.NVarChar,100).Value = drMsg["xCallingNum"];
										// An empty creation date is sent as NULL for inbound
										// messages. The outbound branch converts xCreDT and xSchDT
										// without this check, so an empty value there throws and
										// ends the run. Dates are parsed with the invariant
										// culture, so their reading does not depend on the
										// machine's locale.
										if (drMsg["xCreDT"].ToString() == string.Empty) {
											MyCommand.Parameters.Add("@xCrDate",System.Data.SqlDbType.DateTime).Value = System.DBNull.Value;
										}
										else {
											MyCommand.Parameters.Add("@xCrDate",System.Data.SqlDbType.DateTime).Value = System.Convert.ToDateTime(drMsg["xCreDT"], System.Globalization.CultureInfo.InvariantCulture);
										}
										MyCommand.Parameters.Add("@xTrackValue",System.Data.SqlDbType.NVarChar,255).Value = drMsg["xTrackValue"];
										// The procedure keys on the old message ID. A message
										// already in tb_Imp_Msg_Links is not created again; only
										// its owner flags are updated. This lets a run start over
										// the same files after an interruption.
										MyCommand.Parameters.Add("@xOldMessageID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drMsg["xMsgID"]);
										MyCommand.Parameters.Add("@xCurrOwnUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drMsg["xUserID"]);
										MyCommand.Parameters.Add("@xOldFolderID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drMsg["xFolderID"]);
										MyCommand.Parameters.Add("@xIsForward",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsForward"]);
										// Flag columns are converted through Convert.ToInt32, so
										// "0" and "1" work and any non-numeric text throws.
										MyCommand.Parameters.Add("@xIsNew",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsNew"]);
										MyCommand.Parameters.Add("@xIsDel",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsDel"]);
										MyCommand.Parameters.Add("@xIsInRange",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsInRange"]);
										MyCommand.Parameters.Add("@xIBStoragePath", System.Data.SqlDbType.NVarChar,255);
										MyCommand.Parameters["@xIBStoragePath"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xStorageID", System.Data.SqlDbType.Int);
										MyCommand.Parameters["@xStorageID"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xMaskPath", System.Data.SqlDbType.NVarChar,500);
										MyCommand.Parameters["@xMaskPath"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xNewMessageID", System.Data.SqlDbType.BigInt);
										MyCommand.Parameters["@xNewMessageID"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xResultID", System.Data.SqlDbType.Int);
										MyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.CommandTimeout = 300;
										MyCommand.ExecuteNonQuery();
										// These casts need non-null outputs. A DBNull in either
										// one throws InvalidCastException and ends the run.
										string xIBStoragePath = (string)MyCommand.Parameters["@xIBStoragePath"].Value;
										xNewMsgID = (long)MyCommand.Parameters["@xNewMessageID"].Value;
										MyCommand.Parameters.Clear();
										MyCommand.Dispose();	
										myConnection.Close();
										myConnection.Dispose();
									}
								}
								else {
									sysStr = "Create OB Message record";
									using (SqlConnection myConnection = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
										myConnection.Open();
										MyCommand = new SqlCommand(ImportWelsaRixSQL.tmpspMsgOBCr(),myConnection);
										MyCommand.CommandType = CommandType.StoredProcedure;
										MyCommand.Parameters.Add("@xUserID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drMsg["xUserID"]);
										MyCommand.Parameters.Add("@xCrDate",System.Data.SqlDbType.DateTime).Value = System.Convert.ToDateTime(drMsg["xCreDT"], System.Globalization.CultureInfo.InvariantCulture);
										MyCommand.Parameters.Add("@xScheduleDate",System.Data.SqlDbType.DateTime).Value = System.Convert.ToDateTime(drMsg["xSchDT"], System.Globalization.CultureInfo.InvariantCulture);
										MyCommand.Parameters.Add("@xSenderName",System.Data.SqlDbType.NVarChar,100).Value = drMsg["xSenderName"];
										MyCommand.Parameters.Add("@xSubject",System.Data.SqlDbType.NVarChar,1500).Value = drMsg["xSubject"];
										MyCommand.Parameters.Add("@xPriority",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drMsg["xPriority"]);
										MyCommand.Parameters.Add("@xTrackValue",System.Data.SqlDbType.NVarChar,255).Value = drMsg["xTrackValue"];
										MyCommand.Parameters.Add("@xOldMessageID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drMsg["xMsgID"]);
										MyCommand.Parameters.Add("@xBillingCode",System.Data.SqlDbType.NVarChar,256).Value = drMsg["xBInfo2"];
										MyCommand.Parameters.Add("@xOldFolderID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drMsg["xFolderID"]);
										MyCommand.Parameters.Add("@xIsForward",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsForward"]);
										MyCommand.Parameters.Add("@xIsNew",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsNew"]);
										MyCommand.Parameters.Add("@xIsDel",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsDel"]);
										MyCommand.Parameters.Add("@xIsInRange",System.Data.SqlDbType.Bit).Value = System.Convert.ToInt32(drMsg["xIsInRange"]);
										MyCommand.Parameters.Add("@xMessageID", System.Data.SqlDbType.BigInt);
										MyCommand.Parameters["@xMessageID"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xAttachStoragePath", System.Data.SqlDbType.NVarChar,1000);
										MyCommand.Parameters["@xAttachStoragePath"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xStorageID", System.Data.SqlDbType.Int);
										MyCommand.Parameters["@xStorageID"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xMaskPath", System.Data.SqlDbType.NVarChar,500);
										MyCommand.Parameters["@xMaskPath"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.Parameters.Add("@xResultID", System.Data.SqlDbType.Int);
										MyCommand.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
										MyCommand.CommandTimeout = 300;
										MyCommand.ExecuteNonQuery();
										// The outbound procedure returns -1 as @xMessageID when
										// the message was already linked or is out of range, so -1
										// here means nothing new was created.
										xNewMsgID = (long)MyCommand.Parameters["@xMessageID"].Value;											
										string xAttachStoragePath = (string)MyCommand.Parameters["@xAttachStoragePath"].Value;
										MyCommand.Parameters.Clear();
										MyCommand.Dispose();
										myConnection.Close();
										myConnection.Dispose();
									}
								}
								progressBar.Value += 1;
								System.Windows.Forms.Application.DoEvents();
							}
						}		
						msgDs.Clear();
						msgDs.Dispose();
	
						logCreate("[IMPORT MESSAGE." + xMsgFileNo + "] : Done\r\n",xsrcPath);
						xMsgFileNo += 1;
					}
				}
				// Transactions come from numbered RF_MSG_XSACT files, read the same way as
				// messages and starting at mtCfg[18]. Each row finds its new message through
				// tb_Imp_Msg_Links and creates an outbound (type 1) or inbound (type 2)
				// transaction. It then moves the message's .tif image into storage. Failures
				// inside one row are logged and the loop continues, unlike the earlier sections.
				if (System.Convert.ToBoolean(mtCfg[10])) {
					progressBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					int xXsactFileNo = 1;	
					if (System.Convert.ToInt32(mtCfg[18]) > 1) {
						xXsactFileNo = System.Convert.ToInt32(mtCfg[18]);
					}			
					while (System.IO.File.Exists(xsrcPath + "\\RF_MSG_XSACT." + (xXsactFileNo) + ".xml")) {
						XmlTextReader TreadMsgXsact = new XmlTextReader(xsrcPath + "\\RF_MSG_XSACT." + (xXsactFileNo) + ".xml");
						progressBar.Value = 1;
						progressLabel.Text = "Current importing : RightFax Messages Part 3." + xXsactFileNo + " ...";
						progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_MSG_XSACT." + (xXsactFileNo) + ".xml","msgXsact");
						xRecordCount = progressBar.Maximum - 1;						
						logCreate("[IMPORT MESSAGE TRANSACTION." + xXsactFileNo + "] : Starting... Record Count = " + xRecordCount,xsrcPath);
						TreadMsgXsact.Close();	
						System.Windows.Forms.Application.DoEvents();
						string msgXsactFileName = xsrcPath + "\\RF_MSG_XSACT." + (xXsactFileNo) + ".xml"; 		
						DataSet msgXsactDs =new DataSet();
						msgXsactDs.ReadXml(msgXsactFileName); 
						//Load the data and convert into DataTable
						if(msgXsactDs.Tables.Count > 0) {
							foreach(DataRow drXsact in msgXsactDs.Tables[0].Rows){
								// Per-row defaults: type -1 and an empty path mean no transaction
								// is created and no file is moved when the message link is
								// missing.
								int xMsgTypeID = -1;
								long xMessageID = -1;
								string path = "";
								System.Windows.Forms.Application.DoEvents();
								string fileName = "";
								sysStr = "Create Transaction record";
								using (SqlConnection myConnection = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
									myConnection.Open();
									sysStr = "Reading Message link record";
									// The link lookup returns its answer through output parameters
									// rather than a result set, so ExecuteNonQuery is enough.
									MyCommand = new SqlCommand(ImportWelsaRixSQL.tbImpMsgLinksSelect(),myConnection);
									MyCommand.Parameters.Add("@xOldMsgID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drXsact["xMsgID"]);
									MyCommand.Parameters.Add("@xNewMsgID",System.Data.SqlDbType.BigInt);
									MyCommand.Parameters["@xNewMsgID"].Direction = System.Data.ParameterDirection.Output;
									MyCommand.Parameters.Add("@xMsgTypeID",System.Data.SqlDbType.Int);
									MyCommand.Parameters["@xMsgTypeID"].Direction = System.Data.ParameterDirection.Output;
									MyCommand.CommandTimeout = 300;
									MyCommand.ExecuteNonQuery();										
									sysStr = "Is Message ID exists";
									// DBNull converts to an empty string, so this test separates a
									// found message from a missing one before the casts run.
									if (MyCommand.Parameters["@xNewMsgID"].Value.ToString() != string.Empty) {
										sysStr = "Get Message ID and Message Type ID";
										xMessageID = (long)MyCommand.Parameters["@xNewMsgID"].Value;
										xMsgTypeID = (int)MyCommand.Parameters["@xMsgTypeID"].Value;												
									}											
									MyCommand.Parameters.Clear();
									MyCommand.Dispose();
									try {
										// Type 1 is the value the outbound message procedure
										// writes into tb_Imp_Msg_Links, and type 2 the inbound
										// one.
										if (xMsgTypeID == 1) {
											sysStr = "Create ob transaction record";
											SqlCommand MyCommand1 = new SqlCommand(ImportWelsaRixSQL.tmpspMsgOBXsactCr(),myConnection);
											MyCommand1.CommandType = CommandType.StoredProcedure;
											MyCommand1.Parameters.Add("@xMessageID",System.Data.SqlDbType.BigInt).Value = xMessageID;
											MyCommand1.Parameters.Add("@xOldMsgID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drXsact["xMsgID"]);
											// statusReplace turns source status "6" into 0 and
											// every other status into 1.
											MyCommand1.Parameters.Add("@xTransactStatus",System.Data.SqlDbType.Int).Value = statusReplace(drXsact["xStatID"].ToString());
											MyCommand1.Parameters.Add("@xTransactAsTypeID",System.Data.SqlDbType.Int).Value = 301;
											MyCommand1.Parameters.Add("@xRecpCompName",System.Data.SqlDbType.NVarChar,200).Value = drXsact["xAddrComp"];
											MyCommand1.Parameters.Add("@xRecpName",System.Data.SqlDbType.NVarChar,150).Value = drXsact["xAddrName"];
											MyCommand1.Parameters.Add("@xMsgDisplayAddr",System.Data.SqlDbType.NVarChar,255).Value = drXsact["xDispAddr"];
											MyCommand1.Parameters.Add("@xMsgCanonicalAddr",System.Data.SqlDbType.NVarChar,255).Value = drXsact["xDispAddr"];
											// The source address code goes through
											// NewAddressTypeIDGet, so codes outside "0", "1", "2"
											// and "12" arrive as 0.
											MyCommand1.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.Int).Value = NewAddressTypeIDGet(drXsact["xAddrID"].ToString());
											MyCommand1.Parameters.Add("@xCrDate",System.Data.SqlDbType.DateTime).Value = System.Convert.ToDateTime(drXsact["xCreDT"], System.Globalization.CultureInfo.InvariantCulture);
											// The file name is the old message ID plus .tif. The
											// same name is used below to find the source image, so
											// the exported images must follow that naming.
											MyCommand1.Parameters.Add("@xOpFileName",System.Data.SqlDbType.NVarChar,255).Value = System.Convert.ToString(drXsact["xMsgID"]) + ".tif";
											MyCommand1.Parameters.Add("@xOpSizeBytes",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXsact["xSizeByte"]);
											MyCommand1.Parameters.Add("@xPageCount",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXsact["xNumPages"]);
											// The procedure appends the creation date as yyyymmdd
											// and the file name to this prefix. Old ID 5123 gives
											// migrateFile\OB\<yyyymmdd>\5123.tif, and the
											// procedure returns the destination path that storage
											// 108 gives for it.
											MyCommand1.Parameters.Add("@xFullPath",System.Data.SqlDbType.NVarChar,1000).Value = "migrateFile\\OB\\";
											MyCommand1.Parameters.Add("@xLocalCSID",System.Data.SqlDbType.NVarChar,255).Value = drXsact["xLocalCSID"];
											MyCommand1.Parameters.Add("@xMsgTransactID",System.Data.SqlDbType.BigInt);
											MyCommand1.Parameters["@xMsgTransactID"].Direction = System.Data.ParameterDirection.Output;
											MyCommand1.Parameters.Add("@xDestFilePath",System.Data.SqlDbType.NVarChar,1000);
											MyCommand1.Parameters["@xDestFilePath"].Direction = System.Data.ParameterDirection.Output;
											MyCommand1.CommandTimeout = 300;
											MyCommand1.ExecuteNonQuery();
											// The procedure returns -1 and an empty path when this
											// old message already has a transaction, and the empty
											// path stops the file move below.
											long xMsgTransactID = (long)MyCommand1.Parameters["@xMsgTransactID"].Value;
											path = System.Convert.ToString(MyCommand1.Parameters["@xDestFilePath"].Value);												
											MyCommand1.Parameters.Clear();
											MyCommand1.Dispose();
										}
										else if (xMsgTypeID == 2) {
											sysStr = "Create ib transaction record";
											SqlCommand MyCommand3 = new SqlCommand(ImportWelsaRixSQL.tmpspMsgIBXsactCr(),myConnection);
											MyCommand3.CommandType = CommandType.StoredProcedure;
											MyCommand3.Parameters.Add("@xMessageID",System.Data.SqlDbType.BigInt).Value = xMessageID;
											MyCommand3.Parameters.Add("@xOldMsgID",System.Data.SqlDbType.BigInt).Value = System.Convert.ToInt64(drXsact["xMsgID"]);
											MyCommand3.Parameters.Add("@xMsgDisplayAddr",System.Data.SqlDbType.NVarChar,255).Value = drXsact["xDispAddr"];
											// Inbound transactions send address type 2, which the
											// inbound procedure also writes itself.
											MyCommand3.Parameters.Add("@xAddressTypeID",System.Data.SqlDbType.Int).Value = 2;
											MyCommand3.Parameters.Add("@xCrDate",System.Data.SqlDbType.DateTime).Value = System.Convert.ToDateTime(drXsact["xCreDT"], System.Globalization.CultureInfo.InvariantCulture);
											MyCommand3.Parameters.Add("@xTransactStatus",System.Data.SqlDbType.Int).Value = statusReplace(drXsact["xStatID"].ToString());
											MyCommand3.Parameters.Add("@xOpFileName",System.Data.SqlDbType.NVarChar,255).Value = System.Convert.ToString(drXsact["xMsgID"]) + ".tif";
											MyCommand3.Parameters.Add("@xOpSizeBytes",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXsact["xSizeByte"]);
											MyCommand3.Parameters.Add("@xPageCount",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXsact["xNumPages"]);
											MyCommand3.Parameters.Add("@xFullPath",System.Data.SqlDbType.NVarChar,1000).Value = "migrateFile\\IB\\";
											MyCommand3.Parameters.Add("@xMsgTransactID",System.Data.SqlDbType.BigInt);
											MyCommand3.Parameters["@xMsgTransactID"].Direction = System.Data.ParameterDirection.Output;
											MyCommand3.Parameters.Add("@xDestFilePath",System.Data.SqlDbType.NVarChar,1000);
											MyCommand3.Parameters["@xDestFilePath"].Direction = System.Data.ParameterDirection.Output;
											MyCommand3.CommandTimeout = 300;
											MyCommand3.ExecuteNonQuery();
											long xMsgTransactID = (long)MyCommand3.Parameters["@xMsgTransactID"].Value;
											path = System.Convert.ToString(MyCommand3.Parameters["@xDestFilePath"].Value);												
											MyCommand3.Parameters.Clear();
											MyCommand3.Dispose();
										}
										fileName = System.Convert.ToString(drXsact["xMsgID"]) + ".tif";
									
										//moving the image into its storage folder
										if (path != "") { 
											sysStr = "Check if source image file does exists";
											if (System.IO.File.Exists(imageSourcePath + @"\" + fileName)) {
												sysStr = "Check if destination folder does exists";
												if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path))) {
													System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
												}
												sysStr = "Check if destination image file does exists";
												if (!System.IO.File.Exists(path)) {
													sysStr = "Move the image file from source to destionation";
													System.IO.File.Move(imageSourcePath + @"\" + fileName,path);
												}
											}		
										}
									}
									catch (Exception te4) {
										ImportRF.logCreate("[ERROR] ##" + sysStr + "## "  + te4.Message,xsrcPath);
									}	
									myConnection.Close();
									myConnection.Dispose();
								}
								progressBar.Value += 1;
								System.Windows.Forms.Application.DoEvents();
							}
						}			
						msgXsactDs.Clear();
						msgXsactDs.Dispose();
						System.Windows.Forms.Application.DoEvents();
						logCreate("[IMPORT MESSAGE TRANSACTION." + xXsactFileNo + "] : Done\r\n",xsrcPath);
						xXsactFileNo  += 1;
					}
				}	
				sysStr = "Reading config component[12]";
				// Transmissions come from numbered RF_MSG_XMIT files starting at mtCfg[19], with
				// the same gap rule as messages. Each row is passed by old message ID to
				// tmpsp_Msg_Xmit_cr, which does nothing when no transaction link exists for that
				// message.
				if (System.Convert.ToBoolean(mtCfg[12])) {
					progressBar.Value = 1;
					progressLabel.Text = "Current importing : RightFax Messages Part 5 ...";
					System.Windows.Forms.Application.DoEvents();
					int xXmitFileNo = 1;	
					if (System.Convert.ToInt32(mtCfg[19]) > 1) {
						xXmitFileNo = System.Convert.ToInt32(mtCfg[19]);
					}						
					XmlTextReader TreadMsgXmit = new XmlTextReader(xsrcPath + "\\RF_MSG_XMIT.1.xml");
					while (System.IO.File.Exists(xsrcPath + "\\RF_MSG_XMIT." + (xXmitFileNo) + ".xml")) {
						progressBar.Value = 1;
						progressLabel.Text = "Current importing : RightFax Messages Part 5." + xXmitFileNo + " ...";
						TreadMsgXmit = new XmlTextReader(xsrcPath + "\\RF_MSG_XMIT." + (xXmitFileNo) + ".xml");
						progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_MSG_XMIT." + (xXmitFileNo) + ".xml","msgXmit");
						xRecordCount = progressBar.Maximum - 1;						
						logCreate("[IMPORT MESSAGE TRANSMISSION." + xXmitFileNo + "] : Starting... Record Count = " + xRecordCount,xsrcPath);
						TreadMsgXmit.Close();	
						System.Windows.Forms.Application.DoEvents();
						string msgXmitFileName = xsrcPath + "\\RF_MSG_XMIT." + (xXmitFileNo) + ".xml";            
						DataSet msgXmitDs =new DataSet();
						msgXmitDs.ReadXml(msgXmitFileName);      
						//Load the data and convert into DataTable
						if(msgXmitDs.Tables.Count > 0) {
							foreach(DataRow drXmit in msgXmitDs.Tables[0].Rows){
								System.Windows.Forms.Application.DoEvents();
								int xAddrTypeID = NewAddressTypeIDGet(drXmit["xAddrID"].ToString());
								sysStr = "Create Transmission record";
								using (SqlConnection myConnection = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
									myConnection.Open();
									sysStr = "Calling SP tmpspMsgXmitcr to create xmit record at msgID = " + System.Convert.ToString(drXmit["xMsgID"]);
									try {
										MyCommand = new SqlCommand(ImportWelsaRixSQL.tmpspMsgXmitcr(),myConnection);
										MyCommand.CommandType = CommandType.StoredProcedure;
										MyCommand.Parameters.Add("@xOldMsgID",System.Data.SqlDbType.BigInt).Value = Convert.ToInt64(drXmit["xMsgID"]);
										// Transmission rows name their creation date column xCrDT,
										// unlike xCreDT in the message and transaction files.
										MyCommand.Parameters.Add("@xCrDate",System.Data.SqlDbType.DateTime).Value = System.Convert.ToDateTime(drXmit["xCrDT"], System.Globalization.CultureInfo.InvariantCulture);
										MyCommand.Parameters.Add("@xInitPageCount",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXmit["xTotalPageCount"]);
										MyCommand.Parameters.Add("@xSentPageCount",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXmit["xPageSent"]);
										MyCommand.Parameters.Add("@xRemoteCSID",System.Data.SqlDbType.NVarChar,100).Value = drXmit["xRemoteCSID"];
										MyCommand.Parameters.Add("@xDialString",System.Data.SqlDbType.NVarChar,100).Value = drXmit["xDialString"];
										MyCommand.Parameters.Add("@xChannelID",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXmit["xChannelID"]);
										MyCommand.Parameters.Add("@xCallingNumber",System.Data.SqlDbType.NVarChar,50).Value = drXmit["xCallingNo"];
										MyCommand.Parameters.Add("@xStatusID",System.Data.SqlDbType.Int).Value = statusReplace(drXmit["xStatID"].ToString());
										// The address type is sent as text because the procedure
										// appends it to a table name. Type 7 becomes "7" and
										// selects dbo.fxtb_Messages_Transmits_7; an unknown code
										// maps to 0 and so selects the table ending in _0.
										MyCommand.Parameters.Add("@xAddrTypeID",System.Data.SqlDbType.NVarChar,2).Value = NewAddressTypeIDGet(drXmit["xAddrID"].ToString());
										MyCommand.Parameters.Add("@xXmitTime",System.Data.SqlDbType.Int).Value = Convert.ToInt32(drXmit["xXmitTime"]);
										MyCommand.CommandTimeout = 300;
										MyCommand.ExecuteNonQuery();
										MyCommand.Parameters.Clear();
										MyCommand.Dispose() ;	
									}
									catch (Exception te5) {
										ImportRF.logCreate("[ERROR] ##" + sysStr + "## "  + te5.Message,xsrcPath);
									}
									myConnection.Close();
									myConnection.Dispose();
								}
								progressBar.Value += 1;
								System.Windows.Forms.Application.DoEvents();												
							}
						}				
						msgXmitDs.Clear();
						msgXmitDs.Dispose();				
						System.Windows.Forms.Application.DoEvents();
						logCreate("[IMPORT MESSAGE TRANSMISSION." + xXmitFileNo + "] : Done\r\n",xsrcPath);
						xXmitFileNo  += 1;
					}	
				}
				// Network printers are created in domain 0 with fixed defaults: active, visibility
				// 3, Arial 10, weight 1, duplex 3, no banner page and empty network credentials.
				// Name, server, printer name, page size and description come from each row. One
				// connection serves the whole section, and a failing printer is logged and
				// skipped.
				if (System.Convert.ToBoolean(mtCfg[16])) {					
					XmlTextReader TreadNetPrinter = new XmlTextReader(xsrcPath + "\\RF_NETWORK_PRINTER.xml");
					progressBar.Value = 1;
					progressLabel.Text = "Current importing : RightFax Network Printer ...";
					System.Windows.Forms.Application.DoEvents();
					progressBar.Maximum  = elementCountGet(xsrcPath + "\\RF_NETWORK_PRINTER.xml","netPrinter");
					xRecordCount = progressBar.Maximum - 1;
					logCreate("[IMPORT NETWORK PRINTER] : Starting... Record Count = " + xRecordCount,xsrcPath);
					TreadNetPrinter.Close();	
					string netPrinterFileName = xsrcPath + "\\RF_NETWORK_PRINTER.xml";           
					DataSet netPrinterDs =new DataSet();
					netPrinterDs.ReadXml(netPrinterFileName);
					SqlConnection sqlConn = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName));
					sqlConn.Open();
					//Load the data and convert into DataTable
					if(netPrinterDs.Tables.Count > 0) {
						foreach(DataRow drPrinter in netPrinterDs.Tables[0].Rows){
							MyCommand2 = new SqlCommand(ImportWelsaRixSQL.fxsp_Printer_cr(),sqlConn);
							MyCommand2.CommandType = CommandType.StoredProcedure;
							try {
								MyCommand2.Parameters.Add("@xDomainID",System.Data.SqlDbType.BigInt).Value = 0 ;
								MyCommand2.Parameters.Add("@xPrinterLabel",System.Data.SqlDbType.NVarChar,256).Value = drPrinter["xName"] ;
								MyCommand2.Parameters.Add("@xIsActive",System.Data.SqlDbType.Bit).Value = true;
								MyCommand2.Parameters.Add("@xVisibilityID",System.Data.SqlDbType.Int).Value = 3;
								MyCommand2.Parameters.Add("@xServerName",System.Data.SqlDbType.NVarChar,256).Value = drPrinter["xServerName"] ;
								MyCommand2.Parameters.Add("@xPrinterName",System.Data.SqlDbType.NVarChar,256).Value = drPrinter["xPrinterName"];
								MyCommand2.Parameters.Add("@xPageSize",System.Data.SqlDbType.NVarChar,25).Value = drPrinter["xPageSize"];
								MyCommand2.Parameters.Add("@xFontName",System.Data.SqlDbType.NVarChar,50).Value = "Arial";
								MyCommand2.Parameters.Add("@xFontSize",System.Data.SqlDbType.Int).Value = 10;
								MyCommand2.Parameters.Add("@xFontWeight",System.Data.SqlDbType.Int).Value = 1;
								MyCommand2.Parameters.Add("@xHorizontalMargin",System.Data.SqlDbType.NVarChar,10).Value = "";
								MyCommand2.Parameters.Add("@xVerticalMargin",System.Data.SqlDbType.NVarChar,10).Value = "";
								MyCommand2.Parameters.Add("@xPrintDuplex",System.Data.SqlDbType.Int).Value = 3;
								MyCommand2.Parameters.Add("@xNetDomainName",System.Data.SqlDbType.NVarChar,256).Value = "";
								MyCommand2.Parameters.Add("@xNetUserName",System.Data.SqlDbType.NVarChar,100).Value = "";
								MyCommand2.Parameters.Add("@xNetUserPwd",System.Data.SqlDbType.NVarChar,50).Value = "";
								MyCommand2.Parameters.Add("@xAllowBannerPage",System.Data.SqlDbType.Bit).Value = false;
								MyCommand2.Parameters.Add("@xBannerPageValue",System.Data.SqlDbType.NVarChar,4000).Value = "";
								MyCommand2.Parameters.Add("@xDesc",System.Data.SqlDbType.NVarChar,100).Value = drPrinter["xDesc"];
								MyCommand2.Parameters.Add("@xResultID",System.Data.SqlDbType.Int);
								MyCommand2.Parameters["@xResultID"].Direction = System.Data.ParameterDirection.Output;
								MyCommand2.ExecuteNonQuery();
								MyCommand2.Parameters.Clear();
								MyCommand2.Dispose();
							}		
							catch (Exception te6) {
								ImportRF.logCreate("[ERROR] ##" + sysStr + "## "  + te6.Message,xsrcPath);
							}
							progressBar.Value += 1;
							System.Windows.Forms.Application.DoEvents();
						}
					}		
					sqlConn.Close();
					sqlConn.Dispose();		
					logCreate("[IMPORT NETWORK PRINTER] : Done\r\n",xsrcPath);
				}					
				// Dropping the helper tables and procedures at the end also removes the old-to-new
				// mappings built during this run.
				if (delTempResources) {
					this.dbSQLTableDrop(DataSource,dbName,xsrcPath);
				}
			}
			catch(Exception ex) {
				// The -1 is set before Environment.Exit ends the process, so a caller does not
				// receive it. The error is logged and shown first.
				iReturn = -1;
				ImportRF.logCreate("[ERROR] ##" + sysStr + "## "  + ex.Message,xsrcPath) ;
				System.Windows.Forms.MessageBox.Show("[ERROR] ## " + sysStr + " ## " + ex.Message);
				System.Environment.Exit(1);											
			}
			}
			return iReturn;
		}

		/// <summary>
		/// Loads the whole file into an XmlDocument and counts every element with the given name at
		/// any depth. It adds one so the result can serve directly as a progress bar Maximum whose
		/// Value starts at 1. A file with no such elements returns 1, and a missing or malformed
		/// file throws.
		/// </summary>
		public static int elementCountGet(string xFullPath,string xElementTagName) {
			XmlDocument doc = new XmlDocument();
			doc.Load(xFullPath);
			XmlNodeList elementList = doc.GetElementsByTagName(xElementTagName);
			return elementList.Count + 1;
		}

		/// <summary>
		/// Appends one timestamped line to ImportLog.txt in the given folder, opening and closing
		/// the file on each call so earlier lines are on disk even if the process then exits. ASCII
		/// encoding turns non-ASCII characters into '?'. The timestamp uses the current culture's
		/// default DateTime format. A missing folder throws to the caller.
		/// </summary>
		public static bool logCreate(string logStr,string xSourcePath) {
			DateTime dtNow = System.DateTime.Now;
			StreamWriter sw=new StreamWriter(xSourcePath + "\\ImportLog.txt",true,System.Text.Encoding.ASCII);
			sw.Write(dtNow + " >> " + logStr + "\r\n");
			sw.Close();
			return true;
		}

		/// <summary>
		/// Maps a source address code to a target address type ID. "0" and "2" give 2, "1" gives 7,
		/// "12" gives 1, and any other text, including an empty string, gives 0. These are the IDs
		/// the contact code uses for fax, mobile and email addresses.
		/// </summary>
		public static int NewAddressTypeIDGet(string inStr) {
			int i = 0;
			if (inStr == "0" || inStr == "2") {
				i = 2;				
			}
			else if (inStr == "1") {
				i = 7;				
			}
			else if (inStr ==  "12") {
				i = 1;				
			}
			return i;
		}			

		/// <summary>
		/// Reads the import switches from MT.exe.prog.config in the current working directory,
		/// which need not be the executable's folder. Every value starts at its default: "false",
		/// or "1" for the three file-number fields. Each xImport element found overwrites all of
		/// them, so the last one wins. A missing file or child element throws, and the catch shows
		/// the message and ends the process.
		/// </summary>
		public string[] mtConfigReader() {
			string configPath = System.IO.Directory.GetCurrentDirectory();
			string ImportGroup = "false";
			string ImportUser = "false";
			string ImportDomainAddrBook = "false";
			string ImportUserAddrBook = "false";
			string ImportContactGrp = "false";
			string ImportUserGrp = "false";
			string ImportUserGrpList = "false";
			string ImportMsgFolder = "false";
			string ImportMsg = "false";
			string ImportMsgDoc = "false";
			string ImportXsact = "false";
			string ImportReserved = "false";
			string ImportXmit = "false";
			string ImportXmitStartAt = "1";
			string ImportIBRoute = "false";
			string ImportDomainEmailMap = "false";
			string ImportNetworkPrinter = "false";
			string ImportMsgFileNo = "1";	
			string ImportXsactFileNo = "1";
			string ImportXmitFileNo = "1";
			try {
				XmlDocument RFConfig = new XmlDocument();
				RFConfig.Load(configPath + "\\MT.exe.prog.config");
				XmlElement root = RFConfig.DocumentElement;
				// The XPath starts with //, so xImport elements at any depth are read, not only
				// children of the root.
				XmlNodeList nl = root.SelectNodes("//xImport");
				foreach (XmlNode nd in nl) {
					ImportGroup=nd["xImportGroup"].InnerText;
					ImportUser=nd["xImportUser"].InnerText;
					ImportDomainAddrBook=nd["xImportDomainAddrBook"].InnerText;
					ImportUserAddrBook=nd["xImportUserAddrBook"].InnerText;
					ImportContactGrp=nd["xImportContactGrp"].InnerText;
					ImportUserGrp=nd["xImportUserGrp"].InnerText;
					ImportUserGrpList=nd["xImportUserGrpList"].InnerText;
					ImportMsgFolder=nd["xImportMsgFolder"].InnerText;
					ImportMsg=nd["xImportMsg"].InnerText;
					ImportMsgDoc=nd["xImportMsgDoc"].InnerText;
					ImportXsact=nd["xImportXsact"].InnerText;	
					ImportXmit=nd["xImportXmit"].InnerText;
					ImportXmitStartAt=nd["xImportXmitStartAt"].InnerText;
					ImportIBRoute=nd["xImportIBRoute"].InnerText;
					ImportDomainEmailMap=nd["xImportDomainEmailMap"].InnerText;
					ImportNetworkPrinter=nd["xImportNetworkPrinter"].InnerText;
					ImportMsgFileNo=nd["xImportMsgFileNo"].InnerText;
					ImportXsactFileNo=nd["xImportXsactFileNo"].InnerText;
					ImportXmitFileNo=nd["xImportXmitFileNo"].InnerText;
				}
			}
			catch (Exception te1) {
				System.Windows.Forms.MessageBox.Show(te1.Message);
				System.Environment.Exit(1);
			}
			// The order of this array defines the indexes ImportSourceRF uses. ImportReserved at
			// index 11 is not read from the file and stays "false". Inserting a field anywhere
			// shifts every later index and changes which section a switch controls.
			return new string[]{ImportGroup,ImportUser,ImportDomainAddrBook,ImportUserAddrBook,ImportContactGrp,ImportUserGrp,ImportUserGrpList,ImportMsgFolder,ImportMsg,ImportMsgDoc,ImportXsact,ImportReserved,ImportXmit,ImportXmitStartAt,ImportIBRoute,ImportDomainEmailMap,ImportNetworkPrinter,ImportMsgFileNo,ImportXsactFileNo,ImportXmitFileNo};
		} 

		/// <summary>
		/// Maps a source status to the target status. "6" gives 0, and every other value, including
		/// "9" and an empty string, gives 1.
		/// </summary>
		public static int statusReplace(string xStatusStr) {
			int xStatus = 1;
			if (xStatusStr == "6") {
				xStatus = 0;
			}
			else if (xStatusStr == "9") {
				xStatus = 1;
			}
			return xStatus;
		}

		/// <summary>
		/// Builds the SQL Server connection string from server and database names, with a
		/// 600-second connect timeout, 4096-byte packets and a fixed SQL login. Every connection in
		/// this class is created from it.
		/// </summary>
		public static String ImportConnString(string DataSource,string dbName) {
			return "Connect Timeout=600;Persist Security Info=False;Initial Catalog=" + dbName + ";Packet Size=4096;Data Source=" + DataSource + ";User=<db-user>;Password=<db-password>";
		} 

		/// <summary>
		/// Creates the eight helper tables: seven link tables from old IDs to new ones, plus the
		/// inactive-user list. It then deletes earlier migrated rows above fixed ID thresholds,
		/// recreates storage 108 from storage 101, and finally recreates the temporary procedures.
		/// CREATE TABLE fails when a table exists, so dbSQLTableDrop must run first. Any error is
		/// shown, logged and ends the process.
		/// </summary>
		public void dbSQLTableCreate(string DataSource,string dbName,ProgressBar progBar,string xLogPath) {
			string sysStr = "";
			using (SqlConnection sqlConn = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
				try {
					progBar.Maximum = 100;
					sqlConn.Open();	
					sysStr = "Create table tb_Imp_Domains_Links";
					// Keyed by the new domain ID; the group section looks rows up by the old ID.
					SqlCommand MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_Domains_Links " + 
					"(" + "\r\n" + 
					"    xNewDomainID bigint CONSTRAINT DomainID_PK PRIMARY KEY " + "\r\n" + 
					"    ,xOldDomainID bigint NOT NULL" + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// Holds one row per old user with the new default address book ID. The user
					// section writes it and the contact section reads it.
					sysStr = "Create table tb_Imp_Contacts_AddrBooks_Default";
					MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_Contacts_AddrBooks_Default " +
					"(" + "\r\n" + 
					"    xOldUserID bigint CONSTRAINT OldUserID_PK PRIMARY KEY " + "\r\n" + 
					"    ,xNewAddrBookID bigint NOT NULL" + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					sysStr = "Create table tb_Imp_Contacts_AddrBooks";
					// Maps old address book IDs to new ones.
					MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_Contacts_AddrBooks " +
					"(" + "\r\n" + 
					"    xOldAddrBookID bigint CONSTRAINT OldAddrBookID_PK PRIMARY KEY " + "\r\n" + 
					"    ,xNewAddrBookID bigint NOT NULL" + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					sysStr = "Create table tb_Imp_Contacts_Links";
					// Filled by the contact section and read by the group list section; the
					// primary key on the old ID rejects a second row for the same contact.
					MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_Contacts_Links" + "\r\n" + 
					"(" + "\r\n" + 
					"    xOldContactID bigint CONSTRAINT OldContactID_PK PRIMARY KEY " + "\r\n" + 
					"    ,xNewContactID bigint NOT NULL" + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					// Has no primary key. The folder section and the message procedures look it up
					// by old folder ID together with user ID.
					sysStr = "Create table tb_Imp_PFolder_Links";
					MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_PFolder_Links " +
					"(" + "\r\n" + 
					"    xOldPFolderID bigint /*CONSTRAINT OldPFolderID_PK PRIMARY KEY */" + "\r\n" + 
					"    ,xNewPFolderID bigint NULL " + "\r\n" + 
					"    ,xUserID bigint NULL" + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					// Message links also keep the message type, 1 for outbound and 2 for inbound
					// as the message procedures write them, plus the storage path. The transaction
					// section reads the type to choose its procedure.
					sysStr = "Create table tb_Imp_Msg_Links";
					MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_Msg_Links " + 
					"(" + "\r\n" + 
					"    xOldMsgID bigint CONSTRAINT OldMsgID_PK PRIMARY KEY " + "\r\n" + 
					"    ,xNewMsgID bigint NOT NULL " + "\r\n" + 
					"    ,xMsgTypeID int NULL " + "\r\n" + 
					"    ,xStoragePath nvarchar(1000) NULL " + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					// Maps an old message ID to its new message and transaction. The transmission
					// procedure reads xNewXsactID and xNewMsgID from here, and the transaction
					// procedures use it to skip messages already done.
					sysStr = "Create table tb_Imp_MsgXsact_Links";
					MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_MsgXsact_Links " + 
					"(" + "\r\n" + 
					"    xOldMsgID bigint CONSTRAINT OldMsgID2_PK PRIMARY KEY " + "\r\n" + 
					"    ,xNewMsgID bigint NULL " + "\r\n" + 
					"    ,xNewXsactID bigint NOT NULL " + "\r\n" + 
					"    ,xAddrID int NULL                 " + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					// Filled and used by the user section's sweep; its key keeps each user ID
					// once.
					sysStr = "Create table tb_Imp_InActive_Users";
					MyCommand2 = new SqlCommand("CREATE TABLE dbo.tb_Imp_InActive_Users " + 
					"(" + "\r\n" + 
					"    xUserID bigint CONSTRAINT tb_Imp_InActive_Users_PK PRIMARY KEY " + "\r\n" + 
					")",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					// The deletes that follow remove rows above fixed ID thresholds and leave the
					// lower IDs in each table in place.
					sysStr = "Deleting fxtb_Domains";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Domains where xDomainID > 1110",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					sysStr = "Deleting fxtb_Domains_Joints";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Domains_Joints where xJntChildDomainID > 1110" ,sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;	
					sysStr = "Deleting fxtb_Domains_Cfg";				
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Domains_Cfg where xDomainID > 1110" ,sqlConn);
					MyCommand2.CommandTimeout = 600;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					sysStr = "Deleting fxtb_Msg_Track_Cfg";				
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Msg_Track_Cfg where xdomainid > 1110" ,sqlConn);
					MyCommand2.CommandTimeout = 600;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Contacts";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Contacts WHERE xContactID > 2000000008",sqlConn);
					MyCommand2.CommandTimeout = 600;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Contact_AddrBooks";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Contact_AddrBooks WHERE xAddrBookID > 17",sqlConn);
					MyCommand2.CommandTimeout = 600;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Contact_Addresses";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Contact_Addresses WHERE xContactID > 2000000008",sqlConn);
					MyCommand2.CommandTimeout = 600;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Contact_Grouplist";
					// Contact group lists, user group entries, message template components,
					// printers and the error log are emptied completely rather than above a
					// threshold.
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Contact_Grouplist",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Users";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Users WHERE xUserID > 2114",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Users_Cfg";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Users_Cfg WHERE xUserID > 2114",sqlConn);
					MyCommand2.CommandTimeout = 600;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Users_Group_Entrys";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Users_Group_Entrys",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Messages_Template_Compts";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Template_Compts",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Route_IB_Rules";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Route_IB_Rules WHERE xIBRouteID > 1",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;					
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Printers";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Printers",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Errlog";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Errlog",sqlConn);
					MyCommand2.CommandTimeout = 600;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Route_IB_Rules";
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Route_IB_Rules WHERE xIBRouteID > 1",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;	
					progBar.Value = 1;
					System.Windows.Forms.Application.DoEvents();
					sysStr = "Deleting fxtb_Storage";
					// Storage 108 is deleted and recreated as a copy of storage 101's root path,
					// with mask path migrateFile. The transaction procedures register rendered
					// files and build destination paths through storage 108, so this row must
					// exist before transactions are imported. If storage 101 has no row, nothing
					// is inserted.
					MyCommand2 = new SqlCommand("DELETE FROM dbo.fxtb_Storage WHERE xStorageID = 108",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;	
					sysStr = "Insert into fxtb_Storage";
					MyCommand2 = new SqlCommand("INSERT INTO dbo.fxtb_Storage (xStorageID,xCrDate,xName,xLabel,xAddrRootPath,xAddrMaskPath,xDesc,xIsEditable,xIsSystem) SELECT 108,GETDATE(),N'RF MIGRATION',N'RF migration : files',xAddrRootPath,N'migrateFile',N'Migrated files',1,1 FROM dbo.fxtb_Storage WHERE xStorageID = 101",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();					
					MyCommand2.Parameters.Clear() ;	
					// Recreates the temporary procedures last, once the tables they read exist.
					this.dbSQLSPUpdate(DataSource,dbName,xLogPath);	
					MyCommand2.Dispose() ;	
				}
				catch (Exception te3) {
					// The error is shown with its stack trace, logged with the step name, shown
					// again, and the process ends.
					System.Windows.Forms.MessageBox.Show(te3.Message + " - " + te3.StackTrace);
					ImportRF.logCreate("[ERROR] ##" + sysStr + "## "  + te3.Message,xLogPath);
					System.Windows.Forms.MessageBox.Show("[ERROR] ## " + sysStr + " ## " + te3.Message);
					System.Environment.Exit(1);	
				}				
				finally {
					sqlConn.Close();
					sqlConn.Dispose();
				}
			}
		}

		/// <summary>
		/// Drops the eight helper tables and the six temporary procedures where present. Each drop
		/// is guarded by an existence check on sys.objects, so it works on a database where some
		/// are missing. Any exception is swallowed, so drops after a failing one are skipped
		/// without a message.
		/// </summary>
		public void dbSQLTableDrop(string DataSource,string dbName,string xLogPath) {
			using (SqlConnection sqlConn = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
				SqlCommand MyCommand2;
				try {
					sqlConn.Open();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_Domains_Links]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_Domains_Links",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_Contacts_AddrBooks]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_Contacts_AddrBooks",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_Contacts_Links]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_Contacts_Links",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_Contacts_AddrBooks_Default]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_Contacts_AddrBooks_Default",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_Msg_Links]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_Msg_Links",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_MsgXsact_Links]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_MsgXsact_Links",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_PFolder_Links]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_PFolder_Links",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tb_Imp_InActive_Users]') AND type in (N'U')) DROP TABLE dbo.tb_Imp_InActive_Users",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// Procedures are matched by type P or PC so both T-SQL and CLR procedures of
					// that name are dropped.
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_OB_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_OB_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_IB_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_IB_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_IB_Transact_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_IB_Transact_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_OB_Transact_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_OB_Transact_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_Xmit_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_Xmit_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_User_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_User_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2.Dispose() ;	
				}
				catch (Exception) {
				}				
				finally {
					sqlConn.Close();
					sqlConn.Dispose();
				}
			}
		}

		/// <summary>
		/// Drops and recreates the six temporary procedures. Each CREATE PROCEDURE goes in its own
		/// command, because it must be the only statement in its batch. The drops come first so the
		/// creates do not collide with existing versions. WITH ENCRYPTION hides each procedure's
		/// text in the database. Errors are logged, shown and end the process.
		/// </summary>
		public void dbSQLSPUpdate(string DataSource,string dbName,string xLogPath) {
			using (SqlConnection sqlConn = new SqlConnection(ImportRF.ImportConnString(DataSource,dbName))) {
				SqlCommand MyCommand2;
				try {
					sqlConn.Open();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_OB_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_OB_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_IB_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_IB_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_IB_Transact_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_IB_Transact_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_OB_Transact_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_OB_Transact_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_Msg_Xmit_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_Msg_Xmit_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2 = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tmpsp_User_cr]') AND type in (N'P', N'PC'))" + "\r\n" + 
					"                    DROP PROCEDURE dbo.tmpsp_User_cr",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// tmpsp_Msg_IB_cr creates a new inbound message when the old ID is not linked
					// and @xIsInRange is 1. It takes numbers from sequences 1 and 4, uses 'via
					// fax' for an empty sender, inserts a type 2 message, links it with its
					// storage path, and adds an owner row. Grant type is 3 when forwarded, else 1;
					// process sign is 2 when new, else 1. The owner folder is 1001 for old folder
					// 0, else the mapped personal folder. Any other case updates a linked
					// message's owner flags and returns -1 or empty outputs.
					MyCommand2 = new SqlCommand("CREATE PROCEDURE [dbo].[tmpsp_Msg_IB_cr] " + "\r\n" + 
					"                (" + "\r\n" + 
					"	                @xRemoteCSID nvarchar(100) -- Incoming fax number as Sender Name " + "\r\n" + 
					"	                ,@xCallingNumber nvarchar(100) " + "\r\n" + 
					"	                ,@xCrDate datetime " + "\r\n" + 
					"	                ,@xTrackValue nvarchar(255) " + "\r\n" + 
					"	                ,@xOldMessageID bigint " + "\r\n" + 
					"                    ,@xCurrOwnUserID bigint " + "\r\n" + 
					"                    ,@xOldFolderID bigint " + "\r\n" + 
					"                    ,@xIsForward bit " + "\r\n" + 
					"                    ,@xIsNew bit " + "\r\n" + 
					"                    ,@xIsDel bit " + "\r\n" + 
					"                    ,@xIsInRange bit " + "\r\n" + 
					"	                ,@xIBStoragePath nvarchar(500) OUTPUT " + "\r\n" + 
					"	                ,@xStorageID int OUTPUT " + "\r\n" + 
					"	                ,@xMaskPath nvarchar(500) OUTPUT" + "\r\n" + 
					"	                ,@xNewMessageID bigint OUTPUT " + "\r\n" + 
					"	                ,@xResultID int OUTPUT" + "\r\n" + 
					"                )" + "\r\n" + 
					"                WITH ENCRYPTION AS " + "\r\n" + 
					"                BEGIN" + "\r\n" + 
					"	                SET NOCOUNT ON; " + "\r\n" + 
					"" + "\r\n" + 
					"	                DECLARE @xMsgNo int; " + "\r\n" + 
					"	                DECLARE @xRefNo int; " + "\r\n" + 
					"	                --DECLARE @xCrDate datetime; " + "\r\n" + 
					"	                DECLARE @xUserID bigint;" + "\r\n" + 
					"	                DECLARE @xSenderName nvarchar(255);" + "\r\n" + 
					"	                DECLARE @xTrackCfgID bigint;" + "\r\n" + 
					"	                DECLARE @xTrackDisplayLabel nvarchar(255); " + "\r\n" + 
					"                    DECLARE @xIsCont bit;" + "\r\n" + 
					"                    DECLARE @xGrantOwnerType int;" + "\r\n" + 
					"                    DECLARE @xProcessSignID int;" + "\r\n" + 
					"                    DECLARE @xNewFolderID bigint;" + "\r\n" + 
					"    " + "\r\n" + 
					"                    SET @xProcessSignID = 1;" + "\r\n" + 
					"                    SET @xGrantOwnerType = 1;" + "\r\n" + 
					"                    SET @xIsCont = 1;" + "\r\n" + 
					"	                --SET @xCrDate = GETDATE();" + "\r\n" + 
					"	                SET @xResultID = 80;" + "\r\n" + 
					"	                SET @xSenderName = @xRemoteCSID;" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF (@xIsForward = 1)" + "\r\n" + 
					"                        SET @xGrantOwnerType = 3;" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF (@xIsNew = 1) " + "\r\n" + 
					"                        SET @xProcessSignID = 2;" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF EXISTS (SELECT * FROM dbo.tb_Imp_Msg_Links WITH (NOLOCK) WHERE xOldMsgID = @xOldMessageID)" + "\r\n" + 
					"                        SET @xIsCont = 0;                    " + "\r\n" + 
					"" + "\r\n" + 
					"                    IF (@xIsCont = 1 AND @xIsInRange = 1) begin " + "\r\n" + 
					"	                    EXEC dbo.fxsp_Sys_Seq_get 1,1,@xMsgNo OUTPUT;" + "\r\n" + 
					"	                    EXEC dbo.fxsp_Sys_Seq_get 4,1,@xRefNo OUTPUT;                        " + "\r\n" + 
					"                        " + "\r\n" + 
					"	                    IF (@xSenderName = '' OR @xSenderName IS NULL) " + "\r\n" + 
					"		                    SET @xSenderName = N'via fax';	                   " + "\r\n" + 
					"                       " + "\r\n" + 
					"                        IF (@xOldFolderID = 0) begin " + "\r\n" + 
					"                            SET @xNewFolderID = 1001;" + "\r\n" + 
					"                        end" + "\r\n" + 
					"                        Else begin " + "\r\n" + 
					"                            SELECT @xNewFolderID = xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WITH (NOLOCK) WHERE xOldPFolderID = @xOldFolderID AND xUserID = @xCurrOwnUserID;" + "\r\n" + 
					"                        end" + "\r\n" + 
					"" + "\r\n" + 
					"	                    INSERT INTO dbo.fxtb_Messages " + "\r\n" + 
					"	                    (" + "\r\n" + 
					"		                    xMsgNo " + "\r\n" + 
					"		                    ,xMsgRefNo" + "\r\n" + 
					"		                    ,xCrDate " + "\r\n" + 
					"		                    ,xScheduleDate" + "\r\n" + 
					"		                    ,xMsgTypeID " + "\t" + "\r\n" + 
					"		                    ,xDomainID" + "\r\n" + 
					"		                    ,xUserID " + "\r\n" + 
					" 	                    ,xFolderID " + "\r\n" + 
					"		                    ,xIsViewable " + "\r\n" + 
					"		                    ,xSenderCompName " + "\r\n" + 
					"		                    ,xSenderName " + "\r\n" + 
					"		                    ,xSubject " + "\r\n" + 
					"		                    ,xNote " + "\r\n" + 
					"		                    ,xOverflowNote" + "\r\n" + 
					"		                    ,xBillingCode " + "\r\n" + 
					"		                    ,xWithMergeDoc " + "\r\n" + 
					"		                    ,xPriority" + "\r\n" + 
					"		                    ,xAttachStoragePath" + "\r\n" + 
					"		                    ,xCompleteDate" + "\r\n" + 
					"	                    ) " + "\r\n" + 
					"	                    VALUES " + "\r\n" + 
					"	                    ( " + "\r\n" + 
					"		                    @xMsgNo " + "\r\n" + 
					"		                    ,@xRefNo" + "\r\n" + 
					"		                    ,@xCrDate" + "\r\n" + 
					"		                    ,@xCrDate" + "\r\n" + 
					"		                    ,2 " + "\r\n" + 
					"		                    ,dbo.fxfn_DomainID_get(2003) " + "\r\n" + 
					"		                    ,2003" + "\r\n" + 
					"		                    ,1001" + "\r\n" + 
					"		                    ,1 " + "\r\n" + 
					"		                    ,N'' " + "\r\n" + 
					"		                    ,@xSenderName  " + "\r\n" + 
					"		                    ,N'Inbound Message' " + "\r\n" + 
					"		                    ,N'' " + "\r\n" + 
					"		                    ,N''" + "\r\n" + 
					"		                    ,N'' " + "\r\n" + 
					"		                    ,0" + "\r\n" + 
					"		                    ,60" + "\r\n" + 
					"		                    ,N''" + "\r\n" + 
					"		                    ,@xCrDate " + "\r\n" + 
					"	                    ); " + "\r\n" + 
					"	                    IF (@@ERROR <> 0) " + "\r\n" + 
					"		                    SET @xResultID = 81;" + "\r\n" + 
					"                    	" + "\r\n" + 
					"	                    SET @xNewMessageID = @@IDENTITY;" + "\r\n" + 
					"" + "\r\n" + 
					"	                    SELECT @xStorageID = xStorageID" + "\r\n" + 
					"		                    ,@xIBStoragePath = xFullPath " + "\r\n" + 
					"		                    ,@xMaskPath = xMaskPath " + "\r\n" + 
					"	                    FROM dbo.fxfn_Storage_get(2003,N'103.MESSAGE.INBOUND',-1);" + "\r\n" + 
					"                    	" + "\r\n" + 
					"	                    INSERT INTO dbo.tb_Imp_Msg_Links (xOldMsgID,xNewMsgID,xMsgTypeID,xStoragePath) VALUES (@xOldMessageID,@xNewMessageID,2,@xIBStoragePath); " + "\r\n" + 
					"                        " + "\r\n" + 
					"                        INSERT INTO dbo.fxtb_Messages_Owners (xUserID,xDomainID,xMessageID,xGrantOwnerType,xProcessSignID,xFolderID,xIsDeleted,xGrantByUserID,xCrDate) " + "\r\n" + 
					"                            SELECT @xCurrOwnUserID,CASE WHEN ISNULL(dbo.fxfn_DomainID_get(@xCurrOwnUserID),'') = '' THEN 0 ELSE dbo.fxfn_DomainID_get(@xCurrOwnUserID) END,@xNewMessageID,@xGrantOwnerType,@xProcessSignID,@xNewFolderID,@xIsDel,NULL,@xCrDate;" + "\r\n" + 
					"                    end " + "\r\n" + 
					"                    " + "\r\n" + 
					"                    ELSE begin " + "\r\n" + 
					"                        SELECT @xNewMessageID = xNewMsgID FROM dbo.tb_Imp_Msg_Links WHERE xOldMsgID = @xOldMessageID; " + "\r\n" + 
					"                        UPDATE dbo.fxtb_Messages_Owners SET xIsDeleted = @xIsDel " + "\r\n" + 
					"                            ,xGrantOwnerType = @xGrantOwnerType " + "\r\n" + 
					"                            ,xProcessSignID = @xProcessSignID " + "\r\n" + 
					"                        WHERE xMessageID = @xNewMessageID;" + "\r\n" + 
					"" + "\r\n" + 
					"                        SET @xIBStoragePath = N'';" + "\r\n" + 
					"	                    SET @xStorageID = -1; " + "\r\n" + 
					"	                    SET @xMaskPath = N'';" + "\r\n" + 
					"	                    SET @xNewMessageID = -1;" + "\r\n" + 
					"	                    SET @xResultID = -1;" + "\r\n" + 
					"                    end" + "\r\n" + 
					"" + "\r\n" + 
					"	                RETURN;" + "\r\n" + 
					"                END ",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// tmpsp_Msg_OB_cr mirrors the inbound procedure for outbound messages. It uses
					// sequences 2 and 5, message type 1 and storage 105, and the owner folder is
					// 1003 for old folder 0, else the mapped personal folder. It also stores the
					// attachment mask path and writes a tracking record from the domain's tracking
					// config and @xTrackValue. It links the message with type 1. A linked or
					// out-of-range message only has its owner flags updated. Result 70 is normal,
					// and 72 follows an insert error.
					MyCommand2 = new SqlCommand("CREATE PROCEDURE [dbo].[tmpsp_Msg_OB_cr]" + "\r\n" + 
					"                (" + "\r\n" + 
					"	                @xUserID bigint " + "\r\n" + 
					"	                ,@xScheduleDate datetime " + "\r\n" + 
					"	                ,@xSenderName nvarchar(100) " + "\r\n" + 
					"	                ,@xSubject nvarchar(1500) " + "\r\n" + 
					"	                ,@xBillingCode nvarchar(256)  " + "\r\n" + 
					"	                ,@xPriority int " + "\r\n" + 
					"                    ,@xOldFolderID bigint " + "\r\n" + 
					"                    ,@xIsForward bit " + "\r\n" + 
					"                    ,@xIsNew bit " + "\r\n" + 
					"                    ,@xIsDel bit " + "\r\n" + 
					"	                ,@xTrackValue varchar(255) " + "\r\n" + 
					"	                ,@xCrDate datetime " + "\r\n" + 
					"	                ,@xOldMessageID bigint " + "\r\n" + 
					"                    ,@xIsInRange bit " + "\r\n" + 
					"	                ,@xMessageID bigint OUTPUT " + "\r\n" + 
					"	                ,@xAttachStoragePath nvarchar(1000) OUTPUT " + "\r\n" + 
					"	                ,@xStorageID int OUTPUT " + "\r\n" + 
					"	                ,@xMaskPath nvarchar(500) OUTPUT " + "\r\n" + 
					"	                ,@xResultID int OUTPUT " + "\r\n" + 
					"                )" + "\r\n" + 
					"                WITH ENCRYPTION AS " + "\r\n" + 
					"                BEGIN" + "\r\n" + 
					"	                SET NOCOUNT ON; " + "\r\n" + 
					"	                DECLARE @xRefNo bigint; " + "\r\n" + 
					"	                --DECLARE @xCrDate datetime; " + "\r\n" + 
					"	                DECLARE @xFolderID int;" + "\r\n" + 
					"	                DECLARE @xTrackCfgID bigint;" + "\r\n" + 
					"	                DECLARE @xTrackDisplayLabel nvarchar(255); " + "\r\n" + 
					"                    DECLARE @xYear varchar(4); " + "\r\n" + 
					"                    DECLARE @xIsCont bit; " + "\r\n" + 
					"                    DECLARE @xNewFolderID bigint;" + "\r\n" + 
					"                    DECLARE @xProcessSignID int;" + "\r\n" + 
					"                    DECLARE @xGrantOwnerType int;" + "\r\n" + 
					"                    DECLARE @xMsgNo bigint;" + "\r\n" + 
					"" + "\r\n" + 
					"                    SET @xGrantOwnerType = 1;" + "\r\n" + 
					"                    SET @xProcessSignID = 1;" + "\r\n" + 
					"                    SET @xIsCont = 1;" + "\r\n" + 
					"	                SET @xFolderID = 1002;" + "\r\n" + 
					"	                SET @xResultID = 70;" + "\r\n" + 
					"	                --SET @xCrDate = GETDATE();" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF (@xIsForward = 1)" + "\r\n" + 
					"                        SET @xGrantOwnerType = 3;" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF (@xIsNew = 1) " + "\r\n" + 
					"                        SET @xProcessSignID = 2;" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF EXISTS (SELECT * FROM dbo.tb_Imp_Msg_Links WITH (NOLOCK) WHERE xOldMsgID = @xOldMessageID) " + "\r\n" + 
					"                        SET @xIsCont = 0;" + "\r\n" + 
					"                    " + "\r\n" + 
					"                    IF (@xIsCont = 1 AND @xIsInRange = 1) begin " + "\r\n" + 
					"	                    EXEC dbo.fxsp_Sys_Seq_get 2,1,@xMsgNo OUTPUT;" + "\r\n" + 
					"	                    EXEC dbo.fxsp_Sys_Seq_get 5,1,@xRefNo OUTPUT;                        " + "\r\n" + 
					"" + "\r\n" + 
					"                        IF (@xOldFolderID = 0) begin " + "\r\n" + 
					"                            SET @xNewFolderID = 1003;" + "\r\n" + 
					"                        end" + "\r\n" + 
					"                        Else begin " + "\r\n" + 
					"                            SELECT @xNewFolderID = xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WITH (NOLOCK) WHERE xOldPFolderID = @xOldFolderID AND xUserID = @xUserID;" + "\r\n" + 
					"                        end" + "\r\n" + 
					"                        " + "\r\n" + 
					"	                    INSERT INTO dbo.fxtb_Messages " + "\r\n" + 
					"	                    (" + "\r\n" + 
					"		                    xMsgNo " + "\r\n" + 
					"		                    ,xMsgRefNo" + "\r\n" + 
					"		                    ,xCrDate " + "\r\n" + 
					"		                    ,xScheduleDate" + "\r\n" + 
					"		                    ,xMsgTypeID" + "\r\n" + 
					"		                    ,xDomainID" + "\r\n" + 
					"		                    ,xUserID " + "\r\n" + 
					"		                    ,xFolderID " + "\r\n" + 
					"		                    ,xIsViewable" + "\r\n" + 
					"		                    ,xSenderCompName " + "\r\n" + 
					"		                    ,xSenderName " + "\r\n" + 
					"		                    ,xSubject " + "\r\n" + 
					"		                    ,xNote " + "\r\n" + 
					"		                    ,xOverflowNote " + "\r\n" + 
					"		                    ,xBillingCode " + "\r\n" + 
					"		                    ,xWithMergeDoc " + "\r\n" + 
					"		                    ,xAttachStoragePath " + "\r\n" + 
					"		                    ,xPriority " + "\r\n" + 
					"		                    ,xStorageID " + "\r\n" + 
					"		                    ,xCompleteDate " + "\r\n" + 
					"	                    ) " + "\r\n" + 
					"	                    VALUES " + "\r\n" + 
					"	                    (\t" + "\r\n" + 
					"		                    @xMsgNo " + "\r\n" + 
					"		                    ,@xRefNo" + "\r\n" + 
					"		                    ,@xCrDate " + "\r\n" + 
					"		                    ,@xScheduleDate " + "\r\n" + 
					"		                    ,1" + "\r\n" + 
					"		                    ,CASE WHEN ISNULL(dbo.fxfn_DomainID_get(@xUserID),'') = '' THEN 0 ELSE dbo.fxfn_DomainID_get(@xUserID) END  " + "\r\n" + 
					"		                    ,@xUserID" + "\r\n" + 
					"		                    ,1003" + "\r\n" + 
					"		                    ,1 " + "\r\n" + 
					"                            ,''" + "\r\n" + 
					"		                    ,ISNULL(@xSenderName,N'') " + "\r\n" + 
					"                            ,ISNULL(@xSubject,N'') " + "\r\n" + 
					"		                    ,''" + "\r\n" + 
					"                            ,''" + "\r\n" + 
					"		                    ,ISNULL(@xBillingCode,N'') " + "\r\n" + 
					"		                    ,1 " + "\r\n" + 
					"		                    ,N''" + "\r\n" + 
					"		                    ,@xPriority" + "\r\n" + 
					"		                    ,105" + "\r\n" + 
					"		                    ,NULL   " + "\r\n" + 
					"	                    );" + "\r\n" + 
					"                    \t" + "\r\n" + 
					"	                    IF (@@ERROR <> 0) " + "\r\n" + 
					"		                    SET @xResultID = 72;" + "\r\n" + 
					"" + "\r\n" + 
					"	                    SET @xMessageID = @@IDENTITY;" + "\r\n" + 
					"                    \t" + "\r\n" + 
					"	                    SELECT @xStorageID = ISNULL(xStorageID,''),@xAttachStoragePath = ISNULL(xFullPath,''),@xMaskPath = ISNULL(xMaskPath,'') " + "\r\n" + 
					"	                    FROM dbo.fxfn_Storage_Get(@xUserID,N'105.MESSAGE.ATTACHMENT',@xMessageID)" + "\r\n" + 
					"" + "\r\n" + 
					"	                    UPDATE dbo.fxtb_Messages " + "\r\n" + 
					"	                    SET xAttachStoragePath = @xMaskPath " + "\r\n" + 
					"	                    WHERE xMessageID = @xMessageID;" + "\r\n" + 
					"" + "\r\n" + 
					"	                    SELECT @xTrackCfgID = xTrackCfgID, @xTrackDisplayLabel = xDisplayLabel FROM dbo.fxtb_Msg_Track_Cfg WITH (NOLOCK) WHERE xDomainID = ISNULL(dbo.fxfn_DomainID_get(@xUserID),0);" + "\r\n" + 
					"" + "\r\n" + 
					"										DECLARE @xTrackResultID INT;" + "\r\n" + 
					"	                    EXECUTE dbo.fxsp_Msg_Track_Rec_cr @xMessageID,@xUserID,@xTrackCfgID,@xTrackDisplayLabel,@xTrackValue, @xTrackResultID OUTPUT;" + "\r\n" + 
					"" + "\r\n" + 
					"	                    INSERT INTO dbo.tb_Imp_Msg_Links (xOldMsgID,xNewMsgID,xMsgTypeID,xStoragePath) VALUES (@xOldMessageID,@xMessageID,1,@xAttachStoragePath); " + "\r\n" + 
					"                        " + "\r\n" + 
					"                        INSERT INTO dbo.fxtb_Messages_Owners (xUserID,xDomainID,xMessageID,xGrantOwnerType,xProcessSignID,xFolderID,xIsDeleted,xGrantByUserID,xCrDate) " + "\r\n" + 
					"                            SELECT @xUserID,CASE WHEN ISNULL(dbo.fxfn_DomainID_get(@xUserID),'') = '' THEN 0 ELSE dbo.fxfn_DomainID_get(@xUserID) END ,@xMessageID,@xGrantOwnerType,@xProcessSignID,@xNewFolderID,@xIsDel,NULL,@xCrDate;                    " + "\r\n" + 
					"                    end " + "\r\n" + 
					"                    ELSE begin " + "\r\n" + 
					"                        SELECT @xMessageID = xNewMsgID FROM dbo.tb_Imp_Msg_Links WHERE xOldMsgID = @xOldMessageID; " + "\r\n" + 
					"                        UPDATE dbo.fxtb_Messages_Owners SET xIsDeleted = @xIsDel " + "\r\n" + 
					"                            ,xGrantOwnerType = @xGrantOwnerType " + "\r\n" + 
					"                            ,xProcessSignID = @xProcessSignID " + "\r\n" + 
					"                        WHERE xMessageID = @xMessageID;" + "\r\n" + 
					"" + "\r\n" + 
					"                        SET @xMessageID = -1; " + "\r\n" + 
					"	                    SET @xAttachStoragePath = ''; " + "\r\n" + 
					"	                    SET @xStorageID = -1;" + "\r\n" + 
					"	                    SET @xMaskPath = ''; " + "\r\n" + 
					"	                    SET @xResultID = -1;" + "\r\n" + 
					"                    end" + "\r\n" + 
					"" + "\r\n" + 
					"	                RETURN;" + "\r\n" + 
					"                END",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// tmpsp_Msg_OB_Transact_cr returns -1 and an empty path when the old message
					// already has a transaction link. Otherwise it takes a document ID from
					// sequence 8 and extends @xFullPath with the date in style 112 (yyyymmdd) and
					// the file name. It inserts transaction sequence 1 with the canonical address
					// set to the display address, then links it. Finally it queues a render row on
					// storage 108 and returns the destination path that storage 108 gives for the
					// full path.
					MyCommand2 = new SqlCommand("CREATE PROCEDURE [dbo].[tmpsp_Msg_OB_Transact_cr] " + "\r\n" + 
					"                (" + "\r\n" + 
					"                    @xMessageID bigint " + "\r\n" + 
					"	                ,@xOldMsgID bigint " + "\r\n" + 
					"	                ,@xTransactStatus int " + "\r\n" + 
					"	                ,@xTransactAsTypeID int   " + "\r\n" + 
					"	                ,@xRecpCompName nvarchar(200) " + "\r\n" + 
					"	                ,@xRecpName nvarchar(100) " + "\r\n" + 
					"	                ,@xMsgDisplayAddr nvarchar(255) " + "\r\n" + 
					"	                ,@xMsgCanonicalAddr nvarchar(255) " + "\r\n" + 
					"	                ,@xAddressTypeID int " + "\r\n" + 
					"	                ,@xCrDate datetime " + "\r\n" + 
					"	                ,@xOpFileName nvarchar(255) " + "\r\n" + 
					"	                ,@xOpSizeBytes int " + "\r\n" + 
					"	                ,@xPageCount int " + "\r\n" + 
					"	                ,@xFullPath nvarchar(1000) " + "\r\n" + 
					"                    ,@xLocalCSID nvarchar(255) " + "\r\n" + 
					"	                ,@xMsgTransactID bigint OUTPUT " + "\r\n" + 
					"                    ,@xDestFilePath nvarchar(1000) OUTPUT " + "\r\n" + 
					"                )" + "\r\n" + 
					"                WITH ENCRYPTION AS " + "\r\n" + 
					"                BEGIN" + "\r\n" + 
					"	                SET NOCOUNT ON;" + "\r\n" + 
					"	                DECLARE @xDocumentID bigint; " + "\r\n" + 
					"                    DECLARE @xIsCont bit;" + "\r\n" + 
					"                    DECLARE @xCustomPath nvarchar(255);" + "\r\n" + 
					"                " + "\r\n" + 
					"                    SET @xIsCont = 1;" + "\r\n" + 
					"                    SET @xDestFilePath = '';" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF EXISTS (SELECT * FROM dbo.tb_Imp_MsgXsact_Links WITH (NOLOCK) WHERE xOldMsgID = @xOldMsgID) " + "\r\n" + 
					"                        SET @xIsCont = 0;" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF (@xIsCont = 1) begin                     " + "\r\n" + 
					"" + "\r\n" + 
					"	                    EXECUTE dbo.fxsp_Sys_Seq_get 8,1,@xDocumentID OUTPUT;" + "\r\n" + 
					"                        " + "\r\n" + 
					"                        SET @xFullPath = @xFullPath + CONVERT(varchar,@xCrDate,112) + '\\' + @xOpFileName;" + "\r\n" + 
					"	                    INSERT INTO dbo.fxtb_Messages_Transacts " + "\r\n" + 
					"	                    ( " + "\r\n" + 
					"		                    xMessageID " + "\r\n" + 
					"		                    ,xMsgTransactSeq" + "\r\n" + 
					"		                    ,xCrDate " + "\r\n" + 
					"		                    ,xTemplateID" + "\r\n" + 
					"		                    ,xTransactStatus " + "\r\n" + 
					"		                    ,xTransactAsTypeID" + "\r\n" + 
					"		                    ,xRecpCompName " + "\r\n" + 
					"		                    ,xRecpName " + "\r\n" + 
					"		                    ,xMsgDisplayAddr " + "\r\n" + 
					"		                    ,xMsgCanonicalAddr\t" + "\r\n" + 
					"		                    ,xAddrFormatType" + "\r\n" + 
					"		                    ,xAddressTypeID " + "\r\n" + 
					"		                    ,xBaseAddrTypeID" + "\r\n" + 
					"		                    ,xIncludeRawDoc " + "\r\n" + 
					"		                    ,xIsNotifyTransaction" + "\r\n" + 
					"		                    ,xLocalCSID " + "\r\n" + 
					"		                    ,xFaxCleansedAddr" + "\r\n" + 
					"		                    ,xFaxDialString " + "\r\n" + 
					"		                    ,xDocumentID " + "\r\n" + 
					"		                    ,xProcessSignID " + "\r\n" + 
					"		                    ,xMsgCompleteDate " + "\r\n" + 
					"	                    ) " + "\r\n" + 
					"	                    VALUES " + "\r\n" + 
					"	                    (" + "\r\n" + 
					"		                    @xMessageID" + "\r\n" + 
					"		                    ,1 " + "\r\n" + 
					"		                    ,@xCrDate   " + "\r\n" + 
					"		                    ,1001 " + "\r\n" + 
					"		                    ,@xTransactStatus  " + "\r\n" + 
					"		                    ,@xTransactAsTypeID" + "\r\n" + 
					"		                    ,@xRecpCompName " + "\r\n" + 
					"		                    ,@xRecpName " + "\r\n" + 
					"		                    ,@xMsgDisplayAddr " + "\r\n" + 
					"		                    ,@xMsgDisplayAddr " + "\r\n" + 
					"		                    ,'TIF'" + "\r\n" + 
					"		                    ,@xAddressTypeID " + "\r\n" + 
					"		                    ,@xAddressTypeID" + "\r\n" + 
					"		                    ,1 " + "\r\n" + 
					"		                    ,0" + "\r\n" + 
					"		                    ,@xLocalCSID  " + "\r\n" + 
					"		                    ,dbo.fxfn_Cleaner_Str(@xMsgDisplayAddr) " + "\r\n" + 
					"		                    ,''" + "\r\n" + 
					"		                    ,@xDocumentID " + "\r\n" + 
					"		                    ,1" + "\r\n" + 
					"		                    ,NULL " + "\r\n" + 
					"	                    );" + "\r\n" + 
					"" + "\r\n" + 
					"	                    SET @xMsgTransactID = @@IDENTITY; " + "\r\n" + 
					"" + "\r\n" + 
					"	                    INSERT INTO dbo.tb_Imp_MsgXsact_Links (xOldMsgID,xNewMsgID,xNewXsactID,xAddrID) VALUES (@xOldMsgID,@xMessageID,@xMsgTransactID,@xAddressTypeID);" + "\r\n" + 
					"	                    INSERT INTO dbo.fxtb_WF_Render (xRenderJobID,xCrDate,xSourceID,xSourceTypeID,xOpFileName,xOpFileExt,xOpSizeBytes,xPageCount,xFullPath,xStorageID,xRenderStatus) VALUES (-1,@xCrDate,@xDocumentID,2,@xOpFileName,'.tif',@xOpSizeBytes,@xPageCount,@xFullPath,108,0)" + "\r\n" + 
					"                        SET @xDestFilePath = dbo.fxfn_Store_AddrPath_get(108,@xFullPath);" + "\r\n" + 
					"                    end " + "\r\n" + 
					"                    ELSE begin  " + "\r\n" + 
					"                        SET @xMsgTransactID = -1;" + "\r\n" + 
					"                    end" + "\r\n" + 
					"" + "\r\n" + 
					"	                RETURN;" + "\r\n" + 
					"                END " + "\r\n",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// tmpsp_Msg_IB_Transact_cr follows the same steps as the outbound transaction
					// procedure. It fixes address type 2, recipient name SYS-RECEIVE and the
					// completion date to @xCrDate, and does not use the @xAddressTypeID passed in.
					MyCommand2 = new SqlCommand("CREATE PROCEDURE [dbo].[tmpsp_Msg_IB_Transact_cr] " + "\r\n" + 
					"                (" + "\r\n" + 
					"                    @xMessageID bigint " + "\r\n" + 
					"	                ,@xOldMsgID bigint   " + "\r\n" + 
					"	                ,@xMsgDisplayAddr nvarchar(255) -- sender fax/email and etc...." + "\r\n" + 
					"	                ,@xAddressTypeID int " + "\r\n" + 
					"	                ,@xCrDate datetime " + "\r\n" + 
					"	                ,@xTransactStatus int " + "\r\n" + 
					"	                ,@xOpFileName nvarchar(255) " + "\r\n" + 
					"	                ,@xOpSizeBytes int " + "\r\n" + 
					"	                ,@xPageCount int " + "\r\n" + 
					"	                ,@xFullPath nvarchar(1000) " + "\r\n" + 
					"	                ,@xMsgTransactID bigint OUTPUT " + "\r\n" + 
					"                    ,@xDestFilePath nvarchar(1000) OUTPUT " + "\r\n" + 
					"                )" + "\r\n" + 
					"                WITH ENCRYPTION AS " + "\r\n" + 
					"                BEGIN" + "\r\n" + 
					"	                SET NOCOUNT ON;" + "\r\n" + 
					"	                DECLARE @xRecpCompName nvarchar(200); " + "\r\n" + 
					"	                DECLARE @xUserID bigint;" + "\r\n" + 
					"	                DECLARE @xFaxCleansedAddr nvarchar(50);" + "\r\n" + 
					"	                DECLARE @xDocumentID bigint;" + "\r\n" + 
					"                    DECLARE @xIsCont bit;" + "\r\n" + 
					"                " + "\r\n" + 
					"                    SET @xIsCont = 1;" + "\r\n" + 
					"	                SET @xFaxCleansedAddr = '';\t" + "\r\n" + 
					"                    SET @xDestFilePath = '';" + "\r\n" + 
					"" + "\r\n" + 
					"                    IF EXISTS (SELECT * FROM dbo.tb_Imp_MsgXsact_Links WITH (NOLOCK) WHERE xOldMsgID = @xOldMsgID) " + "\r\n" + 
					"                        SET @xIsCont = 0;" + "\r\n" + 
					"" + "\r\n" + 
					"	                IF (@xIsCont = 1) BEGIN                     " + "\r\n" + 
					"	                    EXECUTE dbo.fxsp_Sys_Seq_get 8,1,@xDocumentID OUTPUT;" + "\r\n" + 
					"                        SET @xFullPath = @xFullPath + CONVERT(varchar,@xCrDate,112) + '\\' + @xOpFileName;" + "\r\n" + 
					"                        " + "\r\n" + 
					"" + "\r\n" + 
					"	                    INSERT INTO [dbo].[fxtb_Messages_Transacts] " + "\r\n" + 
					"	                    ( " + "\r\n" + 
					"		                    xMessageID " + "\r\n" + 
					"		                    ,xMsgTransactSeq" + "\r\n" + 
					"		                    ,xCrDate " + "\r\n" + 
					"		                    ,xTransactStatus " + "\r\n" + 
					"		                    ,xMsgCompleteDate " + "\r\n" + 
					"		                    ,xTransactAsTypeID " + "\r\n" + 
					"		                    ,xRecpCompName " + "\r\n" + 
					"		                    ,xRecpName " + "\r\n" + 
					"		                    ,xMsgDisplayAddr " + "\r\n" + 
					"		                    ,xMsgCanonicalAddr" + "\r\n" + 
					"		                    ,xAddrFormatType\t" + "\r\n" + 
					"		                    ,xFaxCleansedAddr" + "\r\n" + 
					"		                    ,xAddressTypeID " + "\r\n" + 
					"		                    ,xBaseAddrTypeID  " + "\r\n" + 
					"		                    ,xIsNotifyTransaction" + "\r\n" + 
					"		                    ,xLocalCSID " + "\r\n" + 
					"		                    ,xDocumentID" + "\r\n" + 
					"		                    ,xProcessSignID" + "\r\n" + 
					"	                    ) " + "\r\n" + 
					"	                    VALUES " + "\r\n" + 
					"	                    (" + "\r\n" + 
					"		                    @xMessageID " + "\r\n" + 
					"		                    ,1" + "\r\n" + 
					"		                    ,@xCrDate " + "\r\n" + 
					"		                    ,@xTransactStatus   " + "\r\n" + 
					"		                    ,@xCrDate" + "\r\n" + 
					"		                    ,301" + "\r\n" + 
					"		                    ,'' " + "\r\n" + 
					"		                    ,N'SYS-RECEIVE'" + "\r\n" + 
					"		                    ,@xMsgDisplayAddr " + "\r\n" + 
					"		                    ,@xMsgDisplayAddr " + "\r\n" + 
					"		                    ,N'TIF'" + "\r\n" + 
					"		                    ,@xFaxCleansedAddr" + "\r\n" + 
					"		                    ,2 " + "\r\n" + 
					"		                    ,2" + "\r\n" + 
					"		                    ,0" + "\r\n" + 
					"		                    ,N''" + "\r\n" + 
					"		                    ,@xDocumentID" + "\r\n" + 
					"		                    ,1" + "\r\n" + 
					"	                    );" + "\r\n" + 
					"" + "\r\n" + 
					"	                    SET @xMsgTransactID = @@IDENTITY; " + "\r\n" + 
					"" + "\r\n" + 
					"	                    INSERT INTO dbo.tb_Imp_MsgXsact_Links (xOldMsgID,xNewMsgID,xNewXsactID,xAddrID) VALUES (@xOldMsgID,@xMessageID,@xMsgTransactID,2);" + "\r\n" + 
					"	                    INSERT INTO dbo.fxtb_WF_Render (xRenderJobID,xCrDate,xSourceID,xSourceTypeID,xOpFileName,xOpFileExt,xOpSizeBytes,xPageCount,xFullPath,xStorageID,xRenderStatus) VALUES (-1,@xCrDate,@xDocumentID,2,@xOpFileName,'.tif',@xOpSizeBytes,@xPageCount,@xFullPath,108,0); " + "\r\n" + 
					"                        SET @xDestFilePath = dbo.fxfn_Store_AddrPath_get(108,@xFullPath);" + "\r\n" + 
					"                    end " + "\r\n" + 
					"                    ELSE begin " + "\r\n" + 
					"                        SET @xMsgTransactID = -1;" + "\r\n" + 
					"                    end" + "\r\n" + 
					"" + "\r\n" + 
					"	                RETURN;" + "\r\n" + 
					"                END " + "\r\n",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// tmpsp_Msg_Xmit_cr takes a transmit ID from sequence 12, then finds the new
					// transaction and message for the old ID and stops if none is linked.
					// Otherwise it counts earlier rows in dbo.fxtb_Messages_Transmits_ plus
					// @xAddrTypeID and uses count plus one as the attempt number. It stamps that
					// number as the maximum attempt on earlier rows and inserts the new attempt.
					// It sets completion on the transaction and message to @xCrDate plus
					// @xXmitTime seconds. With two earlier rows and 95 seconds, attempt 3
					// completes 95 seconds after @xCrDate.
					MyCommand2 = new SqlCommand("CREATE PROCEDURE [dbo].[tmpsp_Msg_Xmit_cr] " + "\r\n" + 
					"                    (" + "\r\n" + 
					"                        @xOldMsgID bigint " + "\r\n" + 
					"                        ,@xCrDate datetime " + "\r\n" + 
					"                        ,@xInitPageCount int " + "\r\n" + 
					"                        ,@xSentPageCount int " + "\r\n" + 
					"                        ,@xRemoteCSID nvarchar(100) " + "\r\n" + 
					"                        ,@xDialString nvarchar(100) " + "\r\n" + 
					"                        ,@xChannelID int " + "\r\n" + 
					"                        ,@xCallingNumber nvarchar(50) " + "\r\n" + 
					"                        ,@xStatusID int " + "\r\n" + 
					"                        ,@xAddrTypeID nvarchar(2) " + "\r\n" + 
					"                        ,@xXmitTime int " + "\r\n" + 
					"                    )" + "\r\n" + 
					"                    WITH ENCRYPTION AS " + "\r\n" + 
					"                    BEGIN" + "\r\n" + 
					"                        SET NOCOUNT ON;" + "\r\n" + 
					"                        DECLARE @xQueryStr nvarchar(4000);" + "\r\n" + 
					"                        DECLARE @xMessageID bigint; " + "\r\n" + 
					"                        DECLARE @xMsgTransactID bigint; " + "\r\n" + 
					"                        DECLARE @xmsgTransmitID bigint;\t" + "\r\n" + 
					"                        DECLARE @xCurrAttemptNo int;" + "\r\n" + 
					"                        DECLARE @xSQL1 nvarchar(2000);" + "\r\n" + 
					"                        DECLARE @xCompleteDate datetime;" + "\r\n" + 
					"\t\t\t\t\t\tDECLARE @xEmptyValue nvarchar(1);" + "\r\n" + 
					"\t\t\t" + "\r\n" + 
					"\t\t\t\t\t\tSET @xEmptyValue = '';" + "\r\n" + 
					"                        SET @xCurrAttemptNo = -1;" + "\r\n" + 
					"                        SET @xCompleteDate = DATEADD(SECOND,@xXmitTime,@xCrDate);" + "\r\n" + 
					"                    \t" + "\r\n" + 
					"                        EXECUTE [dbo].[fxsp_Sys_Seq_get] 12,1,@xMsgTransmitID OUTPUT;" + "\r\n" + 
					"                    \t" + "\r\n" + 
					"                        SELECT @xMsgTransactID = xNewXsactID " + "\r\n" + 
					"                            ,@xMessageID = xNewMsgID " + "\r\n" + 
					"                        FROM dbo.tb_Imp_MsgXsact_Links WITH (NOLOCK) " + "\r\n" + 
					"                        WHERE xOldMsgID = @xOldMsgID;" + "\r\n" + 
					"" + "\r\n" + 
					"                        IF (ISNULL(@xMsgTransactID,'') <> '') begin " + "\r\n" + 
					"                            SET @xSQL1 = N'SELECT @xCurrAttemptNo = COUNT(*) + 1 " + "\r\n" + 
					"\t                                         FROM dbo.fxtb_Messages_Transmits_' + @xAddrTypeID + N' WITH (NOLOCK)  " + "\r\n" + 
					"\t                                         WHERE xMsgTransactID = @xMsgTransactID'; " + "\r\n" + 
					"                            EXECUTE sp_executesql @xSQL1 " + "\r\n" + 
					"                                ,N'@xMsgTransactID bigint" + "\r\n" + 
					"                                    ,@xCurrAttemptNo int OUTPUT' " + "\r\n" + 
					"                                ,@xMsgTransactID " + "\r\n" + 
					"                                ,@xCurrAttemptNo OUTPUT;\t\t\t" + "\r\n" + 
					"" + "\r\n" + 
					"\t\t                    SET @xSQL1 = N'UPDATE dbo.fxtb_Messages_Transmits_' + @xAddrTypeID + N' SET xAttemptMaxNo = @xCurrAttemptNo WHERE xMsgTransactID = @xMsgTransactID'; " + "\r\n" + 
					"                            EXECUTE sp_executesql @xSQL1 " + "\r\n" + 
					"                                ,N'@xMsgTransactID bigint" + "\r\n" + 
					"                                    ,@xCurrAttemptNo int OUTPUT' " + "\r\n" + 
					"                                ,@xMsgTransactID " + "\r\n" + 
					"                                ,@xCurrAttemptNo OUTPUT;\t" + "\r\n" + 
					"" + "\r\n" + 
					"                            SET @xQueryStr = N'" + "\r\n" + 
					"                                INSERT INTO dbo.fxtb_Messages_Transmits_' + @xAddrTypeID + N' " + "\r\n" + 
					"                                (" + "\r\n" + 
					"                                    xMsgTransmitID" + "\r\n" + 
					"                                    ,xMsgTransactID" + "\r\n" + 
					"                                    ,xCrDate" + "\r\n" + 
					"                                    ,xScheduleDate" + "\r\n" + 
					"                                    ,xPriority" + "\r\n" + 
					"                                    ,xAttemptMaxNo" + "\r\n" + 
					"                                    ,xAttemptNo" + "\r\n" + 
					"                                    ,xPageCountInit" + "\r\n" + 
					"                                    ,xPageCountSent" + "\r\n" + 
					"                                    ,xTransmitStatus" + "\r\n" + 
					"                                    ,xCompleteDate" + "\r\n" + 
					"                                    ,xFaxProtocol" + "\r\n" + 
					"                                    ,xTransmitSpeed" + "\r\n" + 
					"                                    ,xCallDuration" + "\r\n" + 
					"                                    ,xTransmitDuration" + "\r\n" + 
					"                                    ,xFaxResolution" + "\r\n" + 
					"                                    ,xRemoteCSID" + "\r\n" + 
					"                                    ,xRoutingInfo" + "\r\n" + 
					"                                    ,xCompressionMode" + "\r\n" + 
					"                                    ,xCallingNumber " + "\r\n" + 
					"                                    ,xPortNo " + "\r\n" + 
					"\t\t\t\t                    ,xStartPageNo " + "\r\n" + 
					"\t\t\t\t                    ,xFaxDialString " + "\r\n" + 
					"                                ) " + "\r\n" + 
					"                                VALUES " + "\r\n" + 
					"                                (" + "\r\n" + 
					"                                    @xMsgTransmitID" + "\r\n" + 
					"                                    ,@xMsgTransactID" + "\r\n" + 
					"                                    ,@xCrDate" + "\r\n" + 
					"                                    ,@xCrDate" + "\r\n" + 
					"                                    ,60" + "\r\n" + 
					"                                    ,@xCurrAttemptNo" + "\r\n" + 
					"                                    ,@xCurrAttemptNo" + "\r\n" + 
					"                                    ,@xInitPageCount" + "\r\n" + 
					"                                    ,@xSentPageCount" + "\r\n" + 
					"                                    ,@xStatusID" + "\r\n" + 
					"                                    ,@xCompleteDate" + "\r\n" + 
					"                                    ,@xEmptyValue" + "\r\n" + 
					"                                    ,@xEmptyValue" + "\r\n" + 
					"                                    ,@xXmitTime" + "\r\n" + 
					"                                    ,@xXmitTime" + "\r\n" + 
					"                                    ,@xEmptyValue" + "\r\n" + 
					"                                    ,@xRemoteCSID" + "\r\n" + 
					"                                    ,@xEmptyValue" + "\r\n" + 
					"                                    ,@xEmptyValue" + "\r\n" + 
					"                                    ,@xCallingNumber " + "\r\n" + 
					"                                    ,@xChannelID " + "\r\n" + 
					"\t\t\t\t                    ,1" + "\r\n" + 
					"\t\t\t\t                    ,@xDialString " + "\r\n" + 
					"                                )';" + "\r\n" + 
					"" + "\r\n" + 
					"                                EXECUTE sp_executesql @xQueryStr " + "\r\n" + 
					"                                    ,N'@xMsgTransmitID bigint\t" + "\r\n" + 
					"                                        ,@xMsgTransactID bigint " + "\r\n" + 
					"                                        ,@xCrDate datetime " + "\r\n" + 
					"                                        ,@xCurrAttemptNo int" + "\r\n" + 
					"                                        ,@xInitPageCount int " + "\r\n" + 
					"                                        ,@xSentPageCount int " + "\r\n" + 
					"                                        ,@xStatusID int " + "\r\n" + 
					"                                        ,@xCompleteDate datetime " + "\r\n" + 
					"                                        ,@xXmitTime int " + "\r\n" + 
					"                                        ,@xCallingNumber nvarchar(255) " + "\r\n" + 
					"                                        ,@xRemoteCSID nvarchar(100) " + "\r\n" + 
					"                                        ,@xChannelID int " + "\r\n" + 
					"\t\t\t\t\t                    ,@xDialString nvarchar(100) " + "\r\n" + 
					"\t\t\t\t\t\t\t\t\t\t,@xEmptyValue nvarchar(1)' " + "\r\n" + 
					"                                    ,@xMsgTransmitID  " + "\r\n" + 
					"                                        ,@xMsgTransactID  " + "\r\n" + 
					"                                        ,@xCrDate " + "\r\n" + 
					"                                        ,@xCurrAttemptNo" + "\r\n" + 
					"                                        ,@xInitPageCount " + "\r\n" + 
					"                                        ,@xSentPageCount" + "\r\n" + 
					"                                        ,@xStatusID " + "\r\n" + 
					"                                        ,@xCompleteDate " + "\r\n" + 
					"                                        ,@xXmitTime " + "\r\n" + 
					"                                        ,@xCallingNumber " + "\r\n" + 
					"                                        ,@xRemoteCSID" + "\r\n" + 
					"                                        ,@xChannelID" + "\r\n" + 
					"\t\t\t\t\t                    ,@xDialString" + "\r\n" + 
					"\t\t\t\t\t\t\t\t\t\t,@xEmptyValue; " + "\r\n" + 
					"" + "\r\n" + 
					"                            UPDATE dbo.fxtb_Messages_Transacts WITH (ROWLOCK) " + "\r\n" + 
					"                            SET xMsgCompleteDate = @xCompleteDate " + "\r\n" + 
					"                                ,xFaxDialString = @xDialString " + "\r\n" + 
					"                            WHERE xMsgTransactID = @xMsgTransactID; " + "\r\n" + 
					"" + "\r\n" + 
					"                            UPDATE dbo.fxtb_Messages WITH (ROWLOCK) " + "\r\n" + 
					"                            SET xCompleteDate = @xCompleteDate " + "\r\n" + 
					"                            WHERE xMessageID = @xMessageID; " + "\r\n" + 
					"" + "\r\n" + 
					"                            EXECUTE dbo.fxsp_Msg_Transmit_All_cr @xMsgTransmitID,@xMsgTransactID,@xAddrTypeID,@xMessageID;" + "\r\n" + 
					"                        end" + "\r\n" + 
					"                    END",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					// tmpsp_User_cr inserts the user with the given ID, domain 99 when none is
					// given, the name upper-cased and the password passed through
					// dbo.fxfn_Encrypt. On an insert error it returns result 301 at once.
					// Otherwise it creates a Default address book, whose ID becomes
					// @xNewAddrBookID, and a Default document folder. It then copies the domain's
					// category-1 config rows to the user and returns 300.
					MyCommand2 = new SqlCommand("CREATE PROCEDURE [dbo].[tmpsp_User_cr] " + "\r\n" + 
					"                (" + "\r\n" + 
					"	                -- Required parameters" + "\r\n" + 
					"	                @xNewUserID bigint " + "\r\n" + 
					"	                ,@xNewDomainID bigint" + "\r\n" + 
					"	                ,@xNewUserName nvarchar(100)" + "\r\n" + 
					"	                ,@xNewUserPwd nvarchar(50)" + "\r\n" + 
					"	                ,@xNewRoleID tinyint" + "\r\n" + 
					"	                ,@xIsExternalAuth tinyint" + "\r\n" + 
					"	                ,@xIsUserActive tinyint" + "\r\n" + 
					"	                ,@xDesc nvarchar(255) " + "\r\n" + 
					"	                ,@xNewAddrBookID int OUTPUT" + "\r\n" + 
					"	                ,@xResultID int OUTPUT" + "\r\n" + 
					"                )" + "\r\n" + 
					"                WITH ENCRYPTION AS" + "\r\n" + 
					"                BEGIN" + "\r\n" + 
					"	                SET NOCOUNT ON;" + "\r\n" + 
					"	                DECLARE @SQLString NVARCHAR(1000);" + "\r\n" + 
					"	                DECLARE @xPostParamList NVARCHAR(1000);" + "\r\n" + 
					"	                DECLARE @xUserNameExist bit;" + "\r\n" + 
					"	                DECLARE @xOptionalOutput int; " + "\r\n" + 
					"	                DECLARE @xOptionalOutput2 int;" + "\r\n" + 
					"	                DECLARE @xUserCrDate datetime; " + "\r\n" + 
					"	                DECLARE @xDocFolderID int; " + "\r\n" + 
					"	                DECLARE @xNewContactID bigint;" + "\r\n" + 
					"	                DECLARE @xEmailExist bit;" + "\r\n" + 
					"" + "\r\n" + 
					"	                SELECT @xUserCrDate = GETDATE();" + "\r\n" + 
					"" + "\r\n" + 
					"	                INSERT INTO fxtb_Users ( " + "\r\n" + 
					"		                xUserID" + "\r\n" + 
					"		                ,xDomainID" + "\r\n" + 
					"		                ,xUserName" + "\r\n" + 
					"		                ,xUserPwd " + "\r\n" + 
					"		                ,xRoleID " + "\r\n" + 
					"		                ,xUserTypeID" + "\r\n" + 
					"		                ,xIsExternalAuth" + "\r\n" + 
					"		                ,xIsUserActive" + "\r\n" + 
					"		                ,xUserCrDate " + "\r\n" + 
					"		                ,xSyncObjectID " + "\r\n" + 
					"		                ,xDesc " + "\r\n" + 
					"		                ,xSyncUserName" + "\r\n" + 
					"	                ) VALUES ( " + "\r\n" + 
					"		                @xNewUserID " + "\r\n" + 
					"		                ,ISNULL(@xNewDomainID,99)" + "\r\n" + 
					"		                ,UPPER(@xNewUserName)" + "\r\n" + 
					"		                ,dbo.fxfn_Encrypt(@xNewUserPwd)" + "\r\n" + 
					"		                ,@xNewRoleID " + "\r\n" + 
					"		                ,1" + "\r\n" + 
					"		                ,@xIsExternalAuth" + "\r\n" + 
					"		                ,@xIsUserActive" + "\r\n" + 
					"		                ,@xUserCrDate" + "\r\n" + 
					"		                ,'' " + "\r\n" + 
					"		                ,ISNULL(@xDesc,'') " + "\r\n" + 
					"		                ,'' " + "\r\n" + 
					"	                );" + "\r\n" + 
					"" + "\r\n" + 
					"	                IF (@@ERROR <> 0) begin" + "\r\n" + 
					"		                set @xResultID = 301;" + "\r\n" + 
					"		                return" + "\r\n" + 
					"	                end\t" + "\r\n" + 
					"" + "\r\n" + 
					"	                EXECUTE dbo.fxsp_Contact_AddrBook_cr " + "\r\n" + 
					"		                @xNewUserID" + "\r\n" + 
					"		                ,N'Default'" + "\r\n" + 
					"		                ,N'Default'" + "\r\n" + 
					"		                ,@xNewAddrBookID OUTPUT" + "\r\n" + 
					"		                ,@xOptionalOutput OUTPUT;" + "\r\n" + 
					"            \t" + "\r\n" + 
					"	                EXECUTE dbo.fxsp_Doc_Folder_cr " + "\r\n" + 
					"		                @xNewUserID " + "\r\n" + 
					"		                ,N'Default' " + "\r\n" + 
					"\t\t\t\t\t\t\t\t\t,0" + "\r\n" + 
					"\t\t\t\t\t\t\t\t\t,1" + "\r\n" + 
					"		                ,@xDocFolderID OUTPUT" + "\r\n" + 
					"		                ,@xOptionalOutput2 OUTPUT;" + "\r\n" + 
					"" + "\r\n" + 
					"	                INSERT INTO dbo.fxtb_Users_Cfg " + "\r\n" + 
					"	                ( " + "\r\n" + 
					"		                xUserID " + "\r\n" + 
					"		                ,xConfigID " + "\r\n" + 
					"		                ,xIsSet\t" + "\r\n" + 
					"		                ,xValue " + "\r\n" + 
					"	                ) SELECT @xNewUserID,a.xConfigID,a.xIsSet,a.xValue " + "\r\n" + 
					"		                FROM dbo.fxtb_Domains_Cfg a WITH (NOLOCK) " + "\r\n" + 
					"		                WHERE a.xConfigCatgID = 1 " + "\r\n" + 
					"			                AND a.xDomainID = @xNewDomainID;" + "\r\n" + 
					"            \t\t" + "\r\n" + 
					"	                SET @xResultID = 300; " + "\r\n" + 
					"	                --SET @xNewAddrBookID = @xOptionalOutput;" + "\r\n" + 
					"" + "\r\n" + 
					"	                RETURN; " + "\r\n" + 
					"                END ",sqlConn);
					MyCommand2.CommandTimeout = 300;
					MyCommand2.ExecuteNonQuery();	
					MyCommand2.Parameters.Clear();
					MyCommand2.Dispose() ;	
				}
				catch (Exception te4) {
					// A failure while recreating the procedures is logged, shown and ends the
					// process, since the import sections call these procedures by name.
					ImportRF.logCreate("[ERROR] ##Update temporary stored procedures## " + te4.Message,xLogPath);
					System.Windows.Forms.MessageBox.Show("[ERROR] ## Update temporary stored procedures ## " + te4.Message);
					System.Environment.Exit(1);
				}				
				finally {
					sqlConn.Close();
					sqlConn.Dispose();
				}
			}
		}
	}	
}

/*
 * Supplies fixed T-SQL text and stored-procedure names for a migration into the dbo schema; each
 * method builds and returns a new string, with no shared state, and callers bind the named @
 * parameters themselves. Most of the text reads or writes tb_Imp_* link tables, which pair an old
 * ID with the new ID created for it: an insert records the pair once the new row exists, and a
 * later select turns an old ID into its new one, so a lookup only finds pairs already inserted.
 * Lookups return in one of two ways: either as a result column, or by assigning @ variables that
 * must be bound as output parameters. Only the transmit-table methods take an argument, a
 * table-name suffix; everything else is constant.
 */
using System;

namespace MigrationTool_01
{
    /// <summary>
    /// Every member is static, so the class is used without creating an instance.
    /// </summary>
    public class ImportWelsaRixSQL
    {
        #region ImpAddr-related SQLs...
        public static string ImpAddrRootPathGet()
        {
            string str = "SELECT xAddrRootPath FROM dbo.fxtb_Storage WITH (NOLOCK) WHERE xStorageID = @xStorageID";

            return str;
        }
        #endregion

        #region tb_Imp_Domains_Links-related SQLs...
        public static string tbImpDomainsLinksInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Domains_Links (xNewDomainID,xOldDomainID) VALUES (@xNewDomainID,@xOldDomainID);";

            return str;
        }
        public static string tbImpDomainsLinksSelect()
        {
            string str = "SELECT ISNULL(xNewDomainID,-1) FROM dbo.tb_Imp_Domains_Links WITH (NOLOCK) WHERE xOldDomainID = @xOldParentDomainID";

            return str;
        }
        #endregion

        #region fxtb_Msg_Track_Cfg-related SQLs...
        public static string fxtbMsgTrackCfgSelect()
        {
            string str = "SELECT xTrackCfgID,xDisplayLabel FROM dbo.fxtb_Msg_Track_Cfg WITH (NOLOCK) WHERE xDomainID = @xDomainID";

            return str;
        }
        #endregion

        #region tb_Imp_Domains_Docs-related SQLs
        /// <summary>
        /// Records an old-to-new document ID pair for documents imported at domain level.
        /// </summary>
        public static string tbImpDomainsDocsInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Domains_Docs (xNewDocID,xOldDocID) VALUES (@xNewDocID,@xOldDocID);";

            return str;
        }
        /// <summary>
        /// Same lookup pattern as the domain link select: -1 stands in for a stored NULL, and an
        /// unknown old ID yields an empty result.
        /// </summary>
        public static string tbImpDomainsDocsSelect()
        {
            string str = "SELECT ISNULL(xNewDocID,-1) FROM dbo.tb_Imp_Domains_Docs WITH (NOLOCK) WHERE xOldDocID = @xOldDocID";

            return str;
        }

        #endregion

        #region tb_Imp_Users_Docs-related SQLs...
        /// <summary>
        /// Looks an old document ID up in both the user and the domain document link tables at once
        /// through UNION ALL. If the same old ID was recorded in both tables, two rows come back;
        /// if in neither, none.
        /// </summary>
        public static string xNewDocIDGet()
        {
            string str = "SELECT xNewDocID FROM ( SELECT xOldDocID,xNewDocID FROM dbo.tb_Imp_Users_Docs WITH (NOLOCK) UNION ALL SELECT xOldDocID,xNewDocID FROM dbo.tb_Imp_Domains_Docs WITH (NOLOCK) ) AS DocLinks WHERE xOldDocID = @xOldDocID";

            return str;
        }
        #endregion

        #region fxtb_Domains-related SQLs...
        public static string fxtbDomainsUpdate()
        {
            string str = "UPDATE dbo.fxtb_Domains SET xParentDomainID = @xParentDomainID, xDomainCrDate = @xDbCrDate, xDomainChgDate = @xDbCrDate, xIsActive = @xIsActive, xSyncObjectID = @xSyncObjectID WHERE xDomainID = @xDomainID";

            return str;
        }
        /// <summary>
        /// Only the procedure name is returned; callers add the procedure's parameters to the
        /// command.
        /// </summary>
        public static string fxspDomainCr()
        {
            string str = "dbo.fxsp_Domain_Cr";

            return str;
        }
        public static string fxspDomainCfgUpd()
        {
            string str = "dbo.fxsp_Domain_Cfg_upd";

            return str;
        }
        public static string fxtbDomainDateUpdate()
        {
            string str = "UPDATE dbo.fxtb_Domains SET xDomainCrDate = @xOldCrDate, xDomainChgDate = @xOldCrDate WHERE xDomainID = @xNewDomainID";

            return str;
        }
        #endregion

        #region fxsp_User-related entries...
        public static string fxspUserCr()
        {
            string str = "dbo.fxsp_User_Cr";

            return str;
        }
        public static string fxspUserCfgUpd()
        {
            string str = "dbo.fxsp_User_Cfg_upd";

            return str;
        }
        /// <summary>
        /// Has no WHERE clause, so it removes every row of fxtb_Users; the three delete methods
        /// after it likewise empty their whole tables.
        /// </summary>
        public static string fxtbUserDel()
        {
            string str = "DELETE FROM dbo.fxtb_Users";

            return str;
        }
        public static string fxtbUserCfgDel()
        {
            string str = "DELETE FROM dbo.fxtb_Users_Cfg";

            return str;
        }
        public static string fxtbUserAddrBookDel()
        {
            string str = "DELETE FROM dbo.fxtb_Contact_AddrBooks";

            return str;
        }
        public static string fxtbUserDocFolderDel()
        {
            string str = "DELETE FROM dbo.fxtb_Documents_Folders";

            return str;
        }
        public static string fxtbUserUpd()
        {
            string str = "UPDATE dbo.fxtb_Users WITH (ROWLOCK) SET xUserID = @xOldUserID WHERE xUserID = @xNewUserID";

            return str;
        }
        public static string fxtbUserCfgUpd()
        {
            string str = "UPDATE dbo.fxtb_Users_Cfg WITH (ROWLOCK) SET xUserID = @xOldUserID WHERE xUserID = @xNewUserID";

            return str;
        }
        public static string fxtbUserAddrBookUpd()
        {
            string str = "UPDATE dbo.fxtb_Contact_AddrBooks WITH (ROWLOCK) SET xUserID = @xOldUserID WHERE xUserID = @xNewUserID";

            return str;
        }
        public static string fxtbUserDocFolderUpd()
        {
            string str = "UPDATE dbo.fxtb_Documents_Folders WITH (ROWLOCK) SET xUserID = @xOldUserID WHERE xUserID = @xNewUserID";

            return str;
        }
        /// <summary>
        /// Moves documents of user 2001 that have xDocFolderID -1 into that user's folder with the
        /// lowest ID. If the user has no folder, the subquery yields NULL and those documents get a
        /// NULL folder ID.
        /// </summary>
        public static string fxtbAdminDocUpd()
        {
            string str = "UPDATE dbo.fxtb_Documents SET xDocFolderID = (SELECT TOP 1 xDocFolderID FROM dbo.fxtb_Documents_Folders WHERE xUserID = 2001 ORDER BY xDocFolderID) WHERE xUserID = 2001 AND xDocFolderID = -1";

            return str;
        }
        #endregion
        
        #region tb_Imp_Users_Docs_Folders-related entries...
        /// <summary>
        /// Records an old-to-new document folder ID pair; no select for this table is defined in
        /// this class.
        /// </summary>
        public static string tbImpUserDocFolderInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Users_Docs_Folders (xOldDocFolderID,xNewDocFolderID) VALUES (@xOldDocFolderID,@xNewDocFolderID)";

            return str;
        }
        #endregion

        #region tb_Imp_Contacts_AddrBooks-related entries...
        public static string tbImpContactAddrBookInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Contacts_AddrBooks (xOldAddrBookID,xNewAddrBookID) VALUES (@xOldAddrBookID,@xNewAddrBookID)";

            return str;
        }
        public static string fxtbContactAddrBookSelect()
        {
            string str = "SELECT xAddrBookID FROM dbo.fxtb_Contact_AddrBooks WITH (NOLOCK) WHERE xUserID = @xNewUserID";

            return str;
        }
        /// <summary>
        /// Maps an old address book ID to the new one; -1 covers a stored NULL and an unknown ID
        /// returns no row.
        /// </summary>
        public static string tbImpContactAddrBookSelect()
        {
            string str = "SELECT ISNULL(xNewAddrBookID,-1) FROM dbo.tb_Imp_Contacts_AddrBooks WITH (NOLOCK) WHERE xOldAddrBookID = @xOldAddrBookID";

            return str;
        }
        #endregion

        #region tb_Imp_Contacts_AddrBooks_Default-related entries...
        /// <summary>
        /// Keyed by old user rather than old address book: stores which new address book serves as
        /// that user's default.
        /// </summary>
        public static string tbImpContactAddrBookDefaultInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Contacts_AddrBooks_Default (xOldUserID,xNewAddrBookID) VALUES (@xOldUserID,@xNewAddrBookID)";

            return str;
        }
        /// <summary>
        /// Finds the default new address book for an old user; an unknown user gives an empty
        /// result, not -1.
        /// </summary>
        public static string tbImpContactAddrBookDefaultSelect()
        {
            string str = "SELECT ISNULL(xNewAddrBookID,-1) FROM dbo.tb_Imp_Contacts_AddrBooks_Default WITH (NOLOCK) WHERE xOldUserID = @xOldUserID";

            return str;
        }
        #endregion

        #region tb_Imp_Contacts_Links-related entries...
        /// <summary>
        /// Records an old-to-new contact ID pair, which the select below and group list inserts can
        /// later resolve.
        /// </summary>
        public static string tbImpContactsLinksInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Contacts_Links (xOldContactID,xNewContactID) VALUES (@xOldContactID,@xNewContactID)";

            return str;
        }
        /// <summary>
        /// Same result-column lookup as the other link selects: -1 only for a stored NULL, no row
        /// for an unknown old contact.
        /// </summary>
        public static string tbImpContactsLinksSelect()
        {
            string str = "SELECT ISNULL(xNewContactID,-1) FROM dbo.tb_Imp_Contacts_Links WITH (NOLOCK) WHERE xOldContactID = @xOldContactID";

            return str;
        }
        public static string tbImpContactsAddrLinksInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Contacts_Addr_Links (xOldAddrID,xNewAddrID) VALUES (@xOldAddrID,@xNewAddrID)";

            return str;
        }
        public static string tbImpContactsAddrLinksSelect()
        {
            string str = "SELECT @xNewAddrID = xNewAddrID FROM dbo.tb_Imp_Contacts_Addr_Links WITH (NOLOCK) WHERE xOldAddrID = @xOldAddrID";

            return str;
        }
        #endregion

        #region tb_Imp_Users_Docs-related entries...
        /// <summary>
        /// Records an old-to-new pair for user-level documents; xNewDocIDGet searches this table
        /// together with the domain document links.
        /// </summary>
        public static string tbImpUserDocsInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Users_Docs (xOldDocID,xNewDocID) VALUES (@xOldDocID,@xNewDocID)";

            return str;
        }
        public static string tbImpUserDocsSelect()
        {
            string str = "SELECT ISNULL(xNewDocID,-1) FROM dbo.tb_Imp_Users_Docs WITH (NOLOCK) WHERE xOldDocID = @xOldDocID";

            return str;
        }
        #endregion

        #region fxtb_System_Seq-related entries...
        /// <summary>
        /// Sets sequence 13 to 10000 above the highest user ID, or above the fixed fallback when
        /// fxtb_Users is empty. Example: highest xUserID 500 gives a sequence value of 10500.
        /// </summary>
        public static string UpdateMaxUserID()
        {
            string str = "UPDATE dbo.fxtb_System_Seq WITH (ROWLOCK) SET xSeqValue = (SELECT ISNULL(MAX(xUserID),10180032002800001) + 10000 FROM dbo.fxtb_Users WITH (NOLOCK)) WHERE xSeqID = 13";

            return str;
        }
        /// <summary>
        /// Rows 1 and 2 of the sequence table both get the same value: the highest xMsgNo plus
        /// 10000, or 10001 when fxtb_Messages has no rows, since the fallback is 1.
        /// </summary>
        public static string UpdateMaxMsgNo() 
        {
            string str = "UPDATE dbo.fxtb_System_Seq WITH (ROWLOCK) SET xSeqValue = (SELECT ISNULL(MAX(xMsgNo),1) + 10000 FROM dbo.fxtb_Messages WITH (NOLOCK)) WHERE xSeqID = 1 OR xSeqID = 2";

            return str;
        }
        #endregion

        #region tb_Imp_Msg_Links-related entries...
        /// <summary>
        /// Besides the ID pair, stores the message type and storage path, so one lookup later
        /// recovers all three.
        /// </summary>
        public static string tbImpMsgLinksInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_Msg_Links (xOldMsgID,xNewMsgID,xMsgTypeID,xStoragePath) VALUES (@xOldMsgID,@xNewMsgID,@xMsgTypeID,@xStoragePath)";

            return str;
        }
        public static string tbImpMsgLinksSelect()
        {
            string str = "SELECT @xNewMsgID = xNewMsgID,@xMsgTypeID = xMsgTypeID FROM dbo.tb_Imp_Msg_Links WHERE xOldMsgID = @xOldMsgID";

            return str;
        }
        #endregion

        #region xMessageID-related entries...
        public static string tbMsgIDGetByXsactIDSelect()
        {
            string str = "SELECT @xMsgID = xMessageID FROM dbo.fxtb_Messages_Transacts WITH (NOLOCK) WHERE xMsgTransactID = @xMsgTransactID";

            return str;
        }
        #endregion 

        #region fxtb_Messages-related entries...
        /// <summary>
        /// Puts the old system's creation date back on a message created during import.
        /// </summary>
        public static string UpdateMsgCrDate()
        {
            string str = "UPDATE dbo.fxtb_Messages SET xCrDate = @xOldMsgCrDate WHERE xMessageID = @xMessageID";

            return str;
        }
        /// <summary>
        /// Overwrites the message number with the old system's number; UpdateMaxMsgNo raises the
        /// sequence above the highest number present in fxtb_Messages.
        /// </summary>
        public static string UpdateMsgNo()
        {
            string str = "UPDATE dbo.fxtb_Messages SET xMsgNo = @xOldMsgNo WHERE xMessageID = @xMessageID";

            return str;
        }
        /// <summary>
        /// Sets folder, completion date and schedule date together, so callers must supply all
        /// three even when only the folder changes.
        /// </summary>
        public static string UpdateMsgPFolderID() 
        {
            string str = "UPDATE dbo.fxtb_Messages SET xFolderID = @xFolderID, xCompleteDate = @xCompleteDate, xScheduleDate = @xScheduleDate WHERE xMessageID = @xMessageID";

            return str;
        }
        /// <summary>
        /// Keyed by message and user together: only that one owner's row of the message changes.
        /// </summary>
        public static string UpdateMsgOwnerPFolderID()
        {
            string str = "UPDATE dbo.fxtb_Messages_Owners SET xFolderID = @xFolderID,xProcessSignID = @xProcessSignID WHERE xMessageID = @xMessageID AND xUserID = @xUserID";

            return str;
        }
        /// <summary>
        /// Removes a single owner from a message; the message and its other owners stay.
        /// </summary>
        public static string DeleteMsgOwner()
        {
            string str = "DELETE FROM dbo.fxtb_Messages_Owners WHERE xMessageID = @xMessageID AND xUserID = @xUserID";

            return str;
        }
        /// <summary>
        /// Changes only the process sign of the owner row, leaving its folder as it is.
        /// </summary>
        public static string UpdateMsgOwnerProcessSign()
        {
            string str = "UPDATE dbo.fxtb_Messages_Owners SET xProcessSignID = @xProcessSignID WHERE xMessageID = @xMessageID AND xUserID = @xUserID";

            return str;
        }
        #endregion

        #region tb_Imp_PFolder_Links-related entries...
        /// <summary>
        /// Inserts the pair without a user; the RF variant below fills xUserID as well.
        /// </summary>
        public static string tbImpPFolderLinksInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_PFolder_Links (xOldPFolderID,xNewPFolderID) VALUES (@xOldPFolderID,@xNewPFolderID)";

            return str;
        }
        /// <summary>
        /// Filters on the old folder ID alone, so if the same old ID was stored for several users
        /// through the user insert, several rows come back.
        /// </summary>
        public static string tbImpPFolderLinksSelect()
        {
            string str = "SELECT xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WITH (NOLOCK) WHERE xOldPFolderID = @xOldPFolderID";

            return str;
        }
        // The RF import's link table keeps the folder's user: RF folder IDs are only unique per user.
        public static string tbImpPFolderLinksUserInsert()
        {
            // Stores the owning user next to the ID pair, so the paired select can tell apart
            // folders that share an old ID.
            string str = "INSERT INTO dbo.tb_Imp_PFolder_Links (xOldPFolderID,xNewPFolderID,xUserID) VALUES (@xOldPFolderID,@xNewPFolderID,@xUserID)";

            return str;
        }
        public static string tbImpPFolderLinksUserSelect()
        {
            string str = "SELECT xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WITH (NOLOCK) WHERE xOldPFolderID = @xOldPFolderID AND xUserID = @xUserID";

            return str;
        }
        #endregion

        #region xDomainID-related entries...
        public static string UpdateMsgDomainID()
        {
            string str = "UPDATE dbo.fxtb_Messages SET xDomainID = @xDomainID WHERE xMessageID = @xMessageID";

            return str;
        }
        #endregion
        
        #region fxtb_Messages_Transacts-related entries...
        /// <summary>
        /// Sets creation date, completion date and status of one transaction in a single statement.
        /// </summary>
        public static string UpdateMsgXsactPr()
        {
            string str = "UPDATE dbo.fxtb_Messages_Transacts SET xCrDate = @xCrDate,xMsgCompleteDate = @xMsgCompleteDate, xTransactStatus = @xTransactStatus WHERE xMsgTransactID = @xMsgTransactID";

            return str;
        }
        #endregion

        #region tb_Imp_MsgXsact_Links-related entries...
        /// <summary>
        /// Records an old-to-new transaction ID pair.
        /// </summary>
        public static string tbImpMsgXsactLinksInsert()
        {
            string str = "INSERT INTO dbo.tb_Imp_MsgXsact_Links (xOldXsactID,xNewXsactID) VALUES (@xOldXsactID,@xNewXsactID)";

            return str;
        }
        public static string tbImpMsgXsactLinksSelect()
        {
            string str = "SELECT @xNewXsactID = xNewXsactID FROM dbo.tb_Imp_MsgXsact_Links WHERE xOldXsactID = @xOldXsactID";

            return str;
        }
        #endregion

        #region fxtb_WF_Render-related entries...
        public static string fxtbWFRenderInsert()
        {
            string str = "INSERT INTO dbo.fxtb_WF_Render (xRenderJobID,xCrDate,xSourceID,xSourceTypeID,xOpFileName,xOpFileExt,xOpSizeBytes,xPageCount,xFullPath,xStorageID,xRenderStatus) VALUES (-1,@xCrDate,@xSourceID,2,dbo.fxfn_File_Name_get(@xOpFileName),dbo.fxfn_File_Ext_get(@xOpFileName),@xOpSizeBytes,@xPageCount,@xFullPath,@xStorageID,0)";

            return str;
        }
        #endregion

        #region fxtb_Printers-related entries...
        /// <summary>
        /// xCrDate comes from the server's GETDATE() and xIsActive is always 1. The password is
        /// passed through dbo.fxfn_Encrypt inside the statement, so callers bind the unencrypted
        /// value. The verbatim string carries a line break and indentation into the SQL, which the
        /// server treats as whitespace.
        /// </summary>
        public static string fxtbPrinterInsert()
        {
            string str = @"INSERT INTO dbo.fxtb_Printers (xPrinterID,xPrinterLabel,xCrDate,xDomainID,xIsActive,xVisibilityID,xServerName,xPrinterName,xPageSize,xFontName,xFontSize,xFontWeight,xHorizontalMargin,xVerticalMargin,xPrintDuplex,xNetDomainName,xNetUserName,xNetUserPwd,xAllowBannerPage,xBannerPageValue,xDesc) 
            VALUES (@xPrinterID,@xPrinterLabel,GETDATE(),@xDomainID,1,@xVisibilityID,@xServerName,@xPrinterName,@xPageSize,@xFontName,@xFontSize,@xFontWeight,@xHorizontalMargin,@xVerticalMargin,@xPrintDuplex,@xNetDomainName,@xNetUserName,dbo.fxfn_Encrypt(@xNetUserPwd),@xAllowBannerPage,@xBannerPageValue,@xDesc)";

            return str;
        }
        #endregion

        #region fxtb_Msg_Xmit-entries...
        /// <summary>
        /// Doubles every closing bracket so the suffix stays inside the bracketed table name, and
        /// turns null into an empty suffix. Example: "a]b" becomes "a]]b", giving
        /// [fxtb_Messages_Transmits_a]]b]; null gives [fxtb_Messages_Transmits_].
        /// </summary>
        private static string QuoteTableSuffix(string tableSuffix)
        {
            return (tableSuffix ?? string.Empty).Replace("]", "]]");
        }
        public static string fxtbMsgXmitInsert(string tableSuffix)
        {
            string str = "INSERT INTO dbo.[fxtb_Messages_Transmits_" + QuoteTableSuffix(tableSuffix) + "] (xMsgTransmitID,xMsgTransactID,xCrDate,xScheduleDate,xPriority,xAttemptMaxNo,xAttemptNo,xPageCountInit,xPageCountSent,xTransmitStatus,xCompleteDate,xFaxProtocol,xTransmitSpeed,xCallDuration,xTransmitDuration,xFaxResolution,xRemoteCSID,xRoutingInfo,xCompressionMode,xErrorID,xErrorInfo) VALUES (@xMsgTransmitID,@xMsgTransactID,@xCrDate,@xScheduleDate,@xPriority,@xAttemptMaxNo,@xAttemptNo,@xPageCountInit,@xPageCountSent,@xTransmitStatus,@xCompleteDate,@xFaxProtocol,@xTransmitSpeed,@xCallDuration,@xTransmitDuraction,@xFaxResolution,@xRemoteCSID,@xRoutingInfo,@xCompressionMode,@xErrorID,@xErrorInfo)";

            return str;
        }
        /// <summary>
        /// Updates every transmit row of the transaction in the suffixed table, not just one
        /// attempt.
        /// </summary>
        public static string fxtbMsgXmitMaxAttemptUpdate(string tableSuffix)
        {
            string str = "UPDATE dbo.[fxtb_Messages_Transmits_" + QuoteTableSuffix(tableSuffix) + "] WITH (ROWLOCK) SET xAttemptMaxNo = @xAttemptMaxNo WHERE xMsgTransactID = @xMsgTransactID";

            return str;
        }
        #endregion

        #region fxtb_System_Seq-related entries...
        /// <summary>
        /// Sets sequence 8 to 1000 above the highest document ID, or 1000 above the fixed fallback
        /// when fxtb_Documents is empty.
        /// </summary>
        public static string UpdateMaxDocID()
        {
            string str = "UPDATE dbo.fxtb_System_Seq WITH (ROWLOCK) SET xSeqValue = (SELECT ISNULL(MAX(xDocumentID),3268000932100000) + 1000 FROM dbo.fxtb_Documents WITH (NOLOCK)) WHERE xSeqID = 8";

            return str;
        }
        #endregion

        #region fxtb_Domains_Cfg-related entries...
        /// <summary>
        /// Sets the four message notification settings to 1 for one domain. This only updates
        /// existing rows; a setting with no row for that domain stays missing.
        /// </summary>
        public static string UpdateDomainNotifySetting()
        {
            string str = "UPDATE dbo.fxtb_Domains_Cfg WITH (ROWLOCK) SET xValue = 1 WHERE xDomainID = @xDomainID AND xConfigID IN (N'USER.MSG.RECEIVE.FAIL',N'USER.MSG.RECEIVE.SUCCESS',N'USER.MSG.SEND.FAIL',N'USER.MSG.SEND.SUCCESS')";

            return str;
        }
        #endregion

        #region fxtb_Users_Cfg-related entries...
        /// <summary>
        /// Same four settings for one user; missing rows are not created here either.
        /// </summary>
        public static string UpdateUserNotifySetting()
        {
            string str = "UPDATE dbo.fxtb_Users_Cfg WITH (ROWLOCK) SET xValue = 1 WHERE xUserID = @xUserID AND xConfigID IN (N'USER.MSG.RECEIVE.FAIL',N'USER.MSG.RECEIVE.SUCCESS',N'USER.MSG.SEND.FAIL',N'USER.MSG.SEND.SUCCESS')";

            return str;
        }
        #endregion

        #region SP-related entries...
        /// <summary>
        /// Like the other names in this region, it returns only a procedure name; callers supply
        /// its parameters.
        /// </summary>
        public static string fxspWFRenderCr()
        {
            string str = "dbo.fxsp_WF_Render_cr";

            return str;
        }
        public static string fxspWFRenderJobCr()
        {
            string str = "dbo.fxsp_WF_Render_Job_cr";

            return str;
        }
        public static string fxspWFRenderJobPickAndDrop()
        {
            string str = "dbo.fxsp_WF_Render_Job_PickAndDrop";

            return str;
        }

        /// <summary>
        /// Returns the name of the sequence-reading procedure; the sequence updates in this class
        /// set the values it is expected to read from.
        /// </summary>
        public static string fxspSysSeqGet()
        {
            string str = "dbo.fxsp_Sys_Seq_get";

            return str;
        }
        public static string fxspDocFolderCr() 
        {
            string str = "dbo.fxsp_Doc_Folder_cr";

            return str;
        }
        public static string fxspDocCr()
        {
            string str = "dbo.fxsp_Doc_cr";

            return str;
        }
        public static string fxspPFolderCr()
        {
            string str = "dbo.fxsp_PFolder_cr";

            return str;
        }
        public static string fxspContactAddrBookCr() 
        {
            string str = "dbo.fxsp_Contact_AddrBook_cr";

            return str;
        }
        public static string fxspContactCr() 
        {
            string str = "dbo.fxsp_Contact_cr";

            return str;
        }
        public static string fxspContactGroupCr() 
        {
            string str = "dbo.fxsp_Contact_Group_cr";

            return str;
        }
        public static string fxspContactAddressCr()
        {
            string str = "dbo.fxsp_Contact_Address_cr";

            return str;
        }
        public static string fxspContactGroupListCr()
        {
            string str = "dbo.fxsp_Contact_GroupList_cr";

            return str;
        }
        public static string fxspUserGrpCr()
        {
            string str = "dbo.fxsp_User_Grp_cr";

            return str;
        }
        public static string fxspUserGrpEntryCr()
        {
            string str = "dbo.fxsp_User_Grp_Entry_cr";

            return str;
        }
        public static string fxspMsgOwnerCr() 
        {
            string str = "dbo.fxsp_Msg_Owner_cr";

            return str;
        }
        public static string fxspMsgOBCr() 
        {
            string str = "dbo.fxsp_Msg_OB_cr";

            return str;
        }
        public static string fxspMsgIBCr() 
        {
            string str = "dbo.fxsp_Msg_IB_cr";

            return str;
        }
        public static string fxspMsgTrackRecCr() 
        {
            string str = "dbo.fxsp_Msg_Track_Rec_cr";

            return str;
        }
        public static string fxspMsgOBXsactCr() 
        {
            string str = "dbo.fxsp_Msg_OB_Transact_cr";

            return str;
        }
        public static string fxspMsgIBXsactCr() 
        {
            string str = "dbo.fxsp_Msg_IB_Transact_cr";

            return str;
        }
        public static string fxspMsgTransmitAllCr() 
        {
            string str = "dbo.fxsp_Msg_Transmit_All_cr";

            return str;
        }
        public static string fxspMsgOBTemplComptCr()
        {
            string str = "dbo.fxsp_Msg_OB_Templ_Compt_cr";

            return str;
        }
        public static string fxsp_Contact_AddrBook_Dm_cr() 
        {
            string str = "dbo.fxsp_Contact_AddrBook_Dm_cr";

            return str;
        }
        public static string fxsp_Route_IB_cr() 
        {
            string str = "dbo.fxsp_Route_IB_cr";

            return str;
        }
        public static string fxsp_Domain_ExtAuth_Profile_cr() 
        {
            string str = "dbo.fxsp_Domain_ExtAuth_Profile_cr";

            return str;
        }
        public static string fxsp_Domain_EmlMap_cr() 
        {
            string str = "dbo.fxsp_Domain_EmlMap_cr";

            return str;
        }
        /// <summary>
        /// The only tmpsp name in this region; the rest of the temporary procedures follow in the
        /// next region.
        /// </summary>
        public static string tmpsp_Msg_Doc_Cr()
        {
            string str = "dbo.tmpsp_Msg_Doc_Cr";

            return str;
        }
        public static string fxsp_Printer_cr()
        {
            string str = "dbo.fxsp_Printer_cr";

            return str;
        }

        #endregion
        #region Temporary SP's...
        /// <summary>
        /// The tmpsp names in this region point to temporary procedures used next to their fxsp
        /// counterparts, such as fxsp_Msg_IB_cr.
        /// </summary>
        public static string tmpspMsgIBCr()
        {
            string str = "dbo.tmpsp_Msg_IB_cr";

            return str;
        }
        public static string tmpspMsgOBCr()
        {
            string str = "dbo.tmpsp_Msg_OB_cr";

            return str;
        }
        public static string tmpspMsgIBXsactCr()
        {
            string str = "dbo.tmpsp_Msg_IB_Transact_Cr";

            return str;
        }
        public static string tmpspMsgOBXsactCr()
        {
            string str = "dbo.tmpsp_Msg_OB_Transact_Cr";

            return str;
        }
        /// <summary>
        /// Returns only the folder control procedure's name; its parameters come from the caller.
        /// </summary>
        public static string tmpspMsgFolderCtrl()
        {
            string str = "dbo.tmpsp_Msg_FolderCtrl";

            return str;
        }
        public static string tmpspUserCr()
        {
            string str = "dbo.tmpsp_User_cr";

            return str;
        }
        public static string tmpspMsgXmitcr()
        {
            string str = "dbo.tmpsp_Msg_Xmit_cr";

            return str;
        }
        #endregion

        #region ImportRF-only SQLs...
        public static string fxtbDomainNameUpdate()
        {
            string str = "UPDATE dbo.fxtb_Domains SET xDomainName = @xDomainName WHERE xDomainID = @xNewDomainID";

            return str;
        }
        /// <summary>
        /// Both values are new contact IDs, such as those returned by tbImpContactsLinksSelect, and
        /// the row is inserted directly rather than through fxspContactGroupListCr.
        /// </summary>
        public static string fxtbContactGroupListInsert()
        {
            string str = "INSERT INTO dbo.fxtb_Contact_GroupList (xGroupContactID,xContactID) VALUES (@xNewGroupContactID,@xNewContactID)";

            return str;
        }
        #endregion
    }
}

/*
 * Prepares a SQL Server database to receive migrated data, using one connection. dbSQLTableCreate
 * builds every command up front and then runs them in a fixed sequence. First it creates the
 * tb_Imp_* tables that map source IDs to target IDs. Next it empties the target fxtb_* tables,
 * keeping domain rows with an ID up to 1110, and rebuilds storage row 107 from row 101. Last it
 * installs five tmpsp_* procedures and a helper index for the later import. The procedures check
 * and fill the mapping tables, so a source record that is already linked is skipped. Any exception
 * stops the sequence at that step and is only shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Xml.XPath;

using System.Security;
using System.Security.Cryptography;


namespace MigrationTool_01
{
    public partial class ImportWelsaRix
    {
        //******************************************************************************************************************************************
        //  Import support
        //******************************************************************************************************************************************
        public void dbSQLTableCreate(string DataSource)
        {
            // Every command below shares this one connection. It is opened once in the try block
            // and closed in finally, so all statements run on the same session in the listed
            // order. The connection string is whatever ImportConnString returns for DataSource.
            SqlConnection conn = new SqlConnection(ImportConnString(DataSource));

            // Each mapping table pairs an ID from the source system with the ID the target
            // assigns. These first three are keyed on the new ID. A new ID can therefore appear
            // only once, while nothing stops one old ID being paired with several new rows.
            SqlCommand domLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Domains_Links (xNewDomainID bigint CONSTRAINT DomainID_PK PRIMARY KEY ,xOldDomainID bigint NOT NULL)", conn);
            SqlCommand domDocLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Domains_Docs (xNewDocID bigint CONSTRAINT DocID_PK PRIMARY KEY ,xOldDocID bigint NOT NULL)", conn);
            SqlCommand usrDocFolderLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Users_Docs_Folders (xNewDocFolderID bigint CONSTRAINT UserNewDocFolderID_PK PRIMARY KEY ,xOldDocFolderID bigint NOT NULL)", conn);
            // From here on the key is the old ID, so each source row maps to at most one target
            // row. A second INSERT for the same old ID fails with a primary-key violation. The
            // tmpsp_* procedures avoid this by checking tb_Imp_Msg_Links or tb_Imp_MsgXsact_Links
            // before they insert.
            SqlCommand cntABLnkCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Contacts_AddrBooks (xOldAddrBookID bigint CONSTRAINT OldAddrBookID_PK PRIMARY KEY ,xNewAddrBookID bigint NOT NULL)", conn);
            // Keyed on the old user ID, so each source user can have at most one default address
            // book in the target.
            SqlCommand cntDefABLnkCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Contacts_AddrBooks_Default (xOldUserID bigint CONSTRAINT OldUserID_PK PRIMARY KEY ,xNewAddrBookID bigint NOT NULL)", conn);

            // The mapping runs the other way from tb_Imp_Domains_Docs above. Here the old document
            // ID is the unique key and the new ID is the value.
            SqlCommand usrDocLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Users_Docs(xOldDocID bigint CONSTRAINT OldDocID_PK PRIMARY KEY ,xNewDocID bigint NOT NULL)", conn);
            SqlCommand cntLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Contacts_Links(xOldContactID bigint CONSTRAINT OldContactID_PK PRIMARY KEY ,xNewContactID bigint NOT NULL)", conn);
            SqlCommand cntAddrLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Contacts_Addr_Links(xOldAddrID bigint CONSTRAINT OldAddrID_PK PRIMARY KEY ,xNewAddrID bigint NOT NULL)", conn);
            // Besides the ID pair, each row records a message type and a storage path.
            // tmpsp_Msg_OB_cr writes type 1 and tmpsp_Msg_IB_cr writes type 0. The path is the
            // full path that the procedure got from fxfn_Storage_Get or fxfn_Storage_get for that
            // message.
            SqlCommand msgLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_Msg_Links(xOldMsgID bigint CONSTRAINT OldMsgID_PK PRIMARY KEY ,xNewMsgID bigint NOT NULL ,xMsgTypeID int NULL ,xStoragePath nvarchar(1000) NULL )", conn);
            // xNewPFolderID may be NULL. tmpsp_Msg_FolderCtrl reads it whenever the old folder ID
            // is nonzero, and a NULL here ends up as a NULL folder on the owner row.
            SqlCommand pfLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_PFolder_Links(xOldPFolderID bigint CONSTRAINT OldPFolderID_PK PRIMARY KEY ,xNewPFolderID bigint NULL )", conn);
            // Both transaction procedures fill this table. Their existence check on xOldXsactID is
            // what turns a repeated call for an already linked transaction into a no-op.
            SqlCommand msgXsactLinksCrt = new SqlCommand("CREATE TABLE dbo.tb_Imp_MsgXsact_Links(xOldXsactID bigint CONSTRAINT OldXsactID_PK PRIMARY KEY ,xNewXsactID bigint NULL )", conn);

            // Each delete gets a 300-second timeout instead of the SqlCommand default of 30
            // seconds. The deletes on domains, domain joints, domain config and tracking config
            // keep rows whose domain ID is 1110 or less. Every other delete empties its table
            // completely.
            SqlCommand cmdTableDeleteDomains = new SqlCommand("DELETE FROM dbo.fxtb_Domains where xDomainID > 1110", conn);
            cmdTableDeleteDomains.CommandTimeout = 300;
            SqlCommand cmdTableDeleteDomainsJoint = new SqlCommand("DELETE FROM dbo.fxtb_Domains_Joints where xJntChildDomainID > 1110", conn);
            cmdTableDeleteDomainsJoint.CommandTimeout = 300;
            SqlCommand cmdTableDeleteDomainsCfg = new SqlCommand("DELETE FROM dbo.fxtb_Domains_Cfg where xDomainID > 1110", conn);
            cmdTableDeleteDomainsCfg.CommandTimeout = 300;
            // Clearing fxtb_Messages means that both the xIsPause lookup in
            // tmpsp_Msg_OB_Transact_cr and the owner update in tmpsp_Msg_FolderCtrl see only
            // messages created by the import.
            SqlCommand cmdTableDeleteMessages = new SqlCommand("DELETE FROM dbo.fxtb_Messages", conn);
            cmdTableDeleteMessages.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesOwners = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Owners", conn);
            cmdTableDeleteMessagesOwners.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesRec = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Track_Rec", conn);
            cmdTableDeleteMessagesRec.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXsact = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transacts", conn);
            cmdTableDeleteMessagesXsact.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXmit1 = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transmits_1", conn);
            cmdTableDeleteMessagesXmit1.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXmit2 = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transmits_2", conn);
            cmdTableDeleteMessagesXmit2.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXmit3 = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transmits_3", conn);
            cmdTableDeleteMessagesXmit3.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXmit4 = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transmits_4", conn);
            cmdTableDeleteMessagesXmit4.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXmit5 = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transmits_5", conn);
            cmdTableDeleteMessagesXmit5.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXmit6 = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transmits_6", conn);
            cmdTableDeleteMessagesXmit6.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMessagesXmitA = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Transmits_All", conn);
            cmdTableDeleteMessagesXmitA.CommandTimeout = 300;
            SqlCommand cmdTableDeleteDocuments = new SqlCommand("DELETE FROM dbo.fxtb_Documents", conn);
            cmdTableDeleteDocuments.CommandTimeout = 300;
            SqlCommand cmdTableDeleteDocumentsFolder = new SqlCommand("DELETE FROM dbo.fxtb_Documents_Folders", conn);
            cmdTableDeleteDocumentsFolder.CommandTimeout = 300;
            // Contacts, address books, addresses and group lists are emptied completely. The self
            // contact that tmpsp_Msg_IB_Transact_cr reads for xRecpCompName must therefore be
            // created by the import before inbound transactions are added.
            SqlCommand cmdTableDeleteContacts = new SqlCommand("DELETE FROM dbo.fxtb_Contacts", conn);
            cmdTableDeleteContacts.CommandTimeout = 300;
            SqlCommand cmdTableDeleteContactsAddrBooks = new SqlCommand("DELETE FROM dbo.fxtb_Contact_AddrBooks", conn);
            cmdTableDeleteContactsAddrBooks.CommandTimeout = 300;
            SqlCommand cmdTableDeleteContactsAddr = new SqlCommand("DELETE FROM dbo.fxtb_Contact_Addresses", conn);
            cmdTableDeleteContactsAddr.CommandTimeout = 300;
            SqlCommand cmdTableDeleteContactsGroup = new SqlCommand("DELETE FROM dbo.fxtb_Contact_Grouplist", conn);
            cmdTableDeleteContactsGroup.CommandTimeout = 300;
            SqlCommand cmdTableDeleteMsgTrackCfg = new SqlCommand("DELETE FROM dbo.fxtb_Msg_Track_Cfg where xdomainid > 1110", conn);
            cmdTableDeleteMsgTrackCfg.CommandTimeout = 300;
            // fxtb_WF_Render is emptied here. Each successful call to either transaction procedure
            // then adds one render row pointing at storage 107.
            SqlCommand cmdTableDeleteWfRender = new SqlCommand("DELETE FROM dbo.fxtb_WF_Render", conn);
            cmdTableDeleteWfRender.CommandTimeout = 300;
            // User config and group entries have no ID cutoff, unlike the domain tables, so every
            // user's rows are removed.
            SqlCommand cmdTableDeleteUsersCfg = new SqlCommand("DELETE FROM dbo.fxtb_Users_Cfg", conn);
            cmdTableDeleteUsersCfg.CommandTimeout = 300;
            SqlCommand cmdTableDeleteUsersGroup = new SqlCommand("DELETE FROM dbo.fxtb_Users_Group_Entrys", conn);
            cmdTableDeleteUsersGroup.CommandTimeout = 300;
            SqlCommand cmdTableDeletePersonalFolder = new SqlCommand("DELETE FROM dbo.fxtb_PersonalFolder", conn);
            cmdTableDeletePersonalFolder.CommandTimeout = 300;
            SqlCommand cmdTableDeleteTemplateCompts = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Template_Compts", conn);
            cmdTableDeleteTemplateCompts.CommandTimeout = 300;
            SqlCommand cmdTableDeleteRouteIBRules = new SqlCommand("DELETE FROM dbo.fxtb_Route_IB_Rules", conn);
            cmdTableDeleteRouteIBRules.CommandTimeout = 300;
            // Authentication profiles and email maps are cleared for all domains, including the
            // domains up to 1110 whose rows are kept above.
            SqlCommand cmdTableDeleteDomainsExtAuthProfiles = new SqlCommand("DELETE FROM dbo.fxtb_Domains_ExtAuth_Profiles", conn);
            cmdTableDeleteDomainsExtAuthProfiles.CommandTimeout = 300;
            SqlCommand cmdTableDeleteDomainsEmailMaps = new SqlCommand("DELETE FROM dbo.fxtb_Domains_Email_Maps", conn);
            cmdTableDeleteDomainsEmailMaps.CommandTimeout = 300;
            // Emptying fxtb_Messages_Docs means the MAX(xSeq)+1 lookup in tmpsp_Msg_Doc_Cr sees
            // only rows the import adds. The first document of each imported message therefore
            // gets sequence 1.
            SqlCommand cmdTableDeleteMessagesDocs = new SqlCommand("DELETE FROM dbo.fxtb_Messages_Docs", conn);
            cmdTableDeleteMessagesDocs.CommandTimeout = 300;
            SqlCommand cmdTableDeletePrinters = new SqlCommand("DELETE FROM dbo.fxtb_Printers", conn);
            cmdTableDeletePrinters.CommandTimeout = 300;
            // Storage Addition
            SqlCommand cmdTableDeleteStorage = new SqlCommand("DELETE FROM dbo.fxtb_Storage WHERE xStorageID = 107", conn);
            // Storage row 107 is deleted first, so the INSERT below always runs with no existing
            // row 107.
            cmdTableDeleteStorage.CommandTimeout = 300;
            // Copies xAddrRootPath from storage row 101, so the migration storage shares that
            // root; every other column is a fixed value. If row 101 does not exist, the SELECT
            // returns nothing and no row 107 is created. The transaction procedures still write
            // 107 into fxtb_WF_Render regardless.
            SqlCommand cmdTableStorageCr = new SqlCommand("INSERT INTO dbo.fxtb_Storage (xStorageID,xCrDate,xName,xLabel,xAddrRootPath,xAddrMaskPath,xDesc,xIsEditable,xIsSystem) SELECT 107,GETDATE(),N'MIGRATION',N'migration : files',xAddrRootPath,N'migrateFile',N'Migrated files',1,1 FROM dbo.fxtb_Storage WHERE xStorageID = 101",conn);
            cmdTableStorageCr.CommandTimeout = 300;

            // Creates one outbound message per call. If tb_Imp_Msg_Links already holds
            // @xOldMessageID, it returns -1 in each numeric output and empty paths, and inserts
            // nothing. Otherwise it inserts the message with type 1, folder 1003 and storage 105,
            // then resolves attachment storage for the new ID and saves the mask path on the
            // message. It optionally adds an owner row, writes a tracking record, and finally
            // links the old ID to the new one. A complete date in year 1900, such as '1900-01-01',
            // becomes NULL. @xResultID starts at 70 and becomes 72 on an insert error.
            SqlCommand cmdSprocMsgOBCr = new SqlCommand(@"CREATE PROCEDURE [dbo].[tmpsp_Msg_OB_cr]
                (
	                @xUserID bigint 
	                ,@xScheduleDate datetime 
	                ,@xSenderCompName nvarchar(200) 
	                ,@xSenderName nvarchar(100) 
	                ,@xSubject nvarchar(255) 
	                ,@xNote nvarchar(1000) 
	                ,@xOverflowNote nvarchar(4000) 
	                ,@xBillingCode nvarchar(256)  
	                ,@xWithMergeDoc bit 
	                ,@xPriority int
	                ,@xMsgOverallStatus int
	                ,@xCompleteDate datetime = NULL 
	                ,@xTrackValue varchar(255) 
	                ,@xMsgNo bigint 
	                ,@xCrDate datetime 
	                ,@xOldMessageID bigint 
	                ,@xIsInitOwnerStillOwn varchar(2) 
	                ,@xMessageID bigint OUTPUT 
	                ,@xAttachStoragePath nvarchar(1000) OUTPUT 
	                ,@xStorageID int OUTPUT 
	                ,@xMaskPath nvarchar(500) OUTPUT 
	                ,@xResultID int OUTPUT 
                )
                WITH ENCRYPTION AS 
                BEGIN
	                SET NOCOUNT ON; 
	                DECLARE @xRefNo bigint; 
	                --DECLARE @xCrDate datetime; 
	                DECLARE @xFolderID int;
	                DECLARE @xTrackCfgID bigint;
	                DECLARE @xTrackDisplayLabel nvarchar(255); 
                    DECLARE @xYear varchar(4); 
                    DECLARE @xIsCont bit;

                    SET @xIsCont = 1;
	                SET @xFolderID = 1002;
	                SET @xResultID = 70;
	                --SET @xCrDate = GETDATE();

                    IF EXISTS (SELECT * FROM dbo.tb_Imp_Msg_Links WITH (NOLOCK) WHERE xOldMsgID = @xOldMessageID) 
                        SET @xIsCont = 0;
                    
                    IF (@xIsCont = 1) begin 
	                    --EXEC dbo.fxsp_Sys_Seq_get 2,1,@xMsgNo OUTPUT;
	                    EXEC dbo.fxsp_Sys_Seq_get 5,1,@xRefNo OUTPUT;

                        SELECT @xYear = CONVERT(varchar(4),@xCompleteDate,121);
                        IF (@xYear = N'1900') 
                            SET @xCompleteDate = NULL;

	                    INSERT INTO dbo.fxtb_Messages 
	                    (
		                    xMsgNo 
		                    ,xMsgRefNo
		                    ,xCrDate 
		                    ,xScheduleDate
		                    ,xMsgTypeID
		                    ,xDomainID
		                    ,xUserID 
		                    ,xFolderID 
		                    ,xIsViewable
		                    ,xSenderCompName 
		                    ,xSenderName 
		                    ,xSubject 
		                    ,xNote 
		                    ,xOverflowNote 
		                    ,xBillingCode 
		                    ,xWithMergeDoc 
		                    ,xAttachStoragePath 
		                    ,xPriority 
		                    ,xStorageID 
		                    ,xCompleteDate 
	                    ) 
	                    VALUES 
	                    (	
		                    @xMsgNo 
		                    ,@xRefNo
		                    ,@xCrDate 
		                    ,ISNULL(@xScheduleDate,@xCrDate) 
		                    ,1
		                    ,ISNULL(dbo.fxfn_DomainID_get(@xUserID),0) 
		                    ,@xUserID
		                    ,1003
		                    ,1 
		                    ,ISNULL(@xSenderCompName,N'')  
		                    ,ISNULL(@xSenderName,N'')  
		                    ,ISNULL(@xSubject,N'') 
		                    ,ISNULL(@xNote,N'') 
		                    ,ISNULL(@xOverflowNote,N'')
		                    ,ISNULL(@xBillingCode,N'') 
		                    ,@xWithMergeDoc 
		                    ,N''
		                    ,@xPriority
		                    ,105
		                    ,@xCompleteDate   
	                    );
                    	
	                    IF (@@ERROR <> 0) 
		                    SET @xResultID = 72;

	                    SET @xMessageID = @@IDENTITY;
                    	
	                    SELECT @xStorageID = ISNULL(xStorageID,''),@xAttachStoragePath = ISNULL(xFullPath,''),@xMaskPath = ISNULL(xMaskPath,'') 
	                    FROM dbo.fxfn_Storage_Get(@xUserID,N'105.MESSAGE.ATTACHMENT',@xMessageID)

	                    UPDATE dbo.fxtb_Messages 
	                    SET xAttachStoragePath = @xMaskPath 
	                    WHERE xMessageID = @xMessageID;

	                    IF (@xIsInitOwnerStillOwn = N'1') begin 
		                    EXECUTE [dbo].[fxsp_Msg_Owner_cr] @xUserID,@xMessageID,1,@xFolderID,-1;
	                    end		

	                    SELECT @xTrackCfgID = xTrackCfgID, @xTrackDisplayLabel = xDisplayLabel FROM dbo.fxtb_Msg_Track_Cfg WITH (NOLOCK) WHERE xDomainID = ISNULL(dbo.fxfn_DomainID_get(@xUserID),0);

	                    EXECUTE dbo.fxsp_Msg_Track_Rec_cr @xMessageID,@xUserID,@xTrackCfgID,@xTrackDisplayLabel,@xTrackValue;

	                    INSERT INTO dbo.tb_Imp_Msg_Links (xOldMsgID,xNewMsgID,xMsgTypeID,xStoragePath) VALUES (@xOldMessageID,@xMessageID,1,@xAttachStoragePath); 
                    end 
                    ELSE begin 
                        SET @xMessageID = -1; 
	                    SET @xAttachStoragePath = ''; 
	                    SET @xStorageID = -1;
	                    SET @xMaskPath = ''; 
	                    SET @xResultID = -1;
                    end

	                RETURN;
                END", conn);

            // Creates one inbound message per call, with the same skip rule and -1 outputs as the
            // outbound procedure. The message is owned by the user named SYS-RECEIVE and stored
            // with type 2, folder 1001, priority 60 and subject 'Inbound Message'. @xCrDate is
            // used as the creation, schedule and completion date. An empty or NULL @xRemoteCSID
            // makes the sender name 'via fax'. Storage comes from '103.MESSAGE.INBOUND' with -1 in
            // place of a message ID, and the link row records type 0 and that full path.
            // @xResultID starts at 80 and becomes 81 on an insert error.
            SqlCommand cmdSprocMsgIBCr = new SqlCommand(@"CREATE PROCEDURE [dbo].[tmpsp_Msg_IB_cr] 
                (
	                @xRemoteCSID nvarchar(100) -- Incoming fax number as Sender Name 
	                ,@xCallingNumber nvarchar(100) 
	                ,@xCrDate datetime 
	                ,@xTrackValue nvarchar(255) 
	                ,@xMsgNo bigint 
	                ,@xOldMessageID bigint 	
	                ,@xIBStoragePath nvarchar(500) OUTPUT 
	                ,@xStorageID int OUTPUT 
	                ,@xMaskPath nvarchar(500) OUTPUT
	                ,@xNewMessageID bigint OUTPUT 
	                ,@xResultID int OUTPUT
                )
                WITH ENCRYPTION AS 
                BEGIN
	                SET NOCOUNT ON; 

	                --DECLARE @xMsgNo int; 
	                DECLARE @xRefNo int; 
	                --DECLARE @xCrDate datetime; 
	                DECLARE @xUserID bigint;
	                DECLARE @xSenderName nvarchar(255);
	                DECLARE @xTrackCfgID bigint;
	                DECLARE @xTrackDisplayLabel nvarchar(255); 
                    DECLARE @xIsCont bit;

                    SET @xIsCont = 1;
	                --SET @xCrDate = GETDATE();
	                SET @xResultID = 80;
	                SET @xSenderName = @xRemoteCSID;

                    IF EXISTS (SELECT * FROM dbo.tb_Imp_Msg_Links WITH (NOLOCK) WHERE xOldMsgID = @xOldMessageID)
                        SET @xIsCont = 0;                    

                    IF (@xIsCont = 1) begin 
	                    --EXEC dbo.fxsp_Sys_Seq_get 1,1,@xMsgNo OUTPUT;
	                    EXEC dbo.fxsp_Sys_Seq_get 4,1,@xRefNo OUTPUT;

	                    IF (@xSenderName = '' OR @xSenderName IS NULL) 
		                    SET @xSenderName = N'via fax';

	                    SELECT @xUserID = xUserID 
	                    FROM dbo.fxtb_Users WITH (NOLOCK) 
	                    WHERE xUserName = N'SYS-RECEIVE';

	                    INSERT INTO dbo.fxtb_Messages 
	                    (
		                    xMsgNo 
		                    ,xMsgRefNo
		                    ,xCrDate 
		                    ,xScheduleDate
		                    ,xMsgTypeID 	
		                    ,xDomainID
		                    ,xUserID 
	 	                    ,xFolderID 
		                    ,xIsViewable 
		                    ,xSenderCompName 
		                    ,xSenderName 
		                    ,xSubject 
		                    ,xNote 
		                    ,xOverflowNote
		                    ,xBillingCode 
		                    ,xWithMergeDoc 
		                    ,xPriority
		                    ,xAttachStoragePath
		                    ,xCompleteDate
	                    ) 
	                    VALUES 
	                    ( 
		                    @xMsgNo 
		                    ,@xRefNo
		                    ,@xCrDate
		                    ,@xCrDate
		                    ,2 
		                    ,dbo.fxfn_DomainID_get(@xUserID) 
		                    ,@xUserID
		                    ,1001
		                    ,1 
		                    ,N'' 
		                    ,@xSenderName  
		                    ,N'Inbound Message' 
		                    ,N'' 
		                    ,N''
		                    ,N'' 
		                    ,0
		                    ,60
		                    ,N''
		                    ,@xCrDate 
	                    ); 
	                    IF (@@ERROR <> 0) 
		                    SET @xResultID = 81;
                    	
	                    SET @xNewMessageID = @@IDENTITY;

	                    SELECT @xStorageID = xStorageID
			                    ,@xIBStoragePath = xFullPath 
			                    ,@xMaskPath = xMaskPath 
	                    FROM dbo.fxfn_Storage_get(@xUserID,N'103.MESSAGE.INBOUND',-1);
                    	
	                    SELECT @xTrackCfgID = xTrackCfgID, @xTrackDisplayLabel = xDisplayLabel FROM dbo.fxtb_Msg_Track_Cfg WITH (NOLOCK) WHERE xDomainID = ISNULL(dbo.fxfn_DomainID_get(@xUserID),0);

	                    EXECUTE dbo.fxsp_Msg_Track_Rec_cr @xNewMessageID,@xUserID,@xTrackCfgID,@xTrackDisplayLabel,@xTrackValue;

	                    INSERT INTO dbo.tb_Imp_Msg_Links (xOldMsgID,xNewMsgID,xMsgTypeID,xStoragePath) VALUES (@xOldMessageID,@xNewMessageID,0,@xIBStoragePath);
                    end 
                    ELSE begin 
                        SET @xIBStoragePath = N'';
	                    SET @xStorageID = -1; 
	                    SET @xMaskPath = N'';
	                    SET @xNewMessageID = -1;
	                    SET @xResultID = -1;
                    end

	                RETURN;
                END ", conn);

            // Adds one outbound transaction and one matching render row on storage 107. If
            // @xOldXsactID is already linked, it sets @xMsgTransactID and @xTemplateID to -1 and
            // inserts nothing. Address types 2 and 9 get format 'TIF' and a cleansed fax address;
            // any other type takes its format from fxfn_Split_CanonicalAddr_FMT, stored
            // upper-cased. If the parent message is paused, the status is forced to 23 whatever
            // was passed in. The template is always 1001 and the notify flag 0. The local CSID
            // falls back to 'WELSARIX' when no config value exists. A complete date in year 1900
            // becomes NULL.
            SqlCommand cmdSprocMsgOBXsactCr = new SqlCommand(@"CREATE PROCEDURE [dbo].[tmpsp_Msg_OB_Transact_cr] 
                (
	                @xUserID bigint 
	                ,@xMessageID bigint 
	                ,@xTransactStatus int 
	                ,@xTransactAsTypeID int   
	                ,@xRecpCompName nvarchar(200) 
	                ,@xRecpName nvarchar(100) 
	                ,@xMsgDisplayAddr nvarchar(255) 
	                ,@xMsgCanonicalAddr nvarchar(255) 
	                ,@xAddressTypeID int 
	                ,@xIncludeRawDoc bit 
	                ,@xFaxDialString nvarchar(50) 
	                ,@xOldXsactID bigint 
	                ,@xCrDate datetime 
	                ,@xCompleteDate datetime = NULL
	                ,@xOpFileName nvarchar(255) 
	                ,@xOpSizeBytes int 
	                ,@xPageCount int 
	                ,@xFullPath nvarchar(1000) 
	                ,@xMsgTransactID bigint OUTPUT 
	                ,@xIsNotifyTransaction bit OUTPUT 
	                ,@xTemplateID bigint OUTPUT
                )
                WITH ENCRYPTION AS 
                BEGIN
	                SET NOCOUNT ON;
	                DECLARE @xFaxCleansedAddr nvarchar(50);
	                DECLARE @xAddrFormatType nvarchar(10);
	                DECLARE @xIsMsgPause bit;
	                DECLARE @xDocumentID bigint; 
                    DECLARE @xYear varchar(4); 
                    DECLARE @xIsCont bit;
                
                    SET @xIsCont = 1;
	                SET @xFaxCleansedAddr = '';	

                    IF EXISTS (SELECT * FROM dbo.tb_Imp_MsgXsact_Links WITH (NOLOCK) WHERE xOldXsactID = @xOldXsactID) 
                        SET @xIsCont = 0;

                    IF (@xIsCont = 1) begin 
	                    IF (@xAddressTypeID = 2 OR @xAddressTypeID = 9) begin 
		                    SET @xAddrFormatType = N'TIF';
		                    SET @xFaxCleansedAddr = dbo.fxfn_Cleaner_Str(@xMsgCanonicalAddr); 
	                    end
	                    ELSE 
		                    SET @xAddrFormatType = dbo.fxfn_Split_CanonicalAddr_FMT(@xMsgCanonicalAddr);

	                    SET @xIsNotifyTransaction = 0;
	                    SET @xTemplateID = 1001;

	                    SELECT @xIsMsgPause = xIsPause 
	                    FROM dbo.fxtb_Messages WITH (NOLOCK) 
	                    WHERE xMessageID = @xMessageID; 

	                    IF (@xIsMsgPause = 1) 
		                    SET @xTransactStatus = 23;

	                    EXECUTE dbo.fxsp_Sys_Seq_get 8,1,@xDocumentID OUTPUT;

                        SELECT @xYear = CONVERT(varchar(4),@xCompleteDate,121);
                        IF (@xYear = N'1900') 
                            SET @xCompleteDate = NULL;

	                    INSERT INTO dbo.fxtb_Messages_Transacts 
	                    ( 
		                    xMessageID 
		                    ,xMsgTransactSeq
		                    ,xCrDate 
		                    ,xTemplateID
		                    ,xTransactStatus 
		                    ,xTransactAsTypeID
		                    ,xRecpCompName 
		                    ,xRecpName 
		                    ,xMsgDisplayAddr 
		                    ,xMsgCanonicalAddr	
		                    ,xAddrFormatType
		                    ,xAddressTypeID 
		                    ,xBaseAddrTypeID
		                    ,xIncludeRawDoc 
		                    ,xIsNotifyTransaction
		                    ,xLocalCSID 
		                    ,xFaxCleansedAddr
		                    ,xFaxDialString 
		                    ,xDocumentID 
		                    ,xProcessSignID 
		                    ,xMsgCompleteDate 
	                    ) 
	                    VALUES 
	                    (
		                    @xMessageID
		                    ,dbo.fxfn_Msg_XSACT_NextSeq_get(@xMessageID) 
		                    ,@xCrDate   
		                    ,@xTemplateID 
		                    ,@xTransactStatus  
		                    ,@xTransactAsTypeID
		                    ,@xRecpCompName 
		                    ,@xRecpName 
		                    ,@xMsgDisplayAddr 
		                    ,@xMsgCanonicalAddr 
		                    ,UPPER(@xAddrFormatType)
		                    ,@xAddressTypeID 
		                    ,dbo.fxfn_BaseAddrTypeID_get(@xAddressTypeID)
		                    ,@xIncludeRawDoc 
		                    ,@xIsNotifyTransaction 
		                    ,ISNULL(dbo.fxfn_CfgValue_get(@xUserID,N'FAX.SEND.LOCAL.CSID'),N'WELSARIX') 
		                    ,@xFaxCleansedAddr
		                    ,@xFaxDialString 
		                    ,@xDocumentID 
		                    ,1
		                    ,@xCompleteDate  
	                    );

	                    SET @xMsgTransactID = @@IDENTITY; 

	                    INSERT INTO dbo.tb_Imp_MsgXsact_Links (xOldXsactID,xNewXsactID) VALUES (@xOldXsactID,@xMsgTransactID);
	                    INSERT INTO dbo.fxtb_WF_Render (xRenderJobID,xCrDate,xSourceID,xSourceTypeID,xOpFileName,xOpFileExt,xOpSizeBytes,xPageCount,xFullPath,xStorageID,xRenderStatus) VALUES (-1,@xCrDate,@xDocumentID,2,dbo.fxfn_File_Name_get(@xOpFileName),dbo.fxfn_File_Ext_get(@xOpFileName),@xOpSizeBytes,@xPageCount,@xFullPath,107, 0)
                    end 
                    ELSE begin  
                        SET @xMsgTransactID = -1;
	                    SET @xIsNotifyTransaction = 0;
	                    SET @xTemplateID = -1;
                    end

	                RETURN;
                END ", conn);

            // Inbound counterpart of the procedure above, with the same skip rule and one
            // transaction plus one render row on storage 107. The recipient company is xCompName
            // of the owning user's self contact, or NULL when there is none because of the LEFT
            // JOIN. The recipient name is 'SYS-RECEIVE', and the display address is also stored as
            // the canonical address. Only address type 2 gets a cleansed fax address. The type-as
            // value is fixed at 301, the format at 'TIF', and the completion date equals @xCrDate.
            SqlCommand cmdSprocMsgIBXsactCr = new SqlCommand(@"CREATE PROCEDURE [dbo].[tmpsp_Msg_IB_Transact_cr] 
                (
	                @xMessageID bigint   
	                ,@xMsgDisplayAddr nvarchar(255) -- sender fax/email and etc....
	                ,@xAddressTypeID int 
	                ,@xCrDate datetime 
	                ,@xOldXsactID bigint 
	                ,@xTransactStatus int 
	                ,@xOpFileName nvarchar(255) 
	                ,@xOpSizeBytes int 
	                ,@xPageCount int 
	                ,@xFullPath nvarchar(1000) 
	                ,@xMsgTransactID bigint OUTPUT 
                )
                WITH ENCRYPTION AS 
                BEGIN
	                SET NOCOUNT ON;
	                DECLARE @xRecpCompName nvarchar(200); 
	                DECLARE @xUserID bigint;
	                DECLARE @xFaxCleansedAddr nvarchar(50);
	                DECLARE @xDocumentID bigint;
                    DECLARE @xIsCont bit;
                
                    SET @xIsCont = 1;
	                SET @xFaxCleansedAddr = '';	

                    IF EXISTS (SELECT * FROM dbo.tb_Imp_MsgXsact_Links WITH (NOLOCK) WHERE xOldXsactID = @xOldXsactID) 
                        SET @xIsCont = 0;

	                IF (@xIsCont = 1) BEGIN 
	                    SELECT @xRecpCompName = c.xCompName
	                    FROM dbo.fxtb_Messages m WITH (NOLOCK) 
			                    LEFT JOIN dbo.fxtb_Contacts c WITH (NOLOCK) ON (m.xUserID = c.xUserID AND c.xIsSelfContact = 1)
	                    WHERE m.xMessageID = @xMessageID;  


	                    IF (@xAddressTypeID = 2) begin 
		                    SET @xFaxCleansedAddr = dbo.fxfn_Cleaner_Str(@xMsgDisplayAddr);
	                    end

	                    EXECUTE dbo.fxsp_Sys_Seq_get 8,1,@xDocumentID OUTPUT;

	                    INSERT INTO [dbo].[fxtb_Messages_Transacts] 
	                    ( 
		                    xMessageID 
		                    ,xMsgTransactSeq
		                    ,xCrDate 
		                    ,xTransactStatus 
		                    ,xMsgCompleteDate 
		                    ,xTransactAsTypeID 
		                    ,xRecpCompName 
		                    ,xRecpName 
		                    ,xMsgDisplayAddr 
		                    ,xMsgCanonicalAddr
		                    ,xAddrFormatType	
		                    ,xFaxCleansedAddr
		                    ,xAddressTypeID 
		                    ,xBaseAddrTypeID  
		                    ,xIsNotifyTransaction
		                    ,xLocalCSID 
		                    ,xDocumentID
		                    ,xProcessSignID
	                    ) 
	                    VALUES 
	                    (
		                    @xMessageID 
		                    ,dbo.fxfn_Msg_XSACT_NextSeq_get(@xMessageID)
		                    ,@xCrDate 
		                    ,@xTransactStatus   
		                    ,@xCrDate
		                    ,301
		                    ,@xRecpCompName 
		                    ,N'SYS-RECEIVE'
		                    ,@xMsgDisplayAddr 
		                    ,@xMsgDisplayAddr 
		                    ,N'TIF'
		                    ,@xFaxCleansedAddr
		                    ,@xAddressTypeID 
		                    ,dbo.fxfn_BaseAddrTypeID_get(@xAddressTypeID)
		                    ,0
		                    ,N''
		                    ,@xDocumentID
		                    ,1
	                    );

	                    SET @xMsgTransactID = @@IDENTITY; 

	                    INSERT INTO dbo.tb_Imp_MsgXsact_Links (xOldXsactID,xNewXsactID) VALUES (@xOldXsactID,@xMsgTransactID);
	                    INSERT INTO dbo.fxtb_WF_Render (xRenderJobID,xCrDate,xSourceID,xSourceTypeID,xOpFileName,xOpFileExt,xOpSizeBytes,xPageCount,xFullPath,xStorageID,xRenderStatus) VALUES (-1,@xCrDate,@xDocumentID,2,dbo.fxfn_File_Name_get(@xOpFileName),dbo.fxfn_File_Ext_get(@xOpFileName),@xOpSizeBytes,@xPageCount,@xFullPath,107,0);
                    end 
                    ELSE begin 
                        SET @xMsgTransactID = -1;
                    end

	                RETURN;
                END ", conn);

            // Sets the folder and process sign on one owner row. A nonzero @xOldPFolderID is
            // translated through tb_Imp_PFolder_Links. Otherwise type 0 gives folder 1001 and type
            // 1 gives 1003, matching the link types and folders the create procedures use. Process
            // sign 8 or 12 then overrides that with 1007; for example, type 1 with sign 12 gives
            // 1003 and then 1007. When the old folder has no mapping, or the type is neither 0 nor
            // 1 and the sign is neither 8 nor 12, @xFolderID stays NULL and the UPDATE writes
            // NULL.
            SqlCommand cmdSprocMsgFolderCtrl = new SqlCommand(@"CREATE PROCEDURE [dbo].[tmpsp_Msg_FolderCtrl] 
                (
	                @xOldPFolderID bigint 
	                ,@xMsgTypeID int 
	                ,@xProcessSignID int 
	                ,@xMessageID bigint 
	                ,@xUserID bigint 
                )
                WITH ENCRYPTION AS 
                BEGIN 
	                DECLARE @xFolderID bigint; 

	                IF (@xOldPFolderID <> 0) begin 
		                SELECT @xFolderID = xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WITH (NOLOCK) WHERE xOldPFolderID = @xOldPFolderID; 
	                end
	                ELSE begin 
		                IF (@xMsgTypeID = 0) 
			                SET @xFolderID = 1001; 

		                IF (@xMsgTypeID = 1) 
			                SET @xFolderID = 1003;

		                IF (@xProcessSignID = 8 OR @xProcessSignID = 12) 
			                SET @xFolderID = 1007;
	                end

	                UPDATE dbo.fxtb_Messages_Owners SET xFolderID = @xFolderID, xProcessSignID = @xProcessSignID WHERE xMessageID = @xMessageID AND xUserID = @xUserID;
                END ", conn);


            // Indexes fxtb_Messages_Owners on (xUserID, xMessageID), the same pair that
            // tmpsp_Msg_FolderCtrl filters on. With DROP_EXISTING OFF, creation fails if an index
            // with this name already exists.
            SqlCommand createMsgOwnTempIdx = new SqlCommand(@"CREATE NONCLUSTERED INDEX [fxtb_Messages_Owners_tmp_idx_01] ON [dbo].[fxtb_Messages_Owners] 
                (
	                [xUserID] ASC,
	                [xMessageID] ASC
                )WITH (STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]", conn);

            // Attaches one document to a message. Its sequence is the highest xSeq already stored
            // for that message plus one, or 1 when there is none; for example, existing sequences
            // 1 and 2 give 3. When a storage ID is given, every occurrence of that storage's root
            // is removed from the path and one leading backslash is dropped. For example, root
            // 'D:\Store' and path 'D:\Store\a\b.tif' give 'a\b.tif'. For an attachment that is not
            // ad hoc, this relative path is matched against fxtb_Documents.xUploadPath to find
            // xServDocumentID. The stored name is @xFileName + @xFileExt, so 'scan' with '.tif'
            // gives 'scan.tif'.
            SqlCommand cmdSprocMsgDocCr = new SqlCommand(@"CREATE PROCEDURE [dbo].[tmpsp_Msg_Doc_Cr] 
                (	
	                @xDocumentID bigint
	                ,@xMessageID bigint 
	                ,@xIsMerge bit 
	                ,@xIsAdhocAttach bit 
	                ,@xFileName nvarchar(125) 
	                ,@xFileExt nvarchar(10)
	                ,@xPageCount int 
	                ,@xAttachSourcePath nvarchar(1000) 
	                ,@xStorageID int 
                ) 
                WITH ENCRYPTION AS 
                BEGIN 
	                SET NOCOUNT ON; 
	                DECLARE @xNextSeq int;	
	                DECLARE @xServDocumentID bigint;

	                SELECT @xNextSeq = MAX(a.xSeq) + 1 
	                FROM dbo.fxtb_Messages_Docs a WITH (NOLOCK) 
	                WHERE a.xMessageID = @xMessageID;	

	                IF (@xStorageID IS NOT NULL) begin 
		                SET @xAttachSourcePath = REPLACE(@xAttachSourcePath,ISNULL(dbo.fxfn_Storage_Root_get(@xStorageID),''),N'');
		                IF (SUBSTRING(@xAttachSourcePath,1,1) = '\') 
			                SET @xAttachSourcePath = SUBSTRING(@xAttachSourcePath,2,500);
	                end

	                IF (@xIsAdHocAttach = 0) begin 
		                SELECT @xServDocumentID = xDocumentID 
		                FROM dbo.fxtb_Documents WITH (NOLOCK) 
		                WHERE xUploadPath = @xAttachSourcePath;
	                end
                	
	                INSERT INTO dbo.fxtb_Messages_Docs 
	                ( 
		                xDocumentID
		                ,xMessageID 
		                ,xSeq 
		                ,xIsMerge  
		                ,xIsAdHocAttach 
		                ,xServDocumentID  
		                ,xFileName 
		                ,xFileNameExt 
		                ,xPageCount 
		                ,xAttachSourcePath 
		                ,xStorageID 
	                ) 
	                VALUES 
	                ( 
		                @xDocumentID
		                ,@xMessageID 
		                ,ISNULL(@xNextSeq,1) 
		                ,@xIsMerge
		                ,@xIsAdHocAttach 
		                ,@xServDocumentID  
		                ,@xFileName + @xFileExt  
		                ,@xFileExt  
		                ,@xPageCount 
		                ,ISNULL(@xAttachSourcePath,'') 
		                ,@xStorageID 
	                );

	                RETURN;
                END ", conn);

            // The try block runs every statement in this fixed order. The CREATE TABLE, CREATE
            // PROCEDURE and CREATE INDEX statements require that their objects do not exist yet.
            // If any statement throws, every later step is skipped, while the steps already run
            // stay in effect because no transaction wraps them.
            try
            {
                // Because the connection is opened inside the try block, a failure to connect is
                // also caught and shown in the message box.
                conn.Open();
                // The mapping tables are created before any data is deleted. A failure here
                // therefore leaves the fxtb_* tables untouched.
                domLinksCrt.ExecuteNonQuery();
                domDocLinksCrt.ExecuteNonQuery();
                usrDocFolderLinksCrt.ExecuteNonQuery();
                cntABLnkCrt.ExecuteNonQuery();
                cntDefABLnkCrt.ExecuteNonQuery();
                usrDocLinksCrt.ExecuteNonQuery();
                cntLinksCrt.ExecuteNonQuery();
                cntAddrLinksCrt.ExecuteNonQuery();
                msgLinksCrt.ExecuteNonQuery();
                pfLinksCrt.ExecuteNonQuery();
                msgXsactLinksCrt.ExecuteNonQuery();
                // The deletes run one table at a time with no transaction. A timeout or constraint
                // error partway through leaves the earlier tables empty and the later ones as they
                // were.
                cmdTableDeleteDomains.ExecuteNonQuery();
                cmdTableDeleteDomainsJoint.ExecuteNonQuery();
                cmdTableDeleteDomainsCfg.ExecuteNonQuery();
                cmdTableDeleteMessages.ExecuteNonQuery();
                cmdTableDeleteMessagesOwners.ExecuteNonQuery();
                cmdTableDeleteMessagesRec.ExecuteNonQuery();
                cmdTableDeleteMessagesXsact.ExecuteNonQuery();
                cmdTableDeleteMessagesXmit1.ExecuteNonQuery();
                cmdTableDeleteMessagesXmit2.ExecuteNonQuery();
                cmdTableDeleteMessagesXmit3.ExecuteNonQuery();
                cmdTableDeleteMessagesXmit4.ExecuteNonQuery();
                cmdTableDeleteMessagesXmit5.ExecuteNonQuery();
                cmdTableDeleteMessagesXmit6.ExecuteNonQuery();
                cmdTableDeleteMessagesXmitA.ExecuteNonQuery();
                cmdTableDeleteDocuments.ExecuteNonQuery();
                cmdTableDeleteDocumentsFolder.ExecuteNonQuery();
                cmdTableDeleteContacts.ExecuteNonQuery();
                cmdTableDeleteContactsAddrBooks.ExecuteNonQuery();
                cmdTableDeleteContactsAddr.ExecuteNonQuery();
                cmdTableDeleteContactsGroup.ExecuteNonQuery();
                cmdTableDeleteMsgTrackCfg.ExecuteNonQuery();
                cmdTableDeleteWfRender.ExecuteNonQuery();
                cmdTableDeleteUsersCfg.ExecuteNonQuery();
                cmdTableDeleteUsersGroup.ExecuteNonQuery();
                cmdTableDeletePersonalFolder.ExecuteNonQuery();
                cmdTableDeleteTemplateCompts.ExecuteNonQuery();
                cmdTableDeleteRouteIBRules.ExecuteNonQuery();
                cmdTableDeleteDomainsExtAuthProfiles.ExecuteNonQuery();
                cmdTableDeleteDomainsEmailMaps.ExecuteNonQuery();
                cmdTableDeleteMessagesDocs.ExecuteNonQuery();
                cmdTableDeletePrinters.ExecuteNonQuery();

                // Storage addition
                cmdTableDeleteStorage.ExecuteNonQuery();
                // Runs right after the delete of row 107, so together the two statements leave one
                // fresh row 107 copied from row 101.
                cmdTableStorageCr.ExecuteNonQuery();

                // These statements only define the procedures. They run later, when the import
                // calls them, and each reads and writes the mapping tables created above.
                cmdSprocMsgOBCr.ExecuteNonQuery();
                cmdSprocMsgIBCr.ExecuteNonQuery();
                cmdSprocMsgOBXsactCr.ExecuteNonQuery();
                cmdSprocMsgIBXsactCr.ExecuteNonQuery();
                cmdSprocMsgFolderCtrl.ExecuteNonQuery();
                // The index is built after fxtb_Messages_Owners has been emptied, so it starts on
                // an empty table.
                createMsgOwnTempIdx.ExecuteNonQuery();
                // Last step in the try block; reaching it means every statement above succeeded.
                cmdSprocMsgDocCr.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // The exception is only displayed, with its stack trace. The method still returns
                // normally, so the caller gets no signal that setup stopped partway.
                System.Windows.Forms.MessageBox.Show(e.Message + " - " + e.StackTrace);
            }
            finally
            {
                // Cleanup runs whether or not a step failed. Each command is cleared and disposed
                // before the shared connection is closed.
                domLinksCrt.Parameters.Clear();
                domDocLinksCrt.Parameters.Clear();
                usrDocFolderLinksCrt.Parameters.Clear();
                cntABLnkCrt.Parameters.Clear();
                cntDefABLnkCrt.Parameters.Clear();
                usrDocLinksCrt.Parameters.Clear();
                cntLinksCrt.Parameters.Clear();
                cntAddrLinksCrt.Parameters.Clear();
                msgLinksCrt.Parameters.Clear();
                pfLinksCrt.Parameters.Clear();
                msgXsactLinksCrt.Parameters.Clear();
                cmdTableDeleteDomains.Parameters.Clear();
                cmdTableDeleteDomainsJoint.Parameters.Clear();
                cmdTableDeleteDomainsCfg.Parameters.Clear();
                cmdTableDeleteMessages.Parameters.Clear();
                cmdTableDeleteMessagesOwners.Parameters.Clear();
                cmdTableDeleteMessagesRec.Parameters.Clear();
                cmdTableDeleteMessagesXsact.Parameters.Clear();
                cmdTableDeleteMessagesXmit1.Parameters.Clear();
                cmdTableDeleteMessagesXmit2.Parameters.Clear();
                cmdTableDeleteMessagesXmit3.Parameters.Clear();
                cmdTableDeleteMessagesXmit4.Parameters.Clear();
                cmdTableDeleteMessagesXmit5.Parameters.Clear();
                cmdTableDeleteMessagesXmit6.Parameters.Clear();
                cmdTableDeleteMessagesXmitA.Parameters.Clear();
                cmdTableDeleteDocuments.Parameters.Clear();
                cmdTableDeleteDocumentsFolder.Parameters.Clear();
                cmdTableDeleteContacts.Parameters.Clear();
                cmdTableDeleteContactsAddrBooks.Parameters.Clear();
                cmdTableDeleteContactsAddr.Parameters.Clear();
                cmdTableDeleteContactsGroup.Parameters.Clear();
                cmdTableDeleteMsgTrackCfg.Parameters.Clear();
                cmdTableDeleteWfRender.Parameters.Clear();
                cmdTableDeleteUsersCfg.Parameters.Clear();
                cmdTableDeleteUsersGroup.Parameters.Clear();
                cmdTableDeletePersonalFolder.Parameters.Clear();
                cmdTableDeleteTemplateCompts.Parameters.Clear();
                cmdTableDeleteRouteIBRules.Parameters.Clear();
                cmdTableDeleteDomainsExtAuthProfiles.Parameters.Clear();
                cmdTableDeleteDomainsEmailMaps.Parameters.Clear();
                cmdTableDeleteMessagesDocs.Parameters.Clear();
                cmdTableDeletePrinters.Parameters.Clear();
                // Storage addition
                cmdTableDeleteStorage.Parameters.Clear();
                cmdTableStorageCr.Parameters.Clear();

                cmdSprocMsgOBCr.Parameters.Clear();
                cmdSprocMsgIBCr.Parameters.Clear();
                cmdSprocMsgOBXsactCr.Parameters.Clear();
                cmdSprocMsgIBXsactCr.Parameters.Clear();
                cmdSprocMsgFolderCtrl.Parameters.Clear();
                createMsgOwnTempIdx.Parameters.Clear();
                cmdSprocMsgDocCr.Parameters.Clear();

                // Disposing the commands does not close conn; that happens last, below.
                domLinksCrt.Dispose();
                domDocLinksCrt.Dispose();
                usrDocFolderLinksCrt.Dispose();
                cntABLnkCrt.Dispose();
                cntDefABLnkCrt.Dispose();
                usrDocLinksCrt.Dispose();
                cntLinksCrt.Dispose();
                cntAddrLinksCrt.Dispose();
                msgLinksCrt.Dispose();
                pfLinksCrt.Dispose();
                msgXsactLinksCrt.Dispose();
                cmdTableDeleteDomains.Dispose();
                cmdTableDeleteDomainsJoint.Dispose();
                cmdTableDeleteDomainsCfg.Dispose();
                cmdTableDeleteMessages.Dispose();
                cmdTableDeleteMessagesOwners.Dispose();
                cmdTableDeleteMessagesRec.Dispose();
                cmdTableDeleteMessagesXsact.Dispose();
                cmdTableDeleteMessagesXmit1.Dispose();
                cmdTableDeleteMessagesXmit2.Dispose();
                cmdTableDeleteMessagesXmit3.Dispose();
                cmdTableDeleteMessagesXmit4.Dispose();
                cmdTableDeleteMessagesXmit5.Dispose();
                cmdTableDeleteMessagesXmit6.Dispose();
                cmdTableDeleteMessagesXmitA.Dispose();
                cmdTableDeleteDocuments.Dispose();
                cmdTableDeleteDocumentsFolder.Dispose();
                cmdTableDeleteContacts.Dispose();
                cmdTableDeleteContactsAddrBooks.Dispose();
                cmdTableDeleteContactsAddr.Dispose();
                cmdTableDeleteContactsGroup.Dispose();
                cmdTableDeleteMsgTrackCfg.Dispose();
                cmdTableDeleteWfRender.Dispose();
                cmdTableDeleteUsersCfg.Dispose();
                cmdTableDeleteUsersGroup.Dispose();
                cmdTableDeletePersonalFolder.Dispose();
                cmdTableDeleteTemplateCompts.Dispose();
                cmdTableDeleteRouteIBRules.Dispose();
                cmdTableDeleteDomainsExtAuthProfiles.Dispose();
                cmdTableDeleteDomainsEmailMaps.Dispose();
                cmdTableDeleteMessagesDocs.Dispose();
                cmdTableDeletePrinters.Dispose();
                // Storage addition
                cmdTableDeleteStorage.Dispose();
                cmdTableStorageCr.Dispose();

                cmdSprocMsgOBCr.Dispose();
                cmdSprocMsgIBCr.Dispose();
                cmdSprocMsgOBXsactCr.Dispose();
                cmdSprocMsgIBXsactCr.Dispose();
                cmdSprocMsgFolderCtrl.Dispose();
                createMsgOwnTempIdx.Dispose();
                cmdSprocMsgDocCr.Dispose();
               
                // Close followed by Dispose releases the shared connection, including the case
                // where Open itself failed in the try block.
                conn.Close();
                conn.Dispose();
            }
        }
    }
}

-- Stands in for the host database gartevio's own objects (the target system's fxtb_* tables, fxsp_* procedures, fxfn_* functions and seed rows), used because no SQL Server runs here.
-- Only the objects the importers (ImportWelsaRix*.cs, ImportRF.cs) and their tmpsp_* procedures reach, in plain T-SQL.
-- The stand-in replaces the token $(DataFolder) with its data folder before it runs this script.

----------------------------------------------------------------------------------------------------
-- Tables
----------------------------------------------------------------------------------------------------

CREATE TABLE dbo.fxtb_System_Ver
(
    xVersionName nvarchar(100) NULL
    ,xVersionNo nvarchar(50) NULL
)
GO

CREATE TABLE dbo.fxtb_System_Seq
(
    xSeqID int PRIMARY KEY
    ,xSeqValue bigint NULL
)
GO

CREATE TABLE dbo.fxtb_Storage
(
    xStorageID int PRIMARY KEY
    ,xCrDate datetime NULL
    ,xName nvarchar(100) NULL
    ,xLabel nvarchar(255) NULL
    ,xAddrRootPath nvarchar(500) NULL
    ,xAddrMaskPath nvarchar(500) NULL
    ,xDesc nvarchar(255) NULL
    ,xIsEditable bit NULL
    ,xIsSystem bit NULL
)
GO

CREATE TABLE dbo.fxtb_Domains
(
    xDomainID bigint PRIMARY KEY
    ,xParentDomainID bigint NULL
    ,xDomainName nvarchar(100) NULL
    ,xDomainDesc nvarchar(100) NULL
    ,xSyncObjectID nvarchar(255) NULL
    ,xDomainCrDate datetime NULL
    ,xDomainChgDate datetime NULL
    ,xIsActive bit NULL
)
GO

CREATE TABLE dbo.fxtb_Domains_Joints
(
    xJntParentDomainID bigint NULL
    ,xJntChildDomainID bigint NULL
)
GO

CREATE TABLE dbo.fxtb_Domains_Cfg
(
    xDomainID bigint NULL
    ,xConfigID nvarchar(50) NULL
    ,xConfigCatgID int NULL
    ,xIsSet bit NULL
    ,xValue nvarchar(2000) NULL
)
GO

CREATE TABLE dbo.fxtb_Domains_ExtAuth_Profiles
(
    xDomainID bigint NULL
    ,xIsExtAuthOn bit NULL
    ,xExtAuthServer nvarchar(100) NULL
    ,xExtAuthDomain nvarchar(255) NULL
    ,xExtAuthUserName nvarchar(100) NULL
    ,xExtAuthPwd nvarchar(255) NULL
    ,xExtAuthType nvarchar(50) NULL
    ,xExtAuthProvider nvarchar(25) NULL
    ,xExtAuthOrgUnit nvarchar(255) NULL
    ,xExtAuthSecGroup nvarchar(255) NULL
    ,xExtAuthFilter nvarchar(255) NULL
    ,xSyncMode int NULL
    ,xSyncType int NULL
    ,xIsAutoSyncActive bit NULL
    ,xIsIncludeSubDomain bit NULL
    ,xDefaultUserPwd nvarchar(255) NULL
    ,xDefaultPreferAddrTypeID int NULL
    ,xIntervalType nvarchar(10) NULL
    ,xIntervalValue nvarchar(10) NULL
    ,xAutoSyncNextDate datetime NULL
    ,xCustomAttr nvarchar(255) NULL
    ,xPriority int NULL
    ,xPrefixAppend nvarchar(255) NULL
    ,xMaxLength int NULL
    ,xNewUserIBRHandle int NULL
    ,xExistUserIBRHandle int NULL
    ,xDelUserHandle int NULL
    ,xDelDomainHandle int NULL
    ,xUserNameFormat int NULL
    ,xExchangeServer nvarchar(255) NULL
    ,xExchangeVersion nvarchar(15) NULL
    ,xFbaEnable bit NULL
)
GO

CREATE TABLE dbo.fxtb_Domains_Email_Maps
(
    xMapID int PRIMARY KEY
    ,xIsActive bit NULL
    ,xDomainID bigint NULL
    ,xExtDomain nvarchar(256) NULL
    ,xIsAllowSubDomainSrch bit NULL
    ,xIsAllowAnonymousUser bit NULL
    ,xAnonymousUserID bigint NULL
)
GO

CREATE TABLE dbo.fxtb_Msg_Track_Cfg
(
    xTrackCfgID bigint PRIMARY KEY
    ,xDomainID bigint NULL
    ,xDisplayLabel nvarchar(255) NULL
)
GO

CREATE TABLE dbo.fxtb_Users
(
    xUserID bigint PRIMARY KEY
    ,xDomainID bigint NULL
    ,xUserName nvarchar(255) NULL
    ,xUserPwd nvarchar(255) NULL
    ,xRoleID tinyint NULL
    ,xUserTypeID int NULL
    ,xIsExternalAuth tinyint NULL
    ,xIsUserActive tinyint NULL
    ,xUserCrDate datetime NULL
    ,xSyncObjectID nvarchar(255) NULL
    ,xDesc nvarchar(255) NULL
    ,xSyncUserName nvarchar(255) NULL
)
GO

CREATE TABLE dbo.fxtb_Users_Cfg
(
    xUserID bigint NULL
    ,xConfigID nvarchar(50) NULL
    ,xIsSet bit NULL
    ,xValue nvarchar(1000) NULL
)
GO

CREATE TABLE dbo.fxtb_Users_Group_Entrys
(
    xGroupID bigint NULL
    ,xUserID bigint NULL
)
GO

CREATE TABLE dbo.fxtb_Contact_AddrBooks
(
    xAddrBookID int PRIMARY KEY
    ,xUserID bigint NULL
    ,xDomainID bigint NULL
    ,xAddrBookName nvarchar(100) NULL
    ,xAddrBookDesc nvarchar(100) NULL
    ,xVisibilityID int NULL
    ,xIsAddrBookExt bit NULL
    ,xAddrBookConnTypeID int NULL
    ,xAddrBookConnStr nvarchar(1000) NULL
    ,xQueryExpr nvarchar(3000) NULL
)
GO

CREATE TABLE dbo.fxtb_Contacts
(
    xContactID bigint PRIMARY KEY
    ,xUserID bigint NULL
    ,xAddrBookID int NULL
    ,xIsSelfContact bit NULL
    ,xIsGroup bit NULL
    ,xDisplayName nvarchar(50) NULL
    ,xFirstName nvarchar(50) NULL
    ,xMiddleName nvarchar(50) NULL
    ,xLastName nvarchar(50) NULL
    ,xCompName nvarchar(200) NULL
    ,xIsContactGrpViewOnly bit NULL
    ,xVisibilityID int NULL
    ,xPreferAddressTypeID int NULL
    ,xSyncObjectID nvarchar(255) NULL
    ,xIsRRFOn bit NULL
    ,xIsRRSOn bit NULL
    ,xDesc nvarchar(255) NULL
)
GO

CREATE TABLE dbo.fxtb_Contact_Addresses
(
    xAddressID bigint PRIMARY KEY
    ,xContactID bigint NULL
    ,xAddressTypeID int NULL
    ,xIsPrimary bit NULL
    ,xUseInInboundNotify bit NULL
    ,xUseInOutboundNotify bit NULL
    ,xDisplayAddress nvarchar(255) NULL
    ,xCanonicalAddress nvarchar(400) NULL
    ,xIsSync bit NULL
)
GO

CREATE TABLE dbo.fxtb_Contact_GroupList
(
    xGroupContactID bigint NULL
    ,xContactID bigint NULL
    ,xAddressID bigint NULL
)
GO

CREATE TABLE dbo.fxtb_Documents_Folders
(
    xDocFolderID int PRIMARY KEY
    ,xUserID bigint NULL
    ,xDocFolderName nvarchar(150) NULL
    ,xParentFolderID int NULL
    ,xIsDefault bit NULL
)
GO

CREATE TABLE dbo.fxtb_Documents
(
    xDocumentID bigint NULL
    ,xUserID bigint NULL
    ,xDocFolderID int NULL
    ,xDocTypeID int NULL
    ,xDocName nvarchar(255) NULL
    ,xDocFileExt nvarchar(20) NULL
    ,xUploadPath nvarchar(1000) NULL
    ,xIsMerge bit NULL
    ,xDesc nvarchar(100) NULL
    ,xVisibilityID int NULL
    ,xSizeBytes int NULL
    ,xStorageID int NULL
)
GO

CREATE TABLE dbo.fxtb_PersonalFolder
(
    xFolderID int PRIMARY KEY
    ,xUserID bigint NULL
    ,xFolderName nvarchar(100) NULL
    ,xParentFolderID int NULL
)
GO

CREATE TABLE dbo.fxtb_Messages
(
    xMessageID bigint IDENTITY(1,1) PRIMARY KEY
    ,xMsgNo bigint NULL
    ,xMsgRefNo bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xMsgTypeID int NULL
    ,xDomainID bigint NULL
    ,xUserID bigint NULL
    ,xFolderID int NULL
    ,xIsViewable bit NULL
    ,xSenderCompName nvarchar(255) NULL
    ,xSenderName nvarchar(255) NULL
    ,xSubject nvarchar(1500) NULL
    ,xNote nvarchar(1000) NULL
    ,xOverflowNote nvarchar(4000) NULL
    ,xBillingCode nvarchar(256) NULL
    ,xWithMergeDoc bit NULL
    ,xAttachStoragePath nvarchar(1000) NULL
    ,xPriority int NULL
    ,xStorageID int NULL
    ,xCompleteDate datetime NULL
    ,xIsPause bit NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Owners
(
    xUserID bigint NULL
    ,xDomainID bigint NULL
    ,xMessageID bigint NULL
    ,xGrantOwnerType int NULL
    ,xProcessSignID int NULL
    ,xFolderID bigint NULL
    ,xIsDeleted bit NULL
    ,xGrantByUserID bigint NULL
    ,xCrDate datetime NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Track_Rec
(
    xMessageID bigint NULL
    ,xUserID bigint NULL
    ,xTrackCfgID bigint NULL
    ,xTrackDisplayLabel nvarchar(255) NULL
    ,xTrackValue nvarchar(255) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transacts
(
    xMsgTransactID bigint IDENTITY(1,1) PRIMARY KEY
    ,xMessageID bigint NULL
    ,xMsgTransactSeq int NULL
    ,xCrDate datetime NULL
    ,xTemplateID bigint NULL
    ,xTransactStatus int NULL
    ,xTransactAsTypeID int NULL
    ,xRecpCompName nvarchar(200) NULL
    ,xRecpName nvarchar(150) NULL
    ,xMsgDisplayAddr nvarchar(255) NULL
    ,xMsgCanonicalAddr nvarchar(255) NULL
    ,xAddrFormatType nvarchar(10) NULL
    ,xAddressTypeID int NULL
    ,xBaseAddrTypeID int NULL
    ,xIncludeRawDoc bit NULL
    ,xIsNotifyTransaction bit NULL
    ,xLocalCSID nvarchar(255) NULL
    ,xFaxCleansedAddr nvarchar(255) NULL
    ,xFaxDialString nvarchar(100) NULL
    ,xDocumentID bigint NULL
    ,xProcessSignID int NULL
    ,xMsgCompleteDate datetime NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_1
(
    xMsgTransmitID bigint PRIMARY KEY
    ,xMsgTransactID bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xPriority int NULL
    ,xAttemptMaxNo int NULL
    ,xAttemptNo int NULL
    ,xPageCountInit int NULL
    ,xPageCountSent int NULL
    ,xTransmitStatus int NULL
    ,xCompleteDate datetime NULL
    ,xFaxProtocol nvarchar(50) NULL
    ,xTransmitSpeed nvarchar(50) NULL
    ,xCallDuration int NULL
    ,xTransmitDuration int NULL
    ,xFaxResolution nvarchar(50) NULL
    ,xRemoteCSID nvarchar(100) NULL
    ,xRoutingInfo nvarchar(100) NULL
    ,xCompressionMode nvarchar(256) NULL
    ,xErrorID int NULL
    ,xErrorInfo nvarchar(150) NULL
    ,xCallingNumber nvarchar(255) NULL
    ,xPortNo int NULL
    ,xStartPageNo int NULL
    ,xFaxDialString nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_2
(
    xMsgTransmitID bigint PRIMARY KEY
    ,xMsgTransactID bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xPriority int NULL
    ,xAttemptMaxNo int NULL
    ,xAttemptNo int NULL
    ,xPageCountInit int NULL
    ,xPageCountSent int NULL
    ,xTransmitStatus int NULL
    ,xCompleteDate datetime NULL
    ,xFaxProtocol nvarchar(50) NULL
    ,xTransmitSpeed nvarchar(50) NULL
    ,xCallDuration int NULL
    ,xTransmitDuration int NULL
    ,xFaxResolution nvarchar(50) NULL
    ,xRemoteCSID nvarchar(100) NULL
    ,xRoutingInfo nvarchar(100) NULL
    ,xCompressionMode nvarchar(256) NULL
    ,xErrorID int NULL
    ,xErrorInfo nvarchar(150) NULL
    ,xCallingNumber nvarchar(255) NULL
    ,xPortNo int NULL
    ,xStartPageNo int NULL
    ,xFaxDialString nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_3
(
    xMsgTransmitID bigint PRIMARY KEY
    ,xMsgTransactID bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xPriority int NULL
    ,xAttemptMaxNo int NULL
    ,xAttemptNo int NULL
    ,xPageCountInit int NULL
    ,xPageCountSent int NULL
    ,xTransmitStatus int NULL
    ,xCompleteDate datetime NULL
    ,xFaxProtocol nvarchar(50) NULL
    ,xTransmitSpeed nvarchar(50) NULL
    ,xCallDuration int NULL
    ,xTransmitDuration int NULL
    ,xFaxResolution nvarchar(50) NULL
    ,xRemoteCSID nvarchar(100) NULL
    ,xRoutingInfo nvarchar(100) NULL
    ,xCompressionMode nvarchar(256) NULL
    ,xErrorID int NULL
    ,xErrorInfo nvarchar(150) NULL
    ,xCallingNumber nvarchar(255) NULL
    ,xPortNo int NULL
    ,xStartPageNo int NULL
    ,xFaxDialString nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_4
(
    xMsgTransmitID bigint PRIMARY KEY
    ,xMsgTransactID bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xPriority int NULL
    ,xAttemptMaxNo int NULL
    ,xAttemptNo int NULL
    ,xPageCountInit int NULL
    ,xPageCountSent int NULL
    ,xTransmitStatus int NULL
    ,xCompleteDate datetime NULL
    ,xFaxProtocol nvarchar(50) NULL
    ,xTransmitSpeed nvarchar(50) NULL
    ,xCallDuration int NULL
    ,xTransmitDuration int NULL
    ,xFaxResolution nvarchar(50) NULL
    ,xRemoteCSID nvarchar(100) NULL
    ,xRoutingInfo nvarchar(100) NULL
    ,xCompressionMode nvarchar(256) NULL
    ,xErrorID int NULL
    ,xErrorInfo nvarchar(150) NULL
    ,xCallingNumber nvarchar(255) NULL
    ,xPortNo int NULL
    ,xStartPageNo int NULL
    ,xFaxDialString nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_5
(
    xMsgTransmitID bigint PRIMARY KEY
    ,xMsgTransactID bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xPriority int NULL
    ,xAttemptMaxNo int NULL
    ,xAttemptNo int NULL
    ,xPageCountInit int NULL
    ,xPageCountSent int NULL
    ,xTransmitStatus int NULL
    ,xCompleteDate datetime NULL
    ,xFaxProtocol nvarchar(50) NULL
    ,xTransmitSpeed nvarchar(50) NULL
    ,xCallDuration int NULL
    ,xTransmitDuration int NULL
    ,xFaxResolution nvarchar(50) NULL
    ,xRemoteCSID nvarchar(100) NULL
    ,xRoutingInfo nvarchar(100) NULL
    ,xCompressionMode nvarchar(256) NULL
    ,xErrorID int NULL
    ,xErrorInfo nvarchar(150) NULL
    ,xCallingNumber nvarchar(255) NULL
    ,xPortNo int NULL
    ,xStartPageNo int NULL
    ,xFaxDialString nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_6
(
    xMsgTransmitID bigint PRIMARY KEY
    ,xMsgTransactID bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xPriority int NULL
    ,xAttemptMaxNo int NULL
    ,xAttemptNo int NULL
    ,xPageCountInit int NULL
    ,xPageCountSent int NULL
    ,xTransmitStatus int NULL
    ,xCompleteDate datetime NULL
    ,xFaxProtocol nvarchar(50) NULL
    ,xTransmitSpeed nvarchar(50) NULL
    ,xCallDuration int NULL
    ,xTransmitDuration int NULL
    ,xFaxResolution nvarchar(50) NULL
    ,xRemoteCSID nvarchar(100) NULL
    ,xRoutingInfo nvarchar(100) NULL
    ,xCompressionMode nvarchar(256) NULL
    ,xErrorID int NULL
    ,xErrorInfo nvarchar(150) NULL
    ,xCallingNumber nvarchar(255) NULL
    ,xPortNo int NULL
    ,xStartPageNo int NULL
    ,xFaxDialString nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_7
(
    xMsgTransmitID bigint PRIMARY KEY
    ,xMsgTransactID bigint NULL
    ,xCrDate datetime NULL
    ,xScheduleDate datetime NULL
    ,xPriority int NULL
    ,xAttemptMaxNo int NULL
    ,xAttemptNo int NULL
    ,xPageCountInit int NULL
    ,xPageCountSent int NULL
    ,xTransmitStatus int NULL
    ,xCompleteDate datetime NULL
    ,xFaxProtocol nvarchar(50) NULL
    ,xTransmitSpeed nvarchar(50) NULL
    ,xCallDuration int NULL
    ,xTransmitDuration int NULL
    ,xFaxResolution nvarchar(50) NULL
    ,xRemoteCSID nvarchar(100) NULL
    ,xRoutingInfo nvarchar(100) NULL
    ,xCompressionMode nvarchar(256) NULL
    ,xErrorID int NULL
    ,xErrorInfo nvarchar(150) NULL
    ,xCallingNumber nvarchar(255) NULL
    ,xPortNo int NULL
    ,xStartPageNo int NULL
    ,xFaxDialString nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Transmits_All
(
    xMsgTransmitID bigint NULL
    ,xMsgTransactID bigint NULL
    ,xBaseAddrTypeID int NULL
    ,xMessageID bigint NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Docs
(
    xDocumentID bigint NULL
    ,xMessageID bigint NULL
    ,xSeq int NULL
    ,xIsMerge bit NULL
    ,xIsAdHocAttach bit NULL
    ,xServDocumentID bigint NULL
    ,xFileName nvarchar(135) NULL
    ,xFileNameExt nvarchar(10) NULL
    ,xPageCount int NULL
    ,xAttachSourcePath nvarchar(1000) NULL
    ,xStorageID int NULL
)
GO

CREATE TABLE dbo.fxtb_Messages_Template_Compts
(
    xMessageID bigint NULL
)
GO

CREATE TABLE dbo.fxtb_WF_Render
(
    xRenderJobID bigint NULL
    ,xCrDate datetime NULL
    ,xSourceID bigint NULL
    ,xSourceTypeID int NULL
    ,xOpFileName nvarchar(255) NULL
    ,xOpFileExt nvarchar(20) NULL
    ,xOpSizeBytes int NULL
    ,xPageCount int NULL
    ,xFullPath nvarchar(1000) NULL
    ,xStorageID int NULL
    ,xRenderStatus int NULL
)
GO

CREATE TABLE dbo.fxtb_Printers
(
    xPrinterID int PRIMARY KEY
    ,xPrinterLabel nvarchar(256) NULL
    ,xCrDate datetime NULL
    ,xDomainID bigint NULL
    ,xIsActive bit NULL
    ,xVisibilityID int NULL
    ,xServerName nvarchar(256) NULL
    ,xPrinterName nvarchar(256) NULL
    ,xPageSize nvarchar(25) NULL
    ,xFontName nvarchar(50) NULL
    ,xFontSize int NULL
    ,xFontWeight int NULL
    ,xHorizontalMargin nvarchar(10) NULL
    ,xVerticalMargin nvarchar(10) NULL
    ,xPrintDuplex int NULL
    ,xNetDomainName nvarchar(256) NULL
    ,xNetUserName nvarchar(100) NULL
    ,xNetUserPwd nvarchar(255) NULL
    ,xAllowBannerPage bit NULL
    ,xBannerPageValue nvarchar(4000) NULL
    ,xDesc nvarchar(100) NULL
)
GO

CREATE TABLE dbo.fxtb_Route_IB_Rules
(
    xIBRouteID int PRIMARY KEY
    ,xIsActive bit NULL
    ,xPriority int NULL
    ,xDestTypeID int NULL
    ,xDestExpr nvarchar(255) NULL
    ,xRouteByString nvarchar(1000) NULL
    ,xIsRestrict bit NULL
    ,xSyncObjectID nvarchar(255) NULL
    ,xValidDay nvarchar(15) NULL
    ,xValidBeginTime nvarchar(5) NULL
    ,xValidEndTime nvarchar(5) NULL
    ,xAllowLoopBack bit NULL
)
GO

CREATE TABLE dbo.fxtb_Errlog
(
    xErrLogID bigint NULL
    ,xErrMsg nvarchar(1000) NULL
)
GO

----------------------------------------------------------------------------------------------------
-- Functions
----------------------------------------------------------------------------------------------------

-- The domain of a user (NULL when the user is unknown).
CREATE FUNCTION dbo.fxfn_DomainID_get (@xUserID bigint)
RETURNS bigint
AS
BEGIN
    DECLARE @xDomainID bigint;
    SELECT @xDomainID = xDomainID FROM dbo.fxtb_Users WHERE xUserID = @xUserID;
    RETURN @xDomainID;
END
GO

-- The root folder of a storage.
CREATE FUNCTION dbo.fxfn_Storage_Root_get (@xStorageID int)
RETURNS nvarchar(500)
AS
BEGIN
    DECLARE @xRootPath nvarchar(500);
    SELECT @xRootPath = xAddrRootPath FROM dbo.fxtb_Storage WHERE xStorageID = @xStorageID;
    RETURN @xRootPath;
END
GO

-- One row for the storage named by the key's leading id (N'103.MESSAGE.INBOUND' -> 103):
-- xMaskPath is the path relative to the storage root (mask/user[/object]), xFullPath the root plus it.
CREATE FUNCTION dbo.fxfn_Storage_get (@xUserID bigint, @xStorageKey nvarchar(100), @xObjectID bigint)
RETURNS TABLE
AS
RETURN
(
    SELECT s.xStorageID AS xStorageID
        ,s.xAddrRootPath + N'/' + s.xAddrMaskPath + N'/' + CONVERT(nvarchar(50), ISNULL(@xUserID, 0))
            + CASE WHEN ISNULL(@xObjectID, -1) > 0 THEN N'/' + CONVERT(nvarchar(50), @xObjectID) ELSE N'' END AS xFullPath
        ,s.xAddrMaskPath + N'/' + CONVERT(nvarchar(50), ISNULL(@xUserID, 0))
            + CASE WHEN ISNULL(@xObjectID, -1) > 0 THEN N'/' + CONVERT(nvarchar(50), @xObjectID) ELSE N'' END AS xMaskPath
    FROM dbo.fxtb_Storage s
    WHERE s.xStorageID = CONVERT(int, SUBSTRING(@xStorageKey, 1, 3))
)
GO

-- The storage root plus a relative path, as a path this machine's file system can use ('\' becomes '/').
CREATE FUNCTION dbo.fxfn_Store_AddrPath_get (@xStorageID int, @xPath nvarchar(1000))
RETURNS nvarchar(1000)
AS
BEGIN
    DECLARE @xRootPath nvarchar(500);
    SELECT @xRootPath = xAddrRootPath FROM dbo.fxtb_Storage WHERE xStorageID = @xStorageID;
    RETURN REPLACE(@xRootPath + N'/' + @xPath, N'\', N'/');
END
GO

-- The next transaction sequence number of a message.
CREATE FUNCTION dbo.fxfn_Msg_XSACT_NextSeq_get (@xMessageID bigint)
RETURNS int
AS
BEGIN
    DECLARE @xSeq int;
    SELECT @xSeq = MAX(xMsgTransactSeq) FROM dbo.fxtb_Messages_Transacts WHERE xMessageID = @xMessageID;
    RETURN ISNULL(@xSeq, 0) + 1;
END
GO

-- The base address type of an address type (each type is its own base).
CREATE FUNCTION dbo.fxfn_BaseAddrTypeID_get (@xAddressTypeID int)
RETURNS int
AS
BEGIN
    RETURN @xAddressTypeID;
END
GO

-- A user's setting, or else the setting of the user's domain (NULL when neither has it).
CREATE FUNCTION dbo.fxfn_CfgValue_get (@xUserID bigint, @xConfigID nvarchar(50))
RETURNS nvarchar(2000)
AS
BEGIN
    DECLARE @xValue nvarchar(2000);
    SELECT @xValue = xValue FROM dbo.fxtb_Users_Cfg WHERE xUserID = @xUserID AND xConfigID = @xConfigID;
    IF (@xValue IS NULL)
        SELECT @xValue = xValue FROM dbo.fxtb_Domains_Cfg WHERE xDomainID = dbo.fxfn_DomainID_get(@xUserID) AND xConfigID = @xConfigID;
    RETURN @xValue;
END
GO

-- An address with its separators removed (spaces, dashes, brackets, dots, slashes, plus signs).
CREATE FUNCTION dbo.fxfn_Cleaner_Str (@xStr nvarchar(255))
RETURNS nvarchar(50)
AS
BEGIN
    RETURN SUBSTRING(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(@xStr, N' ', N''), N'-', N''), N'(', N''), N')', N''), N'.', N''), N'/', N''), N'+', N''), 1, 50);
END
GO

-- The format named in a canonical address ('123 FMT=PDF' -> 'PDF'), or '' when it names none.
CREATE FUNCTION dbo.fxfn_Split_CanonicalAddr_FMT (@xCanonicalAddr nvarchar(255))
RETURNS nvarchar(10)
AS
BEGIN
    RETURN CASE
        WHEN REPLACE(UPPER(@xCanonicalAddr), N'FMT=PDF', N'') <> UPPER(@xCanonicalAddr) THEN N'PDF'
        WHEN REPLACE(UPPER(@xCanonicalAddr), N'FMT=TIF', N'') <> UPPER(@xCanonicalAddr) THEN N'TIF'
        ELSE N''
    END;
END
GO

-- The file name (the callers pass a bare file name, which is returned as it is).
CREATE FUNCTION dbo.fxfn_File_Name_get (@xFileName nvarchar(255))
RETURNS nvarchar(255)
AS
BEGIN
    RETURN ISNULL(@xFileName, N'');
END
GO

-- The extension of a file name, with its dot ('a.tif' -> '.tif'), or '' for a type it does not know.
CREATE FUNCTION dbo.fxfn_File_Ext_get (@xFileName nvarchar(255))
RETURNS nvarchar(20)
AS
BEGIN
    RETURN CASE
        WHEN REPLACE(UPPER(@xFileName), N'.TIFF', N'') <> UPPER(@xFileName) THEN N'.tiff'
        WHEN REPLACE(UPPER(@xFileName), N'.TIF', N'') <> UPPER(@xFileName) THEN N'.tif'
        WHEN REPLACE(UPPER(@xFileName), N'.PDF', N'') <> UPPER(@xFileName) THEN N'.pdf'
        WHEN REPLACE(UPPER(@xFileName), N'.DOCX', N'') <> UPPER(@xFileName) THEN N'.docx'
        WHEN REPLACE(UPPER(@xFileName), N'.DOC', N'') <> UPPER(@xFileName) THEN N'.doc'
        WHEN REPLACE(UPPER(@xFileName), N'.XLSX', N'') <> UPPER(@xFileName) THEN N'.xlsx'
        WHEN REPLACE(UPPER(@xFileName), N'.XLS', N'') <> UPPER(@xFileName) THEN N'.xls'
        WHEN REPLACE(UPPER(@xFileName), N'.TXT', N'') <> UPPER(@xFileName) THEN N'.txt'
        WHEN REPLACE(UPPER(@xFileName), N'.HTML', N'') <> UPPER(@xFileName) THEN N'.html'
        WHEN REPLACE(UPPER(@xFileName), N'.HTM', N'') <> UPPER(@xFileName) THEN N'.htm'
        WHEN REPLACE(UPPER(@xFileName), N'.RTF', N'') <> UPPER(@xFileName) THEN N'.rtf'
        WHEN REPLACE(UPPER(@xFileName), N'.JPG', N'') <> UPPER(@xFileName) THEN N'.jpg'
        WHEN REPLACE(UPPER(@xFileName), N'.GIF', N'') <> UPPER(@xFileName) THEN N'.gif'
        WHEN REPLACE(UPPER(@xFileName), N'.PNG', N'') <> UPPER(@xFileName) THEN N'.png'
        ELSE N''
    END;
END
GO

-- A one-way transform of a secret: its SHA-256 hash in hex. It stores no plain text; nothing decodes it.
CREATE FUNCTION dbo.fxfn_Encrypt (@xValue nvarchar(50))
RETURNS nvarchar(255)
AS
BEGIN
    RETURN CONVERT(nvarchar(255), HASHBYTES('SHA2_256', ISNULL(@xValue, N'')), 2);
END
GO

----------------------------------------------------------------------------------------------------
-- Procedures
----------------------------------------------------------------------------------------------------

-- Advances sequence @xSeqID by @xSeqIncrementValue and returns the new value.
CREATE PROCEDURE dbo.fxsp_Sys_Seq_get
(
    @xSeqID int
    ,@xSeqIncrementValue int = 1
    ,@xSeqValue bigint OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.fxtb_System_Seq SET xSeqValue = xSeqValue + ISNULL(@xSeqIncrementValue, 1) WHERE xSeqID = @xSeqID;
    SELECT @xSeqValue = xSeqValue FROM dbo.fxtb_System_Seq WHERE xSeqID = @xSeqID;
    RETURN;
END
GO

-- Creates a domain; new ids are above 1110 (the ids the clean-up keeps).
CREATE PROCEDURE dbo.fxsp_Domain_Cr
(
    @xParentDomainID bigint
    ,@xDomainName nvarchar(100)
    ,@xDomainDesc nvarchar(100)
    ,@xSyncObjectID nvarchar(255)
    ,@xDomainID bigint OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xDomainID = ISNULL(MAX(xDomainID), 1110) + 1 FROM dbo.fxtb_Domains WHERE xDomainID > 1110;
    INSERT INTO dbo.fxtb_Domains (xDomainID, xParentDomainID, xDomainName, xDomainDesc, xSyncObjectID, xDomainCrDate, xDomainChgDate, xIsActive)
    VALUES (@xDomainID, @xParentDomainID, @xDomainName, @xDomainDesc, @xSyncObjectID, GETDATE(), GETDATE(), 1);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Sets one domain setting (updates it, or inserts it when the domain does not have it yet).
CREATE PROCEDURE dbo.fxsp_Domain_Cfg_upd
(
    @xDomainID bigint
    ,@xConfigID nvarchar(50)
    ,@xValue nvarchar(2000)
)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT * FROM dbo.fxtb_Domains_Cfg WHERE xDomainID = @xDomainID AND xConfigID = @xConfigID)
        UPDATE dbo.fxtb_Domains_Cfg SET xValue = @xValue, xIsSet = 1 WHERE xDomainID = @xDomainID AND xConfigID = @xConfigID;
    ELSE
        INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (@xDomainID, @xConfigID, NULL, 1, @xValue);
    RETURN;
END
GO

-- Creates a domain's external authentication profile.
CREATE PROCEDURE dbo.fxsp_Domain_ExtAuth_Profile_cr
(
    @xDomainID bigint
    ,@xIsExtAuthOn bit
    ,@xExtAuthServer nvarchar(100)
    ,@xExtAuthDomain nvarchar(255)
    ,@xExtAuthUserName nvarchar(100)
    ,@xExtAuthPwd nvarchar(100)
    ,@xExtAuthType nvarchar(50)
    ,@xExtAuthProvider nvarchar(25)
    ,@xExtAuthOrgUnit nvarchar(255)
    ,@xExtAuthSecGroup nvarchar(255)
    ,@xExtAuthFilter nvarchar(255)
    ,@xSyncMode int
    ,@xSyncType int
    ,@xIsAutoSyncActive bit
    ,@xIsIncludeSubDomain bit
    ,@xDefaultUserPwd nvarchar(50)
    ,@xDefaultPreferAddrTypeID int
    ,@xIntervalType nvarchar(10)
    ,@xIntervalValue nvarchar(10)
    ,@xAutoSyncNextDate datetime
    ,@xCustomAttr nvarchar(255)
    ,@xPriority int
    ,@xPrefixAppend nvarchar(255)
    ,@xMaxLength int
    ,@xNewUserIBRHandle int
    ,@xExistUserIBRHandle int
    ,@xDelUserHandle int
    ,@xDelDomainHandle int
    ,@xUserNameFormat int
    ,@xExchangeServer nvarchar(255)
    ,@xExchangeVersion nvarchar(15)
    ,@xFbaEnable bit
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.fxtb_Domains_ExtAuth_Profiles (xDomainID, xIsExtAuthOn, xExtAuthServer, xExtAuthDomain, xExtAuthUserName, xExtAuthPwd, xExtAuthType, xExtAuthProvider, xExtAuthOrgUnit, xExtAuthSecGroup, xExtAuthFilter, xSyncMode, xSyncType, xIsAutoSyncActive, xIsIncludeSubDomain, xDefaultUserPwd, xDefaultPreferAddrTypeID, xIntervalType, xIntervalValue, xAutoSyncNextDate, xCustomAttr, xPriority, xPrefixAppend, xMaxLength, xNewUserIBRHandle, xExistUserIBRHandle, xDelUserHandle, xDelDomainHandle, xUserNameFormat, xExchangeServer, xExchangeVersion, xFbaEnable)
    VALUES (@xDomainID, @xIsExtAuthOn, @xExtAuthServer, @xExtAuthDomain, @xExtAuthUserName, dbo.fxfn_Encrypt(@xExtAuthPwd), @xExtAuthType, @xExtAuthProvider, @xExtAuthOrgUnit, @xExtAuthSecGroup, @xExtAuthFilter, @xSyncMode, @xSyncType, @xIsAutoSyncActive, @xIsIncludeSubDomain, dbo.fxfn_Encrypt(@xDefaultUserPwd), @xDefaultPreferAddrTypeID, @xIntervalType, @xIntervalValue, @xAutoSyncNextDate, @xCustomAttr, @xPriority, @xPrefixAppend, @xMaxLength, @xNewUserIBRHandle, @xExistUserIBRHandle, @xDelUserHandle, @xDelDomainHandle, @xUserNameFormat, @xExchangeServer, @xExchangeVersion, @xFbaEnable);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates a document under the id the caller gives.
CREATE PROCEDURE dbo.fxsp_Doc_cr
(
    @xDocumentID bigint
    ,@xUserID bigint
    ,@xDocFolderID bigint
    ,@xDocTypeID int
    ,@xDocName nvarchar(255)
    ,@xDocFileExt nvarchar(20)
    ,@xUploadPath nvarchar(1000)
    ,@xIsMerge bit
    ,@xDesc nvarchar(100)
    ,@xVisibilityID int
    ,@xSizeBytes int
    ,@xStorageID int
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.fxtb_Documents (xDocumentID, xUserID, xDocFolderID, xDocTypeID, xDocName, xDocFileExt, xUploadPath, xIsMerge, xDesc, xVisibilityID, xSizeBytes, xStorageID)
    VALUES (@xDocumentID, @xUserID, @xDocFolderID, @xDocTypeID, @xDocName, @xDocFileExt, @xUploadPath, @xIsMerge, @xDesc, @xVisibilityID, @xSizeBytes, @xStorageID);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates a document folder for a user (called by name with 4 arguments, and by position with 6).
CREATE PROCEDURE dbo.fxsp_Doc_Folder_cr
(
    @xUserID bigint
    ,@xDocFolderName nvarchar(150)
    ,@xParentFolderID int = 0
    ,@xIsDefault bit = 0
    ,@xDocFolderID int OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xDocFolderID = ISNULL(MAX(xDocFolderID), 0) + 1 FROM dbo.fxtb_Documents_Folders;
    INSERT INTO dbo.fxtb_Documents_Folders (xDocFolderID, xUserID, xDocFolderName, xParentFolderID, xIsDefault)
    VALUES (@xDocFolderID, @xUserID, @xDocFolderName, @xParentFolderID, @xIsDefault);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates an address book for a user; new ids are above 17 (the ids the clean-up keeps).
CREATE PROCEDURE dbo.fxsp_Contact_AddrBook_cr
(
    @xUserID bigint
    ,@xAddrBookName nvarchar(100)
    ,@xAddrBookDesc nvarchar(100)
    ,@xNewAddrBookID int OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xNewAddrBookID = ISNULL(MAX(xAddrBookID), 17) + 1 FROM dbo.fxtb_Contact_AddrBooks WHERE xAddrBookID > 17;
    INSERT INTO dbo.fxtb_Contact_AddrBooks (xAddrBookID, xUserID, xAddrBookName, xAddrBookDesc)
    VALUES (@xNewAddrBookID, @xUserID, @xAddrBookName, @xAddrBookDesc);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates a domain address book; new ids are above 17.
CREATE PROCEDURE dbo.fxsp_Contact_AddrBook_Dm_cr
(
    @xDomainID bigint
    ,@xUserID bigint
    ,@xAddrBookName nvarchar(100)
    ,@xAddrBookDesc nvarchar(100)
    ,@xVisibilityID int
    ,@xIsAddrBookExt bit
    ,@xAddrBookConnTypeID int
    ,@xAddrBookConnStr nvarchar(1000)
    ,@xQueryExpr nvarchar(3000)
    ,@xNewAddrBookID int OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xNewAddrBookID = ISNULL(MAX(xAddrBookID), 17) + 1 FROM dbo.fxtb_Contact_AddrBooks WHERE xAddrBookID > 17;
    INSERT INTO dbo.fxtb_Contact_AddrBooks (xAddrBookID, xUserID, xDomainID, xAddrBookName, xAddrBookDesc, xVisibilityID, xIsAddrBookExt, xAddrBookConnTypeID, xAddrBookConnStr, xQueryExpr)
    VALUES (@xNewAddrBookID, @xUserID, @xDomainID, @xAddrBookName, @xAddrBookDesc, @xVisibilityID, @xIsAddrBookExt, @xAddrBookConnTypeID, @xAddrBookConnStr, @xQueryExpr);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates a user (id from sequence 13) with a default address book and a default document folder.
CREATE PROCEDURE dbo.fxsp_User_Cr
(
    @xNewDomainID bigint
    ,@xNewUserName nvarchar(100)
    ,@xNewUserPwd nvarchar(50)
    ,@xNewRoleID tinyint
    ,@xIsExternalAuth int
    ,@xIsUserActive int
    ,@xSyncObjectID nvarchar(100)
    ,@xEmailExistChk nvarchar(255) = N''
    ,@xSyncUserName nvarchar(255)
    ,@xNewUserID bigint OUTPUT
    ,@xNewAddrBookID int OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @xDocFolderID int;
    DECLARE @xSubResultID int;

    EXECUTE dbo.fxsp_Sys_Seq_get 13, 1, @xNewUserID OUTPUT;

    INSERT INTO dbo.fxtb_Users (xUserID, xDomainID, xUserName, xUserPwd, xRoleID, xUserTypeID, xIsExternalAuth, xIsUserActive, xUserCrDate, xSyncObjectID, xDesc, xSyncUserName)
    VALUES (@xNewUserID, @xNewDomainID, @xNewUserName, dbo.fxfn_Encrypt(@xNewUserPwd), @xNewRoleID, 1, @xIsExternalAuth, @xIsUserActive, GETDATE(), @xSyncObjectID, N'', @xSyncUserName);

    EXECUTE dbo.fxsp_Contact_AddrBook_cr @xNewUserID, N'Default', N'Default', @xNewAddrBookID OUTPUT, @xSubResultID OUTPUT;
    EXECUTE dbo.fxsp_Doc_Folder_cr @xNewUserID, N'Default', 0, 1, @xDocFolderID OUTPUT, @xSubResultID OUTPUT;

    SET @xResultID = 0;
    RETURN;
END
GO

-- Sets one user setting (updates it, or inserts it when the user does not have it yet).
CREATE PROCEDURE dbo.fxsp_User_Cfg_upd
(
    @xUserID bigint
    ,@xConfigID nvarchar(50)
    ,@xValue nvarchar(1000)
    ,@xIsSet bit = 1
)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT * FROM dbo.fxtb_Users_Cfg WHERE xUserID = @xUserID AND xConfigID = @xConfigID)
        UPDATE dbo.fxtb_Users_Cfg SET xValue = @xValue, xIsSet = @xIsSet WHERE xUserID = @xUserID AND xConfigID = @xConfigID;
    ELSE
        INSERT INTO dbo.fxtb_Users_Cfg (xUserID, xConfigID, xIsSet, xValue) VALUES (@xUserID, @xConfigID, @xIsSet, @xValue);
    RETURN;
END
GO

-- Creates a user group, stored as an fxtb_Users row (id from sequence 13).
CREATE PROCEDURE dbo.fxsp_User_Grp_cr
(
    @xDomainID bigint
    ,@xGroupName nvarchar(255)
    ,@xGroupDesc nvarchar(100)
    ,@xGroupID bigint OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    EXECUTE dbo.fxsp_Sys_Seq_get 13, 1, @xGroupID OUTPUT;
    INSERT INTO dbo.fxtb_Users (xUserID, xDomainID, xUserName, xUserTypeID, xIsExternalAuth, xIsUserActive, xUserCrDate, xDesc)
    VALUES (@xGroupID, @xDomainID, @xGroupName, 2, 0, 1, GETDATE(), @xGroupDesc);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Adds a user to a user group.
CREATE PROCEDURE dbo.fxsp_User_Grp_Entry_cr
(
    @xGroupID bigint
    ,@xUserID bigint
)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.fxtb_Users_Group_Entrys (xGroupID, xUserID) VALUES (@xGroupID, @xUserID);
    RETURN;
END
GO

-- Creates a contact; new ids are above 2000000008 (the ids the clean-up keeps).
CREATE PROCEDURE dbo.fxsp_Contact_cr
(
    @xUserID bigint
    ,@xAddrBookID int
    ,@xIsSelfContact bit
    ,@xDisplayName nvarchar(50)
    ,@xFirstName nvarchar(50)
    ,@xMiddleName nvarchar(50)
    ,@xLastName nvarchar(50)
    ,@xCompName nvarchar(200)
    ,@xIsContactGrpViewOnly bit
    ,@xVisibilityID int
    ,@xPreferAddressTypeID int
    ,@xSyncObjectID nvarchar(255)
    ,@xIsRRFOn bit
    ,@xIsRRSOn bit
    ,@xDesc nvarchar(255)
    ,@xNewContactID bigint OUTPUT
    ,@xResultID int = NULL OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xNewContactID = ISNULL(MAX(xContactID), 2000000008) + 1 FROM dbo.fxtb_Contacts WHERE xContactID > 2000000008;
    INSERT INTO dbo.fxtb_Contacts (xContactID, xUserID, xAddrBookID, xIsSelfContact, xIsGroup, xDisplayName, xFirstName, xMiddleName, xLastName, xCompName, xIsContactGrpViewOnly, xVisibilityID, xPreferAddressTypeID, xSyncObjectID, xIsRRFOn, xIsRRSOn, xDesc)
    VALUES (@xNewContactID, @xUserID, @xAddrBookID, @xIsSelfContact, 0, @xDisplayName, @xFirstName, @xMiddleName, @xLastName, @xCompName, @xIsContactGrpViewOnly, @xVisibilityID, @xPreferAddressTypeID, @xSyncObjectID, @xIsRRFOn, @xIsRRSOn, @xDesc);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates a contact group (a contact row marked as a group); result 220 on success.
CREATE PROCEDURE dbo.fxsp_Contact_Group_cr
(
    @xAddrBookID int
    ,@xUserID bigint
    ,@xContactGrpName nvarchar(50)
    ,@xVisibilityID int
    ,@xSyncObjectID nvarchar(255)
    ,@xDesc nvarchar(255)
    ,@xGroupContactID bigint OUTPUT
    ,@xResultID bigint OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xGroupContactID = ISNULL(MAX(xContactID), 2000000008) + 1 FROM dbo.fxtb_Contacts WHERE xContactID > 2000000008;
    INSERT INTO dbo.fxtb_Contacts (xContactID, xUserID, xAddrBookID, xIsSelfContact, xIsGroup, xDisplayName, xVisibilityID, xSyncObjectID, xDesc)
    VALUES (@xGroupContactID, @xUserID, @xAddrBookID, 0, 1, @xContactGrpName, @xVisibilityID, @xSyncObjectID, @xDesc);
    SET @xResultID = 220;
    RETURN;
END
GO

-- Creates an address of a contact.
CREATE PROCEDURE dbo.fxsp_Contact_Address_cr
(
    @xContactID bigint
    ,@xAddressTypeID int
    ,@xIsPrimary bit
    ,@xUseInInboundNotify bit
    ,@xUseInOutboundNotify bit
    ,@xDisplayAddress nvarchar(255)
    ,@xCanonicalAddress nvarchar(255)
    ,@xIsSync bit
    ,@xAddressID bigint OUTPUT
    ,@xResultID int = NULL OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xAddressID = ISNULL(MAX(xAddressID), 0) + 1 FROM dbo.fxtb_Contact_Addresses;
    INSERT INTO dbo.fxtb_Contact_Addresses (xAddressID, xContactID, xAddressTypeID, xIsPrimary, xUseInInboundNotify, xUseInOutboundNotify, xDisplayAddress, xCanonicalAddress, xIsSync)
    VALUES (@xAddressID, @xContactID, @xAddressTypeID, @xIsPrimary, @xUseInInboundNotify, @xUseInOutboundNotify, @xDisplayAddress, @xCanonicalAddress, @xIsSync);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Adds a contact (and one of its addresses) to a contact group.
CREATE PROCEDURE dbo.fxsp_Contact_GroupList_cr
(
    @xGroupContactID bigint
    ,@xContactID bigint
    ,@xAddressID bigint = NULL
)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.fxtb_Contact_GroupList (xGroupContactID, xContactID, xAddressID) VALUES (@xGroupContactID, @xContactID, @xAddressID);
    RETURN;
END
GO

-- Creates a personal folder; new ids are above 1009 (the fixed system folders); result 30 on success.
CREATE PROCEDURE dbo.fxsp_PFolder_cr
(
    @xUserID bigint
    ,@xNewFolderName nvarchar(100)
    ,@xNewParentFolderID int
    ,@xNewFolderID int OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xNewFolderID = ISNULL(MAX(xFolderID), 1009) + 1 FROM dbo.fxtb_PersonalFolder WHERE xFolderID > 1009;
    INSERT INTO dbo.fxtb_PersonalFolder (xFolderID, xUserID, xFolderName, xParentFolderID)
    VALUES (@xNewFolderID, @xUserID, @xNewFolderName, @xNewParentFolderID);
    SET @xResultID = 30;
    RETURN;
END
GO

-- Makes a user an owner of a message (called by name with 4 arguments, and by position with 5).
CREATE PROCEDURE dbo.fxsp_Msg_Owner_cr
(
    @xUserID bigint
    ,@xMessageID bigint
    ,@xGrantOwnerType int
    ,@xFolderID int
    ,@xGrantByUserID bigint = -1
)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.fxtb_Messages_Owners (xUserID, xDomainID, xMessageID, xGrantOwnerType, xProcessSignID, xFolderID, xIsDeleted, xGrantByUserID, xCrDate)
    VALUES (@xUserID, dbo.fxfn_DomainID_get(@xUserID), @xMessageID, @xGrantOwnerType, NULL, @xFolderID, 0, @xGrantByUserID, GETDATE());
    RETURN;
END
GO

-- Records a message's tracking value (called by position with 5 or 6 arguments).
CREATE PROCEDURE dbo.fxsp_Msg_Track_Rec_cr
(
    @xMessageID bigint
    ,@xUserID bigint
    ,@xTrackCfgID bigint
    ,@xTrackDisplayLabel nvarchar(255)
    ,@xTrackValue nvarchar(255)
    ,@xTrackResultID int = NULL OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.fxtb_Messages_Track_Rec (xMessageID, xUserID, xTrackCfgID, xTrackDisplayLabel, xTrackValue)
    VALUES (@xMessageID, @xUserID, @xTrackCfgID, @xTrackDisplayLabel, @xTrackValue);
    SET @xTrackResultID = 0;
    RETURN;
END
GO

-- Records a transmission in the table of all transmissions.
CREATE PROCEDURE dbo.fxsp_Msg_Transmit_All_cr
(
    @xMsgTransmitID bigint
    ,@xMsgTransactID bigint
    ,@xBaseAddrTypeID int
    ,@xMessageID bigint
)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.fxtb_Messages_Transmits_All (xMsgTransmitID, xMsgTransactID, xBaseAddrTypeID, xMessageID)
    VALUES (@xMsgTransmitID, @xMsgTransactID, @xBaseAddrTypeID, @xMessageID);
    RETURN;
END
GO

-- Creates an inbound routing rule.
CREATE PROCEDURE dbo.fxsp_Route_IB_cr
(
    @xIsActive bit
    ,@xPriority int
    ,@xDestTypeID int
    ,@xDestExpr nvarchar(255)
    ,@xRouteByString nvarchar(1000)
    ,@xIsRestrict bit
    ,@xSyncObjectID nvarchar(255)
    ,@xValidDay nvarchar(15)
    ,@xValidBeginTime nvarchar(5)
    ,@xValidEndTime nvarchar(5)
    ,@xAllowLoopBack bit
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @xIBRouteID int;
    SELECT @xIBRouteID = ISNULL(MAX(xIBRouteID), 1) + 1 FROM dbo.fxtb_Route_IB_Rules;
    INSERT INTO dbo.fxtb_Route_IB_Rules (xIBRouteID, xIsActive, xPriority, xDestTypeID, xDestExpr, xRouteByString, xIsRestrict, xSyncObjectID, xValidDay, xValidBeginTime, xValidEndTime, xAllowLoopBack)
    VALUES (@xIBRouteID, @xIsActive, @xPriority, @xDestTypeID, @xDestExpr, @xRouteByString, @xIsRestrict, @xSyncObjectID, @xValidDay, @xValidBeginTime, @xValidEndTime, @xAllowLoopBack);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates a domain's e-mail map.
CREATE PROCEDURE dbo.fxsp_Domain_EmlMap_cr
(
    @xIsActive bit
    ,@xDomainID bigint
    ,@xExtDomain nvarchar(256)
    ,@xIsAllowSubDomainSrch bit
    ,@xIsAllowAnonymousUser bit
    ,@xAnonymousUserID bigint
    ,@xMapID int OUTPUT
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @xMapID = ISNULL(MAX(xMapID), 0) + 1 FROM dbo.fxtb_Domains_Email_Maps;
    INSERT INTO dbo.fxtb_Domains_Email_Maps (xMapID, xIsActive, xDomainID, xExtDomain, xIsAllowSubDomainSrch, xIsAllowAnonymousUser, xAnonymousUserID)
    VALUES (@xMapID, @xIsActive, @xDomainID, @xExtDomain, @xIsAllowSubDomainSrch, @xIsAllowAnonymousUser, @xAnonymousUserID);
    SET @xResultID = 0;
    RETURN;
END
GO

-- Creates a network printer (its password goes through fxfn_Encrypt).
CREATE PROCEDURE dbo.fxsp_Printer_cr
(
    @xDomainID bigint
    ,@xPrinterLabel nvarchar(256)
    ,@xIsActive bit
    ,@xVisibilityID int
    ,@xServerName nvarchar(256)
    ,@xPrinterName nvarchar(256)
    ,@xPageSize nvarchar(25)
    ,@xFontName nvarchar(50)
    ,@xFontSize int
    ,@xFontWeight int
    ,@xHorizontalMargin nvarchar(10)
    ,@xVerticalMargin nvarchar(10)
    ,@xPrintDuplex int
    ,@xNetDomainName nvarchar(256)
    ,@xNetUserName nvarchar(100)
    ,@xNetUserPwd nvarchar(50)
    ,@xAllowBannerPage bit
    ,@xBannerPageValue nvarchar(4000)
    ,@xDesc nvarchar(100)
    ,@xResultID int OUTPUT
)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @xPrinterID int;
    SELECT @xPrinterID = ISNULL(MAX(xPrinterID), 0) + 1 FROM dbo.fxtb_Printers;
    INSERT INTO dbo.fxtb_Printers (xPrinterID, xPrinterLabel, xCrDate, xDomainID, xIsActive, xVisibilityID, xServerName, xPrinterName, xPageSize, xFontName, xFontSize, xFontWeight, xHorizontalMargin, xVerticalMargin, xPrintDuplex, xNetDomainName, xNetUserName, xNetUserPwd, xAllowBannerPage, xBannerPageValue, xDesc)
    VALUES (@xPrinterID, @xPrinterLabel, GETDATE(), @xDomainID, @xIsActive, @xVisibilityID, @xServerName, @xPrinterName, @xPageSize, @xFontName, @xFontSize, @xFontWeight, @xHorizontalMargin, @xVerticalMargin, @xPrintDuplex, @xNetDomainName, @xNetUserName, dbo.fxfn_Encrypt(@xNetUserPwd), @xAllowBannerPage, @xBannerPageValue, @xDesc);
    SET @xResultID = 0;
    RETURN;
END
GO

----------------------------------------------------------------------------------------------------
-- Seed rows
----------------------------------------------------------------------------------------------------

INSERT INTO dbo.fxtb_System_Ver (xVersionName, xVersionNo) VALUES (N'GARTEVIO2007_db_PATCH', N'1.0')
GO

-- Sequences: 1/2 message numbers, 4/5 inbound/outbound reference numbers, 8 document ids,
-- 12 transmission ids, 13 user ids. 1 and 4 stay far below 2^31 (the RF inbound procedure keeps them in int).
INSERT INTO dbo.fxtb_System_Seq (xSeqID, xSeqValue) VALUES (1, 10000)
INSERT INTO dbo.fxtb_System_Seq (xSeqID, xSeqValue) VALUES (2, 10000)
INSERT INTO dbo.fxtb_System_Seq (xSeqID, xSeqValue) VALUES (4, 10000)
INSERT INTO dbo.fxtb_System_Seq (xSeqID, xSeqValue) VALUES (5, 10000)
INSERT INTO dbo.fxtb_System_Seq (xSeqID, xSeqValue) VALUES (8, 3268000932100000)
INSERT INTO dbo.fxtb_System_Seq (xSeqID, xSeqValue) VALUES (12, 10000)
INSERT INTO dbo.fxtb_System_Seq (xSeqID, xSeqValue) VALUES (13, 10180032002800000)
GO

-- Storages: 101 system files (its root is copied into 107 and 108 by the importers),
-- 103 inbound messages, 105 message attachments. Roots are folders under the stand-in's data folder.
INSERT INTO dbo.fxtb_Storage (xStorageID, xCrDate, xName, xLabel, xAddrRootPath, xAddrMaskPath, xDesc, xIsEditable, xIsSystem)
VALUES (101, GETDATE(), N'SYSTEM', N'system : files', N'$(DataFolder)/storage101', N'files', N'System files', 0, 1)
INSERT INTO dbo.fxtb_Storage (xStorageID, xCrDate, xName, xLabel, xAddrRootPath, xAddrMaskPath, xDesc, xIsEditable, xIsSystem)
VALUES (103, GETDATE(), N'INBOUND', N'message : inbound', N'$(DataFolder)/storage103', N'inbound', N'Inbound messages', 0, 1)
INSERT INTO dbo.fxtb_Storage (xStorageID, xCrDate, xName, xLabel, xAddrRootPath, xAddrMaskPath, xDesc, xIsEditable, xIsSystem)
VALUES (105, GETDATE(), N'ATTACHMENT', N'message : attachment', N'$(DataFolder)/storage105', N'attach', N'Message attachments', 0, 1)
GO

-- Domains: 0 the root, 1110 the default domain (both kept by the clean-up).
INSERT INTO dbo.fxtb_Domains (xDomainID, xParentDomainID, xDomainName, xDomainDesc, xSyncObjectID, xDomainCrDate, xDomainChgDate, xIsActive)
VALUES (0, NULL, N'ROOT', N'Root domain', N'', GETDATE(), GETDATE(), 1)
INSERT INTO dbo.fxtb_Domains (xDomainID, xParentDomainID, xDomainName, xDomainDesc, xSyncObjectID, xDomainCrDate, xDomainChgDate, xIsActive)
VALUES (1110, 0, N'DEFAULT', N'Default domain', N'', GETDATE(), GETDATE(), 1)
GO

-- Domain settings the importers update (USER.MSG.*) or set per user (the RF user keys);
-- category 1 rows are copied to each user tmpsp_User_cr creates in that domain.
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'COMPANY.ADDR.STATE', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'COMPANY.NAME', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'FAX.SEND.LOCAL.CALLER.ID', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'FAX.SEND.LOCAL.NUMBER', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'USER.MSG.RECEIVE.FAIL', 1, 0, N'0')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'USER.MSG.RECEIVE.SUCCESS', 1, 0, N'0')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'USER.MSG.SEND.FAIL', 1, 0, N'0')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (0, N'USER.MSG.SEND.SUCCESS', 1, 0, N'0')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'COMPANY.ADDR.STATE', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'COMPANY.NAME', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'FAX.SEND.LOCAL.CALLER.ID', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'FAX.SEND.LOCAL.NUMBER', 1, 0, N'')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'USER.MSG.RECEIVE.FAIL', 1, 0, N'0')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'USER.MSG.RECEIVE.SUCCESS', 1, 0, N'0')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'USER.MSG.SEND.FAIL', 1, 0, N'0')
INSERT INTO dbo.fxtb_Domains_Cfg (xDomainID, xConfigID, xConfigCatgID, xIsSet, xValue) VALUES (1110, N'USER.MSG.SEND.SUCCESS', 1, 0, N'0')
GO

-- Users: 2001 the administrator, 2003 SYS-RECEIVE (the owner of inbound messages in both importers).
INSERT INTO dbo.fxtb_Users (xUserID, xDomainID, xUserName, xUserPwd, xRoleID, xUserTypeID, xIsExternalAuth, xIsUserActive, xUserCrDate, xSyncObjectID, xDesc, xSyncUserName)
VALUES (2001, 0, N'ADMIN', dbo.fxfn_Encrypt(N'admin'), 1, 1, 0, 1, GETDATE(), N'', N'Administrator', N'')
INSERT INTO dbo.fxtb_Users (xUserID, xDomainID, xUserName, xUserPwd, xRoleID, xUserTypeID, xIsExternalAuth, xIsUserActive, xUserCrDate, xSyncObjectID, xDesc, xSyncUserName)
VALUES (2003, 1110, N'SYS-RECEIVE', dbo.fxfn_Encrypt(N'sys-receive'), 4, 1, 0, 1, GETDATE(), N'', N'Inbound messages', N'')
GO

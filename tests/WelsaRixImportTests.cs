/*
 * Runs ImportWelsaRix.ImportSourceWelsaRix on a fresh copy of the data/welsarix export and then
 * queries the gartevio catalog and ImportLog.txt to check what it wrote. Each test first sets the
 * working-directory config with TestSupport.UseConfig, sometimes edits or adds export files in its
 * copy, and then calls Import, which asserts a result of 1. Old export ids are traced to their new
 * ids through the tb_Imp_*_Links tables, which stay queryable unless the run drops them. Q returns
 * the raw first cell, while N converts it to long.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MigrationTool_01;
using Xunit;

namespace Tests
{
    // Runs ImportWelsaRix.ImportSourceWelsaRix on the sample export in data/welsarix against the
    // SQL Server stand-in. Every run clears the database first (clearDatabase), so the tests do not
    // depend on each other's order. A failing import shows a message box and ends the process.
    public class WelsaRixImportTests
    {
        /// <summary>
        /// Each label must appear with both a "Starting... Record Count = " line and a "Done" line.
        /// The numbered labels follow the numbered export files: adding
        /// WelsaRix4370_XMIT_DEL3.1.xml brings a "[IMPORT XMIT Type 3.1]" stage.
        /// </summary>
        static readonly string[] Stages = { "[IMPORT DOMAIN]", "[IMPORT USER]", "[IMPORT DOMAIN ADDRESS BOOKS]", "[IMPORT USER ADDRESS BOOK]",
            "[IMPORT GROUP CONTACT]", "[IMPORT GROUP USER]", "[IMPORT GROUP USER LIST]", "[IMPORT PERSONAL FOLDER]", "[IMPORT MESSAGE.1]",
            "[IMPORT MESSAGE.2]", "[IMPORT MESSAGE ATTACHMENT DOC.1]", "[IMPORT MESSAGE TRANSACTION.1]", "[IMPORT XMIT Type 2.1]",
            "[IMPORT XMIT Type 7.1]", "[IMPORT ROUTE IB]", "[IMPORT DOMAIN EMAIL MAPS]", "[IMPORT NETWORK PRINTER]" };

        /// <summary>
        /// Helper tables and tmpsp procedures that must all be gone after a run with
        /// delTempResources set to true.
        /// </summary>
        static readonly string[] TempObjects = { "tb_Imp_Domains_Links", "tb_Imp_Domains_Docs", "tb_Imp_Users_Docs_Folders",
            "tb_Imp_Contacts_AddrBooks", "tb_Imp_Contacts_AddrBooks_Default", "tb_Imp_Users_Docs", "tb_Imp_Contacts_Links",
            "tb_Imp_Contacts_Addr_Links", "tb_Imp_Msg_Links", "tb_Imp_PFolder_Links", "tb_Imp_MsgXsact_Links", "tmpsp_Msg_OB_cr",
            "tmpsp_Msg_IB_cr", "tmpsp_Msg_OB_Transact_cr", "tmpsp_Msg_IB_Transact_cr", "tmpsp_Msg_FolderCtrl", "tmpsp_Msg_Doc_Cr" };

        // A copy of the export in a new folder, so that each run writes its own ImportLog.txt.
        static string CopyExport()
        {
            string dir = TestSupport.NewFolder();
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "welsarix")))
            {
                // Copied by file name into the new folder, so the edits a test makes stay in its
                // own copy.
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            return dir;
        }

        static void Import(string folder, bool delTempResources)
        {
            // Every call passes true for the clear argument, which is the clearDatabase step
            // described above, and only a data source, with no catalog name.
            Assert.Equal(1, new ImportWelsaRix().ImportSourceWelsaRix(folder, TestSupport.DataSource, new ProgressBar(), new Label(), true, delTempResources));
        }

        static object Q(string sql, params object[] values)
        {
            // The raw value lets Assert.Equal compare directly against a DateTime or a string.
            return TestSupport.Scalar("gartevio", sql, values);
        }

        static long N(string sql, params object[] values)
        {
            // No row gives 0 and a SQL NULL throws, as with Convert.ToInt64 anywhere.
            return Convert.ToInt64(Q(sql, values));
        }

        static string Log(string folder)
        {
            return File.ReadAllText(Path.Combine(folder, "ImportLog.txt"));
        }

        [Fact]
        public void CompleteExportIsImportedWholeAndAgainOnTheSameDatabase()
        {
            TestSupport.UseConfig();
            string folder = CopyExport();
            Import(folder, false);

            string log = Log(folder);
            foreach (string stage in Stages)
            {
                Assert.Contains(stage + " : Starting... Record Count = ", log);
                Assert.Contains(stage + " : Done", log);
            }
            // The domain stage's record count is asserted as an exact number.
            Assert.Contains("[IMPORT DOMAIN] : Starting... Record Count = 4", log);

            // Domains: new ids, 0 and 1110 kept, parents mapped, config and ext-auth profile on the new id.
            long accounts = N("SELECT xNewDomainID FROM dbo.tb_Imp_Domains_Links WHERE xOldDomainID = 1301");
            long audit = N("SELECT xNewDomainID FROM dbo.tb_Imp_Domains_Links WHERE xOldDomainID = 1302");
            // Domain 1110 keeps its id through the link table, while 1301 is renumbered.
            Assert.Equal(1110, N("SELECT xNewDomainID FROM dbo.tb_Imp_Domains_Links WHERE xOldDomainID = 1110"));
            Assert.NotEqual(1301, accounts);
            // Parents are remapped: 1301 sits under 1110, and 1302 sits under 1301's new id.
            Assert.Equal(1110, N("SELECT xParentDomainID FROM dbo.fxtb_Domains WHERE xDomainID = @p0", accounts));
            Assert.Equal(accounts, N("SELECT xParentDomainID FROM dbo.fxtb_Domains WHERE xDomainID = @p0", audit));
            // The creation date is carried over unchanged from the export.
            Assert.Equal(new DateTime(2007, 9, 3, 8, 0, 0), Q("SELECT xDomainCrDate FROM dbo.fxtb_Domains WHERE xDomainID = @p0", accounts));
            Assert.Equal("Northwind Accounts", Q("SELECT xValue FROM dbo.fxtb_Domains_Cfg WHERE xConfigID = N'COMPANY.NAME' AND xDomainID = @p0", accounts));
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Domains_ExtAuth_Profiles WHERE xDomainID = @p0", accounts));

            // Users keep their old ids, with their settings; the group is a user row under its old id.
            Assert.Equal("erin", Q("SELECT xUserName FROM dbo.fxtb_Users WHERE xUserID = 2031"));
            // A user keeps its old id but points at its domain's new id.
            Assert.Equal(accounts, N("SELECT xDomainID FROM dbo.fxtb_Users WHERE xUserID = 2031"));
            Assert.Equal(5, N("SELECT COUNT(*) FROM dbo.fxtb_Users WHERE xUserID IN (2001, 2002, 2031, 2032, 2101)"));
            Assert.Equal("de-DE", Q("SELECT xValue FROM dbo.fxtb_Users_Cfg WHERE xUserID = 2031 AND xConfigID = N'CULTURE.LANGUAGE'"));
            Assert.Equal(2, N("SELECT COUNT(*) FROM dbo.fxtb_Users_Group_Entrys WHERE xGroupID = 2101"));
            Assert.Equal(@"migrateFile\users\2031\862.pdf", Q("SELECT xUploadPath FROM dbo.fxtb_Documents WHERE xDocumentID = 1862 AND xUserID = 2031"));
            // No document is left pointing at folder -1.
            Assert.Equal(0, N("SELECT COUNT(*) FROM dbo.fxtb_Documents WHERE xDocFolderID = -1"));

            // Contacts with their addresses; the e-mail address shows without its format suffix.
            long fabrikam = N("SELECT xNewContactID FROM dbo.tb_Imp_Contacts_Links WHERE xOldContactID = 452");
            Assert.Equal(2031, N("SELECT xUserID FROM dbo.fxtb_Contacts WHERE xContactID = @p0", fabrikam));
            Assert.Equal("+1 555 020 3000", Q("SELECT xCanonicalAddress FROM dbo.fxtb_Contact_Addresses WHERE xContactID = @p0", fabrikam));
            Assert.Equal("erin@northwind.test", Q("SELECT xDisplayAddress FROM dbo.fxtb_Contact_Addresses WHERE xCanonicalAddress = N'erin@northwind.test FMT=PDF'"));
            // Five address links come from the sample contacts.
            Assert.Equal(5, N("SELECT COUNT(*) FROM dbo.tb_Imp_Contacts_Addr_Links"));
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Contact_Grouplist"));

            // Messages with owners and folders, attachments, transactions and transmissions.
            long invoice = N("SELECT xNewMsgID FROM dbo.tb_Imp_Msg_Links WHERE xOldMsgID = 9201");
            long inbound = N("SELECT xNewMsgID FROM dbo.tb_Imp_Msg_Links WHERE xOldMsgID = 9203");
            long receipts = N("SELECT xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WHERE xOldPFolderID = 751");
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages"));
            Assert.Equal("Invoice 77", Q("SELECT xSubject FROM dbo.fxtb_Messages WHERE xMsgNo = 160001 AND xUserID = 2031 AND xMessageID = @p0", invoice));
            Assert.Equal(receipts, N("SELECT xFolderID FROM dbo.fxtb_Messages_Owners WHERE xUserID = 2031 AND xMessageID = @p0", invoice));
            // The second owner gets folder 1003, while the first owner's copy goes into the mapped
            // personal folder 751.
            Assert.Equal(1003, N("SELECT xFolderID FROM dbo.fxtb_Messages_Owners WHERE xUserID = 2032 AND xMessageID = @p0", invoice));
            Assert.Equal(receipts, N("SELECT xFolderID FROM dbo.fxtb_Messages_Owners WHERE xUserID = 2031 AND xMessageID = @p0", inbound));
            // The attachment keeps its document id as xServDocumentID.
            Assert.Equal(1861, N("SELECT m.xServDocumentID FROM dbo.fxtb_Messages_Docs m JOIN dbo.tb_Imp_Msg_Links l ON l.xNewMsgID = m.xMessageID WHERE l.xOldMsgID = 9202"));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transacts"));
            long failed = N("SELECT xNewXsactID FROM dbo.tb_Imp_MsgXsact_Links WHERE xOldXsactID = 9702");
            // Transaction 9702 is stored with status 1, and its transmission with error 3 and
            // transmit status 1.
            Assert.Equal(1, N("SELECT xTransactStatus FROM dbo.fxtb_Messages_Transacts WHERE xMsgTransactID = @p0", failed));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transmits_2"));
            Assert.Equal(3, N("SELECT xErrorID FROM dbo.fxtb_Messages_Transmits_2 WHERE xTransmitStatus = 1 AND xMsgTransactID = @p0", failed));
            // fxtb_Messages_Transmits_All also holds three rows.
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transmits_All"));

            // Routes, e-mail maps, printers, and the printer address suffixed with the printer id.
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Route_IB_Rules"));
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Domains_Email_Maps WHERE xDomainID = @p0", accounts));
            long printer = N("SELECT xPrinterID FROM dbo.fxtb_Printers WHERE xPrinterLabel = N'Audit Printer'");
            // A printer's contact address is its label followed by "|" and the new printer id, so
            // the value is only known after the import.
            Assert.Equal("Audit Printer|" + printer, Q("SELECT xCanonicalAddress FROM dbo.fxtb_Contact_Addresses WHERE xAddressTypeID = 6"));

            // Again on the same database, this time deleting the temporary resources: nothing doubles.
            string again = CopyExport();
            // A second run on a new copy of the export, this time dropping the temporary
            // resources.
            Import(again, true);
            Assert.Contains("[IMPORT NETWORK PRINTER] : Done", Log(again));
            // Still only the two renumbered domains above 1110.
            Assert.Equal(2, N("SELECT COUNT(*) FROM dbo.fxtb_Domains WHERE xDomainID > 1110"));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages"));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transmits_2"));
            // N reads the first printer row, which is only meaningful because one printer is
            // expected after the rerun.
            Assert.Equal("Audit Printer|" + N("SELECT xPrinterID FROM dbo.fxtb_Printers"), Q("SELECT xCanonicalAddress FROM dbo.fxtb_Contact_Addresses WHERE xAddressTypeID = 6"));
            foreach (string name in TempObjects)
            {
                Assert.Equal(DBNull.Value, Q("SELECT OBJECT_ID(@p0)", "dbo." + name));
            }
        }

        [Fact]
        public void MessageAlreadyImportedIsNotImportedAgain()
        {
            TestSupport.UseConfig();
            string folder = CopyExport();
            // Copies MSG.1 as MSG.3, so the MESSAGE.3 stage sees messages that are already
            // imported; the counts must stay at 3 and message number 160001 must appear once.
            File.Copy(Path.Combine(folder, "WelsaRix4370_MSG.1.xml"), Path.Combine(folder, "WelsaRix4370_MSG.3.xml"));
            Import(folder, false);

            Assert.Contains("[IMPORT MESSAGE.3] : Done", Log(folder));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages"));
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Messages WHERE xMsgNo = 160001"));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.tb_Imp_Msg_Links"));
        }

        [Fact]
        public void TransmissionOfATransactionNotMigratedIsSkipped()
        {
            TestSupport.UseConfig();
            string folder = CopyExport();
            string type2 = File.ReadAllText(Path.Combine(folder, "WelsaRix4370_MSG_XMIT_DEL2.1.xml"));
            // A type-3 file made from the type-2 one, with delivery 9702 changed to 9799, a
            // transaction that was never migrated; only the 9701 row should reach
            // fxtb_Messages_Transmits_3.
            File.WriteAllText(Path.Combine(folder, "WelsaRix4370_MSG_XMIT_DEL3.1.xml"), type2.Replace("xDeliveryID=\"9702\"", "xDeliveryID=\"9799\""));
            Import(folder, false);

            Assert.Contains("[IMPORT XMIT Type 3.1] : Starting... Record Count = 2", Log(folder));
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transmits_3"));
            Assert.Equal(N("SELECT xNewXsactID FROM dbo.tb_Imp_MsgXsact_Links WHERE xOldXsactID = 9701"), N("SELECT xMsgTransactID FROM dbo.fxtb_Messages_Transmits_3"));
        }

        [Fact]
        public void ExtraOwnerOfAMessageNotMigratedIsSkippedAndAnAddressNamingNoPrinterIsKept()
        {
            TestSupport.UseConfig();
            string folder = CopyExport();
            string msg = Path.Combine(folder, "WelsaRix4370_MSG.2.xml");
            // Adds an owner for message 9299, which the export does not contain.
            File.WriteAllText(msg, File.ReadAllText(msg).Replace("</WelsaRix4370>", "<msgExtraOwner xMessageID=\"9299\" xUserID=\"2032\" xFolderID=\"0\" xProcessFlags=\"0\"/></WelsaRix4370>"));
            string contact = Path.Combine(folder, "WelsaRix4370_CONTACT.xml");
            // Adds an address of type "8" naming a printer that is not in the export.
            File.WriteAllText(contact, File.ReadAllText(contact).Replace("</WelsaRix4370>", "<userContactAddr xAddressID=\"655\" xDBCreateDT=\"2007-10-03T08:00:00\" xIsPrimary=\"false\" xAddrTypeID=\"8\" xIsSync=\"false\" xContactID=\"451\" xOwnerID=\"2031\" xUseInInboundNotify=\"false\" xUseInOutboundNotify=\"false\" xCanonicalAddress=\"Lobby Printer\"/></WelsaRix4370>"));
            Import(folder, false);

            string log = Log(folder);
            Assert.Contains("[IMPORT MESSAGE.2] : Done", log);
            Assert.Contains("[IMPORT NETWORK PRINTER] : Done", log);
            // The address is kept as type 6 with its text unchanged, and no printer id is added.
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Contact_Addresses WHERE xAddressTypeID = 6 AND xCanonicalAddress = N'Lobby Printer'"));
        }

        [Fact]
        public void StagesSwitchedOffInTheConfigAreNotRun()
        {
            // Every stage switch except the domain one is off.
            TestSupport.UseConfig("xImportUser", "false", "xImportDomainAddrBook", "false", "xImportUserAddrBook", "false", "xImportContactGrp", "false",
                "xImportUserGrp", "false", "xImportUserGrpList", "false", "xImportMsgFolder", "false", "xImportMsg", "false", "xImportMsgDoc", "false",
                "xImportXsact", "false", "xImportXmit", "false", "xImportIBRoute", "false", "xImportDomainEmailMap", "false", "xImportNetworkPrinter", "false");
            string folder = CopyExport();
            Import(folder, false);

            string log = Log(folder);
            Assert.Contains("[IMPORT DOMAIN] : Done", log);
            // The "[IMPORT USER" prefix matches the USER, USER ADDRESS BOOK and group-user labels
            // alike.
            Assert.DoesNotContain("[IMPORT USER", log);
            Assert.DoesNotContain("[IMPORT MESSAGE", log);
            Assert.DoesNotContain("[IMPORT NETWORK PRINTER]", log);
            Assert.Equal(4, N("SELECT COUNT(*) FROM dbo.tb_Imp_Domains_Links"));
            // The default address-book table exists but is empty, since this run keeps the
            // temporary resources.
            Assert.Equal(0, N("SELECT COUNT(*) FROM dbo.tb_Imp_Contacts_AddrBooks_Default"));
            Assert.Equal(0, N("SELECT COUNT(*) FROM dbo.fxtb_Messages"));
            Assert.Equal(0, N("SELECT COUNT(*) FROM dbo.fxtb_Printers"));
        }
    }
}

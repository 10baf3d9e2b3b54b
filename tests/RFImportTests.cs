/*
 * Runs ImportRF.ImportSourceRF end to end on a fresh copy of the data/rf export, then checks the
 * rows it wrote to the gartevio catalog, the image files it moved into storage and the
 * ImportLog.txt it left in the export folder. Each test calls TestSupport.UseConfig before Run,
 * because the import reads its stage switches from the working directory that call sets. The N and
 * S helpers each run one scalar query against the shared catalog. Msg and the link-table joins
 * translate old export ids into the ids the import assigned. Images fakes the .tif files the
 * import moves, and Clear and Under work out and empty their destinations under roots read from
 * fxtb_Storage.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MigrationTool_01;
using Xunit;

namespace Tests
{
    // The RF import through the real class, against the SQL Server stand-in, on the small export in data/rf.
    public class RFImportTests
    {
        /// <summary>
        /// Catalog name passed to the import as its database and used by every query helper here,
        /// so all tests in this file share one database.
        /// </summary>
        const string Db = "gartevio";
        /// <summary>
        /// Stage labels the full run expects, each as "[IMPORT &lt;stage&gt;] : Done" in
        /// ImportLog.txt; the ".1" stages line up with numbered export files such as
        /// RF_MSG_XMIT.1.xml.
        /// </summary>
        static readonly string[] Stages = { "DOMAIN", "USER", "USER CONTACT", "CONTACT GROUP LIST", "PERSONAL FOLDER", "MESSAGE.1", "MESSAGE TRANSACTION.1", "MESSAGE TRANSMISSION.1", "NETWORK PRINTER" };
        // Only the message, transaction and transmission stages.
        static readonly string[] MessagesOnly = { "xImportGroup", "false", "xImportUser", "false", "xImportUserAddrBook", "false", "xImportContactGrp", "false", "xImportMsgFolder", "false", "xImportNetworkPrinter", "false" };

        /// <summary>
        /// A query that returns no row gives 0, because ExecuteScalar returns null and
        /// Convert.ToInt64(null) is 0, while a SQL NULL such as MAX over an empty table throws.
        /// </summary>
        static long N(string sql, params object[] values) { return Convert.ToInt64(TestSupport.Scalar(Db, sql, values)); }
        /// <summary>
        /// Both a missing row and a SQL NULL come back as an empty string, so a check against a
        /// non-empty expected value still fails in either case.
        /// </summary>
        static string S(string sql, params object[] values) { return Convert.ToString(TestSupport.Scalar(Db, sql, values)); }

        /// <summary>
        /// Each test needs its own copy, because the import writes ImportLog.txt into its source
        /// folder and some tests rewrite export files such as RF_GROUP.xml in place.
        /// </summary>
        static string Export()
        {
            string dir = TestSupport.NewFolder();
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "rf")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            return dir;
        }

        // The images rfimg2tif writes: <handle>.tif.
        static string Images(params string[] ids)
        {
            string dir = TestSupport.NewFolder();
            // One file per handle; calling it with no ids returns an empty folder, for runs that
            // should find no images to move.
            foreach (string id in ids)
                File.WriteAllBytes(Path.Combine(dir, id + ".tif"), new byte[] { 0x49, 0x49, 0x2A, 0x00 });
            return dir;
        }

        // Where an image goes: the storage's root + migrateFile\<rel> (storage 108's root is copied from 101's).
        static string Under(int storage, string rel)
        {
            // The root is read at call time and its backslashes are turned into forward slashes,
            // and so is rel's, so the result resolves on a '/' system: root R with
            // OB\20070131\9001.tif gives R/migrateFile/OB/20070131/9001.tif. An unknown storage id
            // reads as "", which leaves a path relative to the working directory.
            string root = S("SELECT xAddrRootPath FROM dbo.fxtb_Storage WHERE xStorageID = @p0", storage).Replace('\\', '/');
            return Path.Combine(root, "migrateFile", rel.Replace('\\', '/'));
        }

        // Clears what an earlier test moved to where these images go.
        static string[] Clear(params string[] rels)
        {
            // Deletes through storage 101's root, but callers later check the same relative paths
            // under storage 108, so the clearing only matters while both roots resolve to the same
            // folder.
            foreach (string rel in rels)
                File.Delete(Under(101, rel));
            return rels;
        }

        /// <summary>
        /// Argument order differs from ImportSourceRF's own order: here img comes second, but the
        /// import takes it last, after clear and drop. The progress bar and label are new controls
        /// that are never put on a form.
        /// </summary>
        static int Run(string src, string img, bool clear, bool drop = false)
        {
            return new ImportRF().ImportSourceRF(src, TestSupport.DataSource, Db, new ProgressBar(), new Label(), clear, drop, img);
        }

        static string Log(string src) { return File.ReadAllText(Path.Combine(src, "ImportLog.txt")); }

        static string Msg(long oldId, string col, string table = "fxtb_Messages")
        {
            return S("SELECT m." + col + " FROM dbo." + table + " m INNER JOIN dbo.tb_Imp_Msg_Links l ON l.xNewMsgID = m.xMessageID WHERE l.xOldMsgID = @p0", oldId);
        }

        [Fact]
        public void ImportsAWholeExportAndMovesItsImagesIntoStorage()
        {
            string src = Export();
            string img = Images("9001", "9002", "9003");
            // Removes copies from earlier runs, so the File.Exists checks below can only pass if
            // this run moved the images.
            string[] dest = Clear(@"OB\20070131\9001.tif", @"IB\20070201\9002.tif", @"OB\20070202\9003.tif");
            // The shipped config is used unchanged, so every stage in Stages is expected to run
            // and log Done.
            TestSupport.UseConfig();

            // Passing clear as true; a result of 1 is the import's success value that all tests
            // here compare against.
            Assert.Equal(1, Run(src, img, true));

            // Domains get new ids, so old handle 502 is reached only through tb_Imp_Domains_Links.
            Assert.Equal("SUPPORT", S("SELECT d.xDomainName FROM dbo.fxtb_Domains d INNER JOIN dbo.tb_Imp_Domains_Links l ON l.xNewDomainID = d.xDomainID WHERE l.xOldDomainID = 502"));
            // The user keeps export id 3001 while its domain is renumbered, so the link is
            // followed backwards to confirm the old domain is 501.
            Assert.Equal(501, N("SELECT l.xOldDomainID FROM dbo.fxtb_Users u INNER JOIN dbo.tb_Imp_Domains_Links l ON l.xNewDomainID = u.xDomainID WHERE u.xUserID = 3001"));
            Assert.Equal("JSMITH", S("SELECT xUserName FROM dbo.fxtb_Users WHERE xUserID = 3001"));
            Assert.Equal(1, N("SELECT xRoleID FROM dbo.fxtb_Users WHERE xUserID = 3002"));
            // Only checks that the stored password differs from fxfn_Encrypt of the user name; the
            // stored value itself is not asserted.
            Assert.NotEqual(S("SELECT dbo.fxfn_Encrypt(N'JSMITH')"), S("SELECT xUserPwd FROM dbo.fxtb_Users WHERE xUserID = 3001"));
            Assert.Equal("ACME SALES", S("SELECT xValue FROM dbo.fxtb_Users_Cfg WHERE xUserID = 3001 AND xConfigID = N'FAX.SEND.LOCAL.CALLER.ID'"));
            // Shared tail for queries on the addresses of a user's own contact (xIsSelfContact =
            // 1), with the user id bound as @p0.
            string self = "FROM dbo.fxtb_Contact_Addresses a INNER JOIN dbo.fxtb_Contacts c ON c.xContactID = a.xContactID WHERE c.xIsSelfContact = 1 AND c.xUserID = @p0";
            Assert.Equal(4, N("SELECT COUNT(*) " + self, 3001));
            // A format given in the export shows up as a " FMT=PDF" suffix on the canonical e-mail
            // address.
            Assert.Equal("jsmith@acme.example FMT=PDF", S("SELECT a.xCanonicalAddress " + self + " AND a.xAddressTypeID = 1", 3001));
            Assert.Equal("0291110009", S("SELECT a.xDisplayAddress " + self, 3002));
            // An inbound route rule is expected whose destination expression is the user id
            // written as text.
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Route_IB_Rules WHERE xDestExpr = N'3001'"));

            string contact = "FROM dbo.fxtb_Contacts c INNER JOIN dbo.tb_Imp_Contacts_Links l ON l.xNewContactID = c.xContactID WHERE l.xOldContactID = @p0";
            Assert.Equal("Alice Ames", S("SELECT c.xDisplayName " + contact, 7001));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Contact_Addresses a INNER JOIN dbo.tb_Imp_Contacts_Links l ON l.xNewContactID = a.xContactID WHERE l.xOldContactID = 7002"));
            // No format given: no " FMT=" suffix, whatever the contact before had.
            Assert.Equal("bob@brown.example", S("SELECT a.xCanonicalAddress FROM dbo.fxtb_Contact_Addresses a INNER JOIN dbo.tb_Imp_Contacts_Links l ON l.xNewContactID = a.xContactID WHERE l.xOldContactID = 7002 AND a.xAddressTypeID = 1"));
            // Contact 7003 is imported as a group whose list holds two member rows.
            Assert.Equal(2, N("SELECT COUNT(*) FROM dbo.fxtb_Contact_GroupList g INNER JOIN dbo.tb_Imp_Contacts_Links l ON l.xNewContactID = g.xGroupContactID WHERE l.xOldContactID = 7003"));

            // Folder 8002 maps to more than one new folder, one per user, so the child side is
            // filtered to user 3001 and its parent must be the new id of folder 8001.
            Assert.Equal(N("SELECT xNewPFolderID FROM dbo.tb_Imp_PFolder_Links WHERE xOldPFolderID = 8001"),
                N("SELECT p.xParentFolderID FROM dbo.fxtb_PersonalFolder p INNER JOIN dbo.tb_Imp_PFolder_Links l ON l.xNewPFolderID = p.xFolderID WHERE p.xUserID = 3001 AND l.xOldPFolderID = 8002"));

            Assert.Equal("Order 42", Msg(9001, "xSubject"));
            // The owner's xUserID is compared as text because Msg reads through S.
            Assert.Equal("3002", Msg(9003, "xUserID", "fxtb_Messages_Owners"));
            Assert.Equal("3001", Msg(9002, "xUserID", "fxtb_Messages_Owners"));
            // Message 9002 is the one whose image goes under IB\ in dest, and it is stored with
            // message type 2.
            Assert.Equal("2", Msg(9002, "xMsgTypeID"));
            // Folder 8002 is both 3001's and 3002's: the message goes into its owner's.
            Assert.Equal(N("SELECT l.xNewPFolderID FROM dbo.tb_Imp_PFolder_Links l INNER JOIN dbo.fxtb_PersonalFolder p ON p.xFolderID = l.xNewPFolderID WHERE p.xUserID = 3001 AND l.xOldPFolderID = 8002"),
                Convert.ToInt64(Msg(9002, "xFolderID", "fxtb_Messages_Owners")));

            // Joining through tb_Imp_MsgXsact_Links limits the counts to transactions this import
            // created.
            string xsact = "INNER JOIN dbo.tb_Imp_MsgXsact_Links l ON l.xNewXsactID = t.xMsgTransactID";
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transacts t " + xsact));
            Assert.Equal("Alice Ames", S("SELECT t.xRecpName FROM dbo.fxtb_Messages_Transacts t " + xsact + " WHERE l.xOldMsgID = 9001"));
            // There are three transactions but only two transmission rows.
            Assert.Equal(2, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transmits_2 t " + xsact));
            Assert.Equal("AMES", S("SELECT t.xRemoteCSID FROM dbo.fxtb_Messages_Transmits_2 t " + xsact + " WHERE l.xOldMsgID = 9001"));

            Assert.Equal("PRINTSRV", S("SELECT xServerName FROM dbo.fxtb_Printers WHERE xPrinterLabel = N'RF-PRN-1'"));

            // The images are moved, not copied, so the source folder must end up empty.
            Assert.Empty(Directory.GetFiles(img));
            // Checked under storage 108, the same storage id that the fxtb_WF_Render check below
            // expects.
            foreach (string d in dest)
                Assert.True(File.Exists(Under(108, d)), d);
            // The render row stores the path relative to the storage root, with backslashes, as
            // migrateFile\IB\....
            Assert.True(N("SELECT COUNT(*) FROM dbo.fxtb_WF_Render WHERE xStorageID = 108 AND xFullPath = N'migrateFile\\IB\\20070201\\9002.tif'") > 0);

            string log = Log(src);
            foreach (string stage in Stages)
                Assert.Contains("[IMPORT " + stage + "] : Done", log);
            // Both checks are needed: as the transmission test shows, a stage can log an [ERROR]
            // and still log Done.
            Assert.DoesNotContain("[ERROR]", log);
        }

        [Fact]
        public void ASecondRunWithoutClearingKeepsEachRecordOnce()
        {
            string src = Export();
            TestSupport.UseConfig();
            // First run with clearing and no images, to get a populated database.
            Run(src, Images(), true);
            // The highest message id before the second run; if it is unchanged afterwards, no
            // message was inserted again.
            long msg = N("SELECT MAX(xMessageID) FROM dbo.fxtb_Messages");

            // A fresh image for 9001, which the second run is expected to leave in place
            // (Assert.Single below), since its message already exists.
            string img = Images("9001");
            // Runs again with clear as false, on top of the first run's data.
            Assert.Equal(1, Run(src, img, false));

            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Users WHERE xIsUserActive = 1 AND xUserID = 3001"));
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.tb_Imp_Domains_Links WHERE xOldDomainID = 501"));
            Assert.Equal(1, N("SELECT COUNT(*) FROM dbo.fxtb_Contacts WHERE xIsSelfContact = 1 AND xUserID = 3001"));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.tb_Imp_Contacts_Links"));
            Assert.Equal(msg, N("SELECT MAX(xMessageID) FROM dbo.fxtb_Messages"));
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.tb_Imp_MsgXsact_Links"));
            Assert.Single(Directory.GetFiles(img));
            string log = Log(src);
            // Splitting on the marker gives one more piece than it has matches; two matches show
            // that the one ImportLog.txt in src holds both runs, and that each reached the last
            // stage.
            Assert.Equal(2, log.Split(new[] { "[IMPORT NETWORK PRINTER] : Done" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("[ERROR]", log);
        }

        [Fact]
        public void AnExistingGroupIsRenamedNotCreatedAgain()
        {
            string src = Export();
            // Every stage except the group/domain stage is switched off, so only domains are
            // imported.
            TestSupport.UseConfig("xImportUser", "false", "xImportUserAddrBook", "false", "xImportContactGrp", "false", "xImportMsgFolder", "false",
                "xImportMsg", "false", "xImportXsact", "false", "xImportXmit", "false", "xImportNetworkPrinter", "false");
            Run(src, Images(), true);
            long domain = N("SELECT xNewDomainID FROM dbo.tb_Imp_Domains_Links WHERE xOldDomainID = 501");
            // The domain count before the second run; it must not grow.
            long domains = N("SELECT COUNT(*) FROM dbo.fxtb_Domains");
            // Rewrites the group file with the same handle 501 under a new name, so the second run
            // has to update the linked domain in place.
            File.WriteAllText(Path.Combine(src, "RF_GROUP.xml"), "<groups><group Handle=\"501\" GroupID=\"SALES EMEA\" /></groups>");

            Assert.Equal(1, Run(src, Images(), false));

            Assert.Equal(domains, N("SELECT COUNT(*) FROM dbo.fxtb_Domains"));
            Assert.Equal("SALES EMEA", S("SELECT xDomainName FROM dbo.fxtb_Domains WHERE xDomainID = @p0", domain));
        }

        [Fact]
        public void AMissingImageIsSkippedAndTheRestGoesOn()
        {
            string src = Export();
            // No image for 9001, while its message is still in the export.
            string img = Images("9002", "9003");
            string[] dest = Clear(@"OB\20070131\9001.tif", @"IB\20070201\9002.tif", @"OB\20070202\9003.tif");
            // Only the message, transaction and transmission stages run.
            TestSupport.UseConfig(MessagesOnly);

            Assert.Equal(1, Run(src, img, true));

            // All three transactions are linked even though one image is missing.
            Assert.Equal(3, N("SELECT COUNT(*) FROM dbo.tb_Imp_MsgXsact_Links"));
            // dest[0] is 9001's destination, which must stay absent.
            Assert.False(File.Exists(Under(108, dest[0])));
            Assert.True(File.Exists(Under(108, dest[1])) && File.Exists(Under(108, dest[2])));
            // The two images that did exist are still moved out.
            Assert.Empty(Directory.GetFiles(img));
            Assert.Contains("[IMPORT MESSAGE TRANSMISSION.1] : Done", Log(src));
        }

        [Fact]
        public void ATransmissionThatFailsIsLoggedAndTheRestGoesOn()
        {
            string src = Export();
            string xmit = Path.Combine(src, "RF_MSG_XMIT.1.xml");
            // Inserts an extra transmission for message 9003 just after the opening tag, ahead of
            // the file's existing records.
            File.WriteAllText(xmit, File.ReadAllText(xmit).Replace("<msgXmits>",
                "<msgXmits><msgXmit xMsgID=\"9003\" xAddrID=\"3\" xCrDT=\"2007-02-02 09:31:00\" xTotalPageCount=\"1\" xPageSent=\"1\" xChannelID=\"2\" xStatID=\"6\" xXmitTime=\"9\" />"));
            TestSupport.UseConfig(MessagesOnly);

            Assert.Equal(1, Run(src, Images(), true));

            string log = Log(src);
            // The failed stored-procedure call is logged with the message id it was working on.
            Assert.Contains("[ERROR] ##Calling SP tmpspMsgXmitcr to create xmit record at msgID = 9003##", log);
            // Still two rows, so the failing record added nothing and the original transmissions
            // went in.
            Assert.Equal(2, N("SELECT COUNT(*) FROM dbo.fxtb_Messages_Transmits_2 t INNER JOIN dbo.tb_Imp_MsgXsact_Links l ON l.xNewXsactID = t.xMsgTransactID"));
            // The stage still reports Done after the error.
            Assert.Contains("[IMPORT MESSAGE TRANSMISSION.1] : Done", log);
        }

        [Fact]
        public void TheTemporaryResourcesAreDroppedAtTheEndWhenAsked()
        {
            string src = Export();
            TestSupport.UseConfig(MessagesOnly);

            // The last argument, drop, asks for the temporary resources to be dropped at the end.
            Assert.Equal(1, Run(src, Images(), true, true));

            Assert.Contains("[IMPORT MESSAGE TRANSMISSION.1] : Done", Log(src));
            // OBJECT_ID gives NULL, read here as DBNull.Value, for each helper table and tmpsp
            // procedure that no longer exists.
            foreach (string name in new[] { "tb_Imp_Domains_Links", "tb_Imp_Contacts_AddrBooks", "tb_Imp_Contacts_Links", "tb_Imp_Contacts_AddrBooks_Default",
                "tb_Imp_Msg_Links", "tb_Imp_MsgXsact_Links", "tb_Imp_PFolder_Links", "tb_Imp_InActive_Users", "tmpsp_Msg_OB_cr", "tmpsp_Msg_IB_cr",
                "tmpsp_Msg_IB_Transact_cr", "tmpsp_Msg_OB_Transact_cr", "tmpsp_Msg_Xmit_cr", "tmpsp_User_cr" })
                Assert.Equal(DBNull.Value, TestSupport.Scalar(Db, "SELECT OBJECT_ID(@p0)", "dbo." + name));
        }
    }
}

/*
 * Pins the small static mapping helpers of ImportWelsaRix and ImportRF to fixed input and output
 * pairs, including what each returns for a code it does not know. The last test writes a changed
 * config through TestSupport.UseConfig and reads it back through both importers' mtConfigReader.
 */
using System.IO;
using MigrationTool_01;
using Xunit;

namespace Tests
{
    public class RulesTests
    {
        [Fact]
        public void WelsaRixAddressTypesMapOutOfOrderAndUnknownIsZero()
        {
            // The mapping is not in order ("2" gives 10, "6" gives 9, "8" gives 6), and an
            // unmapped code gives 0.
            Assert.Equal(10, ImportWelsaRix.NewAddressTypeIDGet("2"));
            Assert.Equal(9, ImportWelsaRix.NewAddressTypeIDGet("6"));
            Assert.Equal(6, ImportWelsaRix.NewAddressTypeIDGet("8"));
            Assert.Equal(0, ImportWelsaRix.NewAddressTypeIDGet("9"));
        }

        [Fact]
        public void SystemFolderFollowsTypeUnlessFlagsSayDeleted()
        {
            // With type "1", flags decide the result: "4" gives 1003 and "12" gives 1007; type "2"
            // gives -1.
            Assert.Equal(1001, ImportWelsaRix.SystemFolderIDGet("0", "0"));
            Assert.Equal(1003, ImportWelsaRix.SystemFolderIDGet("1", "4"));
            Assert.Equal(1007, ImportWelsaRix.SystemFolderIDGet("1", "12"));
            Assert.Equal(-1, ImportWelsaRix.SystemFolderIDGet("2", "0"));
        }

        [Fact]
        public void ProcessSignsPairFlagsAndPassOthersThrough()
        {
            // Only "8" and "12" are remapped, to 1 and 2; any other value comes back as its own
            // number.
            Assert.Equal(1, ImportWelsaRix.ProcessSignsGet("8"));
            Assert.Equal(2, ImportWelsaRix.ProcessSignsGet("12"));
            Assert.Equal(7, ImportWelsaRix.ProcessSignsGet("7"));
        }

        [Fact]
        public void WelsaRixStatusesShareCodesAndUnknownIsMinusOne()
        {
            // Unknown text such as "Complete" gives -1.
            Assert.Equal(15, ImportWelsaRix.statusReplace("cancelled (partially)"));
            Assert.Equal(19, ImportWelsaRix.statusReplace("delivery on hold"));
            Assert.Equal(23, ImportWelsaRix.statusReplace("render pending"));
            Assert.Equal(-1, ImportWelsaRix.statusReplace("Complete"));
        }

        [Fact]
        public void RouteStringsDependOnRouteType()
        {
            Assert.Equal("$$MESSAGE.XSACT.XMIT.ROUTE_DIGITS$$ = 55", ImportWelsaRix.RouteStrGet("LCNUMBER", "55"));
            Assert.Equal("$$MESSAGE.XSACT.BARCODE$$ = 7", ImportWelsaRix.RouteStrGet("BARCODE", "7"));
            // An unknown route type gives an empty string rather than an expression.
            Assert.Equal("", ImportWelsaRix.RouteStrGet("OTHER", "7"));
        }

        [Fact]
        public void ElementCountIsOneMoreThanTheElements()
        {
            string file = Path.Combine(TestSupport.NewFolder(), "count.xml");
            // Three <user> elements, one of them nested, and one <other>.
            File.WriteAllText(file, "<root><user/><user><user/></user><other/></root>");
            // Both helpers return one more than they find: ImportWelsaRix finds three and returns
            // 4, while ImportRF, asked for "User", matches nothing and returns 1, so the name
            // match is case-sensitive.
            Assert.Equal(4, ImportWelsaRix.elementCountGet(file, "user"));
            Assert.Equal(1, ImportRF.elementCountGet(file, "User"));
        }

        [Fact]
        public void RFAddressTypesAndStatuses()
        {
            // RF codes map to different ids than WelsaRix codes; "3" is unmapped and gives 0.
            Assert.Equal(2, ImportRF.NewAddressTypeIDGet("0"));
            Assert.Equal(7, ImportRF.NewAddressTypeIDGet("1"));
            Assert.Equal(1, ImportRF.NewAddressTypeIDGet("12"));
            Assert.Equal(0, ImportRF.NewAddressTypeIDGet("3"));
            Assert.Equal(0, ImportRF.statusReplace("6"));
            Assert.Equal(1, ImportRF.statusReplace("7"));
        }

        [Fact]
        public void ConfigReadersReadTheirOwnChildrenFromTheWorkingDirectory()
        {
            // Both readers then read this one file from the working directory.
            TestSupport.UseConfig("xImportUser", "false", "xImportDomain", "false", "xImportXmitStartAt", "3", "xImportXsactFileNo", "2");
            string[] welsaRix = new ImportWelsaRix().mtConfigReader();
            string[] rf = new ImportRF().mtConfigReader();
            // The readers use different index layouts: xImportXmitStartAt sits at 13 in the
            // WelsaRix array and xImportXsactFileNo at 18 in the RF array, so index 0 holds
            // "false" for WelsaRix but "true" for RF.
            Assert.Equal("false", welsaRix[0]);
            Assert.Equal("false", welsaRix[1]);
            Assert.Equal("3", welsaRix[13]);
            Assert.Equal("false", welsaRix[11]);
            Assert.Equal("true", rf[0]);
            Assert.Equal("false", rf[1]);
            Assert.Equal("2", rf[18]);
            Assert.Equal("false", rf[11]);
        }
    }
}

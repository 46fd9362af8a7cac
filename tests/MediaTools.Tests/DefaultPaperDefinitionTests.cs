/*
 * Loads the paper definition package that each of two programs ships under src, and checks it
 * against what those programs read at start. It checks the format version's shape and major
 * number, the device ID, and, for each medium, its key form, required keys and value types. The
 * folder is found from this test file's own path, so the test reads the source tree rather than
 * build output.
 */
using System.IO;
using System.Runtime.CompilerServices;
using BaseLibrary.Common;
using Xunit;

namespace MediaTools.Tests
{
    public class DefaultPaperDefinitionTests
    {
        /// <summary>
        /// The compiler fills here with this file's path. Its directory is tests/MediaTools.Tests,
        /// and the two ".." steps climb to the repository root before entering src.
        /// </summary>
        private static string SourceFolder(string folder, [CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "..", "..", "src", folder);
        }

        /// <summary>
        /// What LoadMediaList, OpenFile, MargeMedia and Save read of the package each program opens at start.
        /// </summary>
        [Theory]
        [InlineData("CustomMediaTool3/Resource/DX400/DefaultPaperDefinition", "^[34]\\.", "DX400")]
        [InlineData("DormeBex/Resource/DefaultPaperDefinition", "^3\\.", null)]
        public void ShippedDefinitionPassesItsProgramsLoadChecks(string folder, string formatPattern, string deviceID)
        {
            string dir = SourceFolder(folder);
            var plist = new PList();
            Assert.True(plist.Load(Path.Combine(dir, "PaperDefinition.xml")));
            // The DX400 pattern accepts a major version of 3 or 4, while the DormeBex one accepts
            // only 3.
            Assert.Matches(formatPattern, (string)plist["FormatVersion"]);
            // The version must have exactly three dot-separated parts, such as "3.0.1".
            Assert.Equal(3, ((string)plist["FormatVersion"]).Split('.').Length);
            // With a null deviceID the value is compared with itself, so only the DX400 row
            // actually pins the device ID.
            Assert.Equal(deviceID ?? (string)plist["DeviceID"], (string)plist["DeviceID"]);
            Assert.NotEmpty((PList)plist["MediaDefinition"]);
            foreach (var pair in (PList)plist["MediaDefinition"])
            {
                PList medium = pair.Value;
                // Together with the next assert, the key must equal both its two-digit padded form
                // and its plain form. "5" fails this one (it pads to "05") and "05" fails the next
                // (it prints as "5").
                Assert.Equal(pair.Key, int.Parse(pair.Key).ToString("00"));
                Assert.Equal(pair.Key, int.Parse(pair.Key).ToString());
                Assert.True(medium.ContainsKey("IsBaseMedia"));
                Assert.IsType<int>(medium["UINumber"]);
                Assert.True(((PList)medium["MediaName"]).ContainsKey("en"));
                Assert.True(int.TryParse((string)medium["BaseMediaID"], out _));
                Assert.IsType<int>(medium["InkDuty"]["Draft"] + medium["InkDuty"]["Normal"] + medium["InkDuty"]["Quality"]);
                // The Normal profile is a path relative to the definition's folder, and that file
                // must exist beside the XML.
                Assert.True(File.Exists(Path.Combine(dir, (string)medium["Profile"]["Normal"])));
                Assert.IsType<int>(medium["PaperLength"]);
            }
        }
    }
}

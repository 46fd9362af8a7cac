/*
 * Saves PList values to temporary files and loads them back, checking key order and the types of
 * integer, string, boolean, real and nested dictionary values. It also checks that null values are
 * dropped on save, that Clone copies nested dictionaries, and that Load returns false for input
 * that is not a property list.
 */
using System.IO;
using System.Linq;
using BaseLibrary.Common;
using Xunit;

namespace MediaTools.Tests
{
    public class PListTests
    {
        /// <summary>
        /// Builds a small paper definition nested three dictionaries deep, holding integers,
        /// strings, a boolean and a real.
        /// </summary>
        private static PList PaperDefinition()
        {
            var name = new PList { { "en", "Plain Paper" }, { "ja", "普通紙" } };
            var duty = new PList { { "Draft", 60 }, { "Normal", 80 }, { "Quality", 100 } };
            // BaseMediaID is the string "01", so its leading zero is only kept if strings stay
            // strings through the file.
            var medium = new PList { { "UINumber", 1 }, { "MediaName", name }, { "InkDuty", duty }, { "IsBaseMedia", true }, { "BaseMediaID", "01" }, { "Gamma", 2.2 } };
            return new PList { { "DeviceID", "DX400" }, { "FormatVersion", "3.0" }, { "MediaDefinition", new PList { { "1", medium } } } };
        }

        [Fact]
        public void SaveThenLoadKeepsKeysOrderAndTypes()
        {
            string path = Path.GetTempFileName();
            PaperDefinition().Save(path);

            var loaded = new PList();
            Assert.True(loaded.Load(path));
            Assert.Equal(new[] { "DeviceID", "FormatVersion", "MediaDefinition" }, loaded.Keys);
            PList medium = loaded["MediaDefinition"]["1"];
            // The medium's keys are not in alphabetical order, so this shows Load keeps the
            // insertion order written by Save.
            Assert.Equal(new[] { "UINumber", "MediaName", "InkDuty", "IsBaseMedia", "BaseMediaID", "Gamma" }, medium.Keys);
            Assert.Equal(new[] { "en", "ja" }, ((PList)medium["MediaName"]).Keys);
            Assert.Equal("普通紙", (string)medium["MediaName"]["ja"]);
            Assert.Equal(80, (int)medium["InkDuty"]["Normal"]);
            Assert.True((bool)medium["IsBaseMedia"]);
            // The value comes back as the string "01", not turned into the integer 1.
            Assert.Equal("01", (string)medium["BaseMediaID"]);
            Assert.Equal(2.2, (double)medium["Gamma"]);
        }

        [Fact]
        public void SaveLeavesOutNullValues()
        {
            string path = Path.GetTempFileName();
            // The null entry is left out of the file, so only "Normal" loads back.
            new PList { { "Draft", null }, { "Normal", 80 } }.Save(path);

            var loaded = new PList();
            Assert.True(loaded.Load(path));
            Assert.Equal(new[] { "Normal" }, loaded.Keys);
        }

        [Fact]
        public void CloneIsDeep()
        {
            PList original = PaperDefinition();
            var copy = (PList)original.Clone();
            // Writing through the copy's nested indexers must not reach the original, which the
            // asserts below confirm at two depths.
            copy["MediaDefinition"]["1"]["InkDuty"]["Normal"] = 10;
            copy["MediaDefinition"]["1"]["MediaName"]["en"] = "Mine";

            Assert.Equal(80, (int)original["MediaDefinition"]["1"]["InkDuty"]["Normal"]);
            Assert.Equal("Plain Paper", (string)original["MediaDefinition"]["1"]["MediaName"]["en"]);
        }

        /// <summary>
        /// The inputs are well-formed XML with the wrong root, text that is not XML, and a plist
        /// whose integer element holds no number. Load must return false for each rather than
        /// throw.
        /// </summary>
        [Theory]
        [InlineData("<html><body/></html>")]
        [InlineData("not xml at all")]
        [InlineData("<plist><dict><key>UINumber</key><integer>one</integer></dict></plist>")]
        public void FileThatIsNotAPropertyListLoadsAsFalse(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);

            Assert.False(new PList().Load(path));
        }
    }
}

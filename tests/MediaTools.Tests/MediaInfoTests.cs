/*
 * Checks the MediaInfo types of two programs. Clone must yield a copy whose lists, names and
 * fields can change without touching the original, and setting Name must spread the typed name to
 * each language entry. It also checks that the EmptyStringsAreLast comparer orders the unused
 * number -1 after used ones.
 */
using System.Collections.Generic;
using System.Linq;
using CustomMediaTool3;
using Xunit;

namespace MediaTools.Tests
{
    public class MediaInfoTests
    {
        [Fact]
        public void CloneLeavesTheOriginalsListsAlone()
        {
            // Lang is "en", and the original's Name is asserted below to read "Plain", the name of
            // its entries.
            var original = new MediaInfo
            {
                Lang = "en",
                InkDuty = new List<int?> { 60, 80, 100 },
                NameList = new List<MediaName> { new MediaName { Lang = "en", Name = "Plain" }, new MediaName { Lang = "prn", Name = "Plain" } },
            };
            var copy = (MediaInfo)original.Clone();
            copy.InkDuty[1] = 50;
            copy.Name = "Mine";
            // Editing an element and adding to the copy's NameList must leave the original's
            // entries alone, so Clone has to copy both the list and its MediaName items.
            copy.NameList[1].Name = "Mine";
            copy.NameList.Add(new MediaName { Lang = "ja", Name = "Mine" });

            Assert.Equal(new int?[] { 60, 80, 100 }, original.InkDuty);
            Assert.Equal(new[] { "Plain", "Plain" }, original.NameList.Select(n => n.Name));
            Assert.Equal("Plain", original.Name);
            Assert.Equal("Mine", copy.Name);
        }

        [Fact]
        public void TypedNameBecomesEveryLanguagesNameAndAPrinterNameOfElevenCharacters()
        {
            // Lang "fr" has no entry yet in NameList.
            var media = new MediaInfo
            {
                Lang = "fr",
                NameList = new List<MediaName> { new MediaName { Lang = "en", Name = "Plain Paper" }, new MediaName { Lang = "ja", Name = "普通紙" }, new MediaName { Lang = "prn", Name = "Plain" } },
            };
            media.Name = "My Glossy Paper";

            // The missing entry for the current Lang is appended at the end, after the existing
            // ones.
            Assert.Equal(new[] { "en", "ja", "prn", "fr" }, media.NameList.Select(n => n.Lang));
            // The "prn" entry keeps only the first eleven characters: "My Glossy Paper" (15)
            // becomes "My Glossy P".
            Assert.Equal(new[] { "My Glossy Paper", "My Glossy Paper", "My Glossy P", "My Glossy Paper" }, media.NameList.Select(n => n.Name));
        }

        [Fact]
        public void DormeBexCloneLeavesTheOriginalAlone()
        {
            var original = new DormeBex.MediaInfo { FirmID = 10, BaseMediaID = 10, Name = "Plain", InkDuty = 5, MediaType = BaseLibrary.Common.MediaType.BaseMedia };
            var copy = (DormeBex.MediaInfo)original.Clone();
            copy.FirmID = 880;
            copy.Name = "Mine";
            copy.InkDuty = 3;
            copy.MediaType = BaseLibrary.Common.MediaType.UserMedia;

            Assert.Equal(10, original.FirmID);
            Assert.Equal("Plain", original.Name);
            Assert.Equal(5, original.InkDuty);
            // IsBaseMedia follows MediaType, so changing the copy's type flips only the copy's
            // flag.
            Assert.True(original.IsBaseMedia);
            Assert.False(copy.IsBaseMedia);
        }

        [Fact]
        public void UnusedNumberSortsAfterUsedOnes()
        {
            // -1 stands for an unused number. Used numbers stay ascending and every -1 goes after
            // them.
            var sorted = new[] { -1, 3, 1, -1, 2 }.OrderBy(x => x, new EmptyStringsAreLast());

            Assert.Equal(new[] { 1, 2, 3, -1, -1 }, sorted);
        }
    }
}

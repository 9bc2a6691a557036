/*
 * Calls the static text, number, conversion, file, classification and model helpers with literal
 * inputs and asserts their exact results. Several cases pin down how each helper treats null,
 * empty, zero and negative values. The tests share no state, and only the stream test touches
 * disk, writing a UTF-8 file in a new temporary directory.
 */
using System;
using System.IO;
using System.Security.Claims;
using System.Text;
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Attributes;
using PelvoNia.Web.TELLETIX.Utilities;
using Xunit;
using UtilityPath = PelvoNia.Web.TELLETIX.Utilities.Path;

namespace Backend.Tests.Web
{
    public class UtilitiesTests
    {
        [Fact]
        public void MoneyScalesToTheLargestUnitAndTruncates()
        {
            // 1,234,567 over a million is 1.234567, shown as 1.234: decimals beyond the third are
            // cut, not rounded.
            Assert.Equal("1.234M", Money.GetInAmount(1_234_567m));
            Assert.Equal("2.000T", Money.GetInAmount(2_000_000_000_000m));
            // A negative amount from a thousand up loses its sign, while -999 stays below the
            // smallest unit and keeps its sign with no decimals.
            Assert.Equal("1.500K", Money.GetInAmount(-1_500m));
            Assert.Equal("-999", Money.GetInAmount(-999m));
        }

        [Fact]
        public void CamelCaseLowersOnlyTheFirstCharacter()
        {
            Assert.Equal("userNameID", NameConversion.camelCase("UserNameID"));
            Assert.Equal("", NameConversion.camelCase(""));
        }

        [Fact]
        public void StringConverterConvertsToTheTargetType()
        {
            Assert.Equal(42L, StringConverter.Convert("42", typeof(long)));
            Assert.Equal(42, StringConverter.Convert("42", typeof(int)));
            Assert.Equal(42m, StringConverter.Convert("42", typeof(decimal)));
            Assert.Equal(42d, StringConverter.Convert("42", typeof(double)));
            Assert.Equal(new DateTime(2024, 1, 31), StringConverter.Convert("2024-01-31", typeof(DateTime)));
            Assert.Equal(true, StringConverter.Convert("True", typeof(bool)));
            // Null text gives the type's default instead of throwing, and an unsupported target
            // type gives null.
            Assert.Equal(0, StringConverter.Convert(null, typeof(int)));
            Assert.Null(StringConverter.Convert("x", typeof(byte[])));
            // Unparsable numeric text is not swallowed; the FormatException reaches the caller.
            Assert.Throws<FormatException>(() => StringConverter.Convert("x", typeof(int)));
        }

        [Fact]
        public void StringConverterJoinsAndEncodes()
        {
            Assert.Equal("1,,a", StringConverter.ConvertToString(1, null, "a"));
            Assert.Equal("AQI=", StringConverter.ConverToBase64String(new byte[] { 1, 2 }));
            Assert.Equal("", StringConverter.ConverToBase64String(null));
        }

        [Fact]
        public void StringLengthCutsAndTakesTheFirstValue()
        {
            // The ellipsis takes one place of the limit: a limit of 4 keeps three characters, and
            // "abc" at limit 3 is still cut; only shorter text comes back unchanged.
            Assert.Equal("abc...", "abcdef".ExtractByLength(4));
            Assert.Equal("ab...", "abc".ExtractByLength(3));
            Assert.Equal("abc", "abc".ExtractByLength(4));
            // Returns the text before the first comma, or the whole string when it has none.
            Assert.Equal("a", "a,b,c".ExtractFirstValue());
            Assert.Equal("abc", "abc".ExtractFirstValue());
        }

        [Fact]
        public void WebUtilityReadsFilesStreamsAndBytes()
        {
            var file = System.IO.Path.Combine(Directory.CreateTempSubdirectory("web").FullName, "note.txt");
            File.WriteAllText(file, "héllo");
            var bytes = Encoding.UTF8.GetBytes("héllo");

            Assert.Equal(bytes, WebUtility.GetContent(file));
            using (var stream = WebUtility.GetContentStream(file))
            {
                Assert.Equal("héllo", WebUtility.ReadContentFromStream(stream));
                // The second read continues from where the first stopped, so it returns an empty
                // string.
                Assert.Equal("", WebUtility.ReadContentFromStream(stream));
            }
            using var copy = WebUtility.GetMemoryStream(new MemoryStream(bytes));
            Assert.Equal(bytes, copy.ToArray());
            Assert.Equal("héllo", WebUtility.ReadContentFromByte(bytes));
            Assert.Equal("", WebUtility.ReadContentFromByte(null));

            var base64 = Convert.ToBase64String(bytes);
            Assert.Equal(base64, WebUtility.GetImageBase64StringStream(new MemoryStream(bytes)));
            // The flag adds a PNG data-URI prefix even though these bytes are text.
            Assert.Equal("data:image/png;base64," + base64, WebUtility.GetImageBase64StringStream(new MemoryStream(bytes), true));
            Assert.Equal("data:image/png;base64," + base64, WebUtility.GetImageBase64StringFromByte(bytes, true));
            // Null bytes give an empty string, with no prefix even when the flag is set.
            Assert.Equal("", WebUtility.GetImageBase64StringFromByte(null, true));
            Assert.Equal("data:image/png;base64," + base64, WebUtility.ConvertToHtmlImageBase64String(bytes));
        }

        [Fact]
        public void PathTypeRecognisesLowerCaseImageExtensionsOnly()
        {
            // The directory part does not affect classification, and GetExtension below keeps the
            // extension's original case.
            Assert.Equal(PathType.Image, UtilityPath.GetPathType("/photos/a.png"));
            Assert.Equal(PathType.Image, UtilityPath.GetPathType("a.jpeg"));
            // Case-sensitive by design.
            Assert.Equal(PathType.None, UtilityPath.GetPathType("a.PNG"));
            Assert.Equal(PathType.None, UtilityPath.GetPathType("a.pdf"));
            Assert.Equal(".PNG", UtilityPath.GetExtension("/photos/a.PNG"));
        }

        [Fact]
        public void FileTypeClassifiesByExtensionIgnoringCase()
        {
            // Unlike GetPathType, this classifier ignores case, and a name with no known
            // extension, or with none at all, counts as a Document.
            Assert.Equal("Image", FileModel.FileType("PHOTO.JPG"));
            Assert.Equal("Audio", FileModel.FileType("song.mp3"));
            Assert.Equal("Video", FileModel.FileType("clip.MOV"));
            Assert.Equal("Document", FileModel.FileType("report.pdf"));
            Assert.Equal("Document", FileModel.FileType("README"));
        }

        [Fact]
        public void DefaultValueRecognisesNullZeroAndEmpty()
        {
            foreach (var value in new object[] { null, 0, 0m, 0.0, (byte)0, "" })
                Assert.True(DefaultValue._checkForDefaultValue(value), $"{value}");
            // DateTime.MinValue counts as non-default although it equals default(DateTime).
            foreach (var value in new object[] { 1, -2.5m, "x", DateTime.MinValue, true })
                Assert.False(DefaultValue._checkForDefaultValue(value), $"{value}");

            // A value type gives its zero value, and a reference type such as string gives null.
            Assert.Equal(0, DefaultValue.GetDefaultValue(typeof(int)));
            Assert.Equal(default(DateTime), DefaultValue.GetDefaultValue(typeof(DateTime)));
            Assert.Null(DefaultValue.GetDefaultValue(typeof(string)));
        }

        private class Pupil
        {
            public string Name { get; set; }
            public int Age { get; set; }
            public string Note { get; set; }
            /// <summary>
            /// Marked Ignore, so mapping must keep the target's value even though the source's
            /// value differs.
            /// </summary>
            [Ignore] public string Password { get; set; }
        }

        [Fact]
        public void MapCopiesOnlyNonDefaultValuesAndSkipsIgnored()
        {
            var old = new Pupil { Name = "Ann", Age = 11, Note = "kept", Password = "secret" };

            // Values flow from the first argument into the second; Age 0 and the empty Note are
            // defaults and are skipped, so only Name changes.
            var mapped = ModelActivity.Map(new Pupil { Name = "Anne", Age = 0, Note = "", Password = "changed" }, old);

            Assert.Same(old, mapped);
            Assert.Equal(("Anne", 11, "kept", "secret"), (old.Name, old.Age, old.Note, old.Password));
        }

        [Fact]
        public void GetRoleReturnsTheFirstRoleClaim()
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "ann"), new Claim(ClaimTypes.Role, "Teacher"), new Claim(ClaimTypes.Role, "Admin") }));

            // The first role claim in order wins, and a principal with no role claim makes GetRole
            // throw.
            Assert.Equal("Teacher", WebAuth.GetRole(user));
            Assert.Throws<InvalidOperationException>(() => WebAuth.GetRole(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "ann") }))));
        }

        [Fact]
        public void GetUpgradeIsNullWithoutAnUpgradeFile()
        {
            // Expects null from the lookup, not an exception, when no upgrade file exists.
            Assert.Null(WebUpgrade.GetUpgrade());
        }
    }
}

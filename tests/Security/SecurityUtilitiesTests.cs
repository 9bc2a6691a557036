/*
 * Round-trips text and objects through SecurityUtilities built from two passwords, covering
 * encryption, signatures and the byte, Base64, hex and delimited-number encodings. Typed decoding
 * is compared against a record; the untyped ConvertFromHex and ConvertFromPlainString results are
 * cast to JsonElement and read by property name.
 */
using System.Text.Json;
using PelvoNia.Web.Security;
using Xunit;

namespace Backend.Tests.Security
{
    public class SecurityUtilitiesTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBackAndAWrongKeyDoesNot()
        {
            var security = new SecurityUtilities("secret", "signature");
            var encrypted = security.Encrypt("hello Zoë");

            Assert.Equal("hello Zoë", security.Decrypt(encrypted));
            // Decrypting with a different first password yields other text rather than throwing.
            Assert.NotEqual("hello Zoë", new SecurityUtilities("other", "signature").Decrypt(encrypted));
        }

        [Fact]
        public void SignatureValidatesOnlyTheSameContent()
        {
            var security = new SecurityUtilities("secret", "signature");
            var signature = security.Signature(new { Id = 1, Name = "Ada" });

            // The signature is computed from the object's content, so a separately built object
            // with equal values validates, and changing Id from 1 to 2 fails.
            Assert.True(security.ValidateSignature(new { Id = 1, Name = "Ada" }, signature));
            Assert.False(security.ValidateSignature(new { Id = 2, Name = "Ada" }, signature));
        }

        /// <summary>
        /// A record compares by value, so Assert.Equal on a decoded Pupil checks Id and Name rather
        /// than identity.
        /// </summary>
        public record Pupil(int Id, string Name);

        [Fact]
        public void EncryptedObjectsComeBackThroughBytesBase64HexAndPlainString()
        {
            var security = new SecurityUtilities("secret", "signature");
            var pupil = new Pupil(7, "Zoë");
            var hex = security.ConvertToHex(pupil);
            var plain = security.ConvertToPlainString(pupil, ';');

            // "Zoë" carries a non-ASCII character, so these round trips also cover text beyond
            // ASCII.
            Assert.Equal(pupil, security.DecryptObject<Pupil>(security.EncryptObject(pupil)));
            Assert.Equal(pupil, security.ConvertFromBase64<Pupil>(security.ConvertToBase64(pupil)));
            Assert.Matches("^[0-9A-F]+$", hex);
            Assert.Equal("Zoë", ((JsonElement)security.ConvertFromHex(hex)).GetProperty("Name").GetString());
            // The plain string is one or more runs of digits joined by the separator passed in,
            // here ';'.
            Assert.Matches(@"^\d+(;\d+)*$", plain);
            Assert.Equal(7, ((JsonElement)security.ConvertFromPlainString(plain, ';')).GetProperty("Id").GetInt32());
        }

        [Fact]
        public void SignatureDependsOnThePasswords()
        {
            var pupil = new Pupil(7, "Zoë");

            // Only the first password differs, and the signatures differ with it.
            Assert.NotEqual(new SecurityUtilities("secret", "signature").Signature(pupil), new SecurityUtilities("other", "signature").Signature(pupil));
        }
    }
}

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
            var encrypted = security.Encrypt("hello school");

            Assert.Equal("hello school", security.Decrypt(encrypted));
            Assert.NotEqual("hello school", new SecurityUtilities("other", "signature").Decrypt(encrypted));
        }

        [Fact]
        public void SignatureValidatesOnlyTheSameContent()
        {
            var security = new SecurityUtilities("secret", "signature");
            var signature = security.Signature(new { Id = 1, Name = "Ada" });

            Assert.True(security.ValidateSignature(new { Id = 1, Name = "Ada" }, signature));
            Assert.False(security.ValidateSignature(new { Id = 2, Name = "Ada" }, signature));
        }
    }
}

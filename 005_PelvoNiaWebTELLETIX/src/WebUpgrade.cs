namespace PelvoNia.Web.TELLETIX
{
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Reflection;
    using PelvoNia.Web.Security;

    public class WebUpgrade
    {
        /// <summary>
        /// Returns null when the file is absent or when reading, decoding, decrypting or
        /// deserializing fails, so callers cannot tell a missing file from a damaged one.
        /// </summary>
        public static UpgradeModel? GetUpgrade()
        {
            // The path is resolved against the current working directory, not the application's
            // base directory.
            try
            {
                // Get the calling assembly and create an instance of SecurityUtilities
                Assembly AssemblyHash = Assembly.GetCallingAssembly();
                var securityUtils = new SecurityUtilities();
                // The signature comes from the calling assembly's hash code, so the result depends
                // on which assembly makes the call.
                securityUtils.SetSignature(AssemblyHash.GetHashCode());

                // Determine the path to the upgrade file
                var upgradePath = Path.Combine(Directory.GetCurrentDirectory(), "app.upgrade");

                // Return null if the upgrade file does not exist
                if (!File.Exists(upgradePath))
                {
                    return null;
                }

                // Read the encrypted content from the upgrade file
                var content = File.ReadAllText(upgradePath);

                // Decrypt the content
                var decryptedContent = securityUtils.Decrypt(Convert.FromBase64String(content));

                // Deserialize the decrypted content into an UpgradeModel object
                var model = JsonConvert.DeserializeObject<UpgradeModel>(decryptedContent);

                return model;
            }
            catch
            {
                // Return null if any exception occurs
                return null;
            }
        }
    }
}

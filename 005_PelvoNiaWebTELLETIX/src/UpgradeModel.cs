/*
 * Data that WebUpgrade.GetUpgrade deserializes from the decrypted app.upgrade JSON.
 */
namespace PelvoNia.Web.TELLETIX
{
    using System;
    public class UpgradeModel
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime ExpireDate { get; set; }
    }
}

/*
 * Row shape of the JsonToken table. The Key attributes tell the mapper how each column is keyed
 * and typed: TokenID is the Guid primary key, the user id and text columns use KeyType.String, and
 * IsExpire and the timestamps use KeyType.NoType.
 */
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    /// <summary>
    /// Token issued to a user (Id is the user's id); TokenID is what the client sends back.
    /// </summary>
    [Table("JsonToken")]
    public class JsonToken
    {
        /// <summary>
        /// This is the only member marked KeyName.Primary, so token lookups by id go through this
        /// column.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.Guid)]
        public string TokenID { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.String)]
        public string Id { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.String)]
        public string Bearer { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.String)]
        public string Status { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
        public bool IsExpire { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
        public DateTime CreatedAt { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
        public DateTime UpdatedAt { get; set; }
    }
}

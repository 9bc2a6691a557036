/*
 * Entity for a payload token row in the "PayloadToken" table, with its key and column metadata
 * given by attributes. JwtTokenAuthentication reads its IsDisabled and Role to decide access.
 */
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication.Payload
{
    [Table("PayloadToken")]
    public class PayloadToken
    {
        /// <summary>
        /// Primary key declared as a GUID; PayloadService and JwtTokenService reject ids that
        /// Guid.TryParse cannot read.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.Guid)]
        public string TokenID { get; set; }

        /// <summary>
        /// Set to true by EnsureExpire; expired records cannot be validated.
        /// </summary>
        [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
        public bool IsExpire { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.String)]
        public string Status { get; set; }

        [Key(Name = KeyName.NoKey, Type = KeyType.String)]
        public string Role { get; set; }


        [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
        public DateTime CreatedAt { get; set; }


        

        [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
        public DateTime UpdatedAt { get; set; }

       

        /// <summary>
        /// Starts false; a true value blocks authentication for non-admin users.
        /// </summary>
        [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
        public bool IsDisabled { get; set; } = false;

    }
}

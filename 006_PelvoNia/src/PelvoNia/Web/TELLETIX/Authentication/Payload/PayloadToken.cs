using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication.Payload
{
    [Table("PayloadToken")]
    public class PayloadToken
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Guid)]
        public string TokenID { get; set; }

        [Key(Name = KeyName.None, Type = KeyType.None)]
        public bool IsExpire { get; set; }

        [Key(Name = KeyName.None, Type = KeyType.String)]
        public string Status { get; set; }

        [Key(Name = KeyName.None, Type = KeyType.String)]
        public string Role { get; set; }


        [Key(Name = KeyName.None, Type = KeyType.None)]
        public DateTime CreatedAt { get; set; }


        

        [Key(Name = KeyName.None, Type = KeyType.None)]
        public DateTime UpdatedAt { get; set; }

       

        [Key(Name = KeyName.None, Type = KeyType.None)]
        public bool IsDisabled { get; set; } = false;

    }
}

using Microsoft.AspNetCore.Identity;
using System;

namespace PelvoNia.Account
{
    /// <summary>
    /// Identity user with the profile and status fields the account service reads and writes.
    /// Password carries the plain password into registration only; the stored hash stays in
    /// PasswordHash.
    /// </summary>
    public class UserIdentity : IdentityUser
    {
        public UserIdentity() { }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Password { get; set; }
        public string Role { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        public DateTime SuspensionDate { get; set; }
        public string Remarks { get; set; }
        public DateTime RegisteredDate { get; set; }
    }
}

/*
 * Plain data classes for account requests: each carries only the fields one login, registration,
 * verification or password call sends, with no validation, so null or empty values pass through to
 * whatever reads them.
 */
using System;

namespace PelvoNia.Account.AccountModels
{
    public class Login
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class IDLogin
    {
        public string UserId { get; set; }
        public string Password { get; set; }
    }

    public class EmailLogin
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class Register
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Both dates are non-nullable DateTime, so a request that omits them arrives with
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime SuspensionDate { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// These profile and status fields share their names with the matching UserIdentity
        /// properties.
        /// </summary>
        public DateTime RegisteredDate { get; set; }
    }

    public class VerificationCode
    {
        public string Code { get; set; }
        public string Id { get; set; }
    }

    public class ChangePassword
    {
        public string EmailAddress { get; set; }
        public string Code { get; set; }
        public string Password { get; set; }
    }

    public class ResetPassword
    {
        public string EmailAddress { get; set; }
    }
}

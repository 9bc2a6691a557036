/*
 * Wraps ASP.NET Core Identity's UserManager, SignInManager and RoleManager into account operations
 * for a user type TUser: registration with a role, sign-in by user name, email or id, one-time
 * codes sent by email, code-checked password resets and account verification. Every one-time code
 * comes from the change-phone-number token provider and is tied to the user's stored phone number.
 * A user without a phone number can therefore never get or pass a code. Listing, counting, paging
 * and searching turn an expression tree into SQL through ExpressionQuery and run it on the
 * application context's dbEngine against AspNetUsers; FirstOrDefault goes through Entity Framework
 * instead. Many failures are thrown as exceptions carrying a message rather than returned as
 * false.
 */
#nullable disable
using PelvoNia.Account.AccountModels;
using PelvoNia.EntityFramework;
using PelvoNia.Mail;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;


namespace PelvoNia.Account.AccountService
{
  /// <summary>
  /// TUser must derive from UserIdentity and have a parameterless constructor; the constructor
  /// constraint is what lets the Register overload taking a Register form build a fresh user with
  /// new().
  /// </summary>
  public class AccountContext<TUser> : IAccountContext<TUser> where TUser : UserIdentity, new()
  {
    readonly UserManager<TUser> UserManager;
    readonly SignInManager<TUser> SignInManager;
    readonly RoleManager<IdentityRole> RoleManager;
    /// <summary>
    /// Taken from the UserManager in the constructor, so VerifyPassword checks hashes with the same
    /// hasher that wrote them.
    /// </summary>
    readonly IPasswordHasher<TUser> PasswordHasher;
    readonly IEmail EmailService;
    /// <summary>
    /// Serves two roles: Entity Framework tracking for ChangeState and FirstOrDefault, and the raw
    /// dbEngine used by every SQL-text query below.
    /// </summary>
    readonly ApplicationContext<TUser> _applicationContext;
    public AccountContext(UserManager<TUser> userManager, SignInManager<TUser> signInManager, RoleManager<IdentityRole> roleManager,
        IEmail email, ApplicationContext<TUser> applicationContext)
    {
      UserManager = userManager;
      SignInManager = signInManager;
      RoleManager = roleManager;
      PasswordHasher = userManager.PasswordHasher;
      EmailService = email;
      _applicationContext = applicationContext;
    }
    /// <summary>
    /// Resets a forgotten password: finds the user by email, checks the one-time code, then resets.
    /// It returns true only when every step succeeds and throws in every other case.
    /// </summary>
    public async Task<bool> ChangePassword(ChangePassword changePassword)
    {
      if (changePassword == null) throw new ArgumentNullException("The EmailAddress and NewPassword can not be null or empty");

      // Under #nullable disable the ! operator has no runtime effect, so a missing user still
      // reaches the not-found branch.
      var userIdentity = (await UserManager.FindByEmailAsync(changePassword.EmailAddress))!;

      if (userIdentity != null)
      {
        // VerifyCode loads the user again by this Id and checks the code against the stored phone
        // number; a user with no phone number gets false and so the "Invalid Token" exception.
        var codeVerified = await VerifyCode(new VerificationCode()
        { Code = changePassword.Code, Id = userIdentity.Id });

        if (codeVerified)
        {
          // The UserManager sets the password, so its validators run and the security stamp is
          // renewed; a refused password throws with the Identity error descriptions.
          var result = await UserManager.ResetPasswordAsync(userIdentity, await UserManager.GeneratePasswordResetTokenAsync(userIdentity), changePassword.Password);
          if (!result.Succeeded) throw new Exception(GetError(result.Errors));
        }
        else
        {
          throw new Exception("Invalid Token or Expired Token");
        }
      }
      else
      {
        throw new Exception($"The EmailAddress : {changePassword.EmailAddress} can not be found!!");
      }
      return true;
    }
    /// <summary>
    /// Same flow as the email-based overload, but for a user the caller has already loaded; a null
    /// user is reported with the email carried in changePassword.
    /// </summary>
    public async Task<bool> ChangePassword(TUser userIdentity, ChangePassword changePassword)
    {
      if (changePassword == null) throw new ArgumentNullException("The EmailAddress and NewPassword can not be null or empty");

      if (userIdentity != null)
      {
        var codeVerified = await VerifyCode(new VerificationCode()
        { Code = changePassword.Code, Id = userIdentity.Id });

        if (codeVerified)
        {
          // A reset token is generated and used at once, so the one-time code checked above is the
          // only proof of identity this path asks for.
          var result = await UserManager.ResetPasswordAsync(userIdentity, await UserManager.GeneratePasswordResetTokenAsync(userIdentity), changePassword.Password);
          if (!result.Succeeded) throw new Exception(GetError(result.Errors));
        }
        else
        {
          throw new Exception("Invalid Token or Expired Token");
        }
      }
      else
      {
        throw new Exception($"The EmailAddress : {changePassword.EmailAddress} can not be found!!");
      }
      return true;
    }

    /// <summary>
    /// Looks up by user name and deletes; an unknown name throws instead of returning false.
    /// </summary>
    public async Task<bool> Delete(string userName)
    {
      if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException($"The {nameof(userName)} can not be null or empty");

      TUser userIdentity = (await UserManager.FindByNameAsync(userName))!;

      if (userIdentity != null)
      {
        await UserManager.DeleteAsync(userIdentity);
      }
      else
      {
        throw new Exception($"The {nameof(userName)} {userName} can not be found!!");
      }
      return true;
    }

    public async Task<bool> Delete(TUser userIdentity)
    {
      if (userIdentity != null)
      {
        await UserManager.DeleteAsync(userIdentity);
      }
      else
      {
        throw new Exception("The user can not be found!!");
      }
      return true;
    }

    /// <summary>
    /// Returns null when no user has that name.
    /// </summary>
    public async Task<TUser> GetUser(string userName)
    {
      if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("The userName can not be null or empty");

      return (await UserManager.FindByNameAsync(userName))!;
    }
    public async Task<TUser> GetUserById(string userId)
    {
      if (string.IsNullOrEmpty(userId)) throw new ArgumentNullException("The userId can not be null or empty");

      return (await UserManager.FindByIdAsync(userId))!;
    }



    /// <summary>
    /// Signs in with lockoutOnFailure set to true, so each wrong password counts toward lockout.
    /// </summary>
    public async Task<SignInResult> Login(string userName, string password, bool isPersistent)
    {
      if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
        throw new ArgumentNullException($"{nameof(userName).ToLower()} and password can not be null");

      try
      {
        var userIdentity = (await UserManager.FindByNameAsync(userName))!;

        if (userIdentity != null)
        {
          var signInResult = await SignInManager.PasswordSignInAsync(userName, password, isPersistent, true);

          // Only a plain failed result throws. Locked-out, not-allowed and two-factor results are
          // returned, so the caller can act on their flags.
          if (signInResult.Succeeded || signInResult.IsLockedOut || signInResult.IsNotAllowed || signInResult.RequiresTwoFactor)
          {
            return signInResult;
          }
          else
          {
            throw new Exception("Incorrect credentials. the password is incorrect");
          }
        }
        else
        {
          throw new Exception($"The {nameof(userName)} {userName} can not be found");
        }
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Always asks for a persistent sign-in cookie, whatever the caller might want.
    /// </summary>
    public async Task<SignInResult> Login(Login login)
    {
      try
      {
        return await Login(login.UserName, login.Password, true);
      }
      catch
      {
        throw;
      }
    }
    /// <summary>
    /// Finds the user by email, then signs in with the stored UserName because PasswordSignInAsync
    /// is called here with a name, not an email.
    /// </summary>
    public async Task<SignInResult> Login(EmailLogin login)
    {
      if (string.IsNullOrEmpty(login.Email) || string.IsNullOrEmpty(login.Password))
        throw new ArgumentNullException($"{nameof(login.Email).ToLower()} and password can not be null");

      try
      {
        var userIdentity = (await UserManager.FindByEmailAsync(login.Email))!;

        if (userIdentity != null)
        {
          var signInResult = await SignInManager.PasswordSignInAsync(userIdentity.UserName, login.Password, true, true);

          if (signInResult.Succeeded || signInResult.IsLockedOut || signInResult.IsNotAllowed || signInResult.RequiresTwoFactor)
          {
            return signInResult;
          }
          else
          {
            throw new Exception("Incorrect credentials. the password is incorrect");
          }
        }
        else
        {
          throw new Exception($"The EmailAddress {login.Email} can not be found");
        }
      }
      catch
      {
        throw;
      }
    }
    /// <summary>
    /// Same as the email login, but finds the user by id; the sign-in is persistent and counts
    /// toward lockout.
    /// </summary>
    public async Task<SignInResult> Login(IDLogin login)
    {
      if (string.IsNullOrEmpty(login.UserId) || string.IsNullOrEmpty(login.Password))
        throw new ArgumentNullException($"{nameof(login.UserId).ToLower()} and password can not be null");

      try
      {
        var userIdentity = (await UserManager.FindByIdAsync(login.UserId))!;

        if (userIdentity != null)
        {
          var signInResult = await SignInManager.PasswordSignInAsync(userIdentity.UserName, login.Password, true, true);

          if (signInResult.Succeeded || signInResult.IsLockedOut || signInResult.IsNotAllowed || signInResult.RequiresTwoFactor)
          {
            return signInResult;
          }
          else
          {
            throw new Exception("Incorrect credentials. the password is incorrect");
          }
        }
        else
        {
          throw new Exception($"The UserID {login.UserId} can not be found");
        }
      }
      catch
      {
        throw;
      }
    }
    /// <summary>
    /// Creates the role named by userIdentity.Role before creating the user. The role's
    /// IdentityResult is not checked, so an existing role does not block registration.
    /// </summary>
    public async Task<bool> Register(TUser userIdentity)
    {
      if (userIdentity == null) throw new ArgumentNullException($"UserIdentity can not be null");

      var identityRole = new IdentityRole(userIdentity.Role);
      await RoleManager.CreateAsync(identityRole);

      // UserManager hashes userIdentity.Password and runs its validators. On failure this method
      // throws the joined error descriptions, and the role created above stays in place.
      IdentityResult userResult = await UserManager.CreateAsync(userIdentity, userIdentity.Password);

      if (userResult.Succeeded)
      {
        await UserManager.AddToRoleAsync(userIdentity, identityRole.Name);
      }
      else
      {
        throw new Exception(GetError(userResult.Errors));
      }
      return true;
    }
    /// <summary>
    /// Builds a TUser from the form, with the role passed in separately, and registers it through
    /// the overload above.
    /// </summary>
    public async Task<bool> Register(Register register, string role,
        string subject = null, string bodyHtml = null, bool ISendCodeEnable = true)
    {
      TUser userIdentity = new()
      {
        UserName = register.UserName,
        Password = register.Password,
        Email = register.Email,
        PhoneNumber = register.PhoneNumber,
        FirstName = register.FirstName,
        LastName = register.LastName,
        DisplayName = register.DisplayName,
        Role = role,
        Status = register.Status,
        SuspensionDate = register.SuspensionDate,
        Remarks = register.Remarks,
        RegisteredDate = register.RegisteredDate
      };

      var result = await Register(userIdentity);

      // Mail goes out only when ISendCodeEnable is true and both subject and bodyHtml are
      // non-empty, so the default null arguments skip it. SendCode fills the lowercase "{code}"
      // placeholder.
      if (ISendCodeEnable && !string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(bodyHtml))
      {
        SendCode(userIdentity, subject, bodyHtml);
      }
      return result;
    }

    /// <summary>
    /// Gives a three-way answer: Verify when both EmailConfirmed and PhoneNumberConfirmed are set
    /// (VerifyAccount sets both), Exist when either is missing, and NotExist with a null user. An
    /// empty name throws.
    /// </summary>
    public async Task<(User, TUser)> VerifyUser(string userName)
    {
      if (!string.IsNullOrEmpty(userName))
      {
        var userIdentity = (await UserManager.FindByNameAsync(userName))!;
        if (userIdentity != null)
        {
          if (userIdentity.EmailConfirmed && userIdentity.PhoneNumberConfirmed) return (User.Verify, userIdentity);
          else return (User.Exist, userIdentity);
        }
        else return (User.NotExist, null)!;
      }
      else throw new Exception("the userName can not be null or empty");
    }




    /// <summary>
    /// Same three-way check as VerifyUser, but looks the user up by id.
    /// </summary>
    public async Task<(User, TUser)> VerifyUserById(string userId)
    {

      if (!string.IsNullOrEmpty(userId))
      {
        var userIdentity = (await UserManager.FindByIdAsync(userId))!;
        if (userIdentity != null)
        {
          if (userIdentity.EmailConfirmed && userIdentity.PhoneNumberConfirmed) return (User.Verify, userIdentity);
          else return (User.Exist, userIdentity);
        }
        else return (User.NotExist, null)!;
      }
      else throw new Exception("the userName can not be null or empty");
    }

    /// <summary>
    /// Puts each description on its own line followed by a blank line. For example, errors "A" and
    /// "B" give "A", blank, "B", blank. An empty sequence gives an empty string.
    /// </summary>
    public string GetError(IEnumerable<IdentityError> identityErrors)
    {
      var stringBuilder = new StringBuilder();

      foreach (var item in identityErrors)
      {
        stringBuilder.AppendLine(item.Description);
        stringBuilder.AppendLine("");
      }

      return stringBuilder.ToString();
    }
    /// <summary>
    /// An empty name returns false without querying the store.
    /// </summary>
    public async Task<bool> UserExist(string userName)
    {
      if (string.IsNullOrEmpty(userName)) return false;
      var userIdentity = (await UserManager.FindByNameAsync(userName))!;
      if (userIdentity != null)
      {
        return true;
      }
      else
        return false;
    }
    /// <summary>
    /// Returns the code together with the user instead of sending it. The code is made for the
    /// trimmed phone number.
    /// </summary>
    public async Task<(string, TUser)> GetCode(string userName)
    {
      if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("The userName Can not be null");

      var userIdentity = (await UserManager.FindByNameAsync(userName))!;

      if (userIdentity != null)
      {
        string code = string.Empty;

        // The token is bound to a phone number, so a user without one cannot get a code and this
        // throws.
        if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
        {
          code = await UserManager.GenerateChangePhoneNumberTokenAsync(userIdentity, userIdentity.PhoneNumber!.Trim());
        }
        else
        {
          throw new Exception("the phone number can be empty or null");
        }
        return (code, userIdentity);
      }
      else
      {
        throw new Exception($"The {nameof(userName)} : {userName} can not be found!!");
      }
    }

    /// <summary>
    /// Same as GetCode, but finds the user by email address.
    /// </summary>
    public async Task<(string, TUser)> GetCodeByEmail(string emailAddress)
    {
      if (string.IsNullOrEmpty(emailAddress)) throw new ArgumentNullException("The emailAddress Can not be null");

      var userIdentity = (await UserManager.FindByEmailAsync(emailAddress))!;

      if (userIdentity != null)
      {
        string code = string.Empty;

        if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
        {
          code = await UserManager.GenerateChangePhoneNumberTokenAsync(userIdentity, userIdentity.PhoneNumber!.Trim());
        }
        else
        {
          throw new Exception("the phone number can be empty or null");
        }
        return (code, userIdentity);
      }
      else
      {
        throw new Exception($"The {nameof(emailAddress)} : {emailAddress} can not be found!!");
      }
    }
    /// <summary>
    /// Same as GetCode, but finds the user by id.
    /// </summary>
    public async Task<(string, TUser)> GetCodeById(string id)
    {
      if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("The UserId Can not be null");

      var userIdentity = (await UserManager.FindByIdAsync(id))!;

      if (userIdentity != null)
      {
        string code = string.Empty;

        if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
        {
          code = await UserManager.GenerateChangePhoneNumberTokenAsync(userIdentity, userIdentity.PhoneNumber!.Trim());
        }
        else
        {
          throw new Exception("the phone number can be empty or null");
        }
        return (code, userIdentity);
      }
      else
      {
        throw new Exception($"The {nameof(id)} : {id} can not be found!!");
      }
    }
    /// <summary>
    /// Same as GetCode, but for a user the caller has already loaded.
    /// </summary>
    public async Task<(string, TUser)> GetCode(TUser userIdentity)
    {

      if (userIdentity != null)
      {
        string code = string.Empty;

        if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
        {
          code = await UserManager.GenerateChangePhoneNumberTokenAsync(userIdentity, userIdentity.PhoneNumber!.Trim());
        }
        else
        {
          throw new Exception("the phone number can be empty or null");
        }
        return (code, userIdentity);
      }
      else
      {
        throw new Exception($"The {nameof(userIdentity.UserName)} : {userIdentity?.UserName} can not be found!!");
      }
    }

    /// <summary>
    /// Works synchronously, blocking on .Result, and fills the lowercase "{code}" placeholder in
    /// bodyHtml. A user with no phone number gets no mail, yet the method still returns true.
    /// </summary>
    public bool SendCode(TUser userIdentity, string subject, string bodyHtml)
    {
      try
      {
        if (userIdentity != null)
        {
          string code = string.Empty;

          if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
          {
            code = UserManager.GenerateChangePhoneNumberTokenAsync(userIdentity, userIdentity.PhoneNumber!.Trim()).Result;
            string body = bodyHtml.Replace("{code}", code);
            EmailService.SendSimpleMail(recipientMail: userIdentity.Email!,
                subject: subject, body: body, isHtmlBoddy: true);
          }

          return true;
        }
        else
        {
          throw new Exception($"The {nameof(userIdentity.UserName)} : {userIdentity?.UserName} can not be found!!");
        }
      }
      catch (Exception ex)
      {
        // Any failure is thrown again as a plain Exception with the same message; the original
        // exception type and stack trace are not kept.
        throw new Exception(ex.Message);
      }
    }

    /// <summary>
    /// Finds the user by name, blocking on the lookup, then sends mail the same way as the TUser
    /// overload, including returning true when there is no phone number.
    /// </summary>
    public bool SendCode(string userName, string subject, string bodyHtml)
    {
      if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("The userName Can not be null");

      var userIdentity = UserManager.FindByNameAsync(userName).Result!;

      if (userIdentity != null)
      {
        string code = string.Empty;

        if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
        {
          code = UserManager.GenerateChangePhoneNumberTokenAsync(userIdentity, userIdentity.PhoneNumber!.Trim()).Result;
          string body = bodyHtml.Replace("{code}", code);
          EmailService.SendSimpleMail(recipientMail: userIdentity.Email!,
              subject: subject, body: body, isHtmlBoddy: true);
        }
        return true;
      }
      else
      {
        throw new Exception($"The {nameof(userName)} : {userName} can not be found!!");
      }
    }

    /// <summary>
    /// Uses a different set of placeholders from SendCode: {UserName} becomes first and last name
    /// joined by a space, {Code} is capitalised, and {TimeSpan} becomes "00:15:00". The fifteen
    /// minutes is only text in the mail; nothing here enforces it.
    /// </summary>
    public bool SendCodeByEmail(string emailAddress, string subject, string bodyHtml)
    {
      if (string.IsNullOrEmpty(emailAddress)) throw new ArgumentNullException("The emailAddress Can not be null");

      var userIdentity = UserManager.FindByEmailAsync(emailAddress).Result!;

      if (userIdentity != null)
      {
        string code = String.Empty;
        if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
        {
          code = UserManager.GenerateChangePhoneNumberTokenAsync(userIdentity, userIdentity.PhoneNumber!.Trim()).Result;

          string body = bodyHtml
              .Replace("{UserName}", $"{userIdentity.FirstName + " " + userIdentity.LastName}")
              .Replace("{Code}", code)
              .Replace("{TimeSpan}", TimeSpan.FromMinutes(15).ToString());

          EmailService.SendSimpleMail(recipientMail: userIdentity.Email!,
              subject: subject, body: body, isHtmlBoddy: true);
        }
        return true;
      }
      else
      {
        throw new Exception($"The {nameof(emailAddress)} : {emailAddress} can not be found!!");
      }
    }

    /// <summary>
    /// Only sends the code. The password itself changes later, through ChangePassword with that
    /// code. The body runs synchronously.
    /// </summary>
    public async Task<bool> ResetPassword(ResetPassword resetPassword, string subject, string bodyHtml)
    {
      return SendCodeByEmail(resetPassword.EmailAddress, subject, bodyHtml);
    }

    /// <summary>
    /// Saves the user's current property values through UserManager and returns true once the
    /// update call completes.
    /// </summary>
    public async Task<bool> Update(TUser userIdentity)
    {
      if (userIdentity == null) throw new ArgumentNullException("The User can not be null");

      await UserManager.UpdateAsync(userIdentity);

      return true;
    }

    /// <summary>
    /// Returns true only when the user has a phone number and the code is a valid
    /// change-phone-number token for it. A user without a phone number gets false; an unknown id
    /// throws.
    /// </summary>
    public async Task<bool> VerifyCode(VerificationCode verificationCode)
    {
      if (verificationCode == null) throw new ArgumentNullException("The verification can not be null");

      var userIdentity = await UserManager.FindByIdAsync(verificationCode.Id);

      if (userIdentity != null)
      {
        bool result = false;
        if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
        {
          result = await UserManager.VerifyChangePhoneNumberTokenAsync(userIdentity,
                      verificationCode.Code, userIdentity.PhoneNumber);
        }
        return result;
      }
      else
        throw new Exception($"The UserId : {verificationCode.Id} can not be found!!");
    }

    /// <summary>
    /// Used by VerifyAccount with a user already loaded. It does no null check of its own, so the
    /// caller must check first.
    /// </summary>
    private async Task<bool> VerifyCode(TUser userIdentity, string code)
    {
      bool result = false;
      if (!string.IsNullOrEmpty(userIdentity.PhoneNumber))
      {
        result = await UserManager.VerifyChangePhoneNumberTokenAsync(userIdentity,
                    code, userIdentity.PhoneNumber);
      }
      return result;
    }

    /// <summary>
    /// Confirms both email and phone on a valid code, which is the state VerifyUser reports as
    /// Verify.
    /// </summary>
    public async Task<bool> VerifyAccount(VerificationCode verificationCode)
    {
      if (verificationCode == null) throw new ArgumentNullException("The verification can not be null or empty");

      var userIdentity = (await UserManager.FindByIdAsync(verificationCode.Id))!;

      if (userIdentity == null) throw new Exception("The specified User does not exist in the system");

      var codeVerified = await VerifyCode(userIdentity, verificationCode.Code);

      if (codeVerified)
      {
        userIdentity.EmailConfirmed = true;
        userIdentity.PhoneNumberConfirmed = true;
      }
      else
      {
        throw new Exception("Invalid Token or  Expired token");
      }
      // The two confirmation flags are only saved here; a failed update throws the Identity error
      // text.
      IdentityResult result = await UserManager.UpdateAsync(userIdentity);
      if (!result.Succeeded)
      {
        throw new Exception(GetError(result.Errors));
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Clears the sign-in cookie through SignInManager.
    /// </summary>
    public async Task Logout()
    {
      await SignInManager.SignOutAsync();
    }

    /// <summary>
    /// AsEnumerable keeps the query deferred, so the database is read only when the caller iterates
    /// the result.
    /// </summary>
    public Task<IEnumerable<TUser>> GetAllUsers()
    {
      IEnumerable<TUser> userList = UserManager.Users.AsEnumerable();
      return Task.FromResult(userList);
    }
    /// <summary>
    /// Checks the password against the stored hash with the Identity hasher. Only
    /// PasswordVerificationResult.Success gives true; Failed and SuccessRehashNeeded both give
    /// false. An unknown name throws.
    /// </summary>
    public async Task<bool> VerifyPassword(string userName, string password)
    {
      if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("The username can not be null or empty");

      var userIdentity = (await UserManager.FindByNameAsync(userName))!;

      if (userIdentity != null)
      {
        var newPasswordHash = PasswordHasher.HashPassword(userIdentity, password);

        var verificationResult = PasswordHasher.VerifyHashedPassword(userIdentity, userIdentity.PasswordHash!, password);
        if (verificationResult == PasswordVerificationResult.Success)
        {
          return true;
        }
      }
      else
      {
        throw new Exception("The UserName can not be found!!");
      }
      return false;
    }

    /// <summary>
    /// Same check as the name-based overload, but for a user the caller has already loaded; a null
    /// user throws.
    /// </summary>
    public bool VerifyPassword(TUser userIdentity, string password)
    {

      if (userIdentity != null)
      {
        var newPasswordHash = PasswordHasher.HashPassword(userIdentity, password);
        var verificationResult = PasswordHasher.VerifyHashedPassword
            (userIdentity, userIdentity.PasswordHash!, password);

        if (verificationResult == PasswordVerificationResult.Success)
        {
          return true;
        }
      }
      else
      {
        throw new Exception("The UserName can not be found!!");
      }
      return false;

    }

    /// <summary>
    /// Checks the old password first, then lets ChangePasswordAsync check it again and run the
    /// password validators on the new one.
    /// </summary>
    public async Task<bool> ChangePassword(string userName, string oldPassword, string newPassword)
    {
      // The guard fires only when all three values are empty. Any single non-empty value lets the
      // call go on to the checks below.
      if (string.IsNullOrEmpty(oldPassword) && string.IsNullOrEmpty(newPassword) && string.IsNullOrEmpty(userName))
        throw new ArgumentNullException("The Oldpassword and NewPassword can not be null or empty");

      // An unknown user name makes VerifyPassword throw here, so the not-found branch below is
      // reached only if the user disappears between the two lookups.
      var passwordVerified = VerifyPassword(userName, oldPassword).Result;

      if (passwordVerified)
      {
        TUser userIdentity = (await UserManager.FindByNameAsync(userName))!;

        if (userIdentity != null)
        {
          var result = await UserManager.ChangePasswordAsync(userIdentity, oldPassword, newPassword);
          if (!result.Succeeded) throw new Exception(GetError(result.Errors));
        }
        else
        {
          throw new Exception($"The User : {userName} can not be found!!");
        }
      }
      else
      {
        throw new Exception("the provided password was not correct. use the reset password to reset your password");
      }
      return true;
    }

    /// <summary>
    /// Sets the Entity Framework tracking state of the user. The default Detached stops tracking,
    /// so the same user can later be attached or loaded again without a tracking conflict. A null
    /// user is ignored, and the method always returns true.
    /// </summary>
    public bool ChangeState(TUser user, EntityState state = EntityState.Detached)
    {
      if (user != null)
      {
        _applicationContext.Entry(user).State = state;
      }

      return true;
    }

    /// <summary>
    /// ExpressionQuery turns the expression body into SQL condition text plus a list of parameter
    /// nodes. Both go to dbEngine, and the result is wrapped in a completed Task.
    /// </summary>
    public Task<IEnumerable<TUser>> SearchBy(Expression<Func<TUser, bool>> expression)
    {
      (List<ExpressionNode> expressions, string conditionQuery) = ExpressionQuery.GetExpressionNode(expression.Body);

      string commandText = $"SELECT * FROM AspNetUsers WHERE {conditionQuery}";


      var users = _applicationContext.dbEngine
              .ExecuteReaderToObject<TUser>
              (commandText, expressions);

      return Task.FromResult(users);
    }
    /// <summary>
    /// Page numbers run from startIndex to lastPage inclusive. A lastPage below startIndex, such as
    /// 0, gives an empty list.
    /// </summary>
    IEnumerable<int> _pagination(int startIndex, decimal lastPage)
    {
      List<int> pageNumbers = new List<int>();
      for (int i = startIndex; i <= lastPage; i++)
      {
        pageNumbers.Add(i);
      }
      return pageNumbers;
    }

    /// <summary>
    /// For example, 45 users at 10 per page: 45 / 10 = 4.5, the ceiling is 5, and the pages are 1
    /// to 5. A recordPerPage of 0 throws DivideByZeroException from the decimal division.
    /// </summary>
    public IEnumerable<int> Pagination(int recordPerPage, Expression<Func<TUser, bool>> expression = null)
    {
      var totalPages = Math.Ceiling(TotalCount(expression)
                 / (decimal)recordPerPage);

      return _pagination(1, totalPages);
    }

    /// <summary>
    /// The count is returned as a decimal so Pagination's division keeps its fraction before the
    /// ceiling.
    /// </summary>
    public decimal TotalCount(Expression<Func<TUser, bool>> expression = null)
    {
      IEnumerable<decimal> count = null!;

      if (expression == null)
      {

        count = _applicationContext.dbEngine.ExecuteReaderToObject<decimal>($"SELECT COUNT(*) FROM AspNetUsers");

      }
      else
      {
        (List<ExpressionNode> expressions, string conditionQuery) = ExpressionQuery.GetExpressionNode(expression.Body);

        count = _applicationContext.dbEngine
                           .ExecuteReaderToObject<decimal>($"SELECT COUNT(*) FROM AspNetUsers WHERE {conditionQuery}", expressions);
      }
      // A null result from dbEngine is treated as zero users.
      if (count == null) return decimal.Zero;

      return count.First();
    }

    /// <summary>
    /// Numbers users by RegisteredDate with ROW_NUMBER, skips the rows of earlier pages and takes
    /// TOP recordPerPage. For example, 10 per page and page 3 gives previousPageTotal 20, so rows
    /// 21 to 30 are returned.
    /// </summary>
    public IEnumerable<TUser> GetByPage(int recordPerPage, int currentPageNumber, Expression<Func<TUser, bool>> expression = null)
    {
      // Page numbers start at 1; page 1 gives previousPageTotal 0, so the query starts from the
      // first row.
      if (currentPageNumber < 1) throw new Exception("current PageNumber can not be less than 1");
      decimal previousPageTotal = Math.Abs((recordPerPage * ((decimal)currentPageNumber - 1)));


      IEnumerable<TUser> users = null!;

      if (expression == null)
      {
        users = _applicationContext.dbEngine.
                ExecuteReaderToObject<TUser>(
                $@"SELECT  TOP ({recordPerPage}) * FROM (SELECT ROW_NUMBER() Over(Order By  RegisteredDate) As RowNumber,*  From AspNetUsers) m 
 Where m.RowNumber > {previousPageTotal} ORDER BY m.RowNumber");

        return users;
      }
      else
      {
        (List<ExpressionNode> expressions, string conditionQuery) = ExpressionQuery.GetExpressionNode(expression.Body);

        // The filter is applied inside the subquery before numbering, so row numbers count only
        // matching users and the pages stay contiguous.
        var command = $@"SELECT  TOP ({recordPerPage}) * FROM (SELECT ROW_NUMBER() Over(Order By  RegisteredDate) As RowNumber,*  From AspNetUsers WHERE {conditionQuery}) m 
 Where m.RowNumber > {previousPageTotal} ORDER BY m.RowNumber";

        users = _applicationContext.dbEngine.ExecuteReaderToObject<TUser>(command, expressions);
        return users;
      }
    }

    /// <summary>
    /// Returns null when no user has that email.
    /// </summary>
    public async Task<TUser> GetUserByEmail(string emailAddress)
    {
      if (string.IsNullOrEmpty(emailAddress)) throw new ArgumentNullException("The emailAddress can not be null or empty");

      return (await UserManager.FindByEmailAsync(emailAddress))!;
    }

    /// <summary>
    /// Returns the most recently registered user that matches the expression, or null when none
    /// match.
    /// </summary>
    public Task<TUser> GetUser(Expression<Func<TUser, bool>> expression)
    {
      (List<ExpressionNode> expressions, string conditionQuery) = ExpressionQuery.GetExpressionNode(expression.Body);

      var command = $@"SELECT TOP(1) * FROM AspNetUsers WHERE " + conditionQuery + " ORDER BY RegisteredDate DESC";

      var user = _applicationContext.dbEngine.ExecuteReaderToObject<TUser>(command, expressions)?.FirstOrDefault();

      return Task.FromResult(user)!;
    }

    /// <summary>
    /// Returns the count most recently registered users, optionally filtered by the expression.
    /// </summary>
    public Task<IEnumerable<TUser>> GetAllUsers(int count, Expression<Func<TUser, bool>> expression = null)
    {
      IEnumerable<TUser> users = null!;

      if (expression == null)
      {
        users = _applicationContext.dbEngine.ExecuteReaderToObject<TUser>($"SELECT TOP({count}) * FROM AspNetUsers ORDER BY RegisteredDate DESC");
      }
      else
      {
        (List<ExpressionNode> expressions, string conditionQuery) = ExpressionQuery.GetExpressionNode(expression.Body);

        users = _applicationContext.dbEngine.ExecuteReaderToObject<TUser>
            ($"SELECT TOP({count}) * FROM AspNetUsers WHERE {conditionQuery} ORDER BY RegisteredDate DESC", expressions);
      }

      return Task.FromResult(users);
    }

    /// <summary>
    /// Runs through Entity Framework with AsNoTracking, so the returned user is not tracked and
    /// changes to it need Update to be saved.
    /// </summary>
    public Task<TUser> FirstOrDefault(Expression<Func<TUser, bool>> expression)
    {
      return _applicationContext.Users.AsNoTracking().FirstOrDefaultAsync(expression);
    }

  }
}

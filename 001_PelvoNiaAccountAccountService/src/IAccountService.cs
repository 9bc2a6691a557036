using PelvoNia.Account.AccountModels;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PelvoNia.Account.AccountService
{
    /// <summary>
    /// Account operations over a user type that must derive from UserIdentity, so every
    /// implementation works on the same base fields. Most members are asynchronous. Pagination,
    /// TotalCount, GetByPage, the SendCode overloads and ChangeState return their results directly,
    /// so those calls block the caller until they finish. The optional expression parameters
    /// default to null, which stands for no filter.
    /// </summary>
    public interface IAccountContext<TUser> where TUser : UserIdentity
    {
        /// <summary>
        /// Login
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="isPersistent"></param>
        /// <returns>Microsoft.AspNetCore.Identity.SignInResult</returns>
        Task<SignInResult> Login(string userName, string password, bool isPersistent);
        /// <summary>
        /// Login
        /// </summary>
        /// <param name="login"></param>
        /// <returns>Microsoft.AspNetCore.Identity.SignInResult</returns>
        Task<SignInResult> Login(Login login);
        /// <summary>
        /// Login: ID, Password
        /// </summary>
        /// <param name="login"></param>
        /// <returns>Microsoft.AspNetCore.Identity.SignInResult</returns>
        Task<SignInResult> Login(IDLogin login);
        /// <summary>
        /// Login: Email, Password
        /// </summary>
        /// <param name="login"></param>
        /// <returns>Microsoft.AspNetCore.Identity.SignInResult</returns>
        Task<SignInResult> Login(EmailLogin login);
        /// <summary>
        /// Register
        /// </summary>
        /// <param name="userIdentity"></param>
        /// <returns>Task<bool></returns>
        Task<bool> Register(TUser userIdentity);
        /// <summary>
        /// Register
        /// </summary>
        /// <param name="register"></param>
        /// <returns>Task<bool></returns>
        Task<bool> Register(Register register, string role, string? subject=null, string? bodyHtml = null, bool ISendCodeEnable=true);
        /// <summary>
        /// GetCodeByUserName
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Task<(string, TUser)></returns>
        Task<(string, TUser)> GetCode(string userName);
        /// <summary>
        /// GetCodeById
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Task<(string, TUser)></returns>
        Task<(string, TUser)> GetCodeById(string id);
        /// <summary>
        /// GetCodeByEmail
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <returns>Task<(string, TUser)></returns>
        Task<(string, TUser)> GetCodeByEmail(string emailAddress);
        /// <summary>
        /// GetCodeByUserName
        /// </summary>
        /// <param name="userIdentity"></param>
        /// <returns>Task<(string, TUser)></returns>
        Task<(string, TUser)> GetCode(TUser userIdentity);
        /// <summary>
        /// Returns both a status from the User enum and the account, so a caller can tell a missing
        /// account from an unverified one without a second lookup. The TUser half is only
        /// meaningful when the status says the account exists; check the status before using it.
        /// </summary>
        Task<(User,TUser)> VerifyUser(string userName);
        /// <summary>
        /// Same pair as VerifyUser, but the account is looked up by its id instead of its user
        /// name.
        /// </summary>
        Task<(User, TUser)> VerifyUserById(string userId);
        /// <summary>
        /// Checks a submitted code and returns only true or false. The bool does not say whether
        /// the account was missing or the code did not match. VerifyAccount takes the same
        /// VerificationCode type, so callers should pick the method by what it does, not by the
        /// parameter type.
        /// </summary>
        Task<bool> VerifyCode(VerificationCode verificationCode);
        /// <summary>
        /// ChangePassword
        /// </summary>
        /// <param name="changePassword"></param>
        /// <returns>Task<bool></returns>
        Task<bool> ChangePassword(ChangePassword changePassword);
        /// <summary>
        /// ChangePassword
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <returns>Task<bool></returns>
        Task<bool> ChangePassword(string userName, string oldPassword, string newPassword);
        /// <summary>
        /// ChangePassword
        /// </summary>
        /// <param name="userIdentity"></param>
        /// <param name="changePassword"></param>
        /// <returns>Task<bool></returns>
        Task<bool> ChangePassword(TUser userIdentity, ChangePassword changePassword);
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="userIdentity"></param>
        /// <returns>Task<bool></returns>
        Task<bool> Update(TUser userIdentity);
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Task<bool></returns>
        Task<bool> Delete(string userName);
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="user"></param>
        /// <returns>Task<bool></returns>
        Task<bool> Delete(TUser user);
        /// <summary>
        /// FindByNameAsync
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Task<TUser></returns>
        Task<TUser> GetUser(string userName);
        /// <summary>
        /// FindByIdAsync
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>Task<TUser></returns>
        Task<TUser> GetUserById(string userId);
        /// <summary>
        ///SingleOrDefault<UserIdentity
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>Task<TUser></returns>
        Task<TUser> GetUser(Expression<Func<TUser, bool>> expression);
        /// <summary>
        /// GetUserByEamil
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <returns></returns>
        Task<TUser> GetUserByEmail(string emailAddress);
        /// <summary>
        /// GetAllUsers
        /// </summary>
        /// <returns>Task<IEnumerable<TUser>></returns>
        Task<IEnumerable<TUser>> GetAllUsers();
        /// <summary>
        /// Search user
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>Task<IEnumerable<TUser>></returns>
        Task<IEnumerable<TUser>> SearchBy(Expression<Func<TUser, bool>> expression);
        /// <summary>
        /// Pagination
        /// </summary>
        /// <param name="recordPerPage"></param>
        /// <param name="expression"></param>
        /// <returns>IEnumerable<int></returns>
        IEnumerable<int> Pagination(int recordPerPage, Expression<Func<TUser, bool>>? expression = null);
        /// <summary>
        /// TotalCount
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>decimal</returns>
        decimal TotalCount(Expression<Func<TUser, bool>>? expression = null);
        /// <summary>
        /// GetAllUsers
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="count"></param>
        /// <returns>Task<IEnumerable<TUser>></returns>
        Task<IEnumerable<TUser>> GetAllUsers(int count, Expression<Func<TUser, bool>>? expression = null);
        /// <summary>
        /// GetByPage
        /// </summary>
        /// <param name="recordPerPage"></param> 
        /// <param name="currentPageNumber"></param>
        /// <param name="expression"></param>
        /// <returns>IEnumerable<TUser></returns>
        IEnumerable<TUser> GetByPage(int recordPerPage, int currentPageNumber, Expression<Func<TUser, bool>>? expression = null);
        /// <summary>
        /// ConfirmUser
        /// </summary>
        /// <param name="verificationCode"></param>
        /// <returns>Task<bool></returns>
        Task<bool> VerifyAccount(VerificationCode verificationCode);
        /// <summary>
        /// SendCode
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="subject"></param>
        /// <param name="bodyHtml"></param>
        /// <returns>bool</returns>
        bool SendCode(string userName, string subject, string bodyHtml);
        /// <summary>
        /// SendCodeByEmail
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="subject"></param>
        /// <param name="bodyHtml"></param>
        /// <returns>bool</returns>
        bool SendCodeByEmail(string emailAddress, string subject, string bodyHtml);
        /// <summary>
        /// SendCode
        /// </summary>
        /// <param name="userIdentity"></param>
        /// <param name="subject"></param>
        /// <param name="bodyHtml"></param>
        /// <returns>bool</returns>
        bool SendCode(TUser userIdentity, string subject, string bodyHtml);
        /// <summary>
        /// ResetPassword
        /// </summary>
        /// <param name="resetPassword"></param>
        /// <param name="subject"></param>
        /// <param name="bodyHtml"></param>
        /// <returns>Task<bool></returns>
        Task<bool> ResetPassword(ResetPassword resetPassword, string subject, string bodyHtml);
        /// <summary>
        /// VerifyPassword
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns>Task<bool></returns>
        Task<bool> VerifyPassword(string userName, string password);
        /// <summary>
        /// UpdateOrSaveChanges
        /// </summary>
        /// <param name="user"></param>
        /// <param name="state"></param>
        /// <returns>bool</returns>
        bool ChangeState(TUser user, Microsoft.EntityFrameworkCore.EntityState state = Microsoft.EntityFrameworkCore.EntityState.Detached);
        /// <summary>
        /// GetDataByExpression
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>Task<TUser></returns> 
        Task<TUser> FirstOrDefault(Expression<Func<TUser, bool>> expression);
        /// <summary>
        /// Logout
        /// </summary>
        /// <returns>Task</returns>
        Task Logout();
    }
    /// <summary>
    /// Status of an account as reported by VerifyUser and VerifyUserById. The numbers are set
    /// explicitly, so the integer for each name stays fixed even if members are reordered. Anything
    /// that stores or compares the raw integer relies on that.
    /// </summary>
    public enum User
    {
        /// <summary>
        /// Zero is also the default value of this enum. An uninitialised User field therefore reads
        /// as Exist, not as NotExist.
        /// </summary>
        Exist = 0,
        /// <summary>
        /// The account exists and has been verified.
        /// </summary>
        Verify = 1,
        /// <summary>
        /// No account matches the given user name or id.
        /// </summary>
        NotExist = 2
    }
}

// Stand-in for the portal's identity service (GALREVAN.Identity.*): its user models, users kept in memory per
// application with hashed passwords, the password recovery mail (written through SmtpClient) and the cookie sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.ApiUtils.Authentication.Providers;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.Identity.Models.UserModels.UserInfo;

namespace GALREVAN.Identity.Entities.Enums
{
    public enum UserTypeEnum
    {
        UserGroup,
        CooperativeAccount
    }
}

namespace GALREVAN.Identity.DB.Entities
{
    public class UserProfile
    {
    }

    public class UserDetail
    {
        public int Gender { get; set; }
    }
}

namespace GALREVAN.Identity.Models.UserModels.UserInfo
{
    public class UserProfile2
    {
    }
}

namespace GALREVAN.Identity.Models.UserModels
{
    public class UserCreateModel
    {
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public UserTypeEnum TypeObj { get; set; }
        public bool IsActive { get; set; }
        public UserProfile UserProfile { get; set; }
        public UserProfile2 UserProfile2 { get; set; }
        public UserDetail UserDetail { get; set; }
    }

    public class ForgotPasswordModel
    {
        public string Email { get; set; }
        public string Language { get; set; }
    }

    public class UserModel
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}

namespace GALREVAN.Identity.Common
{
    public static class RequestUserUtils
    {
        public static RequestUser CreateRequestUser(Guid applicationId, Guid userId)
        {
            return new RequestUser { ApplicationId = applicationId, UserId = userId };
        }
    }
}

namespace GALREVAN.Identity.Business
{
    public interface IUserService
    {
        Task<UserModel> CreateAsync(Guid applicationId, UserCreateModel model, RequestUser requestUser);
        Task<UserModel> FindAsync(Guid applicationId, Guid userId);
        Task<UserModel> FindUserByEmailAsync(Guid applicationId, string email);
        Task ChangePasswordAsync(Guid applicationId, Guid userId, string password, RequestUser requestUser);
    }

    public class UserService : IUserService
    {
        private record Account(Guid ApplicationId, UserModel User)
        {
            public string PasswordHash { get; set; }
        }

        private readonly List<Account> _accounts = new();
        private readonly PasswordHasher<UserModel> _hasher = new();

        public Task<UserModel> CreateAsync(Guid applicationId, UserCreateModel model, RequestUser requestUser)
        {
            lock (_accounts)
            {
                if (_accounts.Any(a => a.ApplicationId == applicationId && (Same(a.User.UserName, model.UserName) || Same(a.User.Email, model.Email))))
                    return Task.FromResult<UserModel>(null);
                var user = new UserModel { Id = Guid.NewGuid(), UserName = model.UserName, Name = model.Name, Email = model.Email };
                _accounts.Add(new Account(applicationId, user) { PasswordHash = _hasher.HashPassword(user, model.Password) });
                return Task.FromResult(user);
            }
        }

        public Task<UserModel> FindAsync(Guid applicationId, Guid userId)
        {
            return Task.FromResult(Find(applicationId, a => a.User.Id == userId)?.User);
        }

        public Task<UserModel> FindUserByEmailAsync(Guid applicationId, string email)
        {
            return Task.FromResult(Find(applicationId, a => Same(a.User.Email, email))?.User);
        }

        public Task ChangePasswordAsync(Guid applicationId, Guid userId, string password, RequestUser requestUser)
        {
            var account = Find(applicationId, a => a.User.Id == userId) ?? throw new InvalidOperationException("User not found");
            account.PasswordHash = _hasher.HashPassword(account.User, password);
            return Task.CompletedTask;
        }

        // The user of that name whose password matches, else null.
        public UserModel CheckPassword(Guid applicationId, string userName, string password)
        {
            var account = Find(applicationId, a => Same(a.User.UserName, userName));
            return account != null && _hasher.VerifyHashedPassword(account.User, account.PasswordHash, password) != PasswordVerificationResult.Failed ? account.User : null;
        }

        private Account Find(Guid applicationId, Func<Account, bool> match)
        {
            lock (_accounts)
                return _accounts.FirstOrDefault(a => a.ApplicationId == applicationId && match(a));
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public interface IIdentityEmail
    {
        Task<bool> SendRecoverPasswordEmail(Guid applicationId, ForgotPasswordModel model);
    }

    // Stand-in for the mail server: writes the message as an .eml file into the folder `Email:PickupDirectory`.
    public class IdentityEmail : IIdentityEmail
    {
        private readonly IUserService _userService;
        private readonly JwtAuthProvider _jwtAuthProvider;
        private readonly IPortalSettingService _portalSettingService;
        private readonly IConfiguration _configuration;

        public IdentityEmail(IUserService userService, JwtAuthProvider jwtAuthProvider, IPortalSettingService portalSettingService, IConfiguration configuration)
        {
            _userService = userService;
            _jwtAuthProvider = jwtAuthProvider;
            _portalSettingService = portalSettingService;
            _configuration = configuration;
        }

        public async Task<bool> SendRecoverPasswordEmail(Guid applicationId, ForgotPasswordModel model)
        {
            var user = await _userService.FindUserByEmailAsync(applicationId, model.Email);
            if (user == null)
                return false;
            var token = _jwtAuthProvider.CreateToken(new[] { new Claim("x-userId", user.Id.ToString()), new Claim("x-appId", applicationId.ToString()) }, TimeSpan.FromHours(1));
            var portalSetting = await _portalSettingService.GetPortalSetting(applicationId);
            var link = $"{_configuration["Email:BaseUrl"]}/login-token?token={token}&returnUrl={portalSetting.UserPasswordRecoveryUrl}";
            try
            {
                var pickupDirectory = Directory.CreateDirectory(_configuration["Email:PickupDirectory"]).FullName;
                using var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickupDirectory };
                using var message = new MailMessage(_configuration["Email:From"], user.Email, "Đặt lại mật khẩu", $"Xin chào {user.Name},\r\nMở liên kết sau để đặt lại mật khẩu: {link}");
                await client.SendMailAsync(message);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace GALREVAN.Identity.Authentication
{
    public interface ISignInManager
    {
        Task SignOutAsync();
        Task<SignInResult> PasswordSignInAsync(Guid applicationId, string userName, string password, bool isPersistent, bool lockoutOnFailure);
        Task SignInWithClaimsAsync(UserModel user, AuthenticationProperties properties, IEnumerable<Claim> claims);
    }

    // Stand-in over the cookie scheme; lockout is not kept.
    public class SignInManager : ISignInManager
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly UserService _userService;

        public SignInManager(IHttpContextAccessor httpContextAccessor, IUserService userService)
        {
            _httpContextAccessor = httpContextAccessor;
            _userService = (UserService)userService;
        }

        public Task SignOutAsync()
        {
            return _httpContextAccessor.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
        }

        public async Task<SignInResult> PasswordSignInAsync(Guid applicationId, string userName, string password, bool isPersistent, bool lockoutOnFailure)
        {
            var user = _userService.CheckPassword(applicationId, userName, password);
            if (user == null)
                return SignInResult.Failed;
            var claims = new[] { new Claim("x-userId", user.Id.ToString()), new Claim("x-appId", applicationId.ToString()) };
            await SignInWithClaimsAsync(user, new AuthenticationProperties { IsPersistent = isPersistent }, claims);
            return SignInResult.Success;
        }

        public Task SignInWithClaimsAsync(UserModel user, AuthenticationProperties properties, IEnumerable<Claim> claims)
        {
            var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            return _httpContextAccessor.HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity), properties);
        }
    }
}

/*
 * Handles sign-in by password or token, registration, password change, forgot-password email and
 * sign-out, and every action ends in a redirect instead of a rendered view. The form actions first
 * run their field checks, and each later failing check overwrites the error, so only the last
 * failure is reported. They then call the sign-in manager, user service or email service and turn
 * the outcome into a redirect. The query string of that redirect carries a title, an error message
 * or a notification. Registration, password change and forgot-password read the application's
 * portal settings to build these URLs.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Authentication.Providers;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.MvcModules.Controllers;
using GALREVAN.Identity.Authentication;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Common;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.MvcModules.UserAuth.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace GALREVAN.MvcModules.UserAuth.Controllers
{
    /// <summary>
    /// The base controller receives the tenant settings. The other services are kept in fields and
    /// are used per request; there is no other shared state.
    /// </summary>
    public class AuthenticationController : BaseMvcController
    {
        private readonly IIdentityEmail _emailIdentity;
        private readonly ILogger<AuthenticationController> _logger;
        private readonly JwtAuthProvider _jwtAuthProvider;
        private readonly ISignInManager _signInManager;
        private readonly IUserService _userService;
        private readonly IPortalSettingService _portalSettingService;
        private readonly ICookieHelper _cookieHelper;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// cookieHelper is optional and defaults to null. LoginWithToken is the only action here
        /// that uses it, after a successful sign-in.
        /// </summary>
        public AuthenticationController(ISignInManager signInManager, IUserService userService,
            IPortalSettingService portalSettingService,
            IIdentityEmail emailIdentity,
            JwtAuthProvider jwtAuthProvider,
            TenantSettings tenantSetting,
            ILogger<AuthenticationController> logger,
            IConfiguration configuration,
            ICookieHelper cookieHelper = null) : base(tenantSetting)
        {
            _jwtAuthProvider = jwtAuthProvider;
            _signInManager = signInManager;
            _userService = userService;
            _portalSettingService = portalSettingService;
            _emailIdentity = emailIdentity;
            _logger = logger;
            _configuration = configuration;
            _cookieHelper = cookieHelper;
        }
        [HttpPost]
        [Route("dang-nhap")]
        public async Task<IActionResult> PostLogin(UserLoginRequestModel requestModel, string returnUrl)
        {
            // AppId arrives from the form as text. When it is missing or is not a GUID, the
            // configured ApiSettings:ApplicationId is used. This runs before the try, so a missing
            // or malformed setting throws out of the action instead of producing an error
            // redirect.
            if (!Guid.TryParse(requestModel.AppId, out var appId))
            {
                appId = Guid.Parse(_configuration["ApiSettings:ApplicationId"]);
            }

            try
            {
                // The checks do not stop at the first failure. If both username and password fail,
                // the password message replaces the username message. A username must be non-empty
                // and at least five characters long.
                var error = "";
                //Kiểm tra các điều kiện đăng nhập
                if (string.IsNullOrEmpty(requestModel.Username))
                    error = ValidationConstants.Message_UsernameEmpty;
                else if (requestModel.Username.Length < 5)
                    error = ValidationConstants.Message_UsernameInvaid;

                // The password must match PasswordPattern. For example, 'abc!de' passes and
                // 'abcdef' gets the invalid-password message.
                if (string.IsNullOrEmpty(requestModel.Password))
                    error = ValidationConstants.Message_PasswordEmpty;
                else if (!Regex.IsMatch(requestModel.Password, ValidationConstants.PasswordPattern))
                    error = ValidationConstants.Message_PasswordInvaid;
                //Kiểm tra đăng nhập
                if (string.IsNullOrEmpty(error))
                {
                    // The current session is signed out before the new attempt, so a rejected
                    // password leaves no earlier sign-in in place.
                    await _signInManager.SignOutAsync();
                    var result = await _signInManager.PasswordSignInAsync(appId, requestModel.Username, requestModel.Password, requestModel.RememberMe, true);
                    if (result.Succeeded)
                    {
                        if (requestModel.RememberMe)
                        {
                            // Remember-me stores the username in a one-year cookie, Base64-encoded
                            // from its UTF-8 bytes, and deletes any cookie named password. For
                            // example, 'admin1' is stored as 'YWRtaW4x'.
                            HttpContext.Response.Cookies.Append("username", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(requestModel.Username)), new CookieOptions() { Expires = DateTime.Now.AddYears(1) });
                            HttpContext.Response.Cookies.Delete("password");
                        }
                        // A successful login always goes to the site root with a URL-encoded
                        // title, whatever returnUrl holds.
                        var redirectUrl = $"/?title={HttpUtility.UrlEncode("Đăng nhập thành công")}";
                        return LocalRedirect(redirectUrl);
                    }
                    else
                    {
                        error = "Tên đăng nhập hoặc mật khẩu không chính xác";
                    }
                }
                // The failure redirect trims all leading slashes from returnUrl, adds exactly one,
                // and repeats returnUrl and the encoded error in the query. For example,
                // '/dang-nhap' gives '/dang-nhap?returnUrl=/dang-nhap&error=...', and a null
                // returnUrl gives '/?returnUrl=&error=...'.
                var errorUrl = $"/{returnUrl?.TrimStart('/')}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode(error)}";
                return LocalRedirect(errorUrl);
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message, and the user sees only a generic
                // error text.
                _logger.LogError(ex, "");
                var errorUrl = $"/{returnUrl?.TrimStart('/')}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode("Lỗi không xác định")}";
                return LocalRedirect(errorUrl);
            }
        }

        [HttpGet("login-token")]
        public async Task<ActionResult> LoginWithToken(UserTokenLoginModel userLoginModel)
        {
            try
            {
                // Signing out first means that a token which fails to yield claims still leaves
                // the user signed out.
                await _signInManager.SignOutAsync();

                // The token's claims must include x-userId and x-appId as GUID strings. A missing
                // claim makes .Value throw on null, and an unparsable value makes Guid.Parse
                // throw. Either case ends in the catch and a redirect to /home/error.
                var claims = await _jwtAuthProvider.GetClaims(userLoginModel.Token);
                var userId = claims.FirstOrDefault(k => k.Type == "x-userId").Value;
                var appId = claims.FirstOrDefault(k => k.Type == "x-appId").Value;
                var user = await _userService.FindAsync(Guid.Parse(appId), Guid.Parse(userId));
                var authenticationProperties = new AuthenticationProperties { IsPersistent = true };
                // When no user is found, nobody is signed in, yet the redirect to ReturnUrl still
                // happens.
                if (user != null)
                {
                    // The persistent session carries the token's own claims, and the application
                    // id is then written to the X-ApplicationId cookie.
                    await _signInManager.SignInWithClaimsAsync(user, authenticationProperties, claims);

                    _cookieHelper.SetCookie(appId, "X-ApplicationId", false);
                }

                // A missing ReturnUrl falls back to the site root.
                var url = userLoginModel.ReturnUrl ?? "/";
                return LocalRedirect(url);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "");
                return LocalRedirect("/home/error");
            }
        }

        [HttpPost]
        public async Task<IActionResult> Register(UserRegisterViewModel viewModel, string returnUrl = null)
        {
            // Registration always uses the configured application id, never one from the form.
            // This lookup and the portal settings call run outside the try, so their failures are
            // not turned into error redirects.
            var appId = Guid.Parse(_configuration["ApiSettings:ApplicationId"]);
            var portalSetting = await _portalSettingService.GetPortalSetting(appId);
            try
            {
                // Checks run in this order: username, name, email, password, confirmation, match,
                // phone. Each failure overwrites the previous one, so a missing phone number hides
                // every earlier message.
                var error = "";
                if (string.IsNullOrEmpty(viewModel.UserName))
                    error = ValidationConstants.Message_UsernameEmpty;
                else if (viewModel.UserName.Length < 5)
                    error = ValidationConstants.Message_UsernameInvaid;

                if (string.IsNullOrEmpty(viewModel.Name))
                    error = ValidationConstants.Message_NameEmpty;

                if (string.IsNullOrEmpty(viewModel.Email))
                    error = ValidationConstants.Message_EmailEmpty;
                else if (!viewModel.Email.IsValidEmail())
                    error = ValidationConstants.Message_EmailInvalid;

                if (string.IsNullOrEmpty(viewModel.Password))
                    error = ValidationConstants.Message_PasswordEmpty;
                else if (!Regex.IsMatch(viewModel.Password, ValidationConstants.PasswordPattern))
                    error = ValidationConstants.Message_PasswordInvaid;

                if (string.IsNullOrEmpty(viewModel.PasswordConfirm))
                    error = ValidationConstants.Message_PasswordConfirmEmpty;
                else if (!Regex.IsMatch(viewModel.PasswordConfirm, ValidationConstants.PasswordPattern))
                    error = ValidationConstants.Message_PasswordInvaid;
                // Plain string equality is used here, and a mismatch replaces any pattern message
                // set for either password just above.
                if (viewModel.Password != viewModel.PasswordConfirm)
                    error = ValidationConstants.Message_PasswordMismatch;

                if (string.IsNullOrEmpty(viewModel.PhoneNumber))
                    error = ValidationConstants.Message_PhoneNumberEmpty;

                if (string.IsNullOrEmpty(error))
                {
                    // Self-registered users are typed as UserGroup and created active. The request
                    // user is built from the application id and an empty GUID.
                    viewModel.TypeObj = UserTypeEnum.UserGroup;
                    // returnUrl defaults to the portal login page only on the valid path. A
                    // validation failure without returnUrl therefore redirects to
                    // '/?returnUrl=&error=...'.
                    if (string.IsNullOrEmpty(returnUrl))
                    {
                        returnUrl = Url.Content(portalSetting.UserLoginPageUrl);
                    }
                    // UserRegisterViewModel derives from UserCreateModel, so the form data is
                    // turned into a create model before IsActive is set.
                    var createModel = viewModel.AutoMap<UserRegisterViewModel, UserCreateModel>();
                    createModel.IsActive = true;
                    var res = await _userService.CreateAsync(appId, createModel, RequestUserUtils.CreateRequestUser(appId, Guid.Empty));
                    // A null result from CreateAsync is reported as incorrect registration data.
                    // Success goes to /dang-nhap with a title.
                    if (res != null)
                    {
                        var redirectUrl = $"/dang-nhap?title={HttpUtility.UrlEncode("Đăng ký thành công")}";
                        return LocalRedirect(redirectUrl);
                    }
                    else
                        error = "Thông tin đăng ký chưa chính xác!";
                }

                var errorUrl = $"/{returnUrl?.TrimStart('/')}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode(error)}";
                return LocalRedirect(errorUrl);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "");
                // Unlike the other actions, this catch puts the exception's own message into the
                // error query.
                var errorUrl = $"/{returnUrl?.TrimStart('/')}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode(ex.Message)}";
                return LocalRedirect(errorUrl);
            }
        }
        [HttpPost]
        public async Task<IActionResult> PasswordRecovery(UserPasswordRecoveryViewModel viewModel, string returnUrl = null)
        {
            // Here the application id comes from the base controller. The portal settings supply
            // the login, home, notification and recovery URLs used below.
            var appId = GetApplicationId();
            var portalSetting = await _portalSettingService.GetPortalSetting(appId);
            try
            {
                var error = "";
                // These are the same rules as in Register: pattern, confirmation, then equality,
                // with later failures overwriting earlier ones.
                if (string.IsNullOrEmpty(viewModel.Password))
                    error = ValidationConstants.Message_PasswordEmpty;
                else if (!Regex.IsMatch(viewModel.Password, ValidationConstants.PasswordPattern))
                    error = ValidationConstants.Message_PasswordInvaid;

                if (string.IsNullOrEmpty(viewModel.PasswordConfirm))
                    error = ValidationConstants.Message_PasswordConfirmEmpty;
                else if (!Regex.IsMatch(viewModel.PasswordConfirm, ValidationConstants.PasswordPattern))
                    error = ValidationConstants.Message_PasswordInvaid;
                if (viewModel.Password != viewModel.PasswordConfirm)
                    error = ValidationConstants.Message_PasswordMismatch;

                if (string.IsNullOrEmpty(error))
                {
                    // The password being changed is the signed-in user's, found by the x-userId
                    // claim, the same claim type LoginWithToken reads from the token. Without that
                    // claim, FindFirst returns null and the catch issues the generic error
                    // redirect.
                    var userId = Guid.Parse(User.FindFirst("x-userId").Value);
                    returnUrl = Url.Content(portalSetting.UserLoginPageUrl);
                    await _userService.ChangePasswordAsync(appId, userId, viewModel.Password, RequestUserUtils.CreateRequestUser(appId, Guid.Empty));
                    // On success the notification page offers the login page as the primary link
                    // and the home page as the secondary link.
                    var model = new UiNotificationViewModel
                    {
                        Title = "Thiết lập lại mật khẩu thành công!",
                        Content = "(Click vào tiếp tục nếu không muốn đợi lâu)",
                        PrimaryLinkUrl = portalSetting.UserLoginPageUrl,
                        PrimaryLinkText = "Tiếp tục",
                        SecondaryLinkUrl = portalSetting.HomePageUrl,
                        SecondaryLinkText = "Hủy bỏ",
                    };
                    var redirectUrl = NotificationHelpers.BuildNotificationUrl(portalSetting.NotificationPageUrl, model);
                    return LocalRedirect(redirectUrl);
                }

                // Failures go back to the portal's password recovery page; returnUrl is only
                // echoed in the query.
                var errorUrl = $"{portalSetting.UserPasswordRecoveryUrl}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode(error)}";
                return LocalRedirect(errorUrl);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "");
                var errorUrl = $"{portalSetting.UserPasswordRecoveryUrl}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode("Lỗi không xác định")}";
                return LocalRedirect(errorUrl);
            }
        }

        [HttpPost]
        public async Task<IActionResult> ForgotPassword(UserForgotPasswordViewModel viewModel, string returnUrl = null)
        {
            var appId = GetApplicationId();
            var portalSetting = await _portalSettingService.GetPortalSetting(appId);
            try
            {
                var error = "";
                if (string.IsNullOrEmpty(viewModel.Email))
                    error = ValidationConstants.Message_EmailEmpty;
                else if (!viewModel.Email.IsValidEmail())
                    error = ValidationConstants.Message_EmailInvalid;

                if (string.IsNullOrEmpty(error))
                {
                    // Only an email found for this application triggers the recovery mail, which
                    // is requested with the language code vn.
                    var res = await _userService.FindUserByEmailAsync(appId, viewModel.Email);
                    if (res != null)
                    {
                        var forgotPasswordModel = new ForgotPasswordModel()
                        {
                            Email = viewModel.Email,
                            Language = "vn"
                        };
                        var sendmail = await _emailIdentity.SendRecoverPasswordEmail(appId, forgotPasswordModel);
                        if (sendmail)
                        {
                            var email = res.Email;
                            int atIndex = email.IndexOf("@");
                            string domain = email.Substring(atIndex);
                            string mask = "";
                            int maskLength = Math.Max(0, email.Length - domain.Length - 3);
                            for (int i = 0; i < maskLength; i++)
                            {
                                mask = mask + "*";
                            }

                            string hiddenEmail = email.Remove(1, maskLength).Insert(1, mask);
                            var model = new UiNotificationViewModel
                            {
                                Title = "Hệ thống đã gửi email để đặt lại mật khẩu!",
                                Content = "Đã gửi email đến địa chỉ " + hiddenEmail + " của bạn. Thực hiện theo các hướng dẫn trong email để thiết lập lại mật khẩu của bạn",
                                PrimaryLinkUrl = portalSetting.UserLoginPageUrl,
                                PrimaryLinkText = "Xong",
                                SecondaryLinkUrl = "",
                                SecondaryLinkText = "",
                            };

                            var redirectUrl = NotificationHelpers.BuildNotificationUrl(portalSetting.NotificationPageUrl, model);
                            return LocalRedirect(redirectUrl);
                        }
                        else error = "Không gửi thông tin được tới email " + viewModel.Email + ".";
                    }
                    else error = "Email không tồn tại.";

                }
                // Validation errors, an unknown email and a failed send all return to the recovery
                // page with the encoded message.
                var errorUrl = $"{portalSetting.UserPasswordRecoveryUrl}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode(error)}";
                return LocalRedirect(errorUrl);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "");
                var errorUrl = $"{portalSetting.UserPasswordRecoveryUrl}?returnUrl={returnUrl}&error={HttpUtility.UrlEncode("Lỗi không xác định")}";
                return LocalRedirect(errorUrl);
            }
        }

        [Route("logout")]
        public async Task<IActionResult> Logout()
        {
            // Sign-out always lands on the site root.
            await _signInManager.SignOutAsync();
            return Redirect("/");
        }
    }
}

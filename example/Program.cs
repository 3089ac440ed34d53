// The host: loads the module the way the portal does, with the framework's stand-ins from stubs/ and the portal's pages.
using System;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Framework.ApiUtils.Authentication.Providers;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Identity.Authentication;
using GALREVAN.Identity.Business;
using GALREVAN.MvcModules.UserAuth;
using GALREVAN.MvcModules.UserAuth.Models;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
services.AddControllersWithViews();
// Cookies are the default scheme, so an unauthenticated challenge redirects to /dang-nhap, which
// PortalController.Login serves.
services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(options => options.LoginPath = "/dang-nhap");
services.AddHttpContextAccessor();
// Guid.Parse throws at startup if ApiSettings:ApplicationId is missing or is not a GUID, so the
// host does not start without it.
services.AddSingleton(new TenantSettings { ApplicationId = Guid.Parse(builder.Configuration["ApiSettings:ApplicationId"]) });
// Every service here is a singleton, so UserService keeps its in-memory accounts for the life of
// the host, and CookieHelper and SignInManager reach the current request only through
// IHttpContextAccessor.
services.AddSingleton<IPortalSettingService, PortalSettingService>();
services.AddSingleton<ICookieHelper, CookieHelper>();
services.AddSingleton<JwtAuthProvider>();
// SignInManager casts the resolved IUserService to UserService, so this registration must stay the
// concrete UserService or resolving SignInManager throws.
services.AddSingleton<IUserService, UserService>();
services.AddSingleton<IIdentityEmail, IdentityEmail>();
services.AddSingleton<ISignInManager, SignInManager>();
services.AddSingleton<IBaseCategoryService, BaseCategoryService>();
services.AddSingleton<IDistrictRepository, DistrictRepository>();
// Each configured provider becomes its own IUiUserAuthenticationProvider registration, so
// consumers of the collection get them in settings order; a missing section yields no providers
// rather than a null error.
foreach (var provider in builder.Configuration.GetSection("UiUserAuthenticationProviders").Get<UiUserAuthenticationProviderViewModel[]>() ?? [])
    services.AddSingleton<IUiUserAuthenticationProvider>(provider);

var app = builder.Build();
// Authentication must run before authorization so the cookie principal is in place when access is
// checked.
app.UseAuthentication();
app.UseAuthorization();
// Module controllers are reached through this convention, as in /Authentication/Register, while
// PortalController's pages use their own attribute routes.
app.MapControllerRoute("default", "{controller}/{action}");
app.Run();

// The portal's pages: each module page renders one of the module's components.
public class PortalController : Controller
{
    /// <summary>
    /// The anonymous object's property names are matched by name to the parameters of the
    /// component's invoke method, so renaming one breaks the binding.
    /// </summary>
    [HttpGet("dang-nhap")]
    public IActionResult Login() => ViewComponent("UserLogin", new { moduleRequestModel = new UserLoginRequestModel() });

    [HttpGet("dang-ky")]
    public IActionResult Register() => ViewComponent("UserRegister", new { moduleViewModel = new UserRegisterViewModel() });

    [HttpGet("quen-mat-khau")]
    public IActionResult ForgotPassword() => ViewComponent("UserForgotPassword", new { moduleViewModel = new UserForgotPasswordViewModel() });

    [HttpGet("khoi-phuc-mat-khau")]
    public IActionResult PasswordRecovery() => ViewComponent("UserPasswordRecovery", new { moduleViewModel = new UserPasswordRecoveryViewModel() });

    [HttpGet("dang-ky-hop-tac-xa")]
    public IActionResult CooperativeRegister() => ViewComponent("CooperativeFormRegisterComponent", new { viewMvc = (string)null });

    /// <summary>
    /// The title comes from the query string, as in /?title=..., and the greeting uses the identity
    /// name, which SignInManager sets from the user name.
    /// </summary>
    [HttpGet("")]
    public IActionResult Home(string title) => Page($"<h1>{Encode(title)}</h1>" + (User.Identity.IsAuthenticated
        ? $"<p>Xin chào {Encode(User.Identity.Name)}</p><a href=\"/logout\">Đăng xuất</a>"
        : "<a href=\"/dang-nhap\">Đăng nhập</a>"));

    /// <summary>
    /// The model binds from query keys named like its properties, which
    /// NotificationHelpers.BuildNotificationUrl writes, and each value is HTML-encoded before it
    /// goes into the markup.
    /// </summary>
    [HttpGet("thong-bao")]
    public IActionResult Notification(UiNotificationViewModel model) => Page(
        $"<h1>{Encode(model.Title)}</h1><p>{Encode(model.Content)}</p>" +
        $"<a href=\"{Encode(model.PrimaryLinkUrl)}\">{Encode(model.PrimaryLinkText)}</a> <a href=\"{Encode(model.SecondaryLinkUrl)}\">{Encode(model.SecondaryLinkText)}</a>");

    /// <summary>
    /// Null becomes an empty string, so a missing query field renders as an empty element.
    /// </summary>
    private static string Encode(string text) => HtmlEncoder.Default.Encode(text ?? "");

    /// <summary>
    /// Declares UTF-8 both in the markup and in the content type so the Vietnamese text is read
    /// correctly.
    /// </summary>
    private ContentResult Page(string body) => Content($"<!DOCTYPE html><meta charset=\"utf-8\">{body}", "text/html; charset=utf-8");
}

/*
 * Prepares the login form by filling the request model from the error and returnUrl query values
 * and from the username and password cookies. It also copies each registered UI authentication
 * provider into a view model for the page. RememberMe is set only when both cookies are present,
 * and GetViewPath chooses the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.MvcModules;
using GALREVAN.MvcModules.UserAuth.Models;

namespace GALREVAN.MvcModules.UserAuth.Components;

public class UserLoginViewComponent : BaseMvcComponent
{
    private readonly IEnumerable<IUiUserAuthenticationProvider> _userAuthenticationProviders;

    public UserLoginViewComponent(TenantSettings tenantSetting, IEnumerable<IUiUserAuthenticationProvider> userAuthenticationProviders)
        : base(tenantSetting)
    {
        _userAuthenticationProviders = userAuthenticationProviders;
    }

    public async Task<IViewComponentResult> InvokeAsync(UserLoginRequestModel moduleRequestModel)
    {
        var error = HttpContext.Request.Query["error"];
        var returnUrl = HttpContext.Request.Query["returnUrl"];
        var username = HttpContext.Request.Cookies["username"];
        var password = HttpContext.Request.Cookies["password"];

        if (!string.IsNullOrEmpty(username))
        {
            // Each cookie holds Base64 of UTF-8 text; Convert.FromBase64String throws
            // FormatException on a malformed value, which ends the invocation.
            moduleRequestModel.Username = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(username));
        }

        if (!string.IsNullOrEmpty(password))
        {
            moduleRequestModel.Password = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(password));
        }

        // When only one cookie is present, its field is still filled but RememberMe keeps whatever
        // value the model came in with.
        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
        {
            moduleRequestModel.RememberMe = true;
        }

        moduleRequestModel.ErrorMessage = error;
        moduleRequestModel.ReturnUrl = returnUrl;

        // With no providers registered, UiUserAuthenticationProviders keeps the value the caller
        // passed in.
        if (_userAuthenticationProviders != null && _userAuthenticationProviders.Any())
        {
            moduleRequestModel.UiUserAuthenticationProviders = _userAuthenticationProviders.Select(x =>
                    new UiUserAuthenticationProviderViewModel
                    {
                        ProviderName = x.ProviderName,
                        ImageUrl = x.ImageUrl,
                        HandleUrl = x.HandleUrl,
                        Title = x.Title,
                        LogoClass = x.LogoClass
                    })
                .ToList();
        }

        var viewPath = GetViewPath(moduleRequestModel, "UserLogin", "UserLogin.cshtml");
        return View(viewPath, moduleRequestModel);
    }
}

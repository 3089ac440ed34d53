/*
 * Renders the forgot-password view. It copies the error, success and returnUrl query-string values
 * into the supplied view model and picks the view path through GetViewPath. Nothing is awaited, so
 * the view result is wrapped in an already completed task with Task.FromResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.MvcModules;
using GALREVAN.MvcModules.UserAuth.Models;

namespace GALREVAN.MvcModules.UserAuth.Components;

public class UserForgotPasswordViewComponent : BaseMvcComponent
{
    public UserForgotPasswordViewComponent(TenantSettings tenantSetting) : base(tenantSetting)
    {
    }

    public Task<IViewComponentResult> InvokeAsync(UserForgotPasswordViewModel moduleViewModel)
    {
        var error = HttpContext.Request.Query["error"];
        var success = HttpContext.Request.Query["success"];
        var returnUrl = HttpContext.Request.Query["returnUrl"];

        moduleViewModel.ErrorMessage = error;
        moduleViewModel.SuccessMessage = success;
        moduleViewModel.ReturnUrl = returnUrl;

        var viewPath = GetViewPath(moduleViewModel, "UserForgotPassword", "UserForgotPassword.cshtml");
        return Task.FromResult<IViewComponentResult>(View(viewPath, moduleViewModel));
    }
}

/*
 * Renders the password-recovery view. It copies the error and returnUrl query-string values into
 * the given view model and resolves the view through GetViewPath, with UserPasswordRecovery.cshtml
 * as the default name. The result is returned inside an already completed task.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using GALREVAN.Framework.MvcModules;
using GALREVAN.MvcModules.UserAuth.Models;

namespace GALREVAN.MvcModules.UserAuth.Components;

public class UserPasswordRecoveryViewComponent : BaseMvcComponent
{

    public UserPasswordRecoveryViewComponent(TenantSettings tenantSetting) : base(tenantSetting)
    {
    }

    public Task<IViewComponentResult> InvokeAsync(UserPasswordRecoveryViewModel moduleViewModel)
    {
        var error = HttpContext.Request.Query["error"];
        var returnUrl = HttpContext.Request.Query["returnUrl"];

        moduleViewModel.ErrorMessage = error;
        moduleViewModel.ReturnUrl = returnUrl;

        var viewPath = GetViewPath(moduleViewModel, "UserPasswordRecovery", "UserPasswordRecovery.cshtml");
        return Task.FromResult<IViewComponentResult>(View(viewPath, moduleViewModel));
    }
}

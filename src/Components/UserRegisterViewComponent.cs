/*
 * Renders the user registration view. It copies the error and returnUrl query values into the
 * model and gives it new, empty profile and detail objects so that the form starts blank.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Models.UserModels.UserInfo;
using GALREVAN.MvcModules.UserAuth.Models;

namespace GALREVAN.MvcModules.UserAuth.Components;

public class UserRegisterViewComponent : BaseMvcComponent
{

    public UserRegisterViewComponent(TenantSettings tenantSetting) : base(tenantSetting)
    {
    }

    public Task<IViewComponentResult> InvokeAsync(UserRegisterViewModel moduleViewModel)
    {
        var error = HttpContext.Request.Query["error"];
        var returnUrl = HttpContext.Request.Query["returnUrl"];

        moduleViewModel.ErrorMessage = error;
        moduleViewModel.ReturnUrl = returnUrl;
        moduleViewModel.UserProfile2 = new UserProfile2();
        moduleViewModel.UserProfile = new UserProfile();
        // Gender starts at 1 and TypeObj is set to CooperativeAccount. These values overwrite
        // whatever the caller passed, so the rendered form always opens with them.
        moduleViewModel.UserDetail = new UserDetail { Gender = 1 };
        moduleViewModel.TypeObj = UserTypeEnum.CooperativeAccount;
        const string fileName = "UserRegister";
        var viewPath = GetViewPath(moduleViewModel, fileName, $"{fileName}.cshtml");
        return Task.FromResult<IViewComponentResult>(View(viewPath, moduleViewModel));
    }
}

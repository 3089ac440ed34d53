/*
 * Form model for ForgotPassword. The new modifier hides the inherited PortalSetting member with a
 * property of type PortalSetting.
 */
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.MvcModules.Controllers;
using System.Security.Claims;

namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class UserForgotPasswordViewModel : ModuleViewModel
    {
        public string Email { get; set; }
        public new PortalSetting PortalSetting { get; set; }
        public string SuccessMessage { get; set; }
    }
}

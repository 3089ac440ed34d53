/*
 * Password change form; PasswordRecovery checks both fields against the same pattern and then
 * checks that they are equal.
 */
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.MvcModules.Controllers;
using System.Security.Claims;

namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class UserPasswordRecoveryViewModel : ModuleViewModel
    {
        public string Password { get; set; }
        public string PasswordConfirm { get; set; }
        public new PortalSetting PortalSetting { get; set; }
    }
}

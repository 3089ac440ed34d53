/*
 * Login form model. AppId stays text so that PostLogin can fall back to the configured application
 * when it is not a GUID. The model also carries the show flags and a list of provider entries used
 * by the login view.
 */
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.MvcModules.Controllers;
using System.Collections.Generic;
using System.Security.Claims;

namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class UserLoginRequestModel : ModuleViewModel
    {
        public string AppId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }

        public bool ShowLoginWithGoogle { get; set; }
        public bool ShowLoginWithFacebook { get; set; }
        public bool ShowLoginWithZalo { get; set; }
        public List<UiUserAuthenticationProviderViewModel> UiUserAuthenticationProviders { get; set; }
        public new PortalSetting PortalSetting { get; set; }

    }
    /// <summary>
    /// Provider entry that implements IUiUserAuthenticationProvider through a name, title, image
    /// URL, handle URL and logo CSS class.
    /// </summary>
    public class UiUserAuthenticationProviderViewModel : IUiUserAuthenticationProvider
    {
        public string ProviderName { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string HandleUrl { get; set; }
        public string LogoClass { get; set; }
    }
}

// Stand-in for the portal framework's MVC module base (GALREVAN.Framework.MvcModules): tenant settings, module view
// models, the base component and controller, portal settings and notification links.
using System;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using GALREVAN.PortalMng.Business.Models;

namespace GALREVAN.Framework.MvcModules
{
    public class TenantSettings
    {
        public Guid ApplicationId { get; set; }
    }

    public interface IModuleViewModel
    {
        string ErrorMessage { get; set; }
        string ReturnUrl { get; set; }
        string ModulePath { get; set; }
    }

    public class ModuleViewModel : IModuleViewModel
    {
        public string ErrorMessage { get; set; }
        public string ReturnUrl { get; set; }
        public string ModulePath { get; set; }
    }

    public abstract class BaseMvcComponent : ViewComponent
    {
        protected BaseMvcComponent(TenantSettings tenantSettings)
        {
        }

        protected string GetViewPath(IModuleViewModel model, string folder, string file)
        {
            return string.IsNullOrEmpty(model.ModulePath) ? $"~/Views/PortalModules/{folder}/{file}" : model.ModulePath;
        }
    }

    public class PortalSetting
    {
        public string HomePageUrl { get; set; }
        public string UserLoginPageUrl { get; set; }
        public string UserPasswordRecoveryUrl { get; set; }
        public string NotificationPageUrl { get; set; }
    }

    public interface IPortalSettingService
    {
        Task<PortalSetting> GetPortalSetting(Guid applicationId);
    }

    public class PortalSettingService : IPortalSettingService
    {
        private readonly IConfiguration _configuration;

        public PortalSettingService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<PortalSetting> GetPortalSetting(Guid applicationId)
        {
            return Task.FromResult<PortalSetting>(_configuration.GetSection("PortalSetting").Get<WebPortalSetting>());
        }
    }

    public class UiNotificationViewModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string PrimaryLinkUrl { get; set; }
        public string PrimaryLinkText { get; set; }
        public string SecondaryLinkUrl { get; set; }
        public string SecondaryLinkText { get; set; }
    }

    public static class NotificationHelpers
    {
        public static string BuildNotificationUrl(string pageUrl, UiNotificationViewModel model)
        {
            var query = HttpUtility.ParseQueryString("");
            query[nameof(model.Title)] = model.Title;
            query[nameof(model.Content)] = model.Content;
            query[nameof(model.PrimaryLinkUrl)] = model.PrimaryLinkUrl;
            query[nameof(model.PrimaryLinkText)] = model.PrimaryLinkText;
            query[nameof(model.SecondaryLinkUrl)] = model.SecondaryLinkUrl;
            query[nameof(model.SecondaryLinkText)] = model.SecondaryLinkText;
            return $"{pageUrl}?{query}";
        }
    }
}

namespace GALREVAN.Framework.MvcModules.Controllers
{
    public abstract class BaseMvcController : Controller
    {
        private readonly TenantSettings _tenantSettings;

        protected BaseMvcController(TenantSettings tenantSettings)
        {
            _tenantSettings = tenantSettings;
        }

        protected Guid GetApplicationId()
        {
            return Guid.TryParse(Request.Cookies["X-ApplicationId"], out var applicationId) ? applicationId : _tenantSettings.ApplicationId;
        }
    }
}

namespace GALREVAN.PortalMng.Business.Models
{
    public class WebPortalSetting : GALREVAN.Framework.MvcModules.PortalSetting
    {
        public string LoginPageUrl { get; set; }
    }
}

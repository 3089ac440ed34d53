/*
 * Registration form model. Because it derives from UserCreateModel, Register can turn it directly
 * into the create model, and it adds the confirmation and page fields. It also implements
 * IModuleViewModel and carries the module name, path, config and plugin data.
 */
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.MvcModules.Controllers;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Models.UserModels;
using System.Collections.Generic;
using System.Security.Claims;

namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class UserRegisterViewModel : UserCreateModel, IModuleViewModel
    {        
        public string Title { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Register uses PasswordConfirm only for its pattern and equality checks against Password.
        /// </summary>
        public string PasswordConfirm { get; set; }
        public string ErrorMessage { get; set; }
        public string Style { get; set; }
        public string ReturnUrl { get; set; }
        /* Module FrameWork Settings */
        public new PortalSetting PortalSetting { get; set; }
        public string ModuleName { get; set; }
        public string ModulePath { get; set; }
        public List<MetaField> ModuleConfig { get; set; }
        public List<MetaField> PluginData { get; set; }
        public bool? IsSuperUser { get; set; }
        public string ProviderKey { get; set; }
    }
}

/*
 * Holds a new email and its confirmation. Model validation requires both fields and requires
 * ConfirmEmail to equal Email, while DataType only marks them as email fields without checking
 * their format.
 */
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.MvcModules.Controllers;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;

namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class UserChangeEmailModel
    {
        #region ChangeEmail

        [Required]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }

        [Required]
        [DataType(DataType.EmailAddress)]
        [Compare("Email", ErrorMessage = "Email mới không trùng khớp!")]
        public string ConfirmEmail { get; set; }
        #endregion
    }
}

/*
 * Holds the current user's sign-in state and display details, including id, user name, full name,
 * avatar and the super-user flag.
 */
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.MvcModules.Controllers;
using System.Security.Claims;

namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class UserAccountViewModel
    {
        public bool IsSignedIn { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Fullname { get; set; }
        public string Avatar { get; set; }
        public bool IsSuperUser { get; set; }
    }
}

/*
 * Input for LoginWithToken: the token whose claims are read, and an optional ReturnUrl that
 * defaults to the root.
 */
namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class UserTokenLoginModel
    {
        public string Token { get; set; }
        public string ReturnUrl { get; set; }
    }
}

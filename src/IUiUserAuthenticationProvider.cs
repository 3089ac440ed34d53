/*
 * Describes an external sign-in option that the login component copies into view models.
 */
namespace GALREVAN.MvcModules.UserAuth;

public interface IUiUserAuthenticationProvider
{
    string ProviderName { get; set; }
    string Title { get; set; }
    string ImageUrl { get; set; }
    string HandleUrl { get; set; }
    string LogoClass { get; set; }
}

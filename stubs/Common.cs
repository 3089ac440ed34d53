// Stand-in for the portal framework's common parts (GALREVAN.Framework.Common, Business, Models, Entities.Metadata):
// paged lists, object mapping through Mapster, e-mail check, cookies, the request user and the paging request.
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using Mapster;
using Microsoft.AspNetCore.Http;
using GALREVAN.Framework.Models;

namespace GALREVAN.Framework.Common
{
    public class Pagination<T>
    {
        public List<T> Content { get; set; } = new();
    }

    public static class CommonExtensions
    {
        public static TDest AutoMap<TSource, TDest>(this TSource source)
        {
            return source.Adapt<TSource, TDest>();
        }

        public static Pagination<TDest> AutoMap<TSource, TDest>(this Pagination<TSource> source)
        {
            return new Pagination<TDest> { Content = source.Content.Adapt<List<TDest>>() };
        }

        public static bool IsValidEmail(this string email)
        {
            return MailAddress.TryCreate(email, out var address) && address.Address == email;
        }

        // Sorts by the member that request.Sort names (a leading '-' sorts descending), then takes the requested page.
        internal static Pagination<T> ToPagination<T>(this IEnumerable<T> items, PaginationRequest request)
        {
            var sort = request.Sort ?? "";
            var member = typeof(T).GetProperty(sort.TrimStart('-'), BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (member != null)
                items = sort.StartsWith('-') ? items.OrderByDescending(i => member.GetValue(i)) : items.OrderBy(i => member.GetValue(i));
            return new Pagination<T> { Content = items.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize).ToList() };
        }
    }

    public interface ICookieHelper
    {
        void SetCookie(string value, string name, bool httpOnly);
    }

    public class CookieHelper : ICookieHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public CookieHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public void SetCookie(string value, string name, bool httpOnly)
        {
            _httpContextAccessor.HttpContext.Response.Cookies.Append(name, value, new CookieOptions { HttpOnly = httpOnly });
        }
    }
}

namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public System.Guid ApplicationId { get; set; }
        public System.Guid UserId { get; set; }
    }
}

namespace GALREVAN.Framework.Models
{
    public class PaginationRequest
    {
        public string Sort { get; set; }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Metadata
{
    public class MetaField
    {
    }
}

/*
 * Drives the user authentication module over HTTP through the example host, one test per job:
 * registering, logging in and out, the login page's remembered cookies and providers, password
 * recovery by mail, and the cooperative form. xUnit builds one Host for the whole class, so
 * accounts registered in one test stay in the host's in-memory user store for the others, and each
 * test therefore uses its own user names and e-mail addresses. Clients do not follow redirects, so
 * form posts are judged by their decoded Location header and pages by fragments of their
 * HTML-decoded text. The forgot-password test reads the mail that the host writes into the
 * fixture's temporary folder and follows its link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace GALREVAN.MvcModules.UserAuth.Tests;

// Each job through the example host, as the portal joins the module.
public class UserAuthTests : IClassFixture<UserAuthTests.Host>
{
    /// <summary>
    /// Starts the top-level Program of the example host in memory; the folder field below is set
    /// when the fixture is constructed, before the host is built on first use and ConfigureWebHost
    /// runs.
    /// </summary>
    public class Host : WebApplicationFactory<Program>
    {
        public readonly string MailDirectory = Directory.CreateTempSubdirectory().FullName;

        protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
        {
            // Sends the recovery mails into this fixture's own empty folder, so
            // ForgotPasswordMailLinkSetsNewPassword can find its message there.
            builder.UseSetting("Email:PickupDirectory", MailDirectory);
        }
    }

    private readonly Host _host;

    public UserAuthTests(Host host)
    {
        _host = host;
    }

    /// <summary>
    /// Redirects are returned rather than followed, so Post can assert on them; the client still
    /// keeps cookies between its requests, which the sign-in and recovery tests rely on.
    /// </summary>
    private HttpClient NewClient() => _host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>
    /// Posts the pairs as a url-encoded form, requires a 302 answer and returns its Location
    /// url-decoded, so expected values can be written as plain Vietnamese text; with no pairs it
    /// posts an empty body.
    /// </summary>
    private static async Task<string> Post(HttpClient client, string url, params (string Name, string Value)[] form)
    {
        var response = await client.PostAsync(url, new FormUrlEncodedContent(form.Select(f => KeyValuePair.Create(f.Name, f.Value))));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return WebUtility.UrlDecode(response.Headers.Location.OriginalString);
    }

    /// <summary>
    /// Decodes HTML entities so quotes and accented letters compare as written; GetStringAsync
    /// throws on a status outside 2xx, which fails the test.
    /// </summary>
    private static async Task<string> Page(HttpClient client, string url) => WebUtility.HtmlDecode(await client.GetStringAsync(url));

    /// <summary>
    /// The default password passes the module's password rule, unlike "khongdacbiet" below, and the
    /// confirmation always repeats it; the default returnUrl has no leading slash, and the expected
    /// redirects echo it unchanged.
    /// </summary>
    private static Task<string> Register(HttpClient client, string userName, string email, string password = "Matkhau@1", string returnUrl = "dang-ky") =>
        Post(client, "/Authentication/Register", ("UserName", userName), ("Name", "Nguyễn Văn A"), ("Email", email),
            ("PhoneNumber", "0901234567"), ("Password", password), ("PasswordConfirm", password), ("returnUrl", returnUrl));

    /// <summary>
    /// RememberMe is sent as "True" or "False" from bool.ToString; the field is spelled Username
    /// here and UserName in Register, and the passing asserts show that both reach the module.
    /// </summary>
    private static Task<string> Login(HttpClient client, string userName, string password, bool rememberMe = false, string returnUrl = "dang-nhap") =>
        Post(client, "/dang-nhap", ("Username", userName), ("Password", password), ("RememberMe", rememberMe.ToString()), ("returnUrl", returnUrl));

    [Fact]
    public async Task RegisterWithEmptyFormReportsTheLastFailedCheck()
    {
        // A form with no fields fails several checks; the expected message is the phone-number
        // one, with a redirect to the root and an empty returnUrl, so reordering the module's
        // checks changes this result.
        Assert.Equal("/?returnUrl=&error=Số điện thoại không được để trống!", await Post(NewClient(), "/Authentication/Register"));
    }

    [Fact]
    public async Task RegisterThenLogInThenLogOut()
    {
        var client = NewClient();
        // The register page must post to the module's Register action and carry a gender choice
        // with value 1 and a hidden returnUrl of dang-ky.
        var form = await Page(client, "/dang-ky");
        Assert.Contains("action=\"/Authentication/Register\"", form);
        Assert.Contains("name=\"UserDetail.Gender\" value=\"1\"", form);
        Assert.Contains("name=\"returnUrl\" value=\"dang-ky\"", form);

        // Registration redirects to the login page and login to the home page, each with a title;
        // the login leaves the auth cookie in this client, which is why the home page then shows
        // the user name.
        Assert.Equal("/dang-nhap?title=Đăng ký thành công", await Register(client, "tranthib", "thib@example.com"));
        Assert.Equal("/?title=Đăng nhập thành công", await Login(client, "tranthib", "Matkhau@1", rememberMe: true));
        var home = await Page(client, "/?title=Đăng nhập thành công");
        Assert.Contains("Đăng nhập thành công", home);
        Assert.Contains("tranthib", home);

        // After a remembered login the login page fills in the user name, but the password must
        // not appear anywhere in its markup.
        var loginPage = await Page(client, "/dang-nhap");
        Assert.Contains("value=\"tranthib\"", loginPage);
        Assert.DoesNotContain("Matkhau@1", loginPage);
        // Logging out redirects to the root, and the next home page no longer shows the name, so
        // the auth cookie is gone from this client.
        var response = await client.GetAsync("/logout");
        Assert.Equal("/", response.Headers.Location.OriginalString);
        Assert.DoesNotContain("tranthib", await Page(client, "/"));
    }

    [Fact]
    public async Task LoginPageFillsRememberedCookiesAndListsProviders()
    {
        var client = NewClient();
        // Both remembered values are base64 of their UTF-8 bytes, the form the login page decodes
        // to fill its fields; they are set as a raw header on this client only.
        client.DefaultRequestHeaders.Add("Cookie", $"username={Convert.ToBase64String(Encoding.UTF8.GetBytes("lethic"))}; password={Convert.ToBase64String(Encoding.UTF8.GetBytes("Bimat@99"))}");
        var page = await Page(client, "/dang-nhap?error=Lỗi thử");
        Assert.Contains("action=\"/dang-nhap\"", page);
        Assert.Contains("name=\"returnUrl\" value=\"dang-nhap\"", page);
        Assert.Contains("name=\"Username\" value=\"lethic\"", page);
        Assert.Contains("name=\"Password\" value=\"Bimat@99\"", page);
        // Remembered cookies also tick the remember-me box, and the error from the query string is
        // shown on the page.
        Assert.Contains("checked=\"checked\"", page);
        Assert.Contains("Lỗi thử", page);
        // The provider link comes from the UiUserAuthenticationProviders settings that Program
        // registers one by one, so its exact markup pins those settings and the view together.
        Assert.Contains("href=\"/signin-google\" class=\"logo-google\"><img src=\"/images/google.png\" alt=\"\" /> Đăng nhập bằng Google", page);
        Assert.Contains("href=\"/dang-ky\"", page);
        Assert.Contains("href=\"/quen-mat-khau\"", page);
    }

    [Fact]
    public async Task RegisterRejectsDuplicatesAndFailedChecks()
    {
        var client = NewClient();
        await Register(client, "phamvand", "vand@example.com");
        // The same user name with another e-mail is refused, and the error redirect returns to the
        // register page with returnUrl echoed as sent, with or without its leading slash.
        Assert.Equal("/dang-ky?returnUrl=dang-ky&error=Thông tin đăng ký chưa chính xác!", await Register(client, "phamvand", "khac@example.com"));
        Assert.Equal("/dang-ky?returnUrl=/dang-ky&error=Thông tin đăng ký chưa chính xác!", await Register(client, "phamvand", "khac@example.com", returnUrl: "/dang-ky"));
        // A password that breaks the format rule is refused with the validation message instead of
        // the generic one.
        Assert.Equal($"/dang-ky?returnUrl=dang-ky&error={ValidationConstants.Message_PasswordInvaid}", await Register(client, "hoangvane", "vane@example.com", "khongdacbiet"));
    }

    [Fact]
    public async Task LoginRejectsWrongAndMalformedPasswords()
    {
        var client = NewClient();
        await Register(client, "vuthif", "thif@example.com");
        // A well-formed wrong password gets the generic credentials message, while a malformed one
        // gets the password format message.
        Assert.Equal("/dang-nhap?returnUrl=dang-nhap&error=Tên đăng nhập hoặc mật khẩu không chính xác", await Login(client, "vuthif", "Sai@sai1"));
        Assert.Equal("/dang-nhap?returnUrl=/dang-nhap&error=Tên đăng nhập hoặc mật khẩu không chính xác", await Login(client, "vuthif", "Sai@sai1", returnUrl: "/dang-nhap"));
        Assert.Equal($"/dang-nhap?returnUrl=dang-nhap&error={ValidationConstants.Message_PasswordInvaid}", await Login(client, "vuthif", "khongdacbiet"));
    }

    [Fact]
    public async Task ForgotPasswordMailLinkSetsNewPassword()
    {
        var client = NewClient();
        await Register(client, "dangvang", "vang@example.com");
        // The success text from the query string is shown on the forgot-password form.
        var form = await Page(client, "/quen-mat-khau?success=Đã gửi");
        Assert.Contains("action=\"/Authentication/ForgotPassword\"", form);
        Assert.Contains("Đã gửi", form);

        var notification = await Post(client, "/Authentication/ForgotPassword", ("Email", "vang@example.com"));
        Assert.StartsWith("/thong-bao?", notification);
        Assert.Contains("v*ng@example.com", notification);
        Assert.Contains("Hệ thống đã gửi email để đặt lại mật khẩu!", await Page(client, notification));

        // Picks the one mail file that names this address; Single fails the test if none or more
        // than one does.
        var mail = File.ReadAllText(Directory.GetFiles(_host.MailDirectory).Single(f => File.ReadAllText(f).Contains("vang@example.com")));
        // Everything after the first blank line is the body, which the test reads as base64 of
        // UTF-8 text, the form in which the written message holds this non-ASCII body.
        var body = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Split("\r\n\r\n", 2)[1]));
        // The link is the first run of non-space characters starting with http; its host comes
        // from Email:BaseUrl and its returnUrl from the portal's UserPasswordRecoveryUrl setting.
        var link = new Uri(Regex.Match(body, @"http\S+").Value);
        Assert.Equal("/login-token", link.AbsolutePath);
        Assert.EndsWith("&returnUrl=/khoi-phuc-mat-khau", link.Query);

        // Opening the link with the same client redirects to the recovery page; the recovery post
        // that follows names no user, so which account changes rests on this visit.
        var response = await client.GetAsync(link.PathAndQuery);
        Assert.Equal("/khoi-phuc-mat-khau", response.Headers.Location.OriginalString);
        Assert.Contains("action=\"/Authentication/PasswordRecovery\"", await Page(client, "/khoi-phuc-mat-khau"));
        var done = await Post(client, "/Authentication/PasswordRecovery", ("Password", "Moi@12345"), ("PasswordConfirm", "Moi@12345"));
        Assert.StartsWith("/thong-bao?Title=Thiết lập lại mật khẩu thành công!", done);

        // Fresh clients without cookies show that the new password signs in and the old one no
        // longer does.
        Assert.Equal("/?title=Đăng nhập thành công", await Login(NewClient(), "dangvang", "Moi@12345"));
        Assert.StartsWith("/dang-nhap?returnUrl=dang-nhap&error=", await Login(NewClient(), "dangvang", "Matkhau@1"));
    }

    [Fact]
    public async Task PasswordRecoveryErrorPaths()
    {
        var client = NewClient();
        // An unknown address redirects to the recovery page with an error, not to a notification.
        Assert.Equal("/khoi-phuc-mat-khau?returnUrl=&error=Email không tồn tại.", await Post(client, "/Authentication/ForgotPassword", ("Email", "khongco@example.com")));
        // A token that fails validation sends the visitor to /home/error.
        var response = await client.GetAsync("/login-token?token=abc.def.ghi&returnUrl=/khoi-phuc-mat-khau");
        Assert.Equal("/home/error", response.Headers.Location.OriginalString);
        // Mismatched passwords are refused with the mismatch message, here from a client that
        // never opened a token link.
        Assert.Equal($"/khoi-phuc-mat-khau?returnUrl=&error={ValidationConstants.Message_PasswordMismatch}",
            await Post(client, "/Authentication/PasswordRecovery", ("Password", "Moi@12345"), ("PasswordConfirm", "Moi@54321")));
    }

    [Fact]
    public async Task CooperativeFormListsCategoriesDistrictsAndAdminLink()
    {
        // The option lists and their order come from the BaseCategories and Districts settings,
        // filtered and sorted as the module asks, so the exact arrays pin both the data and the
        // sort.
        var page = await Page(NewClient(), "/dang-ky-hop-tac-xa");
        // Choice returns the inner HTML of the first select with that name, Singleline letting the
        // lazy match span lines; Options returns the text of each option in it, and a missing
        // select gives an empty array.
        string Choice(string name) => Regex.Match(page, $"<select name=\"{name}\">(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
        string[] Options(string name) => Regex.Matches(Choice(name), ">([^<]+)</option>").Select(m => m.Groups[1].Value).ToArray();

        Assert.Equal(new[] { "Hợp tác xã", "Tổ hợp tác", "Liên hiệp hợp tác xã" }, Options("EnterpriseType"));
        Assert.Equal(new[] { "Nông nghiệp", "Thương mại" }, Options("Business"));
        Assert.Equal(new[] { "Trồng trọt", "Chăn nuôi" }, Options("FieldOfActivity"));
        Assert.Equal(new[] { "Huyện Hàm Thuận Bắc", "Thành phố Phan Thiết", "Huyện Tuy Phong" }, Options("District"));
        Assert.Contains("name=\"Representor\"", page);
        // The admin login link is an absolute URL on another port, not a page of this host.
        Assert.Contains("href=\"http://localhost:5001/dang-nhap\"", page);
    }
}

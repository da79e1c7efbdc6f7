/*
 * Drives the monitor web app through its HTTP client. It checks that OAuth password-grant tokens
 * are issued, that api routes refuse requests without a valid bearer token, and that static files
 * and the 404 page are served. Tests in the Database category seed users through AddUser, which
 * initializes the database before it opens a context. Every request goes through the fixture's one
 * client, so relative paths resolve against its base address. One test passes an absolute
 * plain-http URL to reach the UI port directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Starfish.Common;
using Starfish.Monitor.Service.Entities;
using Xunit;

namespace Starfish.Monitor.Tests.Web
{
    /// <summary>
    /// IClassFixture shares one MonitorWebApp instance across every test in this class, so users
    /// seeded by one test are still there for the others.
    /// </summary>
    public class WebAppTests : IClassFixture<MonitorWebApp>
    {
        private readonly MonitorWebApp _web;

        public WebAppTests(MonitorWebApp web)
        {
            _web = web;
        }

        /// <summary>
        /// Posts a form-encoded password grant. The default url is relative to the fixture client's
        /// base address, and an absolute URL replaces it.
        /// </summary>
        private Task<HttpResponseMessage> RequestToken(string userName, string password, string url = "api/oauth/token")
            => _web.Client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = userName, ["password"] = password
            }));

        /// <summary>
        /// A null token sends no Authorization header. An empty or bogus string still sends
        /// "Bearer" with that value, which lets the refusal theory cover both cases.
        /// </summary>
        private Task<HttpResponseMessage> Get(string path, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return _web.Client.SendAsync(request);
        }

        private void AddUser(string email, string password)
        {
            // Initialize runs before every open, so the schema exists whichever test runs first.
            _web.Database.Initialize();
            using (var c = _web.Database.Open())
            {
                // Returns early for an email that is already stored, so repeated calls from tests
                // sharing the fixture don't insert duplicates. The comparison is exact on the
                // stored string.
                if (c.Users.Any(x => x.Email == email))
                    return;
                var user = new User { Email = email };
                user.SetPassword(password);
                c.Users.Add(user);
                c.SaveChanges();
            }
        }

        [Fact]
        [Trait("Category", "Database")]
        public async Task Token_for_a_users_password_opens_the_api()
        {
            AddUser("pat@example.com", "Secret1");

            // The leading space and mixed case expect the server to trim the user name and compare
            // it against the seeded lower-case email without regard to case.
            var response = await RequestToken(" Pat@Example.com", "Secret1");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            // Expects a bearer token that lives 86400 seconds, which is one day.
            Assert.Equal(("bearer", 86400L), ((string)json["token_type"], (long)json["expires_in"]));
            var arms = await Get("api/arm", (string)json["access_token"]);
            Assert.Equal(HttpStatusCode.OK, arms.StatusCode);
            // A fresh database holds no arms, so the authorized list call succeeds with an empty
            // JSON array.
            Assert.Empty(JArray.Parse(await arms.Content.ReadAsStringAsync()));
        }

        [Theory]
        [Trait("Category", "Database")]
        [InlineData("sam@example.com", "Wrong1")]
        [InlineData("nobody@example.com", "Secret1")]
        public async Task Wrong_password_or_unknown_user_gets_no_token(string userName, string password)
        {
            AddUser("sam@example.com", "Secret1");

            var response = await RequestToken(userName, password);

            // Both a wrong password and an unknown user expect the same 400 response with
            // invalid_grant.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("invalid_grant", (string)json["error"]);
            Assert.Null(json["access_token"]);
        }

        [Fact]
        public async Task No_token_is_issued_over_http()
        {
            // This absolute URL targets the plain-HTTP UI port. There the token route is expected
            // to answer 404 with no token in the body.
            var response = await RequestToken("pat@example.com", "Secret1", $"http://localhost:{KnownPorts.StarfishMonitorUI}/api/oauth/token");

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.DoesNotContain("access_token", await response.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("api/arm", null)]
        [InlineData("api/configuration", "not-a-token")]
        [InlineData("api/update/hasupdate", "")]
        public async Task Api_without_a_valid_token_is_refused(string path, string token)
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await Get(path, token)).StatusCode);
        }

        [Fact]
        public async Task Unknown_page_answers_404_with_the_404_page()
        {
            var response = await Get("no/such/page.html");

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Contains("404 - page not found", await response.Content.ReadAsStringAsync());
            // The 404 page is expected to carry both no-cache and must-revalidate.
            Assert.Equal((true, true), (response.Headers.CacheControl.NoCache, response.Headers.CacheControl.MustRevalidate));
        }

        [Fact]
        public async Task Files_under_app_are_served_and_a_folder_by_its_index_html()
        {
            // This path resolves against the test process's working directory. The test expects
            // the web app to serve files from that same app folder.
            var folder = Path.Combine("app", "test-folder");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "index.html"), "<p>index</p>");
            try
            {
                var page = await Get("views/404.html");
                // The trailing slash requests the folder itself, which is expected to resolve to
                // its index.html.
                var index = await Get("test-folder/");

                Assert.Equal((HttpStatusCode.OK, "text/html"), (page.StatusCode, page.Content.Headers.ContentType.MediaType));
                Assert.Contains("404 - page not found", await page.Content.ReadAsStringAsync());
                Assert.Equal((true, true), (page.Headers.CacheControl.NoCache, page.Headers.CacheControl.MustRevalidate));
                Assert.Equal("<p>index</p>", await index.Content.ReadAsStringAsync());
            }
            finally
            {
                // The folder is deleted recursively in finally, so it does not remain for later
                // runs when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}

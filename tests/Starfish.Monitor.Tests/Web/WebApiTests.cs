using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using Starfish.Common;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Web.Authentication;
using Xunit;

namespace Starfish.Monitor.Tests.Web
{
    /// <summary>
    /// The monitor's Web API as a signed-in user calls it, over the web app started as the service starts it.
    /// </summary>
    [Trait("Category", "Database")]
    public class WebApiTests : IClassFixture<MonitorWebApp>
    {
        private const string UrlConfigurationType = "Starfish.Monitor.Service.Entities.Configurations.Url.UrlConfiguration";
        private static string _token;
        private readonly MonitorWebApp _web;
        private readonly List<string> _broadcasts = new List<string>();

        public WebApiTests(MonitorWebApp web)
        {
            _web = web;
            var bus = web.Container.Resolve<IInfoBus>();
            bus.UpdateArmRequest += x => _broadcasts.Add("update " + x);
            bus.DisconnectArmRequest += x => _broadcasts.Add("disconnect " + x);
            bus.ArmChanged += x => _broadcasts.Add("changed " + x.Thumbprint);
            bus.AlarmConfigurationChanged += x => _broadcasts.Add("configurations " + x.List.Count);
        }

        private async Task<string> Send(HttpMethod method, string path, string json = null)
        {
            if (_token == null)
            {
                _web.Database.Initialize();
                using (var c = _web.Database.Open())
                {
                    // One hash iteration: the emulated run would take minutes per PBKDF2 of the default count.
                    c.Users.Add(new User { Email = "api@example.com", HashedPassword = new PasswordHasher(PasswordHasher.DefaultDerivedKeyLength).GenerateHashValue("Secret1", PasswordHasher.DefaultSaltLength, 1) });
                    c.SaveChanges();
                }
                var token = await _web.Client.PostAsync("api/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "password", ["username"] = "api@example.com", ["password"] = "Secret1"
                }));
                _token = (string)JObject.Parse(await token.Content.ReadAsStringAsync())["access_token"];
            }
            var request = new HttpRequestMessage(method, path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _web.Client.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {response.StatusCode} {body}");
            return body;
        }

        private Task<string> Post(string path, string json = null) => Send(HttpMethod.Post, path, json);

        private async Task<JToken> Get(string path) => JToken.Parse(await Send(HttpMethod.Get, path));

        private static string[] Names(JToken labels) => labels.Select(x => (string)x["name"]).ToArray();

        private int LabelId(string name)
        {
            using (var c = _web.Database.Open())
                return c.Labels.Where(x => x.Name == name).Select(x => x.Id).SingleOrDefault();
        }

        [Fact]
        public async Task Arms_are_listed_locked_labelled_updated_and_removed()
        {
            await Get("api/arm/lock");
            using (var c = _web.Database.Open())
            {
                var web = new Label { Name = "web" };
                c.Arms.Add(new Arm { Thumbprint = "A1", MachineName = "alpha", Labels = { web, new Label { Name = "Db" } } });
                c.Arms.Add(new Arm { Thumbprint = "A2", MachineName = "beta", Labels = { web } });
                c.SaveChanges();
            }

            var arms = await Get("api/arm");
            var alpha = arms.Single(x => (string)x["thumbprint"] == "A1");
            Assert.Equal(("Starfish.Monitor.Service.Web.Api.Arms.ArmModel", "alpha"), ((string)alpha["$type"], (string)alpha["machineName"]));
            Assert.Equal(new[] { "Db", "web" }, Names(alpha["labels"]));
            Assert.Equal(new[] { "Db", "web" }, Names(alpha["availableLabels"]));

            Assert.False((bool)await Get("api/arm/lock"));
            await Post("api/arm/lock?enabled=true");
            Assert.True((bool)await Get("api/arm/lock"));

            await Post("api/arm/label", $"{{'thumbprint':'A2','labelId':{LabelId("Db")}}}");
            await Post("api/arm/new-label", "{'thumbprint':'A2','labelName':'solo'}");
            Assert.Equal(new[] { "Db", "solo", "web" }, Names((await Get("api/arm")).Single(x => (string)x["thumbprint"] == "A2")["labels"]));
            await Post("api/arm/unlabel", $"{{'thumbprint':'A2','labelId':{LabelId("solo")}}}");
            await Post("api/arm/unlabel", $"{{'thumbprint':'A2','labelId':{LabelId("Db")}}}");
            Assert.Equal((0, true), (LabelId("solo"), LabelId("Db") > 0));

            await Post("api/arm/update?thumbprint=A2");
            await Send(HttpMethod.Delete, "api/arm?thumbprint=A1");

            Assert.Equal(new[] { "web" }, Names((await Get("api/arm")).Single()["labels"]));
            Assert.Equal(new[] { "changed A2", "changed A2", "changed A2", "changed A2", "update A2", "disconnect A1" }, _broadcasts);
        }

        [Fact]
        public async Task Configurations_are_listed_added_updated_labelled_and_removed()
        {
            var defaults = await Get("api/configuration");
            Assert.All(defaults, x => Assert.False((bool)x["canDelete"]));
            var processor = await Get("api/configuration/default?type=ProcessorHigh");
            Assert.EndsWith("ProcessorConfiguration", (string)processor["$type"]);

            await Post("api/configuration", $"{{'$type':'{UrlConfigurationType}','enabled':true,'urls':[{{'address':'http://localhost/a','interval':'00:01:00'}}]}}");
            var all = await Get("api/configuration");
            Assert.Equal(defaults.Count() + 1, all.Count());
            Assert.Equal(defaults.Select(x => (int)x["id"]), all.Take(defaults.Count()).Select(x => (int)x["id"]));
            var id = (int)all.Last()["id"];
            var added = await Get("api/configuration?id=" + id);
            Assert.Equal((UrlConfigurationType, "http://localhost/a"), ((string)added["$type"], (string)added["urls"].Single()["address"]));

            await Post("api/configuration", $"{{'$type':'{UrlConfigurationType}','id':{id},'enabled':false,'urls':[{{'address':'http://localhost/b','interval':'00:02:00'}}]}}");
            using (var c = _web.Database.Open())
            {
                var saved = c.AlarmConfigurations.OfType<UrlConfiguration>().Single(x => x.Id == id);
                Assert.Equal((false, "http://localhost/b"), (saved.Enabled, saved.Urls.Single().Address));
            }

            var firstDefault = (int)defaults.First()["id"];
            using (var c = _web.Database.Open())
            {
                c.Labels.Add(new Label { Name = "spare" });
                c.SaveChanges();
            }
            await Post("api/configuration/label", $"{{'id':{id},'labelId':{LabelId("spare")}}}");
            await Post("api/configuration/new-label", $"{{'id':{id},'labelName':'edge'}}");
            await Post("api/configuration/new-label", $"{{'id':{firstDefault},'labelName':'refused'}}");
            await Post("api/configuration/label", $"{{'id':{id},'labelId':{LabelId("Default")}}}");
            Assert.Equal(new[] { "edge", "spare" }, Names((await Get("api/configuration")).Single(x => (int)x["id"] == id)["labels"]));
            Assert.Equal(0, LabelId("refused"));
            await Post("api/configuration/unlabel", $"{{'id':{id},'labelId':{LabelId("edge")}}}");
            Assert.Equal((0, true), (LabelId("edge"), LabelId("spare") > 0));
            await Post("api/configuration/unlabel", $"{{'id':{id},'labelId':{LabelId("spare")}}}");
            Assert.Equal(0, LabelId("spare"));

            await Send(HttpMethod.Delete, "api/configuration?id=" + firstDefault);
            await Send(HttpMethod.Delete, "api/configuration?id=" + id);
            Assert.Equal(defaults.Select(x => (int)x["id"]), (await Get("api/configuration")).Select(x => (int)x["id"]));
            var count = defaults.Count();
            Assert.Equal(Enumerable.Repeat(count + 1, 6).Append(count).Select(x => "configurations " + x), _broadcasts);
        }

        [Fact]
        public async Task Update_asks_the_download_site_and_unpacks_the_newer_monitor()
        {
            Assert.Equal(IPAddress.Loopback, Dns.GetHostAddresses("downloads.example").First()); // an /etc/hosts line
            var asked = new List<string>();
            var zip = new MemoryStream();
            // A harmless managed program stands in for the new monitor, which the update starts with -Install.
            var exe = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "al.exe"));
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var entry = archive.CreateEntry("Starfish.Monitor.Service.exe").Open())
                entry.Write(exe, 0, exe.Length);
            var folder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(MachineInfo).Assembly.Location)), "99.0.0");
            var (bound, thumbprint) = MonitorWebApp.BindCertificate(443);
            ServicePointManager.ServerCertificateValidationCallback = (s, x, c, e) => x.GetCertHashString() == thumbprint;
            using (var site = new HttpListener { Prefixes = { "https://downloads.example:443/download/" } })
            {
                site.Start();
                var serving = Task.Run(async () =>
                {
                    while (true)
                    {
                        var context = await site.GetContextAsync();
                        asked.Add(context.Request.Url.AbsolutePath);
                        var body = context.Request.Url.AbsolutePath.EndsWith(".zip") ? zip.ToArray() : Encoding.UTF8.GetBytes("{\"Version\":\"99.0.0\"}");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                try
                {
                    Assert.True((bool)await Get("api/update/hasupdate"));
                    await Send(HttpMethod.Get, "api/update/update");
                    Assert.Equal(new[] { "/download/latest.json", "/download/latest.json", "/download/99.0.0/Starfish.Monitor.Service.zip" }, asked);
                    Assert.True(File.Exists(Path.Combine(folder, "Starfish.Monitor.Service.exe")));
                }
                finally
                {
                    site.Stop();
                    ServicePointManager.ServerCertificateValidationCallback = null;
                    if (bound)
                        MonitorWebApp.Httpcfg("-del -port 443");
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            }
        }
    }
}

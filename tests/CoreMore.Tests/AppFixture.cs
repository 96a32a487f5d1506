using System.Text;
using CoreMore.Example;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CoreMore.Tests
{
    /// <summary>
    /// The example app on the test database, its PDF client answered by the PDF service stand-in.
    /// </summary>
    public class AppFixture
    {
        public WebApplicationFactory<PdfService.Program> Pdf { get; } = new WebApplicationFactory<PdfService.Program>();

        public WebApplicationFactory<Program> App { get; }

        public AppFixture()
        {
            // Overrides the connection string and routes the "pdf" client to the in-memory PDF
            // test server, so no network is used.
            App = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
            {
                b.UseSetting("ConnectionStrings:Notes", "Host=127.0.0.1;Username=postgres;Password=postgres;Database=coremore_tests");
                b.ConfigureServices(s => s.AddHttpClient("pdf").ConfigurePrimaryHttpMessageHandler(() => Pdf.Server.CreateHandler()));
            });
            // The database is dropped and recreated once per fixture. Tests in the "app"
            // collection share its data, which is why each test uses a fresh user id.
            using var scope = App.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<NotesContext>().Database;
            db.EnsureDeleted();
            db.EnsureCreated();
        }

        /// <summary>
        /// A new client is made for each call, and the X-User-Id header chooses the user.
        /// DateParseHandling.None keeps dates as strings.
        /// </summary>
        public async Task<JToken> Post(string url, string body, Guid user)
        {
            var client = App.CreateClient();
            client.DefaultRequestHeaders.Add("X-User-Id", user.ToString());
            var response = await client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
            var text = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        /// <summary>
        /// Seeds in its own scope and saves at once, so the rows are visible to later requests.
        /// </summary>
        public void Seed(params object[] entities)
        {
            using var scope = App.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<NotesContext>();
            db.AddRange(entities);
            db.SaveChanges();
        }
    }

    /// <summary>
    /// Test classes in this collection share one fixture and do not run in parallel with each
    /// other.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}

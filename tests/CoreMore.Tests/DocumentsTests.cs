using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CoreMore.Tests
{
    [Collection("app")]
    public class DocumentsTests
    {
        private readonly AppFixture _app;
        private readonly Guid _user = Guid.NewGuid();

        public DocumentsTests(AppFixture app)
        {
            _app = app;
        }

        private async Task<JToken> Print(string output)
        {
            var template = "<p>@Model.Data[\\\"Text\\\"] @Model.Data[\\\"Number\\\"]</p>";
            var note = await _app.Post("api/notes/new", $"{{'text':'Note','number':7,'template':{{'template':'{template}','output':'{output}'}}}}", _user);
            return await _app.Post("api/notes/ExecuteAction", $"{{'action':'Print','params':{{'id':'{note["data"]["obj"]["id"]}'}}}}", _user);
        }

        [Fact]
        public async Task Print_renders_the_note_as_text_and_as_pdf()
        {
            var text = await Print("Text");
            Assert.Equal("Message", ((Actions.ActionResultType)(int)text["type"]).ToString());
            Assert.Equal("<p>Note 7</p>", (string)text["message"]);

            var pdf = await Print("Pdf");
            Assert.Equal("FileDownload", ((Actions.ActionResultType)(int)pdf["type"]).ToString());
            Assert.Equal("data:application/pdf;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes("<p>Note 7</p>")), (string)pdf["url"]);
        }

        [Fact]
        public async Task Template_renders_data_and_files_and_hands_bytes_on()
        {
            var template = new TemplateOwned { Template = "@Model.Data[\"name\"]:@Model.Files[\"logo\"]", Files = "{\"logo\":\"logo.png\"}" };
            Assert.Equal("Ann:logo.png", template.GetText(new JObject { ["name"] = "Ann" }));

            var bytes = new byte[40000];
            new Random(1).NextBytes(bytes);
            var response = template.ReturnBytes(bytes);
            Assert.Equal("application/octet-stream", response.Content.Headers.ContentType.MediaType);
            Assert.Equal(bytes, await response.Content.ReadAsByteArrayAsync());
            Assert.Equal(bytes, TemplateOwned.ReadFully(new MemoryStream(bytes)));
        }
    }
}

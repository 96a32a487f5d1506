using Newtonsoft.Json.Linq;
using Xunit;

namespace CoreMore.Tests
{
    [Collection("app")]
    public class ItemsTests
    {
        private readonly AppFixture _app;
        private readonly Guid _user = Guid.NewGuid();

        public ItemsTests(AppFixture app)
        {
            _app = app;
        }

        private async Task<string> NewNote(Guid user)
        {
            return (string)(await _app.Post("api/notes/new", "{'text':'note'}", user))["data"]["obj"]["id"];
        }

        private Task<JToken> Post(string action, string body, Guid? user = null)
        {
            return _app.Post("api/items/" + action, body, user ?? _user);
        }

        [Fact]
        public async Task Items_are_created_listed_changed_and_removed_under_an_own_note()
        {
            var note = await NewNote(_user);

            var item = (await Post("new", $"{{'NoteId':'{note}','text':'a'}}"))["data"]["obj"];
            Assert.Equal(note, (string)item["noteId"]);

            var res = await Post("SetState", $"{{'objectId':'{item["id"]}','object':{{'text':'b'}}}}");
            Assert.Equal("b", (string)res["data"]["obj"]["text"]);
            Assert.Equal(new[] { "b" }, (await Post("get", "{}"))["data"].Select(c => (string)c["text"]));

            Assert.Equal(200, (int)(await Post("delete", $"['id','=','{item["id"]}']"))["code"]);
            Assert.Empty((await Post("get", "{}"))["data"]);
        }

        [Fact]
        public async Task Parent_access_denies_other_users_and_deleted_notes()
        {
            var other = Guid.NewGuid();
            var note = await NewNote(_user);
            var item = (await Post("new", $"{{'NoteId':'{note}','text':'a'}}"))["data"]["obj"];

            Assert.Equal(404, (int)(await Post("new", $"{{'NoteId':'{note}','text':'x'}}", other))["code"]);
            Assert.Equal(404, (int)(await Post("SetState", $"{{'objectId':'{item["id"]}','object':{{'text':'x'}}}}", other))["code"]);
            Assert.Empty((await Post("get", "{}", other))["data"]);

            await _app.Post("api/notes/delete", $"['id','=','{note}']", _user);
            Assert.Equal(404, (int)(await Post("new", $"{{'NoteId':'{note}','text':'x'}}"))["code"]);
            Assert.Empty((await Post("get", "{}"))["data"]);
        }
    }
}

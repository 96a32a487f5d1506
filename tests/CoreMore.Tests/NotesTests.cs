using System.Linq.Expressions;
using System.Security.Claims;
using CoreMore.Example;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CoreMore.Tests
{
    [Collection("app")]
    public class NotesTests
    {
        private readonly AppFixture _app;
        private readonly Guid _user = Guid.NewGuid();

        public NotesTests(AppFixture app)
        {
            _app = app;
        }

        private Task<JToken> Post(string action, string body, Guid? user = null)
        {
            return _app.Post("api/notes/" + action, body, user ?? _user);
        }

        private Task<HttpResponseMessage> Anonymous(string action, string body)
        {
            return _app.App.CreateClient().PostAsync("api/notes/" + action, new StringContent(body, System.Text.Encoding.UTF8, "application/json"));
        }

        private async Task<JToken> New(string body)
        {
            var res = await Post("new", body);
            Assert.Equal(200, (int)res["code"]);
            return res["data"]["obj"];
        }

        private async Task<string[]> Texts(string body, Guid? user = null)
        {
            var res = await Post("get", body, user);
            Assert.Equal(200, (int)res["code"]);
            return res["data"].Select(c => (string)c["text"]).ToArray();
        }

        /// <summary>
        /// NotesController called directly as a host's subclass: it counts its after-update hook and has a predicate of a boolean member, a negation and a call.
        /// </summary>
        private class HookedNotesController : NotesController
        {
            public int Updated;

            public HookedNotesController(IServiceProvider services, Guid user) : base(services.GetRequiredService<NotesContext>(), services.GetRequiredService<IConfiguration>(), null)
            {
                ControllerContext.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.ToString()) })) };
            }

            public Expression<Func<Note, bool>> NumberedWithTextOrWithItems { get; set; } = c => c.Number.HasValue && !(c.Text == null) || c.Items.Any();

            protected override async Task<Note> AfterUpdateAsync(Note obj, Note oldObj = null)
            {
                Updated++;
                return obj;
            }
        }

        private void SeedNumbers(int count)
        {
            var start = DateTimeOffset.Now;
            _app.Seed(Enumerable.Range(1, count).Select(i => new Note { Id = Guid.NewGuid(), CreatedUserId = _user, CreateDate = start.AddSeconds(i), Number = i, Text = "n" + i }).ToArray());
        }

        [Fact]
        public async Task New_stamps_system_fields_links_items_and_fills_the_file()
        {
            var file = Guid.NewGuid();
            var note = await New($"{{'text':'a','number':1,'file':'{file}','items':[{{'text':'object'}},'plain']}}");

            Assert.NotEqual(Guid.Empty, (Guid)note["id"]);
            Assert.Equal(_user, (Guid)note["createdUserId"]);
            Assert.InRange(DateTimeOffset.Now - DateTimeOffset.Parse((string)note["createDate"]), TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.Equal(new[] { "object", "plain" }, note["items"].Select(c => (string)c["text"]).OrderBy(c => c));
            Assert.All(note["items"], c => Assert.Equal((string)note["id"], (string)c["noteId"]));
            Assert.Equal(file, (Guid)note["file"]["fileId"]);
            Assert.Equal("http://127.0.0.1:5000/files/" + file, (string)note["file"]["serverUrl"]);
        }

        [Fact]
        public async Task New_answers_errors_for_bad_values_unknown_and_closed_fields_and_no_user()
        {
            var res = await Post("new", "{'number':'abc'}");
            Assert.Equal(501, (int)res["code"]);
            Assert.StartsWith("abc don't convert", (string)res["text"]);

            res = await Post("new", "{'nope':1}");
            Assert.Equal(500, (int)res["code"]);
            Assert.Equal("Property Nope not found in CoreMore.Example.Note", (string)res["text"]);

            res = await Post("new", "{'deleteDate':'2020-01-01'}");
            Assert.Equal(500, (int)res["code"]);
            Assert.Equal("DeleteDate not found in FieldStates of CoreMore.Example.Note", (string)res["text"]);

            res = await Post("new", "{'items':[{'nope':1}]}");
            Assert.Equal(500, (int)res["code"]);
            Assert.Equal("Property Nope not found in CoreMore.Example.Item", (string)res["text"]);
            Assert.Equal(501, (int)(await Post("new", "{'template':{'output':'bogus'}}"))["code"]);

            Assert.Equal(401, (int)(await Anonymous("new", "{}")).StatusCode);
        }

        [Fact]
        public async Task Get_lists_newest_first_with_the_metadata()
        {
            await New("{'text':'old'}");
            await New("{'text':'new'}");

            var res = await Post("get", "{}");

            Assert.Equal(new[] { "new", "old" }, res["data"].Select(c => (string)c["text"]));
            Assert.Equal(new[] { "Hello", "Count", "Print" }, res["actions"].Select(c => (string)c["name"]));
            Assert.Equal(new[] { "Hello", "Count", "Print" }, res["actionsForItems"].First.First.Select(c => (string)c));
            Assert.Equal("WithoutNumber", (string)res["predicates"].Single()["code"]);
            Assert.Equal("Big", (string)res["filters"].Single()["code"]);
            Assert.Equal("CreateDate", (string)res["options"]["sortFields"].Single()["code"]);
            Assert.Equal("text", (string)res["layout"]["tabs"][0]["rows"][0]["columns"][0]["path"][0]);
            var body = res["layout2"]["body"];
            Assert.Equal("row", (string)body["classes"].Single());
            Assert.Equal("col-sm", (string)body["childs"][0]["classes"].Single());
            Assert.Equal(new[] { "col-sm-6", "mt-2" }, body["childs"][1]["classes"].Select(c => (string)c));
            Assert.Equal("d-flex", (string)body["childs"][1]["childs"][0]["classes"].Single());
            Assert.Equal("filter-group", (string)res["layout2"]["filters"]["classes"].Single());
            Assert.Equal("filter-item", (string)res["layout2"]["filters"]["childs"][0]["classes"].Single());
        }

        [Fact]
        public async Task Get_filter_operators()
        {
            SeedNumbers(5);

            Assert.Equal(new[] { "n3" }, await Texts("{'filter':['number','=',3]}"));
            Assert.Equal(new[] { "n5", "n4", "n2", "n1" }, await Texts("{'filter':['number','<>',3]}"));
            Assert.Equal(new[] { "n2", "n1" }, await Texts("{'filter':['number','<',3]}"));
            Assert.Equal(new[] { "n5", "n4" }, await Texts("{'filter':['number','>',3]}"));
            Assert.Equal(new[] { "n3", "n2", "n1" }, await Texts("{'filter':['number','<=',3]}"));
            Assert.Equal(new[] { "n5", "n4", "n3" }, await Texts("{'filter':['number','>=',3]}"));
            Assert.Equal(new[] { "n4", "n1" }, await Texts("{'filter':['number','in',[1,4]]}"));
            Assert.Equal(new[] { "n2" }, await Texts("{'filter':[['number','>',1],'and',['text','=','n2']]}"));
            Assert.Equal(new[] { "n5", "n1" }, await Texts("{'filter':[['number','<',2],'or',['number','>',4]]}"));
            Assert.Equal(new[] { "n5", "n4" }, await Texts("{'filter':['!',['number','<=',3]]}"));
            Assert.Equal(new[] { "n4", "n2" }, await Texts("{'filter':[['number','in',[2,3,4]],'and',['!',['text','=','n3']]]}"));
            Assert.Empty(await Texts("{'filter':['template.output','in',['Pdf']]}"));
        }

        [Fact]
        public async Task Get_answers_errors_for_unknown_fields_and_bad_values()
        {
            Assert.Equal(901, (int)(await Post("get", "{'sort':{'field':'nope'}}"))["code"]);
            Assert.Equal(501, (int)(await Post("get", "{'filter':['nope','=',1]}"))["code"]);
            var res = await Post("get", "{'filter':['number','=','abc']}");
            Assert.Equal(501, (int)res["code"]);
            Assert.StartsWith("abc don't convert", (string)res["text"]);
        }

        [Fact]
        public async Task Get_sorts_and_pages()
        {
            SeedNumbers(105);

            Assert.Equal(new[] { "n1", "n2" }, (await Texts("{'sort':{'field':'number','type':'Asc'},'page':{'size':2}}")));
            Assert.Equal(new[] { "n105", "n104" }, (await Texts("{'sort':{'field':'number','type':'Desc'},'page':{'size':2}}")));
            Assert.Equal(new[] { "n4", "n5" }, (await Texts("{'sort':{'field':'number','type':'Asc'},'page':{'size':2,'offset':'3'}}")));
            Assert.Equal(10, (await Texts("{'page':{'size':0}}")).Length);
            Assert.Equal(100, (await Texts("{'page':{'size':1000}}")).Length);

            var first = await Post("get", "{'page':{'size':2}}");
            var offset = (string)first["data"][1]["createDate"];
            Assert.Equal(new[] { "n103", "n102" }, await Texts($"{{'page':{{'size':2,'offset':'{offset}'}}}}"));
        }

        [Fact]
        public async Task Get_applies_predicates_and_filters_and_counts()
        {
            SeedNumbers(12);
            await New("{'text':'empty'}");

            var res = await Post("get", "{'requestSourceType':'Predicate','requestSourceCode':'WithoutNumber'}");
            Assert.Equal(new[] { "empty" }, res["data"].Select(c => (string)c["text"]));
            Assert.Equal(new[] { "Number" }, res["fieldsState"]["items"].Where(c => !(bool)c["disabled"]).Select(c => (string)c["name"]));

            Assert.Equal(new[] { "n12", "n11" }, await Texts("{'filters':['Big']}"));
            Assert.Equal(13, (long)(await Post("get", "{'withCount':true,'page':{'size':1}}"))["rowCount"]);
            res = await Post("get", "{'filters':['Big'],'withCount':true,'onlyCount':true}");
            Assert.Equal(2, (long)res["rowCount"]);
            Assert.Null(res["data"]);

            using var scope = _app.App.Services.CreateScope();
            var got = (OkObjectResult)await new HookedNotesController(scope.ServiceProvider, _user).Get(new GetModel { RequestSourceType = RequestSourceType.Predicate, RequestSourceCode = "NumberedWithTextOrWithItems", WithCount = true });
            Assert.Equal(12L, JObject.FromObject(got.Value)["rowCount"]);
        }

        [Fact]
        public async Task Get_hides_other_users_and_deleted_notes()
        {
            await New("{'text':'mine'}");
            var gone = await New("{'text':'gone'}");
            Assert.Equal(200, (int)(await Post("delete", $"['id','=','{gone["id"]}']"))["code"]);

            Assert.Equal(new[] { "mine" }, await Texts("{}"));
            Assert.Empty(await Texts("{}", Guid.NewGuid()));
        }

        [Fact]
        public async Task SetState_changes_a_field_when_the_stamp_is_current()
        {
            var note = await New("{'text':'a'}");

            var res = await Post("SetState", $"{{'objectId':'{note["id"]}','concurrencyStamp':{note["concurrencyStamp"]},'object':{{'text':'b'}}}}");
            Assert.Equal(200, (int)res["code"]);
            Assert.Equal("b", (string)res["data"]["obj"]["text"]);

            res = await Post("SetState", $"{{'objectId':'{note["id"]}','concurrencyStamp':{note["concurrencyStamp"]},'object':{{'text':'c'}}}}");
            Assert.Equal(600, (int)res["code"]);
            Assert.Equal("b", (string)res["data"]["obj"]["text"]);

            using (var scope = _app.App.Services.CreateScope())
            {
                var controller = new HookedNotesController(scope.ServiceProvider, _user);
                await controller.SetState(new SetStateModel { ObjectId = (string)note["id"], ConcurrencyStamp = (uint)note["concurrencyStamp"], Object = JObject.Parse("{'text':'c'}") });
                Assert.Equal(0, controller.Updated);
                await controller.SetState(new SetStateModel { ObjectId = (string)note["id"], ConcurrencyStamp = (uint)res["data"]["obj"]["concurrencyStamp"], Object = JObject.Parse("{'text':'c'}") });
                Assert.Equal(1, controller.Updated);
            }

            note = await New("{'text':'garden','items':['old']}");
            res = await Post("SetState", $"{{'objectId':'{note["id"]}','concurrencyStamp':{note["concurrencyStamp"]},'object':{{'items':[{{'text':'rake'}},'hoe']}}}}");
            Assert.Equal(200, (int)res["code"]);
            Assert.Equal(new[] { "hoe", "rake" }, res["data"]["obj"]["items"].Select(c => (string)c["text"]).OrderBy(c => c));
            var got = await Post("get", $"{{'filter':['id','=','{note["id"]}']}}");
            Assert.Equal(new[] { "hoe", "rake" }, got["data"].Single()["items"].Select(c => (string)c["text"]).OrderBy(c => c));
            Assert.Equal(404, (int)(await Post("SetState", $"{{'objectId':'{Guid.NewGuid()}','object':{{'text':'c'}}}}"))["code"]);
            Assert.Equal(404, (int)(await Post("SetState", $"{{'objectId':'{note["id"]}','object':{{'text':'c'}}}}", Guid.NewGuid()))["code"]);
            Assert.Equal(501, (int)(await Post("SetState", "{'objectId':'abc','object':{'text':'c'}}"))["code"]);
            Assert.Equal(401, (int)(await Anonymous("SetState", $"{{'objectId':'{note["id"]}','object':{{'text':'c'}}}}")).StatusCode);
        }

        [Fact]
        public async Task Delete_soft_deletes_a_note()
        {
            var note = await New("{'text':'a'}");

            var res = await Post("delete", $"['id','=','{note["id"]}']");
            Assert.Equal(200, (int)res["code"]);
            Assert.NotNull((string)res["data"][0]["deleteDate"]);
            Assert.Equal(404, (int)(await Post("delete", $"['id','=','{note["id"]}']"))["code"]);

            await New("{'text':'kept'}");
            Assert.Equal(501, (int)(await Post("delete", "['nope','=',1]"))["code"]);
            Assert.Equal(404, (int)(await Post("delete", "[]"))["code"]);
            Assert.Equal(new[] { "kept" }, await Texts("{}"));
        }

        [Fact]
        public async Task ExecuteAction_runs_single_and_multi_actions()
        {
            var res = await Post("ExecuteAction", "{'action':'Hello','params':{'text':'world'}}");
            Assert.Equal("Hello, world", (string)res["message"]);
            res = await Post("ExecuteAction", "{'action':'Count','params':[{'id':1},{'id':2}]}");
            Assert.Equal("2 selected", (string)res["message"]);
            Assert.Equal(903, (int)(await Post("ExecuteAction", "{'action':'Nope','params':{}}"))["code"]);
            Assert.Equal(401, (int)(await Anonymous("ExecuteAction", "{'action':'Hello','params':{'text':'world'}}")).StatusCode);
        }

        [Fact]
        public async Task WarmUp_answers_ready()
        {
            Assert.Equal("Values is ready!", await _app.App.CreateClient().GetStringAsync("api/notes/WarmUp"));
        }
    }
}

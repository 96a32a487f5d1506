/*
 * Serves Note records under api/notes, each loaded together with its Items. It also gives the base
 * controller the editable fields, two layouts, filter expressions and three actions. Hello, Count
 * and Print are assigned in the constructor because only there can they reach the injected HTTP
 * client factory and the instance query method. Print looks up one note and renders its Template
 * either as text or as a PDF.
 */
using System.Linq.Expressions;
using CoreMore.Actions;
using CoreMore.Attributes;
using CoreMore.Layout;
using CoreMore.TemplateData;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace CoreMore.Example
{
    [Route("api/notes")]
    public class NotesController : StateController<NotesContext, Note>
    {
        public NotesController(NotesContext context, IConfiguration configuration, IHttpClientFactory httpClientFactory) : base(context)
        {
            photoUrl = configuration["PhotoUrl"];

            // Hello receives the single selected note as JSON and reads its lowercase "text" key.
            Hello = note => new ExecuteActionResult { Type = ActionResultType.Message, Message = $"Hello, {note["text"]}" };
            // Count receives the selected notes as an array, so three selected notes give "3
            // selected".
            Count = notes => new ExecuteActionResult { Type = ActionResultType.Message, Message = $"{notes.Count} selected" };
            Print = async param =>
            {
                // Filters on Id equal to param["id"]. If the query does not build successfully,
                // note stays null and the action returns NotFound.
                var found = BaseQueryWithFiltersAsync(new JArray { "Id", "=", param["id"] });
                var note = found.code == ResultCode.Success ? await found.query.FirstOrDefaultAsync() : null;
                if (note == null)
                    return new ExecuteActionResult { Code = ResultCode.NotFound };

                var data = JObject.FromObject(note);
                // Text output is returned directly as a message. Any other output goes to the
                // "pdf" client as bytes.
                if (note.Template.Output == OutputType.Text)
                    return new ExecuteActionResult { Type = ActionResultType.Message, Message = note.Template.GetText(data) };

                var bytes = await note.Template.GetBytesAsync(httpClientFactory.CreateClient("pdf"), data);
                // The PDF bytes are embedded in a base64 data URL, so the result carries the whole
                // file.
                return new ExecuteActionResult { Type = ActionResultType.FileDownload, Url = "data:application/pdf;base64," + Convert.ToBase64String(bytes) };
            };

            // The text column gets size 12 for all devices and 6 from Medium up. The number column
            // gets 6 from Medium.
            Layout = new Layout.Layout(new Tab("main", "Основное",
                new Row(new Column(new[] { "text" }, new ColumnSize(DeviceType.All, 12), new ColumnSize(DeviceType.Medium, 6)),
                    new Column(new[] { "number" }, new ColumnSize(DeviceType.Medium, 6)))));
            // The filter panel refers to the Big filter by its property name.
            Layout2 = new CardLayout(new FieldDiv("text"),
                new Row2(new Col(new FieldDiv("number")), new Div(Css.From(Class.ColSm6, Class.Mt2), new DFlex(new FieldDiv("file", "serverUrl")))),
                new FilterPanel(new FilterItem(nameof(Big))));
        }

        protected override (IQueryable<Note> query, string error, ResultCode code) GetBaseQueryAsync()
        {
            // Includes Items so each note carries its child list. This query always reports
            // success.
            return (_context.Notes.Include(c => c.Items), string.Empty, ResultCode.Success);
        }

        protected override System.Type[] TypesForSystemFilter { get; set; } = { typeof(Note), typeof(Item) };

        protected override void InitFields()
        {
            // Nested fields join with an underscore, for example Items_Text for each Item's Text
            // and Template_Output for the template's Output.
            foreach (var name in new[] { "Text", "Number", "File", "Items", "Items_Text", "Template", "Template_Template", "Template_Output" })
            {
                FieldStates.Add(new FieldState(name));
            }
        }

        /// <summary>
        /// Заметки без числа
        /// </summary>
        public Expression<Func<Note, bool>> WithoutNumber { get; set; } = c => c.Number == null;

        [FilterAttributte]
        public Expression<Func<Note, bool>> Big { get; set; } = c => c.Number > 10;

        /// <summary>
        /// Single selection passes one note as a JObject, while Multi passes a JArray.
        /// </summary>
        [Action(SelectionType = SelectionType.Single)]
        public Func<JObject, ExecuteActionResult> Hello { get; set; }

        [Action(SelectionType = SelectionType.Multi)]
        public Func<JArray, ExecuteActionResult> Count { get; set; }

        /// <summary>
        /// Печать заметки по её шаблону: текстом или PDF
        /// </summary>
        [Action(SelectionType = SelectionType.Single)]
        public Func<JObject, Task<ExecuteActionResult>> Print { get; set; }
    }
}

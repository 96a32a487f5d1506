/*
 * Exposes Item records under api/items through the base controller, which links each item to its
 * parent Note by the NoteId key and the Note navigation property.
 */
using Microsoft.AspNetCore.Mvc;

namespace CoreMore.Example
{
    [Route("api/items")]
    public class ItemsController : StateWithParentController<NotesContext, Item, Note>
    {
        public ItemsController(NotesContext context) : base(context)
        {
            ParentPropertyIdName = "NoteId";
            ParentPropertyObjectName = "Note";
        }

        protected override void InitFields()
        {
            FieldStates.Add(new FieldState("NoteId"));
            FieldStates.Add(new FieldState("Text"));
        }
    }
}

/*
 * Field names a value by a path of strings. FieldDiv wraps a Field in a Div of type Field, with
 * null classes and an empty child array.
 */
using System;

namespace CoreMore.Layout
{
    /// <summary>
    /// Поле
    /// </summary>
    public class Field
    {
        public Field(params string[] path)
        {
            this.Path = path;
        }

        public string[] Path { set; get; }
    }

    public class FieldDiv : Div
    {
        public FieldDiv(params string[] path) : base(null)
        {
            this.Type = ChildType.Field;
            this.Field = new Field(path);
        }

        public Field Field { set; get; }
    }


}

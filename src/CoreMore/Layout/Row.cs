/*
 * Row holds its columns in the order given. Row2 is a Div with the Row class that wraps child
 * containers.
 */
using System.Collections.Generic;

namespace CoreMore.Layout
{
    public class Row
    {
        public Row(params Column[] columns)
        {
            this.Columns.AddRange(columns);
        }

        public List<Column> Columns { set; get; } = new List<Column>();
    }


    public class Row2 : Div
    {
        public Row2(params Div[] childs) : base(Css.From(Class.Row), childs)
        {
        }
    }

}

/*
 * Div of type Filter with the FilterItem class, carrying the code of the filter it shows.
 */
using System;

namespace CoreMore.Layout
{
    public class FilterItem : Div
    {
        public FilterItem(string code) : base(Css.From(Class.FilterItem))
        {
            this.Type = ChildType.Filter;
            this.Code = code;
        }

        public string Code { set; get; }
    }

}

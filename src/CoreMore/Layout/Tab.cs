/*
 * Layout tab holding either rows or child divs, depending on the constructor used; both default
 * Code to "main" and set a fixed caption.
 */
using System.Collections.Generic;

namespace CoreMore.Layout
{
    public class Tab
    {
        public string Code { get; set; }
        public string Display { get; set; }
        /// <summary>
        /// Initialised here, so the Div constructor leaves Rows empty, while Childs stays null
        /// after the Row constructor.
        /// </summary>
        public List<Row> Rows { get; set; } = new List<Row>();
        public IEnumerable<Div> Childs { get; set; }

        public Tab(string code = "main", string display = "Основное", params Row[] rows)
        {
            Code = code;
            Display = display;
            Rows.AddRange(rows);
        }
        public Tab(string code = "main", string display = "Основное", params Div[] childs)
        {
            Code = code;
            Display = display;
            Childs = childs;
        }
    }
}

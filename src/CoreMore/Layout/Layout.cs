/*
 * Groups tabs and also keeps a flat list of all their rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace CoreMore.Layout
{
    public class Layout
    {
        public Layout( params Tab[] tabs)
        {
            this.Tabs.AddRange(tabs);
            // Rows are copied from each tab in order when the layout is constructed, so later
            // changes to a tab's rows don't reach this list.
            this.Rows.AddRange(tabs.SelectMany(c => c.Rows));
        }
      

        public List<Tab> Tabs { set; get; } = new List<Tab>();

        public List<Row> Rows { set; get; } = new List<Row>();
   

        public string[] Title { set; get; }

    }


}

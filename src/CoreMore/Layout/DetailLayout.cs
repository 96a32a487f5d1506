/*
 * Describes a detail view as a title field followed by tabs. The constructor appends the tabs in
 * the order they are given.
 */
using System.Collections.Generic;

namespace CoreMore.Layout
{
    public class DetailLayout : BaseLayout
    {

        /// <summary>
        /// Заголовок
        /// </summary>
        public Field Title { set; get; }

        /// <summary>
        /// Табы
        /// </summary>
        public List<Tab> Tabs { set; get; } = new List<Tab>();

        public DetailLayout(Field title, params Tab[] tabs)
        {

            this.Title = title;
            this.Tabs.AddRange(tabs);
        }


    }


}

/*
 * A div that holds filter items and carries the filter-group CSS class.
 */
namespace CoreMore.Layout
{
    /// <summary>
    /// Панель фильтров
    /// </summary>
    public class FilterPanel : Div
    {
        public FilterPanel(params FilterItem[] items) : base(Css.From(Class.FilterGroup), items)
        {
        }
    }
}

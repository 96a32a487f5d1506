/*
 * Describes a card layout built from three Div trees: title, body and filters. The constructor
 * sets LayoutType to Card, and filters stay null when no FilterPanel is passed.
 */
using CoreMore.Layout;

namespace CoreMore.Layout
{
    public class CardLayout : BaseLayout
    {

        /// <summary>
        /// Заголовок
        /// </summary>
        public Div Title { set; get; }

        /// <summary>
        /// Тело
        /// </summary>
        public Div Body { set; get; }

        /// <summary>
        /// Фильтры
        /// </summary>
        public Div Filters { set; get; }

        public CardLayout(Div title, Div body, FilterPanel filters = null)
        {
            this.LayoutType = LayoutType.Card;

            this.Title = title;
            this.Body = body;
            this.Filters = filters;
        }
    }

}

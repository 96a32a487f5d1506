/*
 * Div preset with the ColSm class that wraps the given child containers.
 */
namespace CoreMore.Layout
{
    public class Col : Div
    {
        public Col(params Div[] childs) : base(Css.From(Class.ColSm), childs)
        {
        }
    }



}

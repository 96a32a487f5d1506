/*
 * Div preset with the DFlex class that wraps the given child containers.
 */
namespace CoreMore.Layout
{
    public class DFlex : Div
    {
        public DFlex(params Div[] childs) : base(Css.From(Class.DFlex), childs)
        {
        }
    }



}

/*
 * Base for layout descriptions, recording which LayoutType a layout is.
 */
namespace CoreMore.Layout
{
    public class BaseLayout
    {

        public LayoutType LayoutType { set; get; }
    }

}

/*
 * Returns its params array unchanged, so class lists can be written inline.
 */
namespace CoreMore.Layout
{
    public static class Css
    {

        public static Class[] From(params Class[] classes)
        {
            return classes;
        }
    }


  
}

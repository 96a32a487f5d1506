/*
 * Reads a get request's source code as a predicate name, but only for predicate and menu-predicate
 * sources.
 */
namespace CoreMore
{
    public static class Extensions
    {
        /// <summary>
        /// Имя свойства-условия, из которого пришёл запрос
        /// </summary>
        public static string GetPredicate(this GetModel model)
        {
            if (model.RequestSourceType == RequestSourceType.Predicate || model.RequestSourceType == RequestSourceType.MenuPredicate)
                return model.RequestSourceCode;

            // Every other source type yields null, even when RequestSourceCode is set.
            return null;
        }
    }
}

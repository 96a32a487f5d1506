/*
 * Request source kinds; Undefined is first, so it is the default value zero.
 */
namespace CoreMore
{
    /// <summary>
    ///     Запрос
    /// </summary>
    public enum RequestSourceType
    {
        Undefined,

        Combobox,
        Action,
        Predicate,
        MenuPredicate,

        Window, Card, List,

        Grid, Detail,
    }
}

namespace CoreMore
{
    /// <summary>
    /// Фильтр: условие, отмеченное FilterAttributte
    /// </summary>
    public class Filter : Predicate
    {
        /// <summary>
        /// Adds no state. A filter is a predicate with the same code and name.
        /// </summary>
        public Filter(string code, string name) : base(code, name)
        {
        }
    }
}

namespace CoreMore
{
    /// <summary>
    /// Фильтр
    /// </summary>
    public class Filter
    {
        public Filter(string code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// Код
        /// </summary>
        public string Code { set; get; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { set; get; }
    }
}

using System;

namespace CoreMore
{
    /// <summary>
    /// Условие
    /// </summary>
    public class Predicate
    {
        /// <summary>
        /// Neither argument is checked, so Code and Name may be null.
        /// </summary>
        public Predicate(string code, string name)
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

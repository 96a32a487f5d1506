using System;
using System.Collections.Generic;

namespace CoreMore.Layout
{
    /// <summary>
    /// Контейнер
    /// </summary>
    public class Div
    {
        /// <summary>
        /// Both arrays are stored as given, not copied; classes may be null, as FieldDiv passes.
        /// </summary>
        public Div(Class[] classes, params Div[] childs)
        {
            this.Childs = childs;
            this.Classes = classes;

        }


        /// <summary>
        /// Тип дочернего элемента
        /// </summary>
        public ChildType Type { set; get; } = ChildType.Childs;

        /// <summary>
        /// Дочерние элементы
        /// </summary>
        public IEnumerable<Div> Childs { get; set; }


        /// <summary>
        /// Класс
        /// </summary>
        public Class[] Classes { set; get; }


    }


}

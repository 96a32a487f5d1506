/*
 * A requested sort: the field name plus its SortType.
 */
using System;

namespace CoreMore
{
    /// <summary>
    /// Сортировка
    /// </summary>
    public class SortModel
    {
        public string Field { set; get; }

        public SortType Type { set; get; }
    }



}

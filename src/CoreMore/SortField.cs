/*
 * Describes a sortable field by its code, display name and SortType.
 */
using System;

namespace CoreMore
{
    /// <summary>
    /// Сортировка
    /// </summary>
    public class SortField
    {
        public string Code { set; get; }

        public string Name { set; get; }

        public SortType Type { set; get; }
    }



}

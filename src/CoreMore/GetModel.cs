using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CoreMore
{
    /// <summary>
    /// Запрос на получение записей
    /// </summary>
    public class GetModel
    {
        /// <summary>
        /// Фильтр
        /// </summary>
        public JArray Filter { set; get; }

        /// <summary>
        /// Вместе с удалёнными
        /// </summary>
        public bool InTrash { set; get; }

        public SortModel Sort { set; get; }

        /// <summary>
        /// Источник запроса
        /// </summary>
        public RequestSourceType RequestSourceType { set; get; }

        /// <summary>
        /// Код источника запроса, например условия
        /// </summary>
        public string RequestSourceCode { set; get; }

        /// <summary>
        /// Имена условий-фильтров
        /// </summary>
        public List<string> Filters { set; get; }

        /// <summary>
        /// Строка поиска
        /// </summary>
        public string Query { set; get; }

        public bool WithCount { set; get; }

        public bool OnlyCount { set; get; }

        public PageModel Page { set; get; }
    }

    /// <summary>
    /// Страница
    /// </summary>
    public class PageModel
    {
        /// <summary>
        /// Смещение: значение поля сортировки для дат, иначе число пропускаемых записей
        /// </summary>
        public string Offset { set; get; }

        /// <summary>
        /// Offset is a string so it can hold either a date sort value or a count such as "40".
        /// </summary>
        public int Size { set; get; }
    }
}

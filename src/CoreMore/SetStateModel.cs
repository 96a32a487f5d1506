using Newtonsoft.Json.Linq;
using System;

namespace CoreMore
{
    /// <summary>
    /// Данные для SetState
    /// </summary>
    public class SetStateModel
    {
        /// <summary>
        /// Id объекта
        /// </summary>
        public object ObjectId { set; get; }

        /// <summary>
        /// Параметры
        /// </summary>
        public JObject Object { set; get; }

        /// <summary>
        /// Точка согласования версии
        /// </summary>
        public uint ConcurrencyStamp { set; get; }
    }
}

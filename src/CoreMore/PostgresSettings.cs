using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Schema;

namespace CoreMore
{
    /// <summary>
    /// Параметры для Postgres
    /// </summary>
    public static class PostgresSettings
    {
        /// <summary>
        /// Название параметра для версии объекта в Postgres
        /// </summary>
        public static string Xmin { set; get; } = "xmin";

    }

}

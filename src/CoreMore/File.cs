/*
 * Keeps a record's file as an EF Core owned value. FileFill fills it from uploaded ids: the first
 * id becomes FileId, and ServerUrl is built from that id.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CoreMore
{
    /// <summary>
    /// Файл записи
    /// </summary>
    [Owned]
    public class File : IFileEntity
    {
        public string OriginalFileName { get; set; }
        public string ServerUrl { get; set; }
        public Guid FileId { get; set; }
    }

    public static class Lib
    {
        /// <summary>
        /// Заполнение файла записи по идентификатору
        /// </summary>
        public static void FileFill<T>(string photoUrl, Guid[] ids, Func<T> getRecord, Func<T, File> getFile, Func<T, T> select)
        {
            var file = getFile(select(getRecord()));
            file.FileId = ids.First();
            file.ServerUrl = photoUrl.TrimEnd('/') + "/" + file.FileId;
        }
    }
}

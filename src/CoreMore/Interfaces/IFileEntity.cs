/*
 * Contract for file entities: original name, server URL and file Guid.
 */
using System;

namespace CoreMore
{
    public interface IFileEntity
    {
        string OriginalFileName { get; set; }
        string ServerUrl { get; set; }
        Guid FileId { get; set; }
    }
}

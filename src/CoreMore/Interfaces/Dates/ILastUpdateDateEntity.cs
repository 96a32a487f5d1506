/*
 * Contract for entities with a nullable last-update timestamp.
 */
using System;

namespace CoreMore.Dates
{
    public interface ILastUpdateDateEntity
    {
        DateTimeOffset? LastUpdateDate { get; set; }
    }
}

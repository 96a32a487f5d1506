/*
 * Contract for entities carrying a non-nullable creation timestamp with offset.
 */
using System;

namespace CoreMore.Dates
{
    public interface ICreateDateEntity
    {
        DateTimeOffset CreateDate { get; set; }
    }
}

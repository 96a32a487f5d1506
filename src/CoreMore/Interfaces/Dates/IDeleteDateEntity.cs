/*
 * Contract for entities with a nullable deletion timestamp, which DeleteDateFilter reads.
 */
using System;

namespace CoreMore.Dates
{
    public interface IDeleteDateEntity
    {
        DateTimeOffset? DeleteDate { get; set; }
    }
}

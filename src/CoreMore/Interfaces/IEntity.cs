/*
 * Root entity contract with a Guid Id, which EntityFilter fills on add.
 */
using System;

namespace CoreMore
{
    public interface IEntity
    {
        Guid Id { get; set; }
    }
}

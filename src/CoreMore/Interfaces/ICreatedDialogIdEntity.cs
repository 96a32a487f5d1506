/*
 * Contract for entities exposing a CreatedDialogId Guid.
 */
using System;

namespace CoreMore
{
    public interface ICreatedDialogIdEntity
    {
        Guid CreatedDialogId { get; set; }
    }
}

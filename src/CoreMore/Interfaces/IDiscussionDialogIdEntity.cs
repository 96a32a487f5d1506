/*
 * Contract for entities exposing a DiscussionDialogId Guid.
 */
using System;

namespace CoreMore
{
    public interface IDiscussionDialogIdEntity
    {
        Guid DiscussionDialogId { get; set; }
    }
}

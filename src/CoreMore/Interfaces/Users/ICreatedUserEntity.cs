/*
 * Contract for entities recording a creator's Guid, which CreatedUserFilter sets on add.
 */
using System;

namespace CoreMore.Users
{
    public interface ICreatedUserEntity
    {
        Guid CreatedUserId { get; set; }
    }
}

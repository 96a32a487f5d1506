/*
 * Filter that scopes queries to the current user and stamps added entities with that user's id.
 */
using CoreMore.Users;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace CoreMore.Filters
{
    public class CreatedUserFilter : BaseFilter<ICreatedUserEntity>
    {
        public override IQueryable WhereFilter(IQueryable query, Guid currentUserId, string property = null)
        {
            // Builds a Dynamic LINQ string in which property is a raw prefix: "Order." gives
            // Order.CreatedUserId==@0, and null gives CreatedUserId==@0.
            return query.Where(property + "CreatedUserId==@0", currentUserId);
        }
        public override (bool, object) Add(object entity, Guid currentUserId)
        {
            ((ICreatedUserEntity)entity).CreatedUserId = currentUserId;
            return (true, null);
        }
    }
}

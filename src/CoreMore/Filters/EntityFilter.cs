/*
 * On add, assigns the entity a new random Guid as its Id and returns that Guid.
 */
using System;

namespace CoreMore.Filters
{
    public class EntityFilter : BaseFilter<IEntity>
    {
        public override (bool, object) Add(object entity, Guid currentUserId)
        {
            var id = Guid.NewGuid();
            ((IEntity)entity).Id = id;
            return (true, id);
        }
    }
}

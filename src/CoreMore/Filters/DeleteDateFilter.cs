/*
 * Delete stamps DeleteDate with the current time, and WhereFilter hides every row whose DeleteDate
 * has a value.
 */
using CoreMore.Dates;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace CoreMore.Filters
{
    public class DeleteDateFilter : BaseFilter<IDeleteDateEntity>
    {
        public override (bool, object) Delete(object entity)
        {
            ((IDeleteDateEntity)entity).DeleteDate = DateTimeOffset.Now;
            return (true, null);
        }
        public override IQueryable WhereFilter(IQueryable query, Guid currentUserId, string property = null)
        {
            // A non-null prefix must carry its own trailing dot; for example, "Item." gives
            // !Item.DeleteDate.HasValue.
            return query.Where("!" + property + "DeleteDate.HasValue");
        }
    }
}

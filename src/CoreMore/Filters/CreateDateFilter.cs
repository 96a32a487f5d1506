/*
 * Filter that stamps an added ICreateDateEntity with the current local time and returns that same
 * timestamp.
 */
using CoreMore.Dates;
using System;

namespace CoreMore.Filters
{
    public class CreateDateFilter : BaseFilter<ICreateDateEntity>
    {
        public override (bool, object) Add(object entity, Guid currentUserId)
        {
            var date = DateTimeOffset.Now;
            ((ICreateDateEntity)entity).CreateDate = date;

            return (true, date);
        }
    }
}

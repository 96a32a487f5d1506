using System;
using System.Linq;

namespace CoreMore
{

    public interface IBaseFilter
    {
        Type EntityType { get; set; }
        Type typeInterface { get; set; }

        IQueryable WhereFilter(IQueryable query, Guid currentUserId, string property = null);
        (bool, object) Delete(object entity);
        (bool, object) Add(object entity, Guid currentUserId);
    }
}

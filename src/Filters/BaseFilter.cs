/*
 * Defines the system-filter contract and a generic base whose members do nothing. Each filter
 * targets entities implementing T, recorded in typeInterface. Derived filters override WhereFilter
 * to narrow a query, and Add or Delete to change an entity, returning check true when they acted.
 */
using System;
using System.Linq;

namespace CoreMore
{

    public interface IBaseFilter
    {
        Type EntityType { get; set; }
        Type typeInterface { get; set; }

        IQueryable WhereFilter(IQueryable query, Guid currentUserId, string property = null);
        (bool check, object value) Delete(object entity);
        (bool check, object value) Add(object entity, Guid currentUserId);
    }

    /// <summary>
    /// Системный фильтр для сущностей, реализующих интерфейс T
    /// </summary>
    public class BaseFilter<T> : IBaseFilter
    {
        /// <summary>
        /// EntityType starts null and no filter shown assigns it.
        /// </summary>
        public Type EntityType { get; set; }
        public Type typeInterface { get; set; } = typeof(T);

        /// <summary>
        /// The default WhereFilter returns the query unchanged, so any filter that does not
        /// override it adds no condition.
        /// </summary>
        public virtual IQueryable WhereFilter(IQueryable query, Guid currentUserId, string property = null)
        {
            return query;
        }

        /// <summary>
        /// Default result: check false and a null value, meaning the entity was left untouched.
        /// </summary>
        public virtual (bool check, object value) Delete(object entity)
        {
            return (false, null);
        }

        public virtual (bool check, object value) Add(object entity, Guid currentUserId)
        {
            return (false, null);
        }
    }
}

/*
 * Query provider that keeps LINQ queries over TestAsyncEnumerable usable with EF Core async
 * methods. New queries are wrapped again in TestAsyncEnumerable, synchronous execution is passed
 * to the inner provider, and async execution runs synchronously and returns a completed Task.
 */
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace CoreMore
{
    public class TestAsyncQueryProvider<TEntity> : IAsyncQueryProvider
    {
        private readonly IQueryProvider _inner;

        /// <summary>
        /// The inner provider is the EnumerableQuery that TestAsyncEnumerable passes in.
        /// </summary>
        internal TestAsyncQueryProvider(IQueryProvider inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// The non-generic overload always uses TEntity as the element type.
        /// </summary>
        public IQueryable CreateQuery(Expression expression)
        {
            return new TestAsyncEnumerable<TEntity>(expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new TestAsyncEnumerable<TElement>(expression);
        }

        public object Execute(Expression expression)
        {
            return _inner.Execute(expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return _inner.Execute<TResult>(expression);
        }

        public IAsyncEnumerable<TResult> ExecuteAsync<TResult>(Expression expression)
        {
            return new TestAsyncEnumerable<TResult>(expression);
        }

        /// <summary>
        /// TResult must be a generic type such as a Task, whose first type argument is the real
        /// result. For example, CountAsync passes Task&lt;int&gt;: resultType is int, the inner
        /// provider runs Execute&lt;int&gt;, and the result comes back through
        /// Task.FromResult&lt;int&gt;.
        /// </summary>
        public TResult ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken)
        {
            var resultType = typeof(TResult).GetGenericArguments()[0];
            // Requesting generic arity 1 selects the generic Execute overload rather than the
            // non-generic one.
            var result = typeof(IQueryProvider).GetMethod(nameof(Execute), 1, new[] { typeof(Expression) }).MakeGenericMethod(resultType).Invoke(_inner, new object[] { expression });
            return (TResult)typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(resultType).Invoke(null, new[] { result });
        }
    }




}

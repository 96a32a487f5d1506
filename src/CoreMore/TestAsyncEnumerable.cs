/*
 * Lets EF Core async query operators run over an in-memory sequence. TestAsyncEnumerable is an
 * EnumerableQuery that also implements IAsyncEnumerable and exposes a TestAsyncQueryProvider as
 * its provider. TestAsyncEnumerator adapts a plain enumerator, and each async step completes
 * synchronously.
 */
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Query;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace CoreMore
{
    public class TestAsyncEnumerable<T> : EnumerableQuery<T>, IAsyncEnumerable<T>, IQueryable<T>
    {
        public TestAsyncEnumerable(IEnumerable<T> enumerable)
            : base(enumerable)
        { }

        public TestAsyncEnumerable(Expression expression)
            : base(expression)
        { }

        /// <summary>
        /// A new provider wrapping this query is returned on each access, so queries composed from
        /// it stay TestAsyncEnumerable.
        /// </summary>
        IQueryProvider IQueryable.Provider
        {
            get { return new TestAsyncQueryProvider<T>(this); }
        }

        /// <summary>
        /// Async enumeration walks the synchronous sequence.
        /// </summary>
        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
        {
            return new TestAsyncEnumerator<T>(this.AsEnumerable().GetEnumerator());
        }


    }

    public class TestAsyncEnumerator<T> : IAsyncEnumerator<T>
    {
        private readonly IEnumerator<T> _inner;

        public TestAsyncEnumerator(IEnumerator<T> inner)
        {
            _inner = inner;
        }

        public void Dispose()
        {
            _inner.Dispose();
        }

        /// <summary>
        /// Disposes synchronously and returns an already completed ValueTask.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }

        public T Current
        {
            get { return _inner.Current; }
        }


     

        /// <summary>
        /// The step runs at once on the inner enumerator and returns a finished task.
        /// </summary>
        public Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            return Task.FromResult(_inner.MoveNext());
        }

        /// <summary>
        /// Wraps the completed task, so awaiting it never yields.
        /// </summary>
        public ValueTask<bool> MoveNextAsync()
        {
            return new ValueTask<bool>(MoveNext(CancellationToken.None));
        }
    }



}

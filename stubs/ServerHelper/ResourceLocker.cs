// Stand-in for Mitevan.ServerHelper.ResourceLocker (the maker's ServerHelper library, not served):
// one lock per resource id, usable across awaits (not tied to a thread).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Mitevan.ServerHelper
{
    public static class ResourceLocker
    {
        private static readonly ConcurrentDictionary<Guid, SemaphoreSlim> _locks = new ConcurrentDictionary<Guid, SemaphoreSlim>();

        /// <summary>Waits for the resource's lock; -1 waits without end. Throws TimeoutException when the time runs out.</summary>
        public static void Acquire(Guid id, int millisecondsTimeout = -1)
        {
            var sem = _locks.GetOrAdd(id, _ => new SemaphoreSlim(1, 1));
            if (!sem.Wait(millisecondsTimeout))
                throw new TimeoutException($"The resource {id} is locked.");
        }

        public static void Release(Guid id)
        {
            if (_locks.TryGetValue(id, out var sem) && sem.CurrentCount == 0)
                sem.Release();
        }
    }
}

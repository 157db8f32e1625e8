/*
 * Keeps a list of async callbacks for one event and runs them one after another. The + and -
 * operators add or remove a callback under a lock. The + operator creates the handler when the
 * left side is null, so `field += cb` works on a null field. InvokeAsync copies the list under the
 * same lock and then awaits each callback in turn.
 */
namespace Mitevan.CredentialProvisioning.Encoding.Client
{
    public class AsyncEventHandler<TEventArgs>
    {
        private AsyncEventHandler()
        {
            this.invocationList = new List<Func<object, TEventArgs, Task>>();
            locker = new object();
        }

        private readonly List<Func<object, TEventArgs, Task>> invocationList;
        private readonly object locker;

        /// <summary>
        /// Returns the instance it was given, or a new one when that was null. Adding the same
        /// callback twice makes it run twice.
        /// </summary>
        public static AsyncEventHandler<TEventArgs>? operator +(AsyncEventHandler<TEventArgs>? e, Func<object, TEventArgs, Task> callback)
        {
            if (callback == null)
            {
                throw new NullReferenceException("callback is null");
            }

            e ??= new AsyncEventHandler<TEventArgs>();
            lock (e.locker)
            {
                e.invocationList.Add(callback);
            }
            return e;
        }

        public static AsyncEventHandler<TEventArgs>? operator -(AsyncEventHandler<TEventArgs>? e, Func<object, TEventArgs, Task> callback)
        {
            if (callback == null)
            {
                throw new NullReferenceException("callback is null");
            }

            if (e == null)
            {
                return null;
            }

            lock (e.locker)
            {
                // List.Remove drops only the first matching entry. A handler whose list becomes
                // empty is still returned rather than null.
                e.invocationList.Remove(callback);
            }
            return e;
        }


        public async Task InvokeAsync(object sender, TEventArgs eventArgs)
        {
            List<Func<object, TEventArgs, Task>> copieInvocationList;
            lock (locker)
            {
                // The snapshot means callbacks can subscribe or unsubscribe while the event runs
                // without changing the current run. An exception from one callback ends the loop,
                // so later callbacks do not run.
                copieInvocationList = new List<Func<object, TEventArgs, Task>>(invocationList);
            }

            foreach (var item in copieInvocationList)
            {
                await item(sender, eventArgs);
            }
        }
    }
}

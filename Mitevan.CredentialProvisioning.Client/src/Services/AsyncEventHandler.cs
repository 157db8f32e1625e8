namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// Represents the method that will handle an event with in async proccess.
/// </summary>
/// <typeparam name="TEventArgs">The type of event arguments.</typeparam>
public class AsyncEventHandler<TEventArgs>
{
    private readonly List<Func<object?, TEventArgs, Task>> invocationList = [];
    private readonly object locker = new();

    /// <summary>
    /// Instances are only created by operator + on a null handler, so "handler += callback" works
    /// on a field that starts as null.
    /// </summary>
    private AsyncEventHandler() { }

    /// <summary>
    /// Adds an event handler to the <paramref name="e"/> and returns the <paramref name="e"/>.
    /// </summary>
    /// <param name="e">Event handler.</param>
    /// <param name="callback">The new event handler.</param>
    public static AsyncEventHandler<TEventArgs>? operator +(AsyncEventHandler<TEventArgs>? e, Func<object?, TEventArgs, Task> callback)
    {
        if (callback == null)
        {
            throw new NullReferenceException("callback is null");
        }
        if (e == null)
        {
            e = new AsyncEventHandler<TEventArgs>();
        }

        lock (e.locker)
        {
            e.invocationList.Add(callback);
        }

        return e;
    }

    /// <summary>
    /// Removes an event handler from the <paramref name="e"/> and returns the <paramref name="e"/>.
    /// </summary>
    /// <param name="e">Event handler.</param>
    /// <param name="callback">The event handler to be removed.</param>
    public static AsyncEventHandler<TEventArgs>? operator -(AsyncEventHandler<TEventArgs>? e, Func<object?, TEventArgs, Task> callback)
    {
        if (callback == null)
        {
            throw new NullReferenceException("callback is null");
        }
        if (e == null)
        {
            // The handler is never reset to null, even after its last callback is removed. An
            // empty handler stays non-null and InvokeAsync on it completes without calling
            // anything.
            return null;
        }

        lock (e.locker)
        {
            // Only the first matching delegate is removed, so a callback added twice must be
            // removed twice.
            e.invocationList.Remove(callback);
        }

        return e;
    }

    /// <summary>
    /// Invokes all event handlers.
    /// </summary>
    /// <param name="sender">An object that invokes the Invoke method.</param>
    /// <param name="eventArgs">The event arguments.</param>
    public async Task InvokeAsync(object? sender, TEventArgs eventArgs)
    {
        List<Func<object?, TEventArgs, Task>> list;

        lock (locker)
        {
            // This copies the list under the lock, so callbacks can add or remove handlers during
            // invocation without changing the list being iterated.
            list = new List<Func<object?, TEventArgs, Task>>(invocationList);
        }

        foreach (var func in list)
        {
            // Handlers are awaited one after another in registration order. An exception from one
            // skips the rest and propagates to the caller.
            await func(sender, eventArgs);
        }
    }
}

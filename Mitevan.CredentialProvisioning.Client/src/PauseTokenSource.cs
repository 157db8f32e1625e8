namespace Mitevan.CredentialProvisioning.Client;

/// <summary>
/// Lets a caller pause a running process at its next pause point. The process calls
/// PauseIfRequestedAsync at each point: while a pause is requested it waits there until resumed.
/// PauseAsync ends once the process has reached a pause point; a resume before that ends it as
/// cancelled. Cancelling the token given at construction ends every wait as cancelled.
/// </summary>
public class PauseTokenSource
{
    private readonly CancellationToken _cancel;
    private readonly object _lock = new();
    private TaskCompletionSource? _resumed;
    private TaskCompletionSource? _pauseReached;

    public PauseTokenSource(CancellationToken cancel)
    {
        _cancel = cancel;
    }

    public Task<bool> IsPaused()
    {
        lock (_lock)
        {
            return Task.FromResult(_resumed != null);
        }
    }

    public Task PauseAsync()
    {
        lock (_lock)
        {
            if (_resumed == null)
            {
                _resumed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                _pauseReached = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            return _pauseReached!.Task.WaitAsync(_cancel);
        }
    }

    public Task ResumeAsync()
    {
        lock (_lock)
        {
            _pauseReached?.TrySetCanceled();
            _resumed?.TrySetResult();
            _pauseReached = null;
            _resumed = null;
        }
        return Task.CompletedTask;
    }

    public Task PauseIfRequestedAsync()
    {
        lock (_lock)
        {
            if (_resumed == null)
            {
                return Task.CompletedTask;
            }
            _pauseReached!.TrySetResult();
            return _resumed.Task.WaitAsync(_cancel);
        }
    }
}

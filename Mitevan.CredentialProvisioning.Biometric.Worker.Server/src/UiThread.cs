namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

/// <summary>
/// Runs work on the thread of the tray window (the STA thread the dialogs need), once that
/// window's handle exists.
/// </summary>
public class UiThread
{
    private readonly Control _control;
    private readonly TaskCompletionSource<bool> _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public UiThread(Control control)
    {
        _control = control;
        _control.HandleCreated += (sender, e) => _ready.TrySetResult(true);
        if (_control.IsHandleCreated)
            _ready.TrySetResult(true);
    }

    public async Task<TResult> Run<TResult>(Func<Task<TResult>> work)
    {
        await _ready.Task;
        var result = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _control.BeginInvoke((Action)(async () =>
        {
            try
            {
                result.SetResult(await work());
            }
            catch (Exception e)
            {
                result.SetException(e);
            }
        }));
        return await result.Task;
    }
}

/*
 * Exercises SingleSoftwareInstance, giving every test its own name so that instances of different
 * tests never meet. The first instance that takes a name listens and answers through
 * ArgumentsReceived. A later instance of the same name hands it arguments. The Output set by the
 * first instance's handler becomes the second instance's LatestOutput.
 */
using Mitevan.CredentialProvisioning.Client.Library;
using Xunit;

namespace Client.Library.Tests;

public class SingleSoftwareInstanceTests
{
    [Fact]
    public void SecondInstanceHandsItsArgumentsToTheFirstAndReadsItsOutput()
    {
        // A fresh Guid in the name keeps each test's instances apart, even when tests run in
        // parallel.
        var name = "tests/" + Guid.NewGuid().ToString("N");
        using var first = new SingleSoftwareInstance(name);
        Assert.True(first.IsFirstInstance);
        string[]? received = null;
        first.ArgumentsReceived += (_, e) =>
        {
            received = e.Args;
            e.Output = "out:" + string.Join(",", e.Args);
            e.Result = true;
        };
        first.ListenForArgumentsFromSuccessiveInstances();

        using var second = new SingleSoftwareInstance(name);
        Assert.False(second.IsFirstInstance);
        // The call waits for the handler's answer, so the received arguments and LatestOutput are
        // set as soon as it returns.
        Assert.True(second.PassArgumentsToFirstInstance(new[] { "capture", "--technology", "Webcam" }));

        Assert.Equal(new[] { "capture", "--technology", "Webcam" }, received);
        Assert.Equal("out:capture,--technology,Webcam", second.LatestOutput);
    }

    [Fact]
    public void ListenerServesSuccessiveCallsUntilMaxCalls()
    {
        var name = "tests/" + Guid.NewGuid().ToString("N");
        // MaxCalls of 3 bounds the calls the listener serves; WaitCallsEnd returns after the
        // third.
        using var first = new SingleSoftwareInstance(name) { MaxCalls = 3 };
        var calls = 0;
        // The counter makes each answer show which call it was: 1, then 2, then 3.
        first.ArgumentsReceived += (_, e) => { e.Output = (++calls).ToString(); e.Result = true; };
        first.ListenForArgumentsFromSuccessiveInstances();

        using var second = new SingleSoftwareInstance(name);
        for (var i = 1; i <= 3; i++)
        {
            Assert.True(second.PassArgumentsToFirstInstance(new[] { "x" }));
            Assert.Equal(i.ToString(), second.LatestOutput);
        }
        first.WaitCallsEnd();
    }

    [Fact]
    public void AsyncHandOffAnswersAtOnceAndTheHandlerStillRuns()
    {
        var name = "tests/" + Guid.NewGuid().ToString("N");
        using var first = new SingleSoftwareInstance(name);
        using var handled = new ManualResetEventSlim();
        first.ArgumentsReceived += (_, e) => { e.Output = "late"; handled.Set(); };
        first.ListenForArgumentsFromSuccessiveInstances();

        using var second = new SingleSoftwareInstance(name);
        // Passing true makes the hand-off asynchronous: it returns true without waiting, so
        // LatestOutput stays null although the handler later sets Output; the handler's run is
        // awaited for up to 5000 ms.
        Assert.True(second.PassArgumentsToFirstInstance(new[] { "produce" }, true));
        Assert.Null(second.LatestOutput);
        Assert.True(handled.Wait(5000));
    }

    [Fact]
    public void FirstInstanceCannotHandArgumentsAndSecondCannotListen()
    {
        var name = "tests/" + Guid.NewGuid().ToString("N");
        using var first = new SingleSoftwareInstance(name);
        // The first instance has no one to pass arguments to, and only the first may listen, so
        // each misuse throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => first.PassArgumentsToFirstInstance(new[] { "x" }));
        first.ListenForArgumentsFromSuccessiveInstances();
        using var second = new SingleSoftwareInstance(name);
        Assert.Throws<InvalidOperationException>(() => second.ListenForArgumentsFromSuccessiveInstances());
    }
}

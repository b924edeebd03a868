using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using Reactive.Bindings;
using ReactiveUI;
using ReactiveUI.Primitives.Concurrency;

namespace Launcher.Tests;

/// <summary>
/// One thread standing in for the window's UI thread: the view models' main-thread work runs there,
/// one item at a time and in order, as it does on Avalonia's dispatcher.
/// </summary>
internal sealed class UiThread : SynchronizationContext
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();

    private UiThread()
    {
        new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                callback(state);
            }
        }) { IsBackground = true, Name = "UI" }.Start();
    }

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

    /// <summary>
    /// Also lets ReactiveProperty's collections apply their changes on the thread that makes them, as in
    /// the program, whose services are built before any UI context exists (here xUnit's context would
    /// otherwise be captured and the changes queued on it).
    /// </summary>
    [ModuleInitializer]
    internal static void Install()
    {
        RxSchedulers.MainThreadScheduler = new SynchronizationContextSequencer(new UiThread());
        ReactivePropertyScheduler.SetDefault(ImmediateScheduler.Instance);
    }
}

using ReactiveUI.Primitives.Concurrency;

namespace Launcher.App;

public static class SequencerExtensions
{
    /// <summary>
    /// ReactiveUI's RxSchedulers.MainThreadScheduler is a sequencer, not a System.Reactive scheduler:
    /// this lets ObserveOn take it beside System.Reactive's operators.
    /// </summary>
    public static IObservable<T> ObserveOn<T>(this IObservable<T> source, ISequencer sequencer) =>
        ReactiveUI.Primitives.LinqExtensions.ObserveOn(source, sequencer);
}

// Stand-in for the maker's threading helpers (Solribex.Threading): awaiting on or off the captured
// context, and switching back to the host's UI SynchronizationContext.
using System.Runtime.CompilerServices;

namespace Solribex.Threading
{
    public static class ContextSwitcher
    {
        public static SynchronizationContextAwaitable SwitchTo(SynchronizationContext context) => new(context);
    }

    /// <summary>Continues on the given context; completes at once when already on it.</summary>
    public readonly struct SynchronizationContextAwaitable(SynchronizationContext context) : INotifyCompletion
    {
        public SynchronizationContextAwaitable GetAwaiter() => this;
        public bool IsCompleted => context == null || SynchronizationContext.Current == context;
        public void OnCompleted(Action continuation) => context.Post(_ => continuation(), null);
        public void GetResult() { }
    }

    /// <summary>A single-threaded UI context: posted work waits in a queue until the host pumps it.</summary>
    public sealed class UiSynchronizationContext : SynchronizationContext
    {
        private readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback, object?)> queue = new();

        public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));

        /// <summary>Runs queued work until nothing new arrives for <paramref name="quiet"/>.</summary>
        public void Pump(TimeSpan quiet)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                while (queue.TryTake(out var work, quiet))
                    work.Item1(work.Item2);
            }
            finally { SetSynchronizationContext(previous); }
        }

        /// <summary>Runs queued work until the task ends.</summary>
        public T Run<T>(Task<T> task, TimeSpan timeout)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            var limit = DateTime.UtcNow + timeout;
            try
            {
                while (!task.IsCompleted && DateTime.UtcNow < limit)
                    if (queue.TryTake(out var work, 20))
                        work.Item1(work.Item2);
            }
            finally { SetSynchronizationContext(previous); }
            return task.IsCompleted ? task.GetAwaiter().GetResult() : throw new TimeoutException();
        }
    }
}

namespace Solribex
{
    public static class TaskSyncExtensions
    {
        /// <summary>Continues on the given context.</summary>
        public static Threading.SynchronizationContextAwaitable SwitchTo(this SynchronizationContext context) => new(context);

        /// <summary>Resumes on the captured (UI) context.</summary>
        public static ConfiguredTaskAwaitable WithSync(this Task task) => task.ConfigureAwait(true);
        public static ConfiguredTaskAwaitable<T> WithSync<T>(this Task<T> task) => task.ConfigureAwait(true);
        /// <summary>Resumes on any thread.</summary>
        public static ConfiguredTaskAwaitable NoSync(this Task task) => task.ConfigureAwait(false);
        public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> task) => task.ConfigureAwait(false);
    }
}

// Stand-in for the maker's messaging framework (Solribex.Framework.Aplicacao.Messaging): the bus that
// routes each message to the one handler of the stand-in back end and publishes events to the
// handlers registered for their type (or for EventMessage, which receives every event).
using System.Collections.Concurrent;

namespace Solribex.Framework.Aplicacao.Messaging
{
    /// <summary>A command or query whose answer is <typeparamref name="TResult"/>.</summary>
    public abstract class Message<TResult>
    {
    }

    /// <summary>An event: its text is the full type name, so a log can keep the part after the last dot.</summary>
    public abstract class EventMessage
    {
        public override string ToString() => GetType().FullName!;
    }

    public readonly struct Result<TValue, TError>
    {
        private Result(bool isSuccess, TValue value, TError error)
        {
            IsSuccess = isSuccess;
            Value = value;
            Error = error;
        }

        public bool IsSuccess { get; }
        public bool IsFailure => !IsSuccess;
        public TValue Value { get; }
        public TError Error { get; }

        public static Result<TValue, TError> Success(TValue value) => new(true, value, default!);
        public static Result<TValue, TError> Failure(TError error) => new(false, default!, error);

        public bool TryGetValue(out TValue value, out TError error)
        {
            value = Value;
            error = Error;
            return IsSuccess;
        }
    }

    public interface IEventMessageHandler<in TEvent> where TEvent : EventMessage
    {
        Task Handle(TEvent notification, CancellationToken cancellationToken);
    }

    public sealed class TransientEventMessageHandler<TEvent>(Func<TEvent, CancellationToken, Task> handler) : IEventMessageHandler<TEvent>
        where TEvent : EventMessage
    {
        public Task Handle(TEvent notification, CancellationToken cancellationToken) => handler(notification, cancellationToken);
    }

    /// <summary>
    /// Sends each message to the handler registered for its type, and delivers published events,
    /// after the command that caused them, on the dispatch context (the host's UI thread) or, without
    /// one, on the thread pool.
    /// </summary>
    public class Bus
    {
        private readonly ConcurrentDictionary<Type, Func<object, CancellationToken, Task<object>>> handlers = new();
        private readonly List<(Type Type, Func<EventMessage, CancellationToken, Task> Handler)> eventHandlers = [];
        private readonly SynchronizationContext? dispatchContext;

        public Bus(SynchronizationContext? dispatchContext = null)
        {
            this.dispatchContext = dispatchContext;
        }

        public void Handle<TMessage, TResult>(Func<TMessage, TResult> handler) where TMessage : Message<TResult>
            => handlers[typeof(TMessage)] = (message, _) => Task.FromResult<object>(handler((TMessage)message)!);

        public async Task<TResult> Send<TResult>(Message<TResult> message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!handlers.TryGetValue(message.GetType(), out var handler))
                throw new InvalidOperationException($"No handler for {message.GetType().FullName}");
            return (TResult)await handler(message, cancellationToken).ConfigureAwait(false);
        }

        public IDisposable RegisterEventHandler<TEvent>(Func<TEvent, CancellationToken, Task> handler) where TEvent : EventMessage
        {
            var entry = (typeof(TEvent), (Func<EventMessage, CancellationToken, Task>)((e, ct) => handler((TEvent)e, ct)));
            lock (eventHandlers) eventHandlers.Add(entry);
            return new Unregister(() => { lock (eventHandlers) eventHandlers.Remove(entry); });
        }

        public IDisposable RegisterEventHandler<TEvent>(IEventMessageHandler<TEvent> handler) where TEvent : EventMessage
            => RegisterEventHandler<TEvent>(handler.Handle);

        public IDisposable Register<TEvent>(Func<TEvent, CancellationToken, Task> handler) where TEvent : EventMessage
            => RegisterEventHandler(handler);

        /// <summary>Queues the event for every handler registered for its type or a base of it.</summary>
        public void Publish(EventMessage @event)
        {
            List<Func<EventMessage, CancellationToken, Task>> targets;
            lock (eventHandlers)
                targets = eventHandlers.Where(h => h.Type.IsInstanceOfType(@event)).Select(h => h.Handler).ToList();
            foreach (var target in targets)
            {
                if (dispatchContext != null)
                    dispatchContext.Post(_ => _ = Run(target, @event), null);
                else
                    _ = Task.Run(() => Run(target, @event));
            }
        }

        private static async Task Run(Func<EventMessage, CancellationToken, Task> target, EventMessage @event)
        {
            try { await target(@event, CancellationToken.None); }
            catch (Exception ex) { Console.Error.WriteLine($"[bus] {@event}: {ex.Message}"); }
        }

        private sealed class Unregister(Action action) : IDisposable
        {
            public void Dispose() => action();
        }
    }
}

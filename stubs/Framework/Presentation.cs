// Stand-in for the maker's presentation framework (Solribex.Presentation.View): screen models,
// presenters, navigation, commands and the message dialog that the host shows.
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solribex.Framework.Aplicacao.Modelo
{
    /// <summary>The input or output of a screen that takes or gives nothing.</summary>
    public readonly record struct Void;
}

namespace Solribex.Presentation.View
{
    using Solribex.Presentation.View.UseCase;
    using Unit = Solribex.Framework.Aplicacao.Modelo.Void;

    /// <summary>What navigation needs from a screen model, whatever its input and output.</summary>
    public interface IPresentationModel : IDisposable
    {
        Task Start(object? input);
        Task Finish();
    }

    /// <summary>
    /// The stack of open screens. PushAsync starts a screen's model with its input and completes
    /// with the result the model hands to PopAsync; the top of the stack is the screen shown.
    /// </summary>
    public class NavigationController
    {
        private readonly List<(IPresentationModel Model, TaskCompletionSource<object?> Result)> stack = [];

        public IPresentationModel? Top { get { lock (stack) return stack.Count == 0 ? null : stack[^1].Model; } }

        /// <summary>Raised when a screen is pushed, before its model starts, so a host can bind to it.</summary>
        public event Action<IPresentationModel>? Pushing;

        public async Task<TOutput> PushAsync<TModel, TInput, TOutput>(PresenterBase<TModel, TInput, TOutput> presenter, TInput input)
            where TModel : PresentationModelBase<TInput, TOutput>
            => (TOutput)(await PushModelAsync(presenter.CreateModel(), input) ?? default(TOutput))!;

        public Task<Unit> PushAsync<TModel, TInput>(PresenterBase<TModel, TInput, Unit> presenter, TInput input)
            where TModel : PresentationModelBase<TInput, Unit>
            => PushAsync<TModel, TInput, Unit>(presenter, input);

        public Task<TOutput> PushAsync<TModel, TOutput>(PresenterBase<TModel, Unit, TOutput> presenter)
            where TModel : PresentationModelBase<Unit, TOutput>
            => PushAsync<TModel, Unit, TOutput>(presenter, default);

        public Task<Unit> PushAsync<TModel>(PresenterBase<TModel, Unit, Unit> presenter)
            where TModel : PresentationModelBase<Unit, Unit>
            => PushAsync<TModel, Unit, Unit>(presenter, default);

        /// <summary>Pushes a model with an untyped input, as a host does for a screen it resolved itself.</summary>
        public async Task<object?> PushModelAsync(IPresentationModel model, object? input)
        {
            var result = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (stack) stack.Add((model, result));
            Pushing?.Invoke(model);
            try
            {
                await model.Start(input);
            }
            catch
            {
                lock (stack) stack.RemoveAll(e => ReferenceEquals(e.Model, model));
                throw;
            }
            return await result.Task;
        }

        public Task<bool> PopAsync(IPresentationModel model) => PopAsync(model, null);

        /// <summary>Pops a screen whose output is Void, naming its input type.</summary>
        public Task<bool> PopAsync<TInput>(PresentationModelBase<TInput, Unit> model) => PopAsync(model, null);

        public Task<bool> PopAsync<TOutput>(IPresentationModel model, TOutput result) => PopAsync(model, (object?)result);

        /// <summary>
        /// Ends the screen's run and completes its push with the result; false when the screen is not open.
        /// The model is not disposed: the container disposes it.
        /// </summary>
        public async Task<bool> PopAsync(IPresentationModel model, object? result)
        {
            int index;
            lock (stack) index = stack.FindIndex(e => ReferenceEquals(e.Model, model));
            if (index < 0) return false;
            await model.Finish();
            TaskCompletionSource<object?> completion;
            lock (stack)
            {
                completion = stack[index].Result;
                stack.RemoveAt(index);
            }
            completion.TrySetResult(result);
            return true;
        }
    }

    public enum EventLevel
    {
        Information,
        Error
    }

    /// <summary>The host's message box; the host sets how a message is shown.</summary>
    public class MessageDialog
    {
        public event Action<string, string, EventLevel>? Shown;

        public Task ShowAsync(string message) => ShowAsync(message, string.Empty);

        public Task ShowAsync(string message, string title, EventLevel level = EventLevel.Information)
        {
            Shown?.Invoke(title, message, level);
            return Task.CompletedTask;
        }
    }

    public enum SynchronizationBehavior
    {
        Asynchronous,
        Ignore,
        ExecuteInAvailableContext
    }

    /// <summary>A command over the handler a screen passes; while an asynchronous run is going on, another one is ignored.</summary>
    public class SynchronizedCommand : ICommand
    {
        private readonly Func<object?, Task> execute;
        private int running;

        public SynchronizedCommand(Action execute, SynchronizationBehavior behavior = SynchronizationBehavior.Asynchronous, bool enabled = true)
            : this(_ => { execute(); return Task.CompletedTask; }, behavior, enabled) { }

        public SynchronizedCommand(Func<Task> execute, SynchronizationBehavior behavior = SynchronizationBehavior.Asynchronous, bool enabled = true)
            : this(_ => execute(), behavior, enabled) { }

        public SynchronizedCommand(Func<object?, Task> execute, SynchronizationBehavior behavior = SynchronizationBehavior.Asynchronous, bool enabled = true)
        {
            this.execute = execute;
            Enabled = enabled;
        }

        public bool Enabled { get; }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => Enabled && running == 0;

        public async void Execute(object? parameter) => await ExecuteAsync(parameter);

        public async Task ExecuteAsync(object? parameter)
        {
            if (!CanExecute(parameter)) return;
            Interlocked.Exchange(ref running, 1);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try { await execute(parameter); }
            finally
            {
                Interlocked.Exchange(ref running, 0);
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace Solribex.Presentation.View.UseCase
{
    public abstract class PresentationModelBase<TInput, TOutput> : ObservableObject, IPresentationModel
    {
        private bool disposed;

        protected abstract Task OnRunStarting(TInput input);

        protected abstract Task OnRunFinishing();

        Task IPresentationModel.Start(object? input) => OnRunStarting(input is null ? default! : (TInput)input);

        Task IPresentationModel.Finish() => OnRunFinishing();

        protected bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
            => SetProperty(ref field, value, propertyName);

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Binds a view to its screen model; here it only hands navigation a new model from the container
    /// for each push, so a presenter kept and pushed again runs a fresh instance.
    /// </summary>
    public class PresenterBase<TModel, TInput, TOutput> where TModel : PresentationModelBase<TInput, TOutput>
    {
        private readonly Factory<TModel> models;

        public PresenterBase(Factory<TModel> models) => this.models = models;

        public TModel CreateModel() => models.Create();
    }
}

namespace Solribex.Presentation.View.Commands
{
    public class ComandoSimples : System.Windows.Input.ICommand
    {
        private readonly Func<object?, Task> execute;

        private ComandoSimples(Func<object?, Task> execute) => this.execute = execute;

        public static ComandoSimples Executar(Action action) => new(_ => { action(); return Task.CompletedTask; });

        public static ComandoSimples Executar(Func<Task> action) => new(_ => action());

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public async void Execute(object? parameter) => await ExecuteAsync(parameter);

        public Task ExecuteAsync(object? parameter) => execute(parameter);
    }
}

/*
 * Runs WPF on one background STA thread, started by the constructor, and lets other threads
 * marshal work onto it. That thread creates the Application and initializes theming. It then
 * publishes the Application and its Dispatcher through a completion source before it enters the
 * message loop. Every InvokeAsync call first awaits that source, so early calls wait for startup,
 * and they fault if startup threw. Dispose shuts the Application down and waits briefly for the
 * thread to end.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Threading;
using PrideVia.UI.Wpf.Theming;
using Microsoft.Extensions.Logging;

namespace PrideVia.UI.Wpf.Hosting;

public sealed class WpfUiHost : IWpfUiHost, IDisposable
{
    private readonly ILogger<WpfUiHost> _logger;
    /// <summary>
    /// The one shared STA thread WPF runs on.
    /// </summary>
    private readonly Thread _uiThread;
    private int _disposed;
    /// <summary>
    /// Continuations run asynchronously so that awaiters resumed by TrySetResult do not run inline
    /// on the UI thread and delay application.Run.
    /// </summary>
    private readonly TaskCompletionSource<UiContext> _ready =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    public WpfUiHost(ILogger<WpfUiHost> logger)
    {
        _logger = logger;

        _uiThread = new Thread(RunUiThread)
        {
            IsBackground = true,
            Name = "Solneren WPF UI"
        };
        _uiThread.SetApartmentState(ApartmentState.STA);
        _uiThread.Start();
    }

    public async Task InvokeAsync(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        ThrowIfDisposed();

        // Waits here if the UI thread has not yet published its context.
        UiContext ui = await _ready.Task.ConfigureAwait(false);
        await ui.Dispatcher.InvokeAsync(action).Task.ConfigureAwait(false);
    }

    public async Task<T> InvokeAsync<T>(Func<T> function)
    {
        ArgumentNullException.ThrowIfNull(function);
        ThrowIfDisposed();

        UiContext ui = await _ready.Task.ConfigureAwait(false);
        return await ui.Dispatcher.InvokeAsync(function).Task.ConfigureAwait(false);
    }

    public Task<bool?> ShowDialogAsync(Func<Window> windowFactory)
    {
        ArgumentNullException.ThrowIfNull(windowFactory);
        // The task completes only when the dialog closes, carrying its DialogResult.
        return InvokeAsync(() => windowFactory().ShowDialog());
    }

    public void Dispose()
    {
        // Only the first caller proceeds; later or concurrent calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }

        try
        {
            // Blocks until startup ends; if startup failed, this rethrows the startup exception,
            // which is logged below.
            UiContext ui = _ready.Task.GetAwaiter().GetResult();
            if (!ui.Dispatcher.HasShutdownStarted)
            {
                // Shutdown makes application.Run return, which lets the UI thread finish.
                ui.Dispatcher.Invoke(ui.Application.Shutdown);
            }

            // Joining from the UI thread itself would wait on its own completion, so the join is
            // skipped there.
            if (!ReferenceEquals(Thread.CurrentThread, _uiThread) &&
                !_uiThread.Join(TimeSpan.FromSeconds(5)))
            {
                _logger.LogWarning("WPF UI thread did not stop within the shutdown timeout");
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error while shutting down the WPF UI host");
        }
    }

    private void RunUiThread()
    {
        try
        {
            Application application = new()
            {
                // The app must outlive every window, not shut down when one
                // happens to close.
                ShutdownMode = ShutdownMode.OnExplicitShutdown
            };

            // Once, on the one UI thread, and only after the Application
            // exists.
            ThemeManager.Initialize(application);

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            _ready.TrySetResult(new UiContext(application, dispatcher));
            application.Run();
        }
        catch (Exception exception)
        {
            // Waiters on InvokeAsync fault instead of hanging forever.
            _ready.TrySetException(exception);
            _logger.LogError(exception, "WPF UI thread terminated unexpectedly");
        }
    }

    private void ThrowIfDisposed()
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
    }

    private sealed record UiContext(Application Application, Dispatcher Dispatcher);
}

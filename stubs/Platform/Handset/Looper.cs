// Stand-in for the phone's main (UI) thread: one thread running a queue of work, as Android's main
// looper does. Each app start gets its own SynchronizationContext on that thread (awaits come back
// to it); the looper is MAUI's dispatcher for every thread (with timers) and Essentials' MainThread.
// WaitIdle tells a caller when the app has finished what a command started.
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Dispatching;

namespace Handset;

public sealed class Looper : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly object _gate = new();
    private readonly Queue<(SendOrPostCallback Callback, object? State, bool Tick)> _queue = new();
    private readonly Thread _thread;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private long _lastWork;
    private bool _working;
    private volatile AppContext _app;
    private int _delayed;
    private int _requests;

    public Looper()
    {
        _app = new AppContext(this);
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
        // Counts the app's HTTP requests in flight, from the activities HttpClient starts and stops; a stop
        // counts as work, so the quiet time also covers reading the response's body after its headers.
        ActivitySource.AddActivityListener(new ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStarted = _ => Interlocked.Increment(ref _requests),
            ActivityStopped = _ =>
            {
                Interlocked.Exchange(ref _lastWork, _clock.ElapsedMilliseconds);
                Interlocked.Decrement(ref _requests);
            },
        });
    }

    // Run on the main thread after each piece of work (the phone's screen keeping up with the app).
    public event Action? AfterWork;

    // How many of the app's event handlers wait on the person (open alerts, prompts and popups).
    public Func<int> WaitingForUser { get; set; } = () => 0;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref _delayed);
        Timer? timer = null;
        timer = new Timer(_ =>
        {
            timer!.Dispose();
            Post(_ => action(), null);
            Interlocked.Decrement(ref _delayed);
        });
        timer.Change(delay, Timeout.InfiniteTimeSpan);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LooperTimer(this);

    public override void Post(SendOrPostCallback d, object? state) => Enqueue(d, state, false);

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (!IsDispatchRequired)
            d(state);
        else
            Invoke(() => d(state));
    }

    public override SynchronizationContext CreateCopy() => this;

    // A new app start forgets the handlers a closed app left running (waiting on an alert or popup
    // nobody answered, or finishing later): they count on the old app's context, not on the new one.
    public void Forget() => _app = new AppContext(this);

    internal void PostTick(Action tick) => Enqueue(_ => tick(), null, true);

    // Runs an action on the main thread and waits for it; its exception comes back to the caller.
    public void Invoke(Action action)
    {
        if (!IsDispatchRequired)
        {
            action();
            return;
        }
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        Post(_ =>
        {
            try { action(); }
            catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
            finally { done.Set(); }
        }, null);
        done.Wait();
        error?.Throw();
    }

    public T Invoke<T>(Func<T> func)
    {
        T result = default!;
        Invoke(() => { result = func(); });
        return result;
    }

    // Waits until the queue is empty, no request is on the network, no event handler is still
    // running (but those waiting for the person) and nothing has run for the quiet time.
    public bool WaitIdle(TimeSpan max, int quietMs = 150)
    {
        var until = _clock.ElapsedMilliseconds + (long)max.TotalMilliseconds;
        while (_clock.ElapsedMilliseconds < until)
        {
            bool idle;
            lock (_gate)
                idle = _queue.Count == 0 && !_working && _delayed == 0 && Volatile.Read(ref _requests) == 0
                    && ThreadPool.PendingWorkItemCount == 0
                    && _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastWork) >= quietMs;
            var asyncVoids = Volatile.Read(ref _app.AsyncVoids);
            if (idle && (asyncVoids <= 0 || asyncVoids <= Invoke(WaitingForUser)))
                return true;
            Thread.Sleep(10);
        }
        return false;
    }

    private void Enqueue(SendOrPostCallback callback, object? state, bool tick)
    {
        lock (_gate)
        {
            _queue.Enqueue((callback, state, tick));
            Monitor.Pulse(_gate);
        }
    }

    private void Loop()
    {
        while (true)
        {
            (SendOrPostCallback Callback, object? State, bool Tick) work;
            lock (_gate)
            {
                while (_queue.Count == 0)
                    Monitor.Wait(_gate);
                work = _queue.Dequeue();
                _working = true;
            }
            try
            {
                SetSynchronizationContext(_app);
                work.Callback(work.State);
                AfterWork?.Invoke();
            }
            catch (Exception ex)
            {
                // On a phone an exception nobody catches on the main thread ends the app; here it is shown.
                Phone.Print($"[crash] {ex}");
            }
            finally
            {
                if (!work.Tick)
                    Interlocked.Exchange(ref _lastWork, _clock.ElapsedMilliseconds);
                lock (_gate)
                    _working = false;
            }
        }
    }

    // The main thread's SynchronizationContext for one app start: it posts to the looper and counts
    // that app's async void methods (event handlers) while they run.
    private sealed class AppContext : SynchronizationContext
    {
        private readonly Looper _looper;
        public int AsyncVoids;

        public AppContext(Looper looper) => _looper = looper;

        public override void Post(SendOrPostCallback d, object? state) => _looper.Post(d, state);

        public override void Send(SendOrPostCallback d, object? state) => _looper.Send(d, state);

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref AsyncVoids);

        public override void OperationCompleted() => Interlocked.Decrement(ref AsyncVoids);
    }

    private sealed class LooperTimer : IDispatcherTimer
    {
        private readonly Looper _looper;
        private Timer? _timer;

        public LooperTimer(Looper looper) => _looper = looper;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => _looper.PostTick(OnTick), null, Interval, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (_timer == null)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

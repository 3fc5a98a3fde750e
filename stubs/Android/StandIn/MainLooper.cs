// Stands in for Android's main looper as MAUI sees it (the dispatcher and MainThread). The caller's
// thread plays the UI thread: work dispatched to it runs at once, delayed work and timers run on the
// thread pool.
using Microsoft.Maui.Dispatching;

namespace Android.StandIn;

sealed class MainLooper : IDispatcherProvider, IDispatcher
{
    public static readonly MainLooper Instance = new();

    public IDispatcher GetForCurrentThread() => this;

    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LooperTimer();

    sealed class LooperTimer : IDispatcherTimer
    {
        Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

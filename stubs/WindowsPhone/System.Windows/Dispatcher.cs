// Stand-in for the Windows Phone 8 SDK: the UI thread (Deployment.Current.Dispatcher), with a
// SynchronizationContext so that awaits and TaskScheduler.FromCurrentSynchronizationContext come back to it.
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        internal Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception that no handler marks handled is only written to standard error
                    // and the loop goes on, whereas on Windows Phone an unhandled exception ends
                    // the app.
                    if (Application.Current == null || !Application.Current.RaiseUnhandledException(e))
                    {
                        Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                    }
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            _queue.Add(() => d.DynamicInvoke(args));
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_dispatcher.CheckAccess())
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _dispatcher.BeginInvoke(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Ticks on the UI thread every Interval while started.</summary>
    public class DispatcherTimer
    {
        private System.Threading.Timer _timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_timer == timer)
                    Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, Interval);
            _timer = timer;
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

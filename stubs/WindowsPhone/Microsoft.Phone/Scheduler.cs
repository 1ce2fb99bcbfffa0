// Stand-in for the Windows Phone 8 SDK: Microsoft.Phone.Scheduler, the background agent and its task.
using System;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Description { get; set; }
        public DateTime ExpirationTime { get; set; } = DateTime.Now.AddDays(14);
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    public abstract class BackgroundAgent
    {
        /// <summary>True once the agent said that it is done.</summary>
        public bool IsCompleted { get; private set; }

        protected void NotifyComplete()
        {
            IsCompleted = true;
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected abstract void OnInvoke(ScheduledTask task);

        /// <summary>What the phone's scheduler does when the task is due.</summary>
        public void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }
    }
}

// Stand-in for the Windows Phone 8 SDK: Microsoft.Phone.Scheduler, the background agent and its task, and the
// phone's list of scheduled actions (ScheduledActionService), kept in memory.
using System;
using System.Collections.Generic;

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

    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> _actions = new Dictionary<string, ScheduledAction>();

        public static void Add(ScheduledAction action)
        {
            lock (_actions)
            {
                if (_actions.ContainsKey(action.Name))
                    throw new InvalidOperationException("An action named " + action.Name + " is scheduled already.");
                _actions.Add(action.Name, action);
            }
        }

        public static ScheduledAction Find(string name)
        {
            lock (_actions)
            {
                ScheduledAction action;
                return _actions.TryGetValue(name, out action) ? action : null;
            }
        }

        public static void Remove(string name)
        {
            lock (_actions)
            {
                if (!_actions.Remove(name))
                    throw new InvalidOperationException("No action named " + name + " is scheduled.");
            }
        }
    }

    public abstract class BackgroundAgent
    {
        /// <summary>True once the agent said that it is done.</summary>
        public bool IsCompleted { get; private set; }

        protected void NotifyComplete()
        {
            // Here NotifyComplete only sets IsCompleted and the agent's code goes on; on the phone
            // it tells the scheduler that the agent is done, and the agent is then ended.
            IsCompleted = true;
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected abstract void OnInvoke(ScheduledTask task);

        /// <summary>What the phone's scheduler does when the task is due.</summary>
        public void Invoke(ScheduledTask task)
        {
            // OnInvoke runs directly on the caller's thread, with none of the time and memory
            // limits that the phone puts on agents.
            OnInvoke(task);
        }
    }
}

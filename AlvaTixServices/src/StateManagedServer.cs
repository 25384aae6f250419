/*
 * Tracks a server's lifecycle state and lets each lifecycle call through only from the states
 * where it is allowed: Start from Stopped, Stop from Running or Paused, Pause from Running, and
 * Resume from Paused. Every public call goes through Change, which checks the current state, runs
 * the subclass hook and only then records and traces the new state. A refused call traces a
 * warning and changes nothing.
 */
using System;
using System.Diagnostics;

namespace AlvaTix.Services
{
    /// <summary>
    /// Base server that keeps its state (stopped, running or paused) and traces its changes.
    /// </summary>
    public abstract class StateManagedServer : IManageableServer
    {
        enum State { Stopped, Running, Paused }

        /// <summary>
        /// Begins as Stopped, the enum's default value.
        /// </summary>
        State state;

        protected StateManagedServer()
        {
            TraceSource = new TraceSource(GetType().Name, SourceLevels.Information);
            // Each instance gets its own console listener on a source named after the concrete
            // type.
            TraceSource.Listeners.Add(new ConsoleTraceListener());
        }

        public TraceSource TraceSource { get; }

        protected bool Paused => state == State.Paused;

        public void Start(string[] args) { Change("Start", () => OnStart(args), State.Running, State.Stopped); }
        public void Stop() { Change("Stop", OnStop, State.Stopped, State.Running, State.Paused); }
        public void Pause() { Change("Pause", OnPause, State.Paused, State.Running); }
        public void Resume() { Change("Resume", OnResume, State.Running, State.Paused); }

        protected abstract void OnStart(string[] args);
        protected abstract void OnStop();
        protected virtual void OnPause() { }
        protected virtual void OnResume() { }

        /// <summary>
        /// If action throws, state is never updated, so a failed Start leaves the server Stopped
        /// and Start can be called again.
        /// </summary>
        void Change(string command, Action action, State to, params State[] from)
        {
            if (Array.IndexOf(from, state) < 0)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "{0} refused: server is {1}", command, state);
                return;
            }
            action();
            state = to;
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Server is now {0}", state);
        }
    }
}

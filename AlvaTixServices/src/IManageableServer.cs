/*
 * Defines the start, stop, pause, resume and tracing members that implementing servers must
 * supply.
 */
namespace AlvaTix.Services
{
    public interface IManageableServer
    {
        void Start(string[] args);
        void Stop();
        void Pause();
        void Resume();
        System.Diagnostics.TraceSource TraceSource { get; }
    }
}

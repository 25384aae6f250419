namespace AlvaTix.Services
{
    /// <summary>
    /// Hands the control calls on to the server it holds.
    /// </summary>
    public class ManagedServer<T> where T : IManageableServer
    {
        public ManagedServer(T server)
        {
            Server = server;
        }

        public T Server { get; }

        public void Start(string[] args) { Server.Start(args); }
        public void Stop() { Server.Stop(); }
        public void Pause() { Server.Pause(); }
        public void Resume() { Server.Resume(); }
    }
}

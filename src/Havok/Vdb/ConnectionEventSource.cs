/*
 * Publishes connection changes: raise_Event passes a Client and its ConnectionInfo to each
 * subscriber, and HasListeners reports whether any are attached.
 */
namespace Havok.Vdb
{
    public delegate void ConnectionEventHandler(Client client, ConnectionInfo info);

    public class ConnectionEventSource
    {
        public event ConnectionEventHandler Event;

        public void raise_Event(Client client, ConnectionInfo info)
        {
            // The local copy keeps the delegate from turning null between the check and the call
            // if a handler unsubscribes.
            ConnectionEventHandler handler = Event;
            if (handler != null)
            {
                handler(client, info);
            }
        }

        public bool HasListeners { get { return Event != null; } }

        public ConnectionEventSource()
        {
        }
    }
}

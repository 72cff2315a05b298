/*
 * Holds the shared channel handle and the static data-fetch notifications used by the singleton
 * service clients. A derived client assigns BaseProxy when it builds its channel.
 * RaiseDataFetchProcess lets it notify subscribers before and after a fetch, and CloseProxy ends
 * the channel once a call is done. CloseProvider is left to each client to drop its cached
 * instance. Both events are static, so one subscription hears raises from every derived client.
 */
using System;
using System.ServiceModel;

namespace ZALRIVIO.ProxyService
{
    public abstract class AbstractProxyBase
    {
        /// <summary>
        /// Each derived constructor sets this from its channel with an as-cast. It stays null when
        /// channel creation throws or the channel is not an IClientBase, and CloseProxy then does
        /// nothing.
        /// </summary>
        protected IClientBase BaseProxy { get; set; }

        public abstract void CloseProvider();

        /// <summary>
        /// Backing delegate for BeforeDataFetch. It is static, so all derived clients share it, and
        /// it is changed only through the lock-free accessors below.
        /// </summary>
        private static EventHandler dataFetchingStarted;

        public static event EventHandler BeforeDataFetch
        {
            // Delegates are immutable, so a new combined list is built and swapped in only if the
            // field still holds the snapshot it was built from. If another thread changed the
            // field meanwhile, CompareExchange returns that newer list and the loop retries with
            // it, so a concurrent subscription is not lost.
            add
            {
                EventHandler eventHandler = dataFetchingStarted;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (EventHandler) Delegate.Combine( eventHandler2, value );
                    eventHandler = System.Threading.Interlocked.CompareExchange( ref dataFetchingStarted, value2, eventHandler2 );
                } while (eventHandler != eventHandler2);
            }
            // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
            // added returns the list unchanged, so the swap succeeds and the loop ends after one
            // pass.
            remove
            {
                EventHandler eventHandler = dataFetchingStarted;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (EventHandler) Delegate.Remove( eventHandler2, value );
                    eventHandler = System.Threading.Interlocked.CompareExchange( ref dataFetchingStarted, value2, eventHandler2 );
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Backing delegate for AfterDataFetch, maintained the same way as dataFetchingStarted.
        /// </summary>
        private static EventHandler dataFetchingComplete;
        public static event EventHandler AfterDataFetch
        {
            add
            {
                EventHandler eventHandler = dataFetchingComplete;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (EventHandler) Delegate.Combine( eventHandler2, value );
                    eventHandler = System.Threading.Interlocked.CompareExchange( ref dataFetchingComplete, value2, eventHandler2 );
                } while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = dataFetchingComplete;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (EventHandler) Delegate.Remove( eventHandler2, value );
                    eventHandler = System.Threading.Interlocked.CompareExchange( ref dataFetchingComplete, value2, eventHandler2 );
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// True raises BeforeDataFetch and false raises AfterDataFetch, each with this client as
        /// sender and empty event args. With no subscribers nothing is called.
        /// </summary>
        protected void RaiseDataFetchProcess( bool isInProcess )
        {
            // Local copies keep another thread's unsubscribe between the check and the call from
            // causing a null call.
            EventHandler started = dataFetchingStarted, complete = dataFetchingComplete;
            if (isInProcess)
            {
                if (started != null)
                    started( this, new EventArgs() );
            }
            else if (complete != null)
                complete( this, new EventArgs() );
        }

        /// <summary>
        /// A faulted channel throws on Close, so only an opened one is closed and a faulted one is
        /// aborted; any other state is only traced.
        /// </summary>
        public virtual void CloseProxy()
        {
            if (BaseProxy != null)
            {
                if (BaseProxy.State == CommunicationState.Opened)
                {
                    BaseProxy.Close();
                }
                else if (BaseProxy.State == CommunicationState.Faulted)
                {
                    BaseProxy.Abort();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( "AbstractProxyBase: Proxy wasn\'t closed. " + BaseProxy.GetType() + " CommunicationState --> " + BaseProxy.State );
                }
            }
        }
    }
}

/*
 * Base service that tracks a lifecycle state, raises one event per state through ChangeState, and
 * holds the input channel, handler and output channel. Subclasses implement Start and Stop.
 * Nothing in this class calls ChangeState by itself.
 */
using System;
using Zalritro.PSM.Core.Interfaces.Selftests;

namespace Zalritro.PSM.Core.Interfaces
{
    public abstract class ServiceBase<T, R> : IServiceGeneric<T, R>
    {
        #region IServiceGeneric<T,R> Members

        #region IService Members

        #region IService Events Implementation

        public event EventHandler Started;
        public event EventHandler Starting;
        public event EventHandler Stopping;
        public event EventHandler Stopped;
        public event EventHandler<Exception> Faulted;


        protected virtual void OnStarted()
        {
            // Raised only when a subscriber exists. The event args are null, not EventArgs.Empty.
            if (Started != null)
                Started(this, null);
        }


        protected virtual void OnStarting()
        {
            if (Starting != null)
                Starting(this, null);
        }


        protected virtual void OnStopping()
        {
            if (Stopping != null)
                Stopping(this, null);
        }


        protected virtual void OnStopped()
        {
            if (Stopped != null)
                Stopped(this, null);
        }


        protected virtual void OnFaulted(Exception e)
        {
            // Passes the exception given to ChangeState, which may be null.
            if (Faulted != null)
                Faulted(this, e);
        }

        #endregion


        public string Name { get; set; }


        /// <summary>
        /// Defaults to Stopped, the first enum value, until ChangeState runs.
        /// </summary>
        public ServiceStatesEnum State { get; protected set; }


        /// <summary>
        /// Zero unless set; nothing in this class reads it or MaxReadMessageCount.
        /// </summary>
        public int MaxConcurrentThreads { get; set; }


        public int MaxReadMessageCount { get; set; }


        public void ChangeState(ServiceStatesEnum newState, Exception ex = null)
        {
            // State is set before the event fires, so handlers already see the new value. For
            // example, ChangeState(Faulted, ex) stores Faulted, then raises Faulted with ex.
            State = newState;

            // Every enum value has a case, so each state change raises at most one event.
            switch (State)
            {
                case ServiceStatesEnum.Starting:
                    OnStarting();
                    break;

                case ServiceStatesEnum.Started:
                    OnStarted();
                    break;

                case ServiceStatesEnum.Stopping:
                    OnStopping();
                    break;

                case ServiceStatesEnum.Stopped:
                    OnStopped();
                    break;

                case ServiceStatesEnum.Faulted:
                    OnFaulted(ex);
                    break;
            }
        }


        public virtual SelftestResult Selftest()
        {
            // Returns a passing result, named after this method by the SelftestResult constructor.
            return new SelftestResult(String.Empty);
        }


        public abstract bool Start();


        public abstract bool Stop();

        #endregion


        #region IServiceGeneric<T,R> Members

        public IMessageReceiver<T> InputChannel { get; set; }


        public IMessageSender<R> OutputChannel { get; set; }


        public IMessageHandler<T, R> MessageHandler { get; set; }

        #endregion


        public override String ToString()
        {
            // GetType gives the runtime subclass. The channels and the handler print through their
            // own ToString.
            return String.Format("Name={0} Service={1} InputChannel={2} MessageHandler={3} OutputChannel={4}",
                Name, GetType().ToString(), InputChannel, MessageHandler, OutputChannel);
        }

        #endregion
    }
}

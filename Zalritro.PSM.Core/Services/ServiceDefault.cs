/*
 * Polls an input channel for batches of messages, runs a handler on each one with the number of
 * concurrent handlers capped by a semaphore, and then either sends the result and deletes the
 * message or restores it to the channel. Start and Stop use a double-checked lock around state
 * changes. StartExec creates the token source and semaphore that the worker loop, the handlers and
 * StopExec then share. Once cancelled, the worker loop waits until the in-progress counter drops
 * to zero. Monitoring properties and events report each poll's count, the number of messages in
 * flight and handler failures.
 */
using Zalritro.PSM.Core.Extensions;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Monitoring;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zalritro.PSM.Core.Services
{
    public partial class ServiceDefault<T, R> : ServiceBase<T, R>, IServiceMonitoring
    {
        /// <summary>
        /// Unwrapped task of the polling loop; StopExec waits on it for up to 30 seconds.
        /// </summary>
        Task _mainWorker;
        /// <summary>
        /// Holds MaxConcurrentThreads slots. The loop takes a slot before starting each handler,
        /// and HandleReceivedMessage gives it back in its finally block.
        /// </summary>
        SemaphoreSlim _incomingMessageSlot;
        /// <summary>
        /// Cancelling it ends the loop at its next check and cuts short a pending poll or idle
        /// delay.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        readonly object _syncLock = new object();
        /// <summary>
        /// The loop raises it and each handler lowers it, both through Interlocked; the drain wait
        /// at the end of the loop reads it.
        /// </summary>
        int _messagesInProgressCount = 0;

        #region IServiceMonitoring

        /// <summary>
        /// Used only after an empty or failed poll; zero means the loop polls again at once.
        /// </summary>
        private int _idleMillisecondsDelay;
        public int IdleMillisecondsDelay { get { return _idleMillisecondsDelay; } set { _idleMillisecondsDelay = value; } }

        /// <summary>
        /// When true, a message whose handler threw is restored to the channel instead of being
        /// answered with the exception and deleted.
        /// </summary>
        private bool _dlqEnabled;
        public bool DLQEnabled { get { return _dlqEnabled; } set { _dlqEnabled = value; } }

        public int MessagesInProgressCount { get { return _messagesInProgressCount; } }

        /// <summary>
        /// Set on every poll, so an empty or failed poll records 0.
        /// </summary>
        public int LastMessageReceivedCount { get; private set; }
        public DateTime LastMessageReceivedDate { get; private set; }

        public event EventHandler<Exception> MessageHandlingFailed;
        public event EventHandler<MessageReceivedEventArgs> OnMessageReceived;

        #endregion

        /// <summary>
        /// The check outside the lock skips locking in the common case, and the check inside stops
        /// two concurrent callers from both starting. Any other state returns false.
        /// </summary>
        public override bool Start()
        {
            if (State == ServiceStatesEnum.Stopped || State == ServiceStatesEnum.Faulted)
            {
                lock (_syncLock)
                {
                    if (State == ServiceStatesEnum.Stopped || State == ServiceStatesEnum.Faulted)
                    {
                        return StartExec();
                    }
                }
            }

            return false;
        }

        internal bool StartExec()
        {
            try
            {
                ChangeState(ServiceStatesEnum.Starting);

                // The limits are checked before the token source and semaphore are created. An
                // invalid value leaves the service Faulted with that exception attached.
                if (MaxReadMessageCount <= 0)
                {
                    ChangeState(ServiceStatesEnum.Faulted, new ArgumentOutOfRangeException("MaxReadMessageCount", "value must be greater than 0"));
                    return false;
                }

                if (MaxConcurrentThreads <= 0)
                {
                    ChangeState(ServiceStatesEnum.Faulted, new ArgumentOutOfRangeException("MaxConcurrentThreads", "value must be greater than 0"));
                    return false;
                }

                _cancellationTokenSource = new CancellationTokenSource();
                // Initial count equals the maximum, so every slot is free when the loop starts.
                _incomingMessageSlot = new SemaphoreSlim(MaxConcurrentThreads, MaxConcurrentThreads);

                // StartNew with an async lambda yields a Task<Task>. Unwrap returns a task that
                // completes when the loop itself ends, not at its first await, which is what
                // StopExec needs to wait on.
                _mainWorker = Task.Factory.StartNew(() => { return StartWorker(); }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();

                // Started is set after the worker is launched, so the loop may already be polling.
                ChangeState(ServiceStatesEnum.Started);

                return true;
            }
            catch
            {
                throw;
            }
        }

        internal async Task StartWorker()
        {
            try
            {
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    List<GetMessageResponse<T>> list = null;

                    try
                    {
                        // A throwing channel leaves list null, so a failed poll is treated like an
                        // empty one and falls through to the idle delay.
                        list = await GetMessages(new GetMessagesRequest() { MaxNumberOfMessages = MaxReadMessageCount }, _cancellationTokenSource.Token);
                    }
                    catch { }

                    this.RaiseOnMessageReceivedEvent(list?.Count ?? 0);

                    if (list != null && list.Any())
                    {
                        foreach (var msg in list)
                        {
                            // With MaxConcurrentThreads 4 and a batch of 10, the fifth message
                            // waits here until one of the first four handlers frees its slot. This
                            // wait takes no token.
                            await _incomingMessageSlot.WaitAsync();
                            // Counted before the task starts, so the drain wait below sees the
                            // message even if its handler has not begun.
                            Interlocked.Increment(ref _messagesInProgressCount);
                            // The task is not awaited. Its failures surface only through
                            // MessageHandlingFailed.
                            var t = Task.Factory.StartNew(() => { return HandleReceivedMessage(msg); });

                        }
                    }
                    else if (IdleMillisecondsDelay != 0)
                    {
                        try
                        {
                            // Cancellation during the delay throws TaskCanceledException. It is
                            // caught so that the while condition ends the loop normally.
                            await Task.Delay(IdleMillisecondsDelay, _cancellationTokenSource.Token);
                        }
                        catch (TaskCanceledException) { }
                    }
                }

                // Checks every 500 ms until every dispatched handler has finished. No limit
                // applies here, but StopExec stops waiting after 30 seconds.
                while (_messagesInProgressCount != 0) { await Task.Delay(500); }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Outcomes: a successful reply that is not an unfinished ICompletable is sent and the
        /// message deleted; an unfinished ICompletable is restored; a failure is restored when
        /// DLQEnabled is set, otherwise it is sent as the result and the message deleted.
        /// </summary>
        internal virtual async Task HandleReceivedMessage(GetMessageResponse<T> message)
        {
            try
            {
                var reply = default(R);
                Exception ex = null;

                try
                {
                    reply = await HandleInput(message);
                }
                catch (Exception e) {
                    ex = e;
                    // If a later send, delete or restore also fails, the event is raised a second
                    // time from the outer catch.
                    RaiseMessageHandlingFailedEvent(e);
                }

                if (ex == null)
                {
                    // A reply that is not ICompletable, including a null default reply, takes the
                    // send-and-delete branch.
                    if (reply is Zalritro.Messaging.RPC.Interfaces.ICompletable && !((Zalritro.Messaging.RPC.Interfaces.ICompletable)reply).Completed)
                    {
                        await RestoreMessage(message);
                    }
                    else
                    {
                        var address = GetAddress(message);

                        await HandleResult(address, reply);

                        // Runs only after HandleResult returns, so a failed send leaves the
                        // message neither deleted nor restored.
                        await DeleteMessage(message);
                    }
                }
                else
                {
                    if (DLQEnabled)
                    {
                        await RestoreMessage(message);
                    }
                    else
                    {
                        var address = GetAddress(message);

                        // The caught exception is sent to the same address a reply would have gone
                        // to.
                        await HandleResult(address, ex);

                        await DeleteMessage(message);
                    }
                }
            }
            catch (Exception e)
            {
                // Nothing awaits this task, so a failure to send, delete or restore is reported here.
                RaiseMessageHandlingFailedEvent(e);
                throw;
            }
            finally
            {
                // Frees the handler's slot, so the next message can start.
                Interlocked.Decrement(ref _messagesInProgressCount);
                _incomingMessageSlot.Release();
            }
        }

        /// <summary>
        /// For an ITrackable body the address is the header's TrackId as text; for any other body
        /// it is the channel's MessageId.
        /// </summary>
        internal static string GetAddress(GetMessageResponse<T> message)
        {
            string address = null;
            if (message.Body is Zalritro.Messaging.RPC.Interfaces.ITrackable)
            {
                var trackId = (message.Body as Zalritro.Messaging.RPC.Interfaces.ITrackable).Header.TrackId;
                address = trackId.ToString();
            }
            else {
                address = message.MessageId;
            }
            return address;
        }

        /// <summary>
        /// Stamps RequestHandling on the request header before calling the handler. After the call
        /// it runs CopyTo from the request header onto the response header, then stamps
        /// RequestHandled, so that time is set last.
        /// </summary>
        internal virtual async Task<R> HandleInput(GetMessageResponse<T> message)
        {
            try
            {
                Zalritro.Messaging.RPC.Interfaces.ITrackable reqTrackableMsg = null;
                if (message.Body is Zalritro.Messaging.RPC.Interfaces.ITrackable)
                {
                    reqTrackableMsg = message.Body as Zalritro.Messaging.RPC.Interfaces.ITrackable;
                    if (reqTrackableMsg.Header == null)
                    {
                        // A missing header is thrown as an ordinary exception, so
                        // HandleReceivedMessage treats it as a handler failure.
                        throw new Exception("Header could not be null. ITrackable Header should be initalized for input message.");
                    }
                    reqTrackableMsg.Header.Timing.RequestHandling = DateTime.UtcNow;
                }
                var result = await MessageHandler.HandleMessageAsync(message.Body);
                if (result is Zalritro.Messaging.RPC.Interfaces.ITrackable)
                {
                    var respTrackableMsg = result as Zalritro.Messaging.RPC.Interfaces.ITrackable;
                    if (respTrackableMsg.Header == null)
                    {
                        throw new Exception("Header could not be null. ITrackable Header should be initalized for output message.");
                    }
                    if (reqTrackableMsg != null)
                    {
                        reqTrackableMsg.Header.CopyTo(respTrackableMsg.Header);
                    }
                    respTrackableMsg.Header.Timing.RequestHandled = DateTime.UtcNow;
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        internal virtual async Task DeleteMessage(GetMessageResponse<T> message)
        {
            try
            {
                // Delete and restore address the message by MessageHandle, not by MessageId.
                await InputChannel.DeleteMessageAsync(new DeleteMessageRequest() { Address = message.MessageHandle });
            }
            catch
            {
                throw;
            }
        }

        internal virtual async Task RestoreMessage(GetMessageResponse<T> message)
        {
            try
            {
                await InputChannel.RestoreMessageAsync(new RestoreMessageRequest() { Address = message.MessageHandle });
            }
            catch
            {
                throw;
            }
        }

        internal virtual async Task<List<GetMessageResponse<T>>> GetMessages(GetMessagesRequest request, CancellationToken cancellationToken)
        {
            return await InputChannel.GetMessagesAsync(request, cancellationToken);
        }

        /// <summary>
        /// Same double check as Start; only a Started service can be stopped, and any other state
        /// returns false.
        /// </summary>
        public override bool Stop()
        {
            if (State == ServiceStatesEnum.Started)
            {
                lock (_syncLock)
                {
                    if (State == ServiceStatesEnum.Started)
                    {
                        return StopExec();
                    }
                }
            }

            return false;
        }

        internal bool StopExec()
        {
            try
            {
                ChangeState(ServiceStatesEnum.Stopping);
                
                _cancellationTokenSource.Cancel();

                try
                {
                    // Blocks the caller for up to 30 seconds, which covers the loop's wait for
                    // in-flight handlers.
                    bool workerFinished = _mainWorker.Wait(new TimeSpan(0, 0, 30));

                    if (workerFinished)
                    {
                        ChangeState(ServiceStatesEnum.Stopped);
                        return true;
                    }

                    // On timeout, the state goes back to Started even though cancellation has
                    // already been requested.
                    ChangeState(ServiceStatesEnum.Started);
                    return false;
                }
                catch (AggregateException ae)
                {
                    // The state is set to Stopped before Handle runs. Handle rethrows if any inner
                    // exception is not a TaskCanceledException, and returns normally when all of
                    // them are cancellations.
                    ChangeState(ServiceStatesEnum.Stopped);
                    ae.Handle((ex) =>
                    {
                        if (ex is TaskCanceledException)
                        {
                            return true;
                        }
                        return false;
                    });
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Subscribers run synchronously on the handler's thread, so an exception from a subscriber
        /// propagates into HandleReceivedMessage.
        /// </summary>
        private void RaiseMessageHandlingFailedEvent(Exception ex)
        {
            if (MessageHandlingFailed != null)
            {
                MessageHandlingFailed(this, ex);
            }
        }

        private void RaiseOnMessageReceivedEvent(int countReceivedMessages)
        {
            // Stored before the event is raised, so the properties show the latest poll even when
            // nothing is subscribed.
            LastMessageReceivedCount = countReceivedMessages;
            LastMessageReceivedDate = DateTime.UtcNow;

            if (OnMessageReceived != null)
            {
                OnMessageReceived(this, new MessageReceivedEventArgs() { CountReceivedMessages = countReceivedMessages });
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null factory; otherwise returns whatever the
        /// factory's CreateInstance produces.
        /// </summary>
        private static IMessageHandler<T, R> GetHandler(IMessageHandlerFactory<T, R> handlerFactory)
        {
            if (handlerFactory == null)
            {
                throw new ArgumentNullException("handlerFactory", "value can't be null");
            }

            return handlerFactory.CreateInstance();
        }
    }
}

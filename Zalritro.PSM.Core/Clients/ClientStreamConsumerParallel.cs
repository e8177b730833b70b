using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalritro.PSM.Core.Container;
using Zalritro.PSM.Core.Interfaces;

namespace Zalritro.PSM.Core.Clients
{
    /// <summary>
    /// Used on client side to send message and listent for multiple responses until timeout
    /// The client will keep messages until timeout and the process them OR INSTANTLY - up to logic
    /// This client need to be combined with ANOTHER service that will send multiple messages to same queue.
    /// The combination of service with client makes a stream processing system.
    ///
    /// This is parallel implementation.
    /// Number of threads can be configurable.
    /// </summary>
    /// <typeparam name="T">Message In type</typeparam>
    /// <typeparam name="R">Message Out type</typeparam>
    public class ClientStreamConsumerParallel<T, R, L> : MessageHandlerBase<T, IEnumerable<R>>
    {
        private readonly IMessageSender<T> _sender;
        private readonly IMessageReceiver<R> _receiver;
        private readonly IBatchListProcessor<L> _processor;
        private readonly ClientStreamConsumerConfig _options;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="sender">T type sender</param>
        /// <param name="receiver">R type receiver</param>
        /// <param name="options">Used to set parallel and task lifetime</param>
        public ClientStreamConsumerParallel(IMessageSender<T> sender, IMessageReceiver<R> receiver, IBatchListProcessor<L> processor, ClientStreamConsumerConfig options)
        {
            _sender = sender;
            _receiver = receiver;
            _options = options;
            _processor = processor;

            if (_sender == null)
            {
                // Receiver, processor and options are not checked here; a null receiver or options
                // fails only once HandleMessageAsync runs.
                throw new ArgumentNullException("Sender can't be null");
            }
        }

        public override async Task<IEnumerable<R>> HandleMessageAsync(T inputMessage, CancellationToken cancellationToken = default(CancellationToken))
        {
            //send the message
            var sendResponse = await _sender.SendMessageAsync(new SendMessageRequest<T>() { Body = inputMessage }, cancellationToken);

            //create the tasks enumerator
            var tasks = Enumerable.Range(0, _options.ParallelTasks).Select(x => ReceiveWhileNotOverAsync(sendResponse.MessageId, cancellationToken));

            //wait for all tasks while no exception 
            //how it will work:
            //when one task gets exception
            //whenAll ignores it
            //if cancel token is given explicitly, implicit cancel token will be fired on arrival of one
            //similar to async await using multiple awaits
            //
            //tasks are running async as all called async
            //

            List<IEnumerable<R>> result = new List<IEnumerable<R>>();
            // Only cancellation is swallowed, and then the whole result stays empty, dropping what
            // any listener had gathered; other exceptions reach the caller.
            try
            {
                //it will collect result of all tasks, that with no exception during receive - results will be summed
                result = (await Task.WhenAll(tasks)).ToList<IEnumerable<R>>();
            }
            catch (OperationCanceledException)
            {
                //ignores OperationCanceled exception
            }

            // Lists from all listeners are flattened in task order, not arrival order.
            return result.SelectMany(x => x);
        }

        /// <summary>
        /// Given address listener - task to receive messages periodically, according to receive period
        /// Task will be canceled after task life time.
        /// </summary>
        /// <param name="address">address to receive messages from</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected virtual async Task<List<R>> ReceiveWhileNotOverAsync(string address, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each listener gets its own LifeTime timer, so with 3 tasks and a 10 s LifeTime every
            // task stops about 10 s after it starts, independently of the others.
            using var cancellationTokenSource = new CancellationTokenSource(_options.LifeTime);

            //use combined token sources, which will check for linked cancel, in case some task fails - all wil fail
            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cancellationTokenSource.Token);

            var result = new List<R>();

            //run until actual task cancel
            while (linkedTokenSource.IsCancellationRequested == false)
            {
                // The lifetime does not cut a receive short: the receive ends by itself (null when
                // nothing came), and the check above then ends the listener with what it gathered.
                // Only a cancellation by the caller throws, to the caller's catch.
                var response = await _receiver.GetMessageAsync(new GetMessageRequest() { Address = address }, cancellationToken);

                //it returns null after timeout
                if (response != null)
                {
                    //if there is processor, process the message
                    if (_processor != null)
                    {
                        //pass the message body to processor
                        _processor.Process(response.Body);

                        //delete it from queue
                        //not that it's first in first processed message
                        await _receiver.DeleteMessageAsync(new DeleteMessageRequest() { Address = response.MessageHandle });
                    }
                    else
                    {
                        //there is no internal processor - iterate to next in queue
                        result.Add(response.Body);
                        
                        //delete the message
                        await _receiver.DeleteMessageAsync(new DeleteMessageRequest() { Address = response.MessageHandle });
                    }
                }
            }

            // Reached once the lifetime has ended; the lists are never shared between listeners.
            return result;
        }
    }
}

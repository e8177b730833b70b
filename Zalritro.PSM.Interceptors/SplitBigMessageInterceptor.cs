/*
 * Replaces outgoing string messages longer than MaxMessageLength with a "ReferenceId:<id>" marker
 * after storing the full body through Sender. On receipt it swaps such a marker back for the body
 * fetched through Receiver. InterceptAsync does this swap first and then passes the result to
 * InnerInterceptor, if one is set, so interceptors can be chained.
 */
using Zalritro.PSM.Core.Interfaces;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Obvivan.Logging.Aspects.Default;

namespace Zalritro.PSM.Interceptors {
	public class SplitBigMessageInterceptor : IMessageInterceptor<string> {
		static Regex _regex;
		IMessageInterceptor<string> _innerInterceptor;
		IMessageSender<string> _sender;
		IMessageReceiver<string> _receiver;
		int _maxMessageLength;
		static SplitBigMessageInterceptor() {
			// Only a whole message of "ReferenceId:" followed by a lowercase GUID in 8-4-4-4-12
			// form matches; uppercase hex or any extra text leaves the message unchanged.
			_regex = new Regex(@"^(?<key>ReferenceId):(?<value>[a-z0-9]{8}-([a-z0-9]{4}-){3}[a-z0-9]{12})$");
		}

		public SplitBigMessageInterceptor() {

		}

		public IMessageInterceptor<string> InnerInterceptor { get { return _innerInterceptor; } set { _innerInterceptor = value; } }
		public IMessageSender<string> Sender { get { return _sender; } set { _sender = value; } }
		public IMessageReceiver<string> Receiver { get { return _receiver; } set { _receiver = value; } }
		public int MaxMessageLength { get { return _maxMessageLength; } set { _maxMessageLength = value; } }
		[LogErrorWithArgs]
		public string Intercept(string inputMessage, SimpleMessageAction direction) {
			// Blocks on the async path, so failures arrive wrapped in an AggregateException from
			// Result.
			return InterceptAsync(inputMessage, direction).Result;
		}
		[LogErrorWithArgs]
		public async Task<string> InterceptAsync(string inputMessage, SimpleMessageAction direction) {
			// A null message skips the swap but is still handed to InnerInterceptor.
			if (inputMessage != null) {
				inputMessage = await BigMessageHandler(inputMessage, direction);
			}

			if (InnerInterceptor != null) {
				return await InnerInterceptor.InterceptAsync(inputMessage, direction);
			}

			return inputMessage;
		}
		[LogErrorWithArgs]
		internal virtual async Task<string> BigMessageHandler(string inputMessage, SimpleMessageAction direction) {
			if (direction == SimpleMessageAction.Send) {
				return await SendMessageHandler(inputMessage);
			}

			if (direction == SimpleMessageAction.Received) {
				return await ReceiveMessageHandler(inputMessage);
			}

			// Directions other than Send and Received pass through untouched.
			return inputMessage;
		}
		[LogErrorWithArgs]
		private async Task<string> SendMessageHandler(string inputMessage) {
			// The comparison is strict: with MaxMessageLength 100, a 100-character message goes as
			// is and a 101-character one is stored. Left unset, the limit is 0, so every non-empty
			// message is stored.
			if (inputMessage.Length > MaxMessageLength) {
				if (Sender == null) {
					throw new ArgumentNullException(nameof(Sender), "is required property and can't be null");
				}
				// The body is stored under a fresh random GUID address, while the marker carries
				// the MessageId from the response.
				var request = new SendMessageRequest<string>()
				{
					Address = Guid.NewGuid().ToString(),
					Body = inputMessage,
				};
				var response = await Sender.SendMessageAsync(request, default(CancellationToken)).ConfigureAwait(false);
				return string.Format("ReferenceId:{0}", response.MessageId);
			}

			return inputMessage;
		}
		[LogErrorWithArgs]
		private async Task<string> ReceiveMessageHandler(string inputMessage) {
			var match = _regex.Match(inputMessage);

			if (match.Success) {
				if (Receiver == null) {
					throw new ArgumentNullException(nameof(Receiver), "is required property and can't be null");
				}
				var referenceId = match.Groups["value"].Value;
				var request = new GetMessageRequest()
				{
					Address = referenceId,
				};
				var response = await Receiver.GetMessageAsync(request, default(CancellationToken)).ConfigureAwait(false);
				// A null response raises an error rather than returning the marker or null.
				if (response == null) {
					throw new InvalidOperationException("Can't retrive message by ReferenceId:" + referenceId);
				}
				return response.Body;
			}

			return inputMessage;
		}
	}
}

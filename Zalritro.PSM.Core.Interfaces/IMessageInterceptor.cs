/*
 * Interceptor contract that transforms a message given its direction, send or received. It can
 * link to an inner interceptor.
 */
using System.Threading.Tasks;

namespace Zalritro.PSM.Core.Interfaces
{
    public enum SimpleMessageAction
    {
        Send,
        Received
    }

    public interface IMessageInterceptor<T>
    {
        IMessageInterceptor<T> InnerInterceptor { get; set; }


        T Intercept(T inputMessage, SimpleMessageAction direction);


        Task<T> InterceptAsync(T inputMessage, SimpleMessageAction direction);
    }
}

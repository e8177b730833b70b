/*
 * Single-message get request with only the inherited Address field.
 */
namespace Zalritro.PSM.Core.Interfaces
{
    public class GetMessageRequest : MessageRequestBase
    {
    }
}

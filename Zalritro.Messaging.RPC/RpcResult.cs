using System;

namespace Zalritro.Messaging.RPC
{
    /// <summary>
    /// A json object for RPC result
    /// RPC communication
    /// </summary>
    [Serializable]
    public class RpcResult
    {
        /// <summary>
        /// A new result reads as success until a caller sets it false, so failures must be marked
        /// explicitly.
        /// </summary>
        public RpcResult()
        {
            IsSuccessfull = true;
        }

        /// <summary>
        /// Indicates whether RPC communication completed successfully
        /// </summary>
        public bool IsSuccessfull { get; set; }

        /// <summary>
        /// If RPC failed, this field would provide additional information as to why?
        /// </summary>
        public string ErrorReason { get; set; }

        /// <summary>
        /// ErrorReason prints as empty when unset.
        /// </summary>
        public override string ToString()
        {
            return string.Format("IsSuccessfull={0}, ErrorReason={1}", IsSuccessfull, ErrorReason);
        }

    }
}

/*
 * Authentication reply carrying a token and a timeout on top of RpcResponse's status fields, both
 * backed by JsonProperty-marked private members.
 */
using Newtonsoft.Json;
using System;

namespace Zalritro.RemoteProcess.Messaging.ResponseTypes
{
    [System.Serializable]
    public class AuthenticationResponse : RpcResponse
    {
        #region CONSTRUCTORS

        public AuthenticationResponse() : base()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor, so a token response starts successful with code
        /// 0.
        /// </summary>
        public AuthenticationResponse(byte[] token) : this()
        {
            Token = token;
        }

        /// <summary>
        /// A trackId response starts unsuccessful and carries no token.
        /// </summary>
        public AuthenticationResponse(Guid trackId) : base(trackId)
        {
        }

        #endregion

        #region PROPERTIES

        public byte[] Token
        {
            get { return Tk; }
            set { Tk = value; }
        }

        public TimeSpan Timeout
        {
            get { return To; }
            set { To = value; }
        }

        [JsonProperty]
        private byte[] Tk { get; set; }

        [JsonProperty]
        private TimeSpan To { get; set; }

        #endregion
    }
}

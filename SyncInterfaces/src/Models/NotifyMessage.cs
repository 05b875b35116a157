/*
 * Data-contract notification with an id, a type, data and a result. Create starts every message as
 * successful, and the Update overloads later record the outcome.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class NotifyMessage
    {
        public static NotifyMessage Create(string Id, NotifyMessageType type, string data = null)
        {
            return new NotifyMessage()
            {
                Id = Id,
                MessageType = type,
                Data = data,
                Success = true
            };
        }

        /// <summary>
        /// Leaves Data as it was.
        /// </summary>
        public void Update(bool success, string errorMessage)
        {
            this.Success = success;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Copies res.Data into both ErrorMessage and Data, so the same text serves as the payload
        /// on success and as the error on failure.
        /// </summary>
        public void Update(MultiParamResult res)
        {
            this.Success = res.Success;
            this.ErrorMessage = res.Data;
            this.Data = res.Data;
        }

        [DataMember]
        public NotifyMessageType MessageType { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}

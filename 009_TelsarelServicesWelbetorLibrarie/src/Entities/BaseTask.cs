/*
 * Serializable, audited task record with a type, status, instructions, batch placement, result
 * text, hash and signature. The ResultMessage setter clips long text to 255 characters.
 * GetJoinedComponents builds one string from an optional previous hash, the batch id, the numeric
 * type and the instructions. ToStringAlternate gives a JSON log form built from a mapped Task
 * copy.
 */
using Telsarel.Products.Libraries.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class BaseTask : IAuditedEntity
    {
        /// <summary>
        /// Signatures longer than this are cut to this many characters plus "..." in
        /// ToStringAlternate.
        /// </summary>
        public const int SIGNATURE_LOGGING_TRUNCATION_LENGTH = 40;

        [DataMember]
        public int Id { get; set; }

		private string _resultMessage;
		[MaxLength(255)]
		[DataMember]
		public string ResultMessage
		{
			get
			{
				return _resultMessage;
			}
			set
			{
				if (
					value != null
					&& value.Length > 255
					)
				{
					// 252 characters plus three dots gives exactly 255, matching MaxLength, so a
					// 300-character value is stored 255 long; null and short values pass through
					// unchanged.
					value = value.Substring(0, 252) + "...";
				}

				_resultMessage = value;
			}
		}

		[DataMember]
        public string ResultDetails { get; set; }

        [DataMember]
        public string BulkLabel { get; set; }

        [DataMember]
        public Guid? TaskGroupId { get; set; }

        [DataMember]
        public int? BatchId { get; set; }

        [DataMember]
        public int? BatchPosition { get; set; }

        [DataMember]
        public TaskType Type { get; set; }

        [DataMember]
        public TaskStatus Status { get; set; }

        [DataMember]
        public string Instructions { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }

        [DataMember]
        public string Hash { get; set; }

        public HashAlgorithm WelbetorTaskHashingAlgorithm()
        {
            // Each call returns a new SHA-512 instance.
            return new SHA512CryptoServiceProvider();
        }

        [DataMember]
        public string Signature { get; set; }

        internal string GetJoinedComponents(string previousTaskHash)
        {
            StringBuilder result = new StringBuilder();
            // Without a previous hash, the string starts directly with the batch id.
            if (previousTaskHash != null)
            {
                result.Append(previousTaskHash);
            }

            // A null BatchId appends nothing and Type goes in as its integer; e.g. previous hash
            // "h", BatchId 7, type 2 and instructions "x" give "h72x".
            result.Append(BatchId);
            result.Append((int) Type);
            result.Append(Instructions);

            return result.ToString();
        }

		public string ToStringAlternate(bool includeComponent = false, bool truncateSignature = true)
		{
			try
			{
				// Component is dropped and Signature shortened on the mapped Task, not on this
				// object's own properties.
				var task = AutoMapper.Map<Task>(this);
				if (!includeComponent)
				{
					task.Component = null;
				}

				if(truncateSignature && task.Signature != null && task.Signature.Length > SIGNATURE_LOGGING_TRUNCATION_LENGTH)
				{
					task.Signature = task.Signature.Substring(0, SIGNATURE_LOGGING_TRUNCATION_LENGTH) + "...";
				}

				return JsonConvert.SerializeObject(task);
			}
			catch (Exception)
			{
				// Any mapping or serialization failure returns this fixed text instead of
				// throwing.
				return "There was an error during ToStringAlternate operation.";
			}
		}
    }
}

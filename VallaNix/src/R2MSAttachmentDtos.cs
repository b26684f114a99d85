/*
 * Attachment and acknowledgement payloads. An acknowledgement records when and by whom it was
 * signed, with the signature image carried as an AttachmentDto.
 */
using Newtonsoft.Json;

namespace VallaNix
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class AttachmentDto
	{
		[JsonProperty("mimeType")]
		public string MimeType { get; set; }
		/// <summary>
		/// The JSON key "base64" maps to Content, so this property holds base64-encoded text rather
		/// than raw bytes.
		/// </summary>
		[JsonProperty("base64")]
		public string Content { get; set; }

		[JsonProperty("guid")]
		public string Guid { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class CustomerAcknowledgementDto
	{
		/// <summary>
		/// Sent under the key "dt" as a string. Its format is whatever the producer writes; no
		/// conversion happens here.
		/// </summary>
		[JsonProperty("dt")]
		public string SignTime { get; set; }
		[JsonProperty("signerName")]
		public string SignerName { get; set; }
		[JsonProperty("signature")]
		public AttachmentDto Signature { get; set; }
	}
}

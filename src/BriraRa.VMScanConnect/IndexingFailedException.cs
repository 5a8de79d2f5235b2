using System;
using System.Runtime.Serialization;

namespace BriraRa.VMScanConnect
{
	/// <summary>
	///     Exception for failed indexing.
	/// </summary>
	[Serializable]
	public class IndexingFailedException : Exception
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="IndexingFailedException" /> class.
		/// </summary>
		public IndexingFailedException()
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="IndexingFailedException" /> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public IndexingFailedException(string message) : base(message)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="IndexingFailedException" /> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="inner">The inner exception.</param>
		public IndexingFailedException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="IndexingFailedException" /> class.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected IndexingFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}

/*
 * Three exception types let callers of WebVideoHelper tell apart an unusable video URL, a network
 * failure and an HTTP error status. Each has the four usual System.Exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace BreakFast
{
	[Serializable]
	public class VideoUrlParseException : System.Exception
	{
		public VideoUrlParseException() { }

		public VideoUrlParseException(string message) : base(message) { }

		public VideoUrlParseException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// Runtime serialization uses this constructor to rebuild the exception, and the other two
		/// types repeat the pattern.
		/// </summary>
		public VideoUrlParseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	[Serializable]
	public class VideoNetworkException : System.Exception
	{
		public VideoNetworkException() { }

		public VideoNetworkException(string message) : base(message) { }

		public VideoNetworkException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		public VideoNetworkException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	[Serializable]
	public class VideoHttpException : System.Exception
	{
		public VideoHttpException() { }

		public VideoHttpException(string message) : base(message) { }

		public VideoHttpException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		public VideoHttpException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}

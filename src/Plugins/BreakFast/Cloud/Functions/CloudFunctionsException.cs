/*
 * Defines the error thrown when a Cloud Functions call fails, tagged with a
 * CloudFunctionsErrorType. The message is "Cloud Functions: " followed by the type's name, and the
 * parameterless constructor uses Unknown.
 */
using System;

namespace BreakFast.Cloud.Functions
{
	/////////////////////////////////////////////////////////////////
	public enum CloudFunctionsErrorType
	{
		Unknown,
		InvalidAccountToken,
		InvalidDocumentId,
	}

	/////////////////////////////////////////////////////////////////
	// Cloud Functions の呼び出しに失敗した
	[Serializable]
	public class CloudFunctionsException : Exception
	{
		public CloudFunctionsErrorType ErrorType { get; private set; }

		public CloudFunctionsException() : this(CloudFunctionsErrorType.Unknown) { }

		public CloudFunctionsException(CloudFunctionsErrorType errorType) : base("Cloud Functions: " + errorType)
		{
			ErrorType = errorType;
		}
	}
}

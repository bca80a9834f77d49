/*
 * Classifies a failure exception as a web protocol error, a timeout or anything else, and maps it
 * to an HTTP status code. The derived properties chain, so each cast runs only after
 * IsWebException has confirmed the type.
 */
using System;
using System.Net;

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
	public class WebRequestFailedEventArgs
	{
		public Exception Exception { get; private set; }
		public bool IsWebException { get { return Exception is WebException; } }
		public WebException WebException { get { return (IsWebException) ? (WebException)Exception : null; } }
		public bool IsProtocolError { get { return IsWebException && WebException.Status == WebExceptionStatus.ProtocolError; } }
		public bool IsTimeout { get { return IsWebException && WebException.Status == WebExceptionStatus.Timeout; } }

		public HttpStatusCode HttpStatus
		{
			get
			{
				// The real status is read only for protocol errors, where the server's response is
				// cast to an HttpWebResponse.
				if (IsProtocolError) return ((HttpWebResponse)WebException.Response).StatusCode;
				else if (IsTimeout) return HttpStatusCode.RequestTimeout;
				// Any other exception, or a web failure such as a name-resolution failure, reports
				// 400.
				return HttpStatusCode.BadRequest;
			}
		}

		public int HttpStatusInt { get { return (int)HttpStatus; } }

		public WebRequestFailedEventArgs(Exception exception)
		{
			Exception = exception;
		}
	}
}

/*
 * Exception carrying an HTTP status code; one constructor also sets a message, the other keeps the
 * default message.
 */
using System;
using System.Net;

namespace VallaNix {
	public class BackendException : Exception {
		public HttpStatusCode? StatusCode { get; private set; }

		public BackendException(HttpStatusCode statusCode, string message) : base(message) {
			StatusCode = statusCode;
		}

		public BackendException(HttpStatusCode statusCode) {
			StatusCode = statusCode;
		}
	}
}

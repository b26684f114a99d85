using System.Collections.Generic;
using System.Net;

namespace VallaNix {
	/// <summary>
	/// Holds a backend problem reply as key/value pairs, with shortcuts to its type, title and
	/// detail.
	/// </summary>
	public class BackendDictionaryException : BackendException {
		private const string StatusCodeKey = "__statusCode__";
		public Dictionary<string, string> Problem { get; private set; }

		/// <summary>
		/// Each shortcut returns null when the dictionary is null or lacks the key.
		/// </summary>
		public string ProblemType { get => (Problem?.ContainsKey("type") ?? false) ? Problem["type"] : null; }
		public string ProblemTitle { get => (Problem?.ContainsKey("title") ?? false) ? Problem["title"] : null; }
		public string ProblemDetail { get => (Problem?.ContainsKey("detail") ?? false) ? Problem["detail"] : null; }

		/// <summary>
		/// The problem as one value: its title, and as Description the detail, or the title when
		/// there is no detail.
		/// </summary>
		public (string Title, string Description) Dictionary { get => (ProblemTitle, ProblemDetail ?? ProblemTitle); }

		/// <summary>
		/// Mutates the caller's dictionary: the status code is added under a key outside the
		/// problem fields unless already present; a null dictionary throws here.
		/// </summary>
		public BackendDictionaryException(Dictionary<string, string> pProblem, HttpStatusCode statusCode) : base(statusCode, "Backend dictionary exception occurred. Read more info about an exception from Problem dictionary.") {
			// Take statusCode also in itself so it is easily accessible for any resolver details.
			// Add statusCode to pProblem undeneath a particular key that is not defined in rfc 7807
			if (!pProblem.ContainsKey(StatusCodeKey))
				pProblem.Add(StatusCodeKey, statusCode.ToString());

			Problem = pProblem;
		}

		public override string Message {
			get {
				string exceptionMsg = base.Message + System.Environment.NewLine + " Problem dictionary values: " + System.Environment.NewLine;

				if (Problem != null && Problem.Count > 0) {
					foreach (var problemPair in Problem) {
						// Only the values are listed, in dictionary order, so the injected status
						// code appears too.
						exceptionMsg = exceptionMsg + problemPair.Value + System.Environment.NewLine;
					}
				}
				return exceptionMsg;
			}
		}
	}
}

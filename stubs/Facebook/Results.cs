// Stand-in for the Facebook SDK's result interfaces, and the one result class the stand-in answers with.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	public interface IAppInviteResult : IResult
	{
	}

	// Every answer of the stand-in: either cancelled, or an error message; never any data.
	internal class StandInResult : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
	{
		public StandInResult(bool cancelled, string error)
		{
			Cancelled = cancelled;
			Error = error;
			ResultDictionary = new Dictionary<string, object>();
			RawResult = string.Empty;
		}

		public string Error { get; private set; }

		public IDictionary<string, object> ResultDictionary { get; private set; }

		public string RawResult { get; private set; }

		public bool Cancelled { get; private set; }

		public string PostId
		{
			get { return null; }
		}
	}
}

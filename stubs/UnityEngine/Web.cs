// Stand-in for UnityEngine's WWW and WWWForm: the form goes out as a real HTTP POST through the
// framework's HTTP client; the frames go on while it is under way.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) {
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
		readonly Task<string> request;
		string failure;

		internal static int inFlight;

		public WWW(string url, WWWForm form) {
			System.Threading.Interlocked.Increment(ref inFlight);
			request = Post(url, form);
		}

		async Task<string> Post(string url, WWWForm form) {
			try {
				HttpResponseMessage r = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
				string body = await r.Content.ReadAsStringAsync();
				if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
				return body;
			} catch (System.Exception e) {
				failure = e.Message;
				return string.Empty;
			} finally {
				System.Threading.Interlocked.Decrement(ref inFlight);
			}
		}

		public bool isDone { get { return request.IsCompleted; } }
		public string text { get { return isDone ? request.Result : string.Empty; } }
		public string error { get { return isDone ? failure : null; } }
	}
}

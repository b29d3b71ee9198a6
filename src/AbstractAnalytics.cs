using System.Collections;
using UnityEngine;

// Base of the analytics trackers: the session id of type T, and requests sent in the background
// through the coroutines of a MonoBehaviour (del); with debug set, each request and its answer are logged.
public abstract class AbstractAnalytics<T>
{
	public T sessionId;
	protected MonoBehaviour del;
	public bool debug;

	protected AbstractAnalytics(MonoBehaviour del)
	{
		this.del = del;
	}

	// A post body makes the request a POST; without one it is a GET.
	protected void AsyncHttpRequest(string url, string postBody)
	{
		if (del == null)
		{
			Debug.Log("Delegate is null! Cannot send analytics event");
			return;
		}
		del.StartCoroutine(HttpRequest(url, postBody, debug));
	}

	private static IEnumerator HttpRequest(string url, string postBody, bool debug)
	{
		if (debug)
		{
			Debug.Log("Analytics call: " + url + "\n" + postBody);
		}
		WWW request = string.IsNullOrEmpty(postBody) ? new WWW(url) : new WWW(url, System.Text.Encoding.UTF8.GetBytes(postBody));
		yield return request;
		if (debug || !string.IsNullOrEmpty(request.error))
		{
			Debug.Log("Analytics response: " + url + " " + (string.IsNullOrEmpty(request.error) ? "200" : request.error));
		}
		request.Dispose();
	}
}

/*
 * One HTTP session on System.Net.Http. Link sets the host, timeout and user agent; sendString
 * sends one request and returns the body text, recording whether an answer came, its status and,
 * without an answer, the reason.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;


namespace SOLNOTEC.Support
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECHttp : IDisposable
		{
		public const string		cGet = "GET";
		public const string		cPost = "POST";
		/// <summary>
		/// This content type is used when a body is given without one.
		/// </summary>
		public const string		cJson = "application/json";

		public Action<string>				onConsole;
		public Action<string, Exception>	onException;

		readonly bool		keepAlive;
		readonly HttpClient	client;


		//-----------------------------------------------------------------------
		public SOLNOTECHttp(bool keepAlive, bool followRedirects)
			{
			this.keepAlive = keepAlive;
			// The handler belongs to the client and is disposed with it.
			client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = followRedirects });
			}


		public bool		Answered { get; private set; }
		/// <summary>
		/// A 3xx status counts as answered but not succeeded; this can happen when redirects are
		/// not followed.
		/// </summary>
		public bool		Succeeded => Answered && Status >= 200 && Status < 300;
		public int		Status { get; private set; }
		public string	NoAnswerReason { get; private set; } = string.Empty;


		//-----------------------------------------------------------------------
		public void Link(string host, int timeoutSeconds, string userAgent)
			{
			onConsole?.Invoke("Link() " + host);
			// BaseAddress lets sendString take relative URLs. HttpClient refuses changes to
			// BaseAddress or Timeout after its first request, so Link must come before any send.
			client.BaseAddress = new Uri(host);
			client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
			if (!string.IsNullOrEmpty(userAgent))
				client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
			}


		//-----------------------------------------------------------------------
		public string sendString(string method, string url, string body, Dictionary<string, string> headers, string contentType)
			{
			onConsole?.Invoke("sendString() " + method + " " + url);
			// These are reset on every call, so they describe only the latest request.
			Answered = false;
			Status = 0;
			NoAnswerReason = string.Empty;

			try
				{
				using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url))
					{
					message.Headers.ConnectionClose = !keepAlive;
					foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
						message.Headers.TryAddWithoutValidation(header.Key, header.Value);
					// A null body sends no content, while an empty string sends empty content.
					if (body != null)
						message.Content = new StringContent(body, Encoding.UTF8, string.IsNullOrEmpty(contentType) ? cJson : contentType);

					// Send is synchronous and blocks the calling thread for up to the timeout.
					using (HttpResponseMessage response = client.Send(message))
						{
						// Any status counts as an answer, including 4xx and 5xx, and the body is
						// returned whatever the status.
						Answered = true;
						Status = (int)response.StatusCode;
						return response.Content.ReadAsStringAsync().Result;
						}
					}
				}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
				{
				// Network failures and timeouts are recorded without calling onException.
				NoAnswerReason = e.Message;
				}
			catch (Exception e)
				{
				NoAnswerReason = e.Message;
				// All other failures are recorded and also reported.
				onException?.Invoke("SOLNOTECHttp sendString()", e);
				}
			// An empty result can mean no answer or an empty body, so check Answered to tell
			// which.
			return string.Empty;
			}


		//-----------------------------------------------------------------------
		public void Dispose()
			{
			client.Dispose();
			}
		}
	}

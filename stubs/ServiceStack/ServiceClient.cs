// Stand-in for ServiceStack.Client's ServiceClient.Web types: a service client that sends requests over HTTP in the JSV format, and its error.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using ServiceStack.ServiceHost;
using ServiceStack.Text;

namespace ServiceStack.ServiceClient.Web
{
	/// <summary>
	/// Sends request DTOs to BaseUri: to the path of their [Route], else to the predefined
	/// {Format}/reply/{RequestName} (or {Format}/syncreply/{RequestName} with UseNewPredefinedRoutes off).
	/// GET carries the request in the query string, POST as the body; the reply body is read as the
	/// IReturn type. The session cookies the server sets are kept for later requests.
	/// </summary>
	public abstract class ServiceClientBase
	{
		private readonly CookieContainer cookieContainer = new CookieContainer();
		private HttpClient httpClient = null;
		private bool disableAutoCompression = false;

		protected ServiceClientBase(string baseUri)
		{
			BaseUri = baseUri;
		}

		public string BaseUri { get; set; }

		public bool UseNewPredefinedRoutes { get; set; }

		public bool DisableAutoCompression
		{
			get
			{
				return disableAutoCompression;
			}
			set
			{
				disableAutoCompression = value;
				httpClient = null;
			}
		}

		public abstract string Format { get; }

		public abstract string ContentType { get; }

		protected abstract string Serialize(object request);

		protected abstract object Deserialize(string text, Type type);

		public TResponse Get<TResponse>(IReturn<TResponse> request)
		{
			string url = UrlOf(request);
			string query = QueryStringSerializer.SerializeToString(request);
			if (!string.IsNullOrEmpty(query))
			{
				url += (url.Contains('?') ? "&" : "?") + query;
			}
			return Send<TResponse>(new HttpRequestMessage(HttpMethod.Get, url));
		}

		public TResponse Post<TResponse>(IReturn<TResponse> request)
		{
			var message = new HttpRequestMessage(HttpMethod.Post, UrlOf(request));
			message.Content = new StringContent(Serialize(request) ?? "", System.Text.Encoding.UTF8);
			message.Content.Headers.ContentType = new MediaTypeHeaderValue(ContentType) { CharSet = "utf-8" };
			return Send<TResponse>(message);
		}

		/// <summary>
		/// Posts a multipart form: one field for each property of the request, and the file as the part "upload".
		/// </summary>
		public TResponse PostFileWithRequest<TResponse>(string relativeOrAbsoluteUrl, Stream fileToUpload, string fileName, object request)
		{
			var form = new MultipartFormDataContent();
			if (request != null)
			{
				string query = QueryStringSerializer.SerializeToString(request);
				foreach (string pair in (query ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int index = pair.IndexOf('=');
					string name = WebUtility.UrlDecode(index < 0 ? pair : pair.Substring(0, index));
					string value = index < 0 ? "" : WebUtility.UrlDecode(pair.Substring(index + 1));
					form.Add(new StringContent(value), name);
				}
			}
			var file = new StreamContent(fileToUpload);
			file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
			form.Add(file, "upload", fileName);
			var message = new HttpRequestMessage(HttpMethod.Post, AbsoluteUrl(relativeOrAbsoluteUrl));
			message.Content = form;
			return Send<TResponse>(message);
		}

		private string UrlOf(object request)
		{
			var route = request.GetType().GetCustomAttributes<RouteAttribute>(true).FirstOrDefault();
			if (route != null)
			{
				return AbsoluteUrl(route.Path);
			}
			return AbsoluteUrl(Format + (UseNewPredefinedRoutes ? "/reply/" : "/syncreply/") + request.GetType().Name);
		}

		private string AbsoluteUrl(string relativeOrAbsoluteUrl)
		{
			if (relativeOrAbsoluteUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || relativeOrAbsoluteUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				return relativeOrAbsoluteUrl;
			}
			return BaseUri.TrimEnd('/') + "/" + relativeOrAbsoluteUrl.TrimStart('/');
		}

		private HttpClient HttpClient
		{
			get
			{
				if (httpClient == null)
				{
					var handler = new HttpClientHandler();
					handler.CookieContainer = cookieContainer;
					handler.UseCookies = true;
					handler.AutomaticDecompression = disableAutoCompression ? DecompressionMethods.None : DecompressionMethods.GZip | DecompressionMethods.Deflate;
					// The certificate check the app installs on ServicePointManager decides, as it did for HttpWebRequest.
					handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
						ServicePointManager.ServerCertificateValidationCallback != null
							? ServicePointManager.ServerCertificateValidationCallback(message, certificate, chain, errors)
							: errors == System.Net.Security.SslPolicyErrors.None;
					httpClient = new HttpClient(handler);
				}
				return httpClient;
			}
		}

		private TResponse Send<TResponse>(HttpRequestMessage message)
		{
			message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(ContentType));
			HttpResponseMessage response;
			try
			{
				response = HttpClient.Send(message);
			}
			catch (HttpRequestException e)
			{
				throw new WebException(e.Message, e, e.HttpRequestError == HttpRequestError.ConnectionError || e.HttpRequestError == HttpRequestError.NameResolutionError ? WebExceptionStatus.ConnectFailure : WebExceptionStatus.UnknownError, null);
			}
			using (response)
			{
				string body;
				using (var reader = new StreamReader(response.Content.ReadAsStream()))
				{
					body = reader.ReadToEnd();
				}
				if (!response.IsSuccessStatusCode)
				{
					throw WebServiceException.From(response, body, this);
				}
				if (string.IsNullOrWhiteSpace(body))
				{
					return default(TResponse);
				}
				return (TResponse)Deserialize(body, typeof(TResponse));
			}
		}

		internal ResponseStatus ReadResponseStatus(string body)
		{
			try
			{
				var error = (ErrorResponse)Deserialize(body, typeof(ErrorResponse));
				return error != null ? error.ResponseStatus : null;
			}
			catch
			{
				return null;
			}
		}

		internal class ErrorResponse
		{
			public ResponseStatus ResponseStatus { get; set; }
		}

		internal class ResponseStatus
		{
			public string ErrorCode { get; set; }
			public string Message { get; set; }
		}
	}

	/// <summary>
	/// The ServiceStack client that speaks JSV (ServiceStack.Text's TypeSerializer).
	/// </summary>
	public class JsvServiceClient : ServiceClientBase
	{
		public JsvServiceClient(string baseUri) : base(baseUri)
		{
		}

		public override string Format
		{
			get
			{
				return "jsv";
			}
		}

		public override string ContentType
		{
			get
			{
				return "application/jsv";
			}
		}

		protected override string Serialize(object request)
		{
			return TypeSerializer.SerializeToString(request, request.GetType());
		}

		protected override object Deserialize(string text, Type type)
		{
			return TypeSerializer.DeserializeFromString(text, type);
		}
	}

	/// <summary>
	/// An HTTP error reply: its status, and the error code and message of the ResponseStatus the server sent
	/// (the status text where it sent none).
	/// </summary>
	public class WebServiceException : Exception
	{
		public WebServiceException(string message) : base(message)
		{
		}

		public int StatusCode { get; set; }

		public string StatusDescription { get; set; }

		public string ErrorCode { get; set; }

		public string ErrorMessage { get; set; }

		public string ResponseBody { get; set; }

		internal static WebServiceException From(HttpResponseMessage response, string body, ServiceClientBase client)
		{
			var status = client.ReadResponseStatus(body);
			string description = response.ReasonPhrase;
			string errorMessage = status != null ? status.Message : null;
			return new WebServiceException(errorMessage ?? description)
			{
				StatusCode = (int)response.StatusCode,
				StatusDescription = description,
				ErrorCode = status != null && status.ErrorCode != null ? status.ErrorCode : description,
				ErrorMessage = errorMessage,
				ResponseBody = body
			};
		}
	}
}

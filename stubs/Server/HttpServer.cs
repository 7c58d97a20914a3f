// Replacement for the CRM server: the HTTP side. Listens on 127.0.0.1, routes each request DTO by its [Route] and by the predefined /{format}/reply/{Name} routes, reads GET query strings, JSV bodies and multipart uploads, keeps sessions by cookie and answers in JSV.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using ServiceStack.ServiceHost;
using ServiceStack.Text;
using ZENREREX.Mobile;

namespace ZENREREX.Server.Stub
{
	/// <summary>
	/// The session a login starts: its id (the ss-id cookie) and the user.
	/// </summary>
	public class Session
	{
		public string Id { get; set; }
		public User User { get; set; }
		public Store Store { get; set; }
	}

	/// <summary>
	/// A file posted with a request (PostFileWithRequest): the name it was sent under and its bytes.
	/// </summary>
	public class Upload
	{
		public string FileName { get; set; }
		public byte[] Data { get; set; }
	}

	public class HttpServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly Dictionary<string, Type> routes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<Type, MethodInfo> handlers = new Dictionary<Type, MethodInfo>();
		private readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();
		private Thread thread;

		public HttpServer(Store store, int port)
		{
			Store = store;
			Port = port;
			// A DTO property of a base type (a participant's UserOrGroup) arrives with the subclass's __type: the model's own types may come in.
			JsConfig.AllowRuntimeType = type => type.Assembly == typeof(AuthRequest).Assembly;
			foreach (Type type in typeof(AuthRequest).Assembly.GetTypes().Where(t => ResponseType(t) != null))
			{
				routes["/jsv/reply/" + type.Name] = type;
				routes["/jsv/syncreply/" + type.Name] = type;
				routes["/json/reply/" + type.Name] = type;
				foreach (RouteAttribute route in type.GetCustomAttributes<RouteAttribute>(true))
				{
					// A route path is matched only as written, so a route with {placeholders} in
					// it never matches a real request path and never fills the DTO from path
					// segments, unlike ServiceStack, which binds such segments to the DTO's
					// properties.
					routes[route.Path] = type;
				}
			}
			foreach (MethodInfo method in typeof(HttpServer).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)).Where(m => m.Name == "Handle"))
			{
				handlers[method.GetParameters()[0].ParameterType] = method;
			}
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public Store Store { get; }

		public int Port { get; }

		public static Type ResponseType(Type requestType)
		{
			Type returns = requestType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReturn<>));
			return returns != null ? returns.GetGenericArguments()[0] : null;
		}

		public void Start()
		{
			listener.Start();
			thread = new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = listener.GetContext();
					}
					catch (Exception)
					{
						break;
					}
					ThreadPool.QueueUserWorkItem(_ => Serve(context));
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		private void Serve(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				string path = request.Url.AbsolutePath.TrimEnd('/');
				var query = System.Web.HttpUtility.ParseQueryString(request.Url.Query);
				Session session = null;
				string sessionId = request.Cookies["ss-id"]?.Value ?? query["SessionId"];
				if (sessionId != null)
				{
					sessions.TryGetValue(sessionId, out session);
				}
				if (Downloads.Paths.Contains(path, StringComparer.OrdinalIgnoreCase))
				{
					if (session == null)
					{
						Error(response, 401, "Unauthorized", "Unauthorized");
						return;
					}
					byte[] data;
					string fileName;
					lock (Store)
					{
						data = Downloads.Serve(Store, path.TrimStart('/'), query, out fileName);
					}
					if (data == null)
					{
						Error(response, 404, "NotFound", "Not found");
						return;
					}
					response.ContentType = Downloads.ContentType(fileName);
					response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
					response.ContentLength64 = data.Length;
					response.OutputStream.Write(data, 0, data.Length);
					response.Close();
					return;
				}
				if (!routes.TryGetValue(path, out Type type))
				{
					Error(response, 404, "NotFound", "No route " + path);
					return;
				}
				bool json = path.StartsWith("/json/", StringComparison.OrdinalIgnoreCase);
				Upload upload;
				object dto = Read(request, type, query, json, out upload);
				if (dto is AuthRequest auth)
				{
					session = Login(auth);
					if (session == null)
					{
						Error(response, 401, "Invalid UserName or Password", "Invalid UserName or Password");
						return;
					}
					response.AppendCookie(new Cookie("ss-id", session.Id, "/"));
					response.AppendCookie(new Cookie("ss-pid", session.Id, "/"));
				}
				else if (session == null)
				{
					Error(response, 401, "Unauthorized", "Unauthorized");
					return;
				}
				Type responseType = ResponseType(type);
				string text;
				lock (Store)
				{
					// Answers share lists with the stored objects: they are written before the next request changes them.
					object result = Handle(dto, session, upload, responseType) ?? Activator.CreateInstance(responseType);
					text = json ? JsonSerializer.SerializeToString(result, responseType) : TypeSerializer.SerializeToString(result, responseType);
				}
				Write(response, text, json);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				try
				{
					Error(response, 500, "Exception", e.Message);
				}
				catch
				{
				}
			}
		}

		private object Handle(object dto, Session session, Upload upload, Type responseType)
		{
			if (!handlers.TryGetValue(dto.GetType(), out MethodInfo method))
			{
				// The modules Features.cs switches off (campaigns but for a contact's, tickets, opportunities, offers, orders): an empty answer.
				return Activator.CreateInstance(responseType);
			}
			var arguments = new List<object> { dto, session };
			if (method.GetParameters().Length > 2)
			{
				arguments.Add(upload);
			}
			try
			{
				return method.Invoke(null, arguments.ToArray());
			}
			catch (TargetInvocationException e)
			{
				// The client retries forever on any HTTP error, so a failure (a save refused, or one the handler did
				// not expect) is reported in the answer (Ok = false, Error) and on the console.
				Console.Error.WriteLine(dto.GetType().Name + ": " + e.InnerException);
				object result = Activator.CreateInstance(responseType);
				responseType.GetProperty("Error")?.SetValue(result, e.InnerException.Message);
				return result;
			}
		}

		private Session Login(AuthRequest auth)
		{
			Login login;
			User user;
			lock (Store)
			{
				login = Store.Logins.FirstOrDefault(l => string.Equals(l.UserName, auth.UserName, StringComparison.OrdinalIgnoreCase) && string.Equals(l.PasswordHash, auth.Password, StringComparison.OrdinalIgnoreCase));
				user = login != null ? Store.Find<User>(login.UserGuid) : null;
			}
			if (user == null)
			{
				return null;
			}
			var session = new Session { Id = Guid.NewGuid().ToString("N"), User = user, Store = Store };
			sessions[session.Id] = session;
			return session;
		}

		/// <summary>
		/// The request DTO: from the JSV (or JSON) body of a POST, from the fields of a multipart form (whose file part
		/// is the upload), or from the query string of a GET, each value in JSV.
		/// </summary>
		private static object Read(HttpListenerRequest request, Type type, System.Collections.Specialized.NameValueCollection query, bool json, out Upload upload)
		{
			upload = null;
			string contentType = request.ContentType ?? "";
			var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string key in query.AllKeys.Where(k => k != null))
			{
				fields[key] = query[key];
			}
			if (request.HttpMethod == "POST")
			{
				byte[] body;
				using (var memory = new MemoryStream())
				{
					request.InputStream.CopyTo(memory);
					body = memory.ToArray();
				}
				if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				{
					upload = Multipart.Read(body, contentType, fields);
				}
				else if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
				{
					var form = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
					foreach (string key in form.AllKeys.Where(k => k != null))
					{
						fields[key] = form[key];
					}
				}
				else if (body.Length > 0)
				{
					string text = Encoding.UTF8.GetString(body);
					return json || contentType.Contains("json") ? JsonSerializer.DeserializeFromString(text, type) : TypeSerializer.DeserializeFromString(text, type);
				}
			}
			object dto = Activator.CreateInstance(type);
			foreach (var field in fields)
			{
				PropertyInfo property = Model.Property(type, field.Key);
				if (property != null && field.Value != null)
				{
					property.SetValue(dto, TypeSerializer.DeserializeFromString(field.Value, property.PropertyType));
				}
			}
			return dto;
		}

		private static void Write(HttpListenerResponse response, string text, bool json)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			response.StatusCode = 200;
			response.ContentType = (json ? "application/json" : "application/jsv") + "; charset=utf-8";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
			response.Close();
		}

		private static void Error(HttpListenerResponse response, int status, string description, string message)
		{
			byte[] data = Encoding.UTF8.GetBytes("{ResponseStatus:{ErrorCode:" + (status == 401 && description == "Unauthorized" ? "Unauthorized" : status == 500 ? "Exception" : "Error") + ",Message:" + TypeSerializer.SerializeToString(message) + "}}");
			response.StatusCode = status;
			response.StatusDescription = description;
			response.ContentType = "application/jsv; charset=utf-8";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
			response.Close();
		}
	}

	/// <summary>
	/// multipart/form-data: the fields go into the field table, the file part is the upload.
	/// </summary>
	public static class Multipart
	{
		public static Upload Read(byte[] body, string contentType, Dictionary<string, string> fields)
		{
			string boundary = contentType.Split(';').Select(p => p.Trim()).First(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)).Substring(9).Trim('"');
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			Upload upload = null;
			int start = IndexOf(body, delimiter, 0);
			while (start >= 0)
			{
				start += delimiter.Length;
				if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
				{
					break;
				}
				start += 2;
				int end = IndexOf(body, delimiter, start);
				if (end < 0)
				{
					break;
				}
				int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
				int dataStart = headersEnd + 4;
				byte[] data = body.Skip(dataStart).Take(end - 2 - dataStart).ToArray();
				string disposition = headers.Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) ?? "";
				string name = Parameter(disposition, "name");
				string fileName = Parameter(disposition, "filename*") ?? Parameter(disposition, "filename");
				if (fileName != null)
				{
					if (fileName.StartsWith("utf-8''", StringComparison.OrdinalIgnoreCase))
					{
						fileName = Uri.UnescapeDataString(fileName.Substring(7));
					}
					upload = new Upload { FileName = fileName, Data = data };
				}
				else if (name != null)
				{
					fields[name] = Encoding.UTF8.GetString(data);
				}
				start = end;
			}
			return upload;
		}

		private static string Parameter(string header, string name)
		{
			foreach (string part in header.Split(';').Select(p => p.Trim()))
			{
				if (part.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
				{
					return part.Substring(name.Length + 1).Trim('"');
				}
			}
			return null;
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}
	}
}

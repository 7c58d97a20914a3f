// Stand-in for ServiceStack.Interfaces' ServiceHost types: the request marker IReturn<T> and the [Route] attribute.
using System;

namespace ServiceStack.ServiceHost
{
	/// <summary>
	/// Marks a request DTO with the type of its reply.
	/// </summary>
	public interface IReturn<T>
	{
	}

	/// <summary>
	/// The path a request DTO is sent to, relative to the client's BaseUri.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RouteAttribute : Attribute
	{
		public RouteAttribute(string path)
		{
			Path = path;
		}

		public string Path { get; set; }
	}
}

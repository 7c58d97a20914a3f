/*
 * Declares two empty marker attributes, each allowed once per property and not inherited.
 */
using System;

namespace ZENREREX.Mobile
{
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class IgnoreDifference : Attribute
	{
	}
	
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class Association : Attribute
	{
	}
}

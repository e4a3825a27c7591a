/*
 * Marker attribute that can be placed only on properties; it declares no members.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
	[AttributeUsage(AttributeTargets.Property)]
	public class AutoSerializeForceIncludeAttribute : Attribute
	{
	}
}

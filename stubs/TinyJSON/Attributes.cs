// Small working replacement for TinyJSON, written for this project from its callers in src/: the attributes that steer decoding and encoding.
using System;

namespace TinyJSON
{
	/// <summary>Decodes and encodes a non-public field as well.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class Include : Attribute { }

	/// <summary>Leaves a field out of decoding and encoding.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class Exclude : Attribute { }

	/// <summary>Marks a method run once Make has filled the object.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class AfterDecode : Attribute { }

	[Flags]
	public enum EncodeOptions
	{
		None = 0,
		PrettyPrint = 1,
		NoTypeHints = 2
	}
}

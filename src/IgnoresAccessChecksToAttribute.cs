using System;

namespace System.Runtime.CompilerServices;

#nullable enable

/// <summary>Instructs the Common Language Runtime to allow the attributed assembly to access all members (public, private, and protected) of the specified assembly, and all members of internal types within that assembly. This class cannot be inherited.</summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute
{
}

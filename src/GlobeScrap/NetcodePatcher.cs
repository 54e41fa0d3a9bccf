using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
#if NETSTANDARD2_1
using System.Runtime.CompilerServices;
#endif

namespace GlobeScrap.NetcodePatcher;

#pragma warning disable 1591
[AttributeUsage(AttributeTargets.Module)]
internal class NetcodePatchedAssemblyAttribute : Attribute { }
#pragma warning restore 1591

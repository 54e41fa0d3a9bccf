/*
 * Declares an empty static hook that Unity calls automatically at runtime startup.
 */
using Unity.Netcode;
using UnityEngine;

namespace __GEN
{
    internal class NetworkVariableSerializationHelper
    {
        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeSerialization()
        {
        }
    }
}

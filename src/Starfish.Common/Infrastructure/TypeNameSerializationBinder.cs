using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Starfish.Common.Infrastructure
{
    /// <summary>
    /// Writes a JSON $type as the type's full name alone, and resolves it only in the given assembly,
    /// so the JSON names no assembly and cannot create types from any other.
    /// </summary>
    public class TypeNameSerializationBinder : SerializationBinder
    {
        private readonly Assembly _assembly;

        public TypeNameSerializationBinder(Assembly assembly)
        {
            _assembly = assembly;
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = serializedType.FullName;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            return _assembly.GetTypeByName(typeName) ?? throw new SerializationException($"Unknown type '{typeName}'.");
        }
    }

    public static class TypeNameExtensions
    {
        /// <summary>
        /// The type of that full name in the assembly, or null.
        /// </summary>
        public static Type GetTypeByName(this Assembly assembly, string fullName)
        {
            return assembly.GetType(fullName, false);
        }
    }
}

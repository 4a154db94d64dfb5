/*
 * Restricts which types BinaryFormatter may create when DeltaDataFile and SignatureFile load
 * files. Each type name in the stream is resolved and checked, and any name that fails to resolve
 * or fails the check ends deserialization with SerializationException.
 */
using System;
using System.Runtime.Serialization;

namespace Fenriro.Delta {

    internal sealed class DeltaSerializationBinder : SerializationBinder {

        public override Type BindToType(string assemblyName, string typeName) {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type)) {
                throw new SerializationException("Type not allowed: " + typeName);
            }
            return type;
        }

        private static bool IsAllowed(Type type) {
            if (type.IsArray) {
                return IsAllowed(type.GetElementType());
            }
            // For a closed generic such as SortedDictionary<uint, List<BlockChecksum>>, each
            // argument is checked first: uint passes as a primitive, and List<BlockChecksum>
            // recurses into BlockChecksum. The open definition is then tested by namespace.
            if (type.IsGenericType && !type.IsGenericTypeDefinition) {
                foreach (Type argument in type.GetGenericArguments()) {
                    if (!IsAllowed(argument)) {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }
            return type.Assembly == typeof(DeltaSerializationBinder).Assembly
                || type.IsPrimitive
                || type == typeof(string)
                || type.Namespace == "System.Collections.Generic";
        }
    }
}

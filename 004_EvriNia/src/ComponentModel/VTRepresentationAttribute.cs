using System;

namespace EvriNia.ComponentModel
{
    /// <summary>
    /// The text of an enum value: the resource string of the given key in the given resources class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class VTRepresentationAttribute : Attribute
    {
        public VTRepresentationAttribute(Type resourceType, string resourceKey)
        {
            ResourceType = resourceType;
            ResourceKey = resourceKey;
        }

        public Type ResourceType { get; private set; }

        public string ResourceKey { get; private set; }
    }
}

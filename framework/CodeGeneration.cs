using System;

namespace BrariVan.Utility.CodeGeneration
{
    /// <summary>
    /// Marks a component method for the code generators, e.g. "visible".
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ComponentMethodTypeAttribute : Attribute
    {
        public ComponentMethodTypeAttribute(string methodType)
        {
            MethodType = methodType;
        }

        public string MethodType { get; private set; }
    }
}

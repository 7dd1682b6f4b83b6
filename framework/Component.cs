/*
 * Declares the life cycle a component's service instance implements, the serializable record an
 * instance reports about itself, the two ways an instance can run, and class attributes that tag a
 * component with its name and type strings.
 */
using System;

namespace BrariVan.Framework.Component
{
    /// <summary>
    /// The life cycle of a component's service instance.
    /// </summary>
    public interface IService : IDisposable
    {
        void OnInit(object initData);
        void OnReinit(object initData);
        void OnRegister();
        void OnRelease();
        void OnDispose();
        InstanceInformation GetInstanceInformation();
        bool IsRunning { get; }
    }

    /// <summary>
    /// What a service instance reports of itself.
    /// </summary>
    [Serializable]
    public class InstanceInformation
    {
        public string ComponentName { get; set; }
        public string InstanceType { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }

    public enum ComponentInstanceType
    {
        Native,
        WebService
    }

    /// <summary>
    /// AllowMultiple defaults to false, so a class carries at most one component name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ComponentNameAttribute : Attribute
    {
        public ComponentNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Also limited to one per class; the type is free text, not a ComponentInstanceType value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ComponentTypeAttribute : Attribute
    {
        public ComponentTypeAttribute(string type)
        {
            Type = type;
        }

        public string Type { get; private set; }
    }
}

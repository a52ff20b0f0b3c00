using System;
using Android.Content;
using Android.Locations;
using Autofac;

namespace Pelnetix
{
    /// <summary>
    /// Flags a property for dependency injection. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DependencyAttribute : Attribute { }
}

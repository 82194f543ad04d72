// Stand-in for Ninject 1.x: per-request constructor arguments and property values.
using System.Collections.Generic;

namespace Ninject.Core.Parameters
{
    /// <summary>Values handed to a single Get call.</summary>
    public interface IParameterCollection { }

    /// <summary>Constructor arguments and property values, matched by name.</summary>
    public class ParameterCollection : IParameterCollection
    {
        internal readonly Dictionary<string, object> ConstructorArguments = new Dictionary<string, object>();
        internal readonly Dictionary<string, object> PropertyValues = new Dictionary<string, object>();

        public ParameterCollection ConstructorArgument(string name, object value)
        {
            ConstructorArguments[name] = value;
            return this;
        }

        public ParameterCollection PropertyValue(string name, object value)
        {
            PropertyValues[name] = value;
            return this;
        }
    }

    /// <summary>Entry point of the fluent syntax: <c>With.Parameters.ConstructorArgument(...)</c>.</summary>
    public static class With
    {
        public static ParameterCollection Parameters
        {
            get { return new ParameterCollection(); }
        }
    }
}

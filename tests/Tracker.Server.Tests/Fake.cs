using System;
using System.Collections.Generic;
using System.Reflection;

namespace Tracker.Server.Tests
{
    /// <summary>
    /// Test helper: an implementation of any interface whose property getters answer the values
    /// given by name and whose other members do nothing and return defaults.
    /// </summary>
    public class Fake : DispatchProxy
    {
        private IDictionary<string, object> _values;

        public static T Of<T>(IDictionary<string, object> values = null) where T : class
        {
            var proxy = Create<T, Fake>();
            ((Fake)(object)proxy)._values = values ?? new Dictionary<string, object>();
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name.StartsWith("get_") && _values.TryGetValue(targetMethod.Name.Substring(4), out var value))
            {
                return value;
            }
            var type = targetMethod.ReturnType;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}

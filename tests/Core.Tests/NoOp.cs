using System;
using System.Reflection;

namespace Core.Tests
{
    /// <summary>
    /// Test helper: an implementation of any interface whose members do nothing and return
    /// defaults (used for the loggers the code under test writes to).
    /// </summary>
    public class NoOp : DispatchProxy
    {
        public static T Of<T>() where T : class => Create<T, NoOp>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var type = targetMethod.ReturnType;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}

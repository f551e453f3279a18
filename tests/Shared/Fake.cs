using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Tests.Shared
{
    /// <summary>
    /// Test helper: an implementation of any interface that answers the members named in Of (by
    /// method or property name, with the call's arguments) and returns defaults for the others.
    /// </summary>
    public class Fake : DispatchProxy
    {
        private Dictionary<string, Func<object[], object>> _answers;

        public static T Of<T>(params (string Member, Func<object[], object> Answer)[] answers) where T : class
        {
            var fake = Create<T, Fake>();
            ((Fake)(object)fake)._answers = answers.ToDictionary(a => a.Member, a => a.Answer);
            return fake;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name.StartsWith("get_") ? targetMethod.Name.Substring(4) : targetMethod.Name;
            if (_answers.TryGetValue(name, out var answer))
            {
                return answer(args);
            }

            var type = targetMethod.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}

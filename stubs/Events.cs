// Stand-in for UnityEngine.Events: UnityEvent and UnityEvent<T>, with persistent calls (the ones a
// scene or prefab wires to a method by name, cloned with their object).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool useDynamicArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(object dynamicArgument, bool hasDynamic)
        {
            foreach (var call in m_PersistentCalls.ToList())
            {
                Object target = call.target;
                if (target == null) continue;
                object arg = call.useDynamicArgument && hasDynamic ? dynamicArgument : call.argument;
                var methods = Engine.Methods(target.GetType(), call.methodName);
                var m = arg is null
                    ? methods.FirstOrDefault(x => x.GetParameters().Length == 0)
                    : methods.FirstOrDefault(x => x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(arg))
                      ?? methods.FirstOrDefault(x => x.GetParameters().Length == 1 && x.GetParameters()[0].HasDefaultValue)
                      ?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
                if (m is null)
                {
                    Debug.LogError("Missing method " + call.methodName + " on " + target.GetType().Name);
                    continue;
                }
                var ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : ps.Select((p, i) => i == 0 && arg is not null && p.ParameterType.IsInstanceOfType(arg) ? arg : p.DefaultValue).ToArray();
                m.Invoke(target, args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke() => InvokePersistent(null, false);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokePersistent(arg0, true);
    }
}

// Stand-in for PostSharp, a compile-time weaver that is not served here. It holds only the types the
// project's aspects are written against; no weaver runs, so the aspects stay plain attributes and a
// caller (a test) drives them the way the weaver would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace PostSharp.Aspects
{
    [Serializable]
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void RuntimeInitialize(MethodBase method) { }

        public virtual void OnEntry(MethodExecutionArgs args) { }

        public virtual void OnSuccess(MethodExecutionArgs args) { }

        public virtual void OnExit(MethodExecutionArgs args) { }

        public virtual void OnException(MethodExecutionArgs args) { }
    }

    public enum FlowBehavior
    {
        Default,
        Continue,
        RethrowException,
        Return,
        ThrowException
    }

    public class MethodExecutionArgs
    {
        public MethodExecutionArgs(object instance, Arguments arguments)
        {
            Instance = instance;
            Arguments = arguments;
        }

        public object Instance { get; private set; }

        public Arguments Arguments { get; private set; }

        public MethodBase Method { get; set; }

        public object ReturnValue { get; set; }

        public Exception Exception { get; set; }

        public FlowBehavior FlowBehavior { get; set; }

        public object MethodExecutionTag { get; set; }
    }

    /// <summary>
    /// The arguments of one call, in parameter order.
    /// </summary>
    public class Arguments : IEnumerable<object>
    {
        private readonly object[] _values;

        public Arguments(params object[] values)
        {
            _values = values ?? new object[0];
        }

        public int Count { get { return _values.Length; } }

        public object GetArgument(int index)
        {
            return _values[index];
        }

        public IEnumerator<object> GetEnumerator()
        {
            return ((IEnumerable<object>)_values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace PostSharp.Patterns.Diagnostics
{
    /// <summary>
    /// Marks a member for the weaver's logging; without the weaver it does nothing.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class Log : Attribute
    {
    }
}

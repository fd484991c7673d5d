/*
 * Fake<T> is a RealProxy whose transparent proxy implements T. Every call is logged in Calls by
 * method name, with property getters appearing as "get_Name". add_ and remove_ calls combine into
 * or remove from a stored handler kept under the event name, so that Raise can invoke it. Any
 * other call returns the answer registered under its name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace BrariRen.Tests
{
    /// <summary>
    /// A fake of one of the designer's service interfaces, which the Web Forms designer would hand
    /// in: members answer from a table, events are kept so that a test can raise them, and every
    /// call is counted.
    /// </summary>
    internal sealed class Fake<T> : RealProxy
    {
        private readonly Dictionary<string, Func<object[], object>> m_answers = new Dictionary<string, Func<object[], object>>();
        private readonly Dictionary<string, Delegate> m_events = new Dictionary<string, Delegate>();
        public readonly List<string> Calls = new List<string>();

        public Fake() : base(typeof(T))
        {
        }

        public T Object
        {
            get { return (T)this.GetTransparentProxy(); }
        }

        public Fake<T> Answer(string member, Func<object[], object> answer)
        {
            // Registering the same member again replaces the previous answer; returning this lets
            // Answer calls be chained.
            this.m_answers[member] = answer;
            return this;
        }

        public void Raise(string name, object sender, EventArgs e)
        {
            Delegate handler;
            // Raising an event that has no handler does nothing.
            if (this.m_events.TryGetValue(name, out handler) && handler != null)
                handler.DynamicInvoke(sender, e);
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            string name = call.MethodName;
            this.Calls.Add(name);
            Delegate handler;
            // Skipping up to the first '_' turns "add_ComponentRename" into "ComponentRename"; a
            // name without '_' is looked up whole and the handler goes unused.
            this.m_events.TryGetValue(name.Substring(name.IndexOf('_') + 1), out handler);
            object result = null;
            Func<object[], object> answer;
            if (name.StartsWith("add_"))
                this.m_events[name.Substring(4)] = Delegate.Combine(handler, (Delegate)call.Args[0]);
            else if (name.StartsWith("remove_"))
                this.m_events[name.Substring(7)] = Delegate.Remove(handler, (Delegate)call.Args[0]);
            else if (this.m_answers.TryGetValue(name, out answer))
                result = answer(call.Args);
            Type returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            // A value type with no answer gets its default, so get_DesignMode without an answer
            // gives false; void is left out, and reference types stay null.
            if (result == null && returnType.IsValueType && returnType != typeof(void))
                result = Activator.CreateInstance(returnType);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}

/*
 * Keeps a shared stack of EventHandler delegates and runs each of them when the current AppDomain
 * unloads or the process exits. Callers register through AddHandler on the static
 * _ModuleUninitializer instance, whose private constructor hooks SingletonDomainUnload to both
 * events. Registration and the run take the same static lock, so no handler can be pushed while
 * the stack is being walked. Because the type is a Stack, handlers run last-in, first-out.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : System.Collections.Stack
    {
        private static object _lock = new object();

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool taken = false;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // This overload sets taken only once the lock is really held, so the finally block
                // releases it only in that case.
                Monitor.Enter(_lock, ref taken);

                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (taken)
                    Monitor.Exit(_lock);
            }
        }

        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [SecurityCritical]
        static ModuleUninitializer()
        {
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            // The stack is never emptied by a run, so every raise of either event walks all
            // handlers again.
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool taken = false;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(_lock, ref taken);

                // Stack enumeration starts at the most recently pushed handler and ends at the
                // first one.
                foreach ( EventHandler handler in this )
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (taken)
                    Monitor.Exit(_lock);
            }
        }
    }
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}

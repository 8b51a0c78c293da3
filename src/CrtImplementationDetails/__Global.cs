/*
 * Defines exception types that report a failed module load, one of which carries a second
 * exception raised while handling the first. It also defines a process-wide stack of shutdown
 * handlers. ModuleUninitializer is a singleton whose constructor subscribes to DomainUnload and
 * ProcessExit. AddHandler pushes handlers under a shared lock, and at unload every handler runs
 * under the same lock, newest first. Both lock sites acquire the lock inside a finally, with Enter
 * reporting success through lockTaken, so the outer finally releases the lock only if it was
 * really taken.
 */
using System;
using System.Collections.Generic;

namespace CrtImplementationDetails
{
    /// <summary>
    /// Inside this namespace the class name hides System.Exception, which is why base types and
    /// parameters are written as System.Exception in full.
    /// </summary>
    [Serializable]
    class Exception : System.Exception
    {
        protected Exception(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public Exception(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public Exception(string message)
            : base(message)
        {
        }

    }

    [Serializable]
    class ModuleLoadException : System.Exception
    {
        /// <summary>
        /// Message text for a failure raised while the primary load failure was being handled.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ModuleLoadException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public ModuleLoadException(string message)
            : base(message)
        {
        }


    }

    /// <summary>
    /// Keeps two causes: InnerException holds the primary failure, and NestedException holds the
    /// one thrown while handling it.
    /// </summary>
    [Serializable]
    class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private System.Exception nested;
        /// <summary>
        /// Placeholders are {0} the exception type, {1} the message, {2} the primary (inner)
        /// exception text and {3} the nested exception text.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        protected ModuleLoadExceptionHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context)
        {
            // Reads back the value GetObjectData stored under the same "NestedException" key; both
            // sides must use matching keys.
            this.NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public System.Exception NestedException
        {
            get
            {
                return this.nested;
            }
            set
            {
                this.nested = value;
            }
        }
        public override string ToString()
        {
            // A missing inner or nested exception becomes an empty string, so both framed sections
            // always appear. For example, with no nested exception the output ends with the start
            // and end markers around an empty line.
            string inner = (this.InnerException != null) ? this.InnerException.ToString() : string.Empty;
            string nestedText = (this.NestedException != null) ? this.NestedException.ToString() : string.Empty;
            return string.Format(formatString, this.GetType(), this.Message ?? string.Empty, inner, nestedText);
        }

        [System.Security.SecurityCritical]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored with System.Exception as its declared type, the same type the deserializing
            // constructor asks for.
            info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
        }
    }

    /// <summary>
    /// A Stack of EventHandler delegates. The static field creates the single instance during type
    /// initialization, which hooks the shutdown events.
    /// </summary>
    class ModuleUninitializer : System.Collections.Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so a handler cannot be pushed while the
        /// stack is being run.
        /// </summary>
        private static object @lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [System.Security.SecuritySafeCritical]

        internal void AddHandler(System.EventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                // The empty try with Enter in its finally keeps the acquisition from being
                // interrupted part-way, and Enter sets lockTaken at the moment the lock is held.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                }
                finally
                {
                    System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                }
                // Prepares the handler for constrained execution before it is stored, because it
                // is later invoked during shutdown.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }
        [System.Security.SecurityCritical]
        static ModuleUninitializer()
        {
        }

        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // One delegate is subscribed to both events, so either app domain unload or process
            // exit runs the whole handler stack.
            System.EventHandler value = new System.EventHandler(this.SingletonDomainUnload);
            System.AppDomain.CurrentDomain.DomainUnload += value;
            System.AppDomain.CurrentDomain.ProcessExit += value;
        }

        [System.Runtime.ConstrainedExecution.PrePrepareMethod]
        [System.Security.SecurityCritical]

        private void SingletonDomainUnload(object source, System.EventArgs arguments)
        {
            bool lockTaken = false;
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                }
                finally
                {
                    System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                }
                // Stack enumeration starts at the top, so handlers run newest first: if A then B
                // were added, B runs before A. If a handler throws, the rest are skipped, and the
                // finally blocks still release the lock.
                System.Collections.IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        System.EventHandler eventHandler = (System.EventHandler)enumerator.Current;
                        eventHandler(source, arguments);
                    }
                }
                finally
                {
                    // The enumerator is disposed only when it implements IDisposable.
                    System.IDisposable disposable;
                    if ((disposable = (enumerator as System.IDisposable)) != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }


    }
}

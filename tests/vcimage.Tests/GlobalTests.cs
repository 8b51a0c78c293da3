/*
 * Tests the CrtImplementationDetails types: the exceptions' messages, inner and nested exceptions,
 * report text and binary serialization, and the ModuleUninitializer singleton, whose handlers run
 * at domain unload.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using CrtImplementationDetails;
using Xunit;

namespace vcimage.Tests
{
    public class ModuleLoadExceptionTests
    {
        [Fact]
        public void HandlerExceptionReportFramesPrimaryAndNested()
        {
            var primary = new InvalidOperationException("primary");
            var nested = new ArgumentException("nested");
            string report = new ModuleLoadExceptionHandlerException("failed", primary, nested).ToString();
            // The report frames each exception's own text between start and end markers joined by
            // "\n".
            Assert.Contains("--- Start of primary exception ---\n" + primary + "\n--- End of primary exception ---", report);
            Assert.Contains("--- Start of nested exception ---\n" + nested + "\n--- End of nested exception ---", report);
            // With null exceptions the markers are still written, with empty text between them.
            Assert.Equal("\nCrtImplementationDetails.ModuleLoadExceptionHandlerException: failed\n--- Start of primary exception ---\n\n--- End of primary exception ---\n\n--- Start of nested exception ---\n\n--- End of nested exception ---\n",
                new ModuleLoadExceptionHandlerException("failed", null, null).ToString());
        }

        [Fact]
        public void SerializationKeepsTheNestedException()
        {
            var stream = new MemoryStream();
            // A BinaryFormatter round trip must bring back NestedException as well as Message and
            // InnerException.
            new BinaryFormatter().Serialize(stream, new ModuleLoadExceptionHandlerException("failed", new System.Exception("primary"), new System.Exception("nested")));
            stream.Position = 0;
            var copy = (ModuleLoadExceptionHandlerException)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(("failed", "primary", "nested"), (copy.Message, copy.InnerException.Message, copy.NestedException.Message));
        }

        [Fact]
        public void LoadExceptionsKeepMessageAndInner()
        {
            var inner = new System.Exception("inner");
            // Both exception types go through the same check.
            foreach (System.Exception e in new System.Exception[] { new ModuleLoadException("failed", inner), new CrtImplementationDetails.Exception("failed", inner) })
                Assert.Equal(("failed", inner), (e.Message, e.InnerException));
        }
    }

    public class ModuleUninitializerTests
    {
        // Runs in the second domain: adds handlers that append their names to the file it was given.
        static void AddRecorders()
        {
            // The second domain has its own static state, so the path reaches it through SetData
            // and GetData.
            string file = (string)AppDomain.CurrentDomain.GetData("file");
            foreach (string name in new[] { "A", "B", "C" })
                ModuleUninitializer._ModuleUninitializer.AddHandler((s, e) => File.AppendAllText(file, name));
        }

        [Fact]
        public void DomainUnloadRunsEveryHandlerNewestFirst()
        {
            string file = Path.GetTempFileName();
            // Reusing this domain's SetupInformation lets the new domain find the test assembly.
            AppDomain domain = AppDomain.CreateDomain("unloaded", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("file", file);
            domain.DoCallBack(AddRecorders);
            AppDomain.Unload(domain);
            // Handlers were added in the order A, B, C, so "CBA" shows they run newest first.
            Assert.Equal("CBA", File.ReadAllText(file));
        }

        [Fact]
        public void ThrowingHandlerSkipsOlderOnesAndReleasesTheLock()
        {
            // This singleton belongs to the test's own domain, so the finally block clears it.
            ModuleUninitializer handlers = ModuleUninitializer._ModuleUninitializer;
            bool olderRan = false;
            handlers.AddHandler((s, e) => olderRan = true);
            // Added last, this handler runs first, and its throw must stop the older one from
            // running.
            handlers.AddHandler((s, e) => throw new InvalidOperationException());
            try
            {
                MethodInfo unload = typeof(ModuleUninitializer).GetMethod("SingletonDomainUnload", BindingFlags.NonPublic | BindingFlags.Instance);
                // Reflection wraps the handler's exception in TargetInvocationException.
                Assert.Throws<TargetInvocationException>(() => unload.Invoke(handlers, new object[] { null, EventArgs.Empty }));
                Assert.False(olderRan);
                // AddHandler on another thread would block if the unload had kept the lock; a
                // background thread cannot keep the process alive if it hangs.
                var adder = new Thread(() => handlers.AddHandler((s, e) => { })) { IsBackground = true };
                adder.Start();
                Assert.True(adder.Join(5000));
            }
            finally
            {
                // Clearing keeps these handlers from running when this domain really unloads and
                // from affecting other tests.
                handlers.Clear();
            }
        }
    }
}

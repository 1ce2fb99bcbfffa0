using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using Backend;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cytedex.Tests
{
    /// <summary>
    /// One backend stand-in per test process, with the network pointed at it as the host does.
    /// </summary>
    public static class TestBackend
    {
        private static readonly object _lock = new object();
        private static BackendServer _server;

        /// <summary>
        /// Each test run starts as a new install, inside an application as on the phone.
        /// </summary>
        [ModuleInitializer]
        internal static void NewInstall()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("cytedex-tests").FullName);
            new Application();
        }

        public static BackendServer Server
        {
            get
            {
                lock (_lock)
                {
                    if (_server == null)
                    {
                        _server = new BackendServer().Start();
                        _server.UseAsProxy();
                    }
                    return _server;
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Net;
using Microsoft.Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuzhouBus.Tests
{
    /// <summary>
    /// Drives the app on the emulator as a user does from the start command, with the bus server
    /// stand-in behind the default web proxy; each start gets a new storage folder unless given one.
    /// </summary>
    static class Phone
    {
        static Phone()
        {
            var port = BusServer.Program.Start(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lines.txt"));
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        public static string Store { get; private set; }

        public static string Start(string store = null)
            => Emulator.Start(typeof(App).Assembly, Store = store ?? Path.Combine(Path.GetTempPath(), "SuzhouBus.Tests", Guid.NewGuid().ToString()));

        public static string Restart()
        {
            Emulator.Touch("quit");
            return Start(Store);
        }

        public static string Touch(string touch) => Emulator.Touch(touch);

        public static string Search(string number)
        {
            Touch("type txtBusNum " + number);
            return Touch("tap 查询");
        }
    }
}

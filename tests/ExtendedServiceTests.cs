/*
 * Tests drive the program side through ExtendedServiceDevice and the device side through
 * ControlStackDevice, both talking to the backend that TestHost.Start brings up. Connected
 * subscribes ReceiveEvent into a blocking queue and then connects to the string service. Next
 * takes from that queue with a timeout and returns null when nothing came, so tests can assert
 * both an event and its absence. Online builds on Connected: the remote requests service 0, and
 * Online waits for the resulting Online event. One test repeats this in an application domain of
 * its own, because Host.Stop ends the backend.
 */
using System;
using System.Collections.Concurrent;
using Crestron.Infrastructure;
using Crestron.SimplSharp;
using SimplSharpExample;
using Xunit;

namespace SimplSharpCore.Tests
{
    /// <summary>Each test uses a device IP id of its own: the backend keeps device groups and granted services for the program's life.</summary>
    public class ExtendedServiceTests
    {
        private const eCrestronExtendedService Strings = eCrestronExtendedService.StringService;
        private const CrestronStringEncoding Ascii = CrestronStringEncoding.eEncodingASCII;
        /// <summary>
        /// Filled from the ReceiveEvent handler and drained by Next. xUnit creates a new class
        /// instance for each test, so every test gets an empty queue.
        /// </summary>
        private readonly BlockingCollection<ExtendedServiceEventArgs> _events = new BlockingCollection<ExtendedServiceEventArgs>();

        /// <summary>
        /// Runs for every test instance, so each test starts the shared host before touching a
        /// device.
        /// </summary>
        public ExtendedServiceTests() { TestHost.Start(); }

        private ExtendedServiceEventArgs Next(int timeoutInMs = 2000)
        {
            ExtendedServiceEventArgs args;
            // When the timeout expires, TryTake leaves args null. Next(100) and Next(200) use this
            // to show that no event arrived, and Next(0) checks only what is already queued.
            _events.TryTake(out args, timeoutInMs);
            return args;
        }

        private ExtendedServiceDevice Connected(uint ipId)
        {
            var device = new ExtendedServiceDevice(ipId);
            // The handler is attached before Connect. An Online event raised during Connect, as
            // for the second device on an active service, is therefore already queued.
            device.ReceiveEvent += (d, args) => _events.Add(args);
            device.Connect(Strings);
            return device;
        }

        private ExtendedServiceDevice Online(uint ipId, out ControlStackDevice remote)
        {
            ExtendedServiceDevice device = Connected(ipId);
            remote = ControlStack.Device(ipId);
            // A request for 0 is the one the backend grants.
            // OnlyAStartRequestForTheStringServiceIsGranted shows that other requests get no
            // answer.
            remote.RequestService(0);
            Assert.Equal(eExtendedServiceEventType.Online, Next().Type);
            return device;
        }

        [Fact]
        public void ConnectGoesOnlineWhenTheDevicesRequestArrives()
        {
            ExtendedServiceDevice device = Connected(0x11);
            ControlStackDevice remote = ControlStack.Device(0x11);
            // After Connect but before any request, the remote already sees a user in its device
            // group, while the device itself stays offline.
            Assert.Equal(EX_SERVICE_INTERFACE_STATUS_TYPES.USER_CONNECTED_IN_DEV_GROUP, remote.Status);
            Assert.False(device.IsOnline);

            remote.RequestService(0);
            ExtendedServiceEventArgs args = Next();
            Assert.Equal(eExtendedServiceEventType.Online, args.Type);
            Assert.Equal(Strings, args.Service);
            Assert.True(device.IsOnline);
            // The remote records the backend's response to the granted request. For id 0x11 the
            // expected value's leading byte matches the id, as 0x19000006 does for 0x19 below.
            Assert.Equal(0x11000006u, remote.Response);
        }

        [Fact]
        public void StringFromTheDeviceReachesReceiveEventWholeOrSplit()
        {
            ControlStackDevice remote;
            Online(0x12, out remote);

            remote.SendString(7, "hello", Ascii);
            ExtendedServiceEventArgs args = Next();
            Assert.Equal(eExtendedServiceEventType.String, args.Type);
            Assert.Equal(7u, args.Channel);
            Assert.Equal("hello", args.StringValue);
            Assert.Equal(Ascii, args.IncomingStringEncoding);

            // Unlike the first send, this one passes a further argument of 6. The test still
            // expects a single String event carrying the whole non-ASCII text and UTF-16 encoding,
            // and Next(100) then confirms that no second event follows.
            remote.SendString(300, "h\u00e9llo w\u00f6rld \u20ac", CrestronStringEncoding.eEncodingUTF16, 6);
            args = Next();
            Assert.Equal(300u, args.Channel);
            Assert.Equal("h\u00e9llo w\u00f6rld \u20ac", args.StringValue);
            Assert.Equal(CrestronStringEncoding.eEncodingUTF16, args.IncomingStringEncoding);
            Assert.Null(Next(100));
        }

        [Fact]
        public void SendStringReachesTheDevice()
        {
            ControlStackDevice remote;
            ExtendedServiceDevice device = Online(0x13, out remote);
            device.SendString(3, "hi there", Ascii);
            uint channel;
            Assert.Equal("hi there", remote.ReadString(out channel));
            Assert.Equal(3u, channel);
        }

        [Fact]
        public void DisposeEndsTheService()
        {
            ControlStackDevice remote;
            ExtendedServiceDevice device = Online(0x14, out remote);
            // Dispose does four things: the device goes offline, the remote's status and response
            // reset, SendString throws, and strings the remote sends afterwards raise no event.
            device.Dispose();
            Assert.False(device.IsOnline);
            Assert.Equal(EX_SERVICE_INTERFACE_STATUS_TYPES.NO_USER_IN_DEV_GROUP, remote.Status);
            Assert.Equal(0u, remote.Response);
            Assert.Throws<InvalidOperationException>(() => device.SendString(1, "x", Ascii));
            remote.SendString(1, "late", Ascii);
            Assert.Null(Next(200));
        }

        /// <summary>
        /// Host.Stop() raises Stopping for the whole program and the backend shuts down for good, so
        /// this runs in an application domain of its own: its own start, backend, queues and stack.
        /// </summary>
        [Fact]
        public void StoppingEndsTheService()
        {
            // The domain's base folder is the one holding the test assembly, so it can load
            // TestHost and the code under test.
            AppDomain domain = AppDomain.CreateDomain("stopping", null,
                new AppDomainSetup { ApplicationBase = System.IO.Path.GetDirectoryName(typeof(TestHost).Assembly.Location) });
            try
            {
                domain.DoCallBack(StopInOwnDomain);
                // StopInOwnDomain builds this string from four results. Reading "True False 0
                // null": online before Stop, offline after it, no event queued, and no string
                // reaching the remote.
                Assert.Equal("True False 0 null", domain.GetData("result"));
            }
            finally
            {
                // Unloading the domain discards its stopped backend, whether or not the assertion
                // passed.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Static, so DoCallBack needs no instance from the calling domain. Its only output goes
        /// back through SetData.
        /// </summary>
        private static void StopInOwnDomain()
        {
            // Constructing the test class calls TestHost.Start inside this domain, which gives it
            // a backend of its own.
            var test = new ExtendedServiceTests();
            ControlStackDevice remote;
            ExtendedServiceDevice device = test.Online(0x15, out remote);
            bool before = device.IsOnline;
            Host.Stop();
            remote.SendString(1, "late", Ascii);
            // Unlike after Dispose, SendString must not throw here, or DoCallBack would fail. The
            // remote must also not receive the string.
            device.SendString(1, "x", Ascii);
            uint channel;
            AppDomain.CurrentDomain.SetData("result", string.Format("{0} {1} {2} {3}",
                before, device.IsOnline, test.Next(200) == null ? 0 : 1, remote.ReadString(out channel, 200) ?? "null"));
        }

        [Fact]
        public void BoolAndUShortAreNotSupportedAndConnectGivesItsErrors()
        {
            var device = new ExtendedServiceDevice(0x16);
            Assert.Throws<NotSupportedException>(() => device.SendBool(1, true));
            Assert.Throws<NotSupportedException>(() => device.SendUShort(1, 2));
            // NoServiceRegistered is rejected as out of range before any connection is made.
            Assert.Throws<ArgumentOutOfRangeException>(() => device.Connect(eCrestronExtendedService.NoServiceRegistered));

            device.Connect(Strings);
            // A second Connect on the same device fails with this message. After Dispose, Connect
            // still throws.
            Assert.Contains("is already registered or connected", Assert.Throws<InvalidOperationException>(() => device.Connect(Strings)).Message);
            device.Dispose();
            Assert.Throws<InvalidOperationException>(() => device.Connect(Strings));
        }

        [Fact]
        public void ASecondDeviceJoinsAnActiveServiceUntilTheDeviceGoesOffline()
        {
            ControlStackDevice remote;
            ExtendedServiceDevice first = Online(0x17, out remote);
            // A second device connecting to an id whose service is already granted goes online at
            // once. Its Online event is queued during Connect, so Next(0) need not wait.
            ExtendedServiceDevice second = Connected(0x17);
            Assert.True(second.IsOnline);
            Assert.Equal(eExtendedServiceEventType.Online, Next(0).Type);

            // GoOffline raises one event per connected device. Both events have type Online even
            // though IsOnline turns false, so the type alone does not show the direction. A device
            // connected afterwards starts offline.
            remote.GoOffline();
            Assert.Equal(eExtendedServiceEventType.Online, Next().Type);
            Assert.Equal(eExtendedServiceEventType.Online, Next().Type);
            Assert.False(first.IsOnline || second.IsOnline);
            Assert.False(Connected(0x17).IsOnline);
        }

        [Fact]
        public void OnlyAStartRequestForTheStringServiceIsGranted()
        {
            ExtendedServiceDevice device = Connected(0x18);
            ControlStackDevice remote = ControlStack.Device(0x18);
            // Neither request is granted: a request for 0 with a further argument of 0, or a
            // request for 1. Both produce no event, leave the device offline and leave the
            // response at 0.
            remote.RequestService(0, 0);
            remote.RequestService(1);
            Assert.Null(Next(200));
            Assert.False(device.IsOnline);
            Assert.Equal(0u, remote.Response);
        }

        [Fact]
        public void StatusAndResponseReportThatTheyWereSent()
        {
            // The device is only constructed, never connected. For id 0x19 the backend reports
            // status and response as sent when the second argument is 0, but not when it is 1.
            new ExtendedServiceDevice(0x19);
            Assert.True(ExtendedServiceBackend.SendStatus(0x19, 0, EX_SERVICE_INTERFACE_STATUS_TYPES.USER_CONNECTED_IN_DEV_GROUP));
            Assert.True(ExtendedServiceBackend.SendResponse(0x19, 0, 0x19000006));
            Assert.False(ExtendedServiceBackend.SendResponse(0x19, 1, 0x19000006));
        }

        [Fact]
        public void SendStringSplitsLongStringsAndNeedsTheServiceOnline()
        {
            ExtendedServiceDevice device = Connected(0x1A);
            ControlStackDevice remote = ControlStack.Device(0x1A);
            uint channel;
            // Sending before the service is online does not throw, yet nothing reaches the remote
            // within 100 ms.
            device.SendString(1, "early", Ascii);
            Assert.Null(remote.ReadString(out channel, 100));

            remote.RequestService(0);
            // This consumes the Online event so it cannot be mistaken for a later one.
            Next();
            string text = new string('\u00e9', 1500) + "!";
            device.SendString(2, text, CrestronStringEncoding.eEncodingUTF16);
            // The 1501-character UTF-16 text comes back whole from one ReadString, and the next
            // ReadString finds nothing left.
            Assert.Equal(text, remote.ReadString(out channel));
            Assert.Null(remote.ReadString(out channel, 100));
            // 65536 is one past the largest 16-bit value, and such a channel is rejected. Channel
            // 300 was accepted earlier.
            Assert.Throws<ArgumentOutOfRangeException>(() => device.SendString(65536, "x", Ascii));
        }
    }
}

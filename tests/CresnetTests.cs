/*
 * Drives the Cresnet helper's discovery, addressing and light-and-poll calls against the bus the
 * test host presents. Results are checked as return codes plus the contents of
 * DiscoveredElementsList, which each discovery call refills. The id-changing test moves a device
 * and moves it back, so the ids Query lists stay as shown.
 */
using System.Collections.Concurrent;
using System.Linq;
using Crestron.SimplSharp;
using Xunit;
using static Crestron.SimplSharp.CrestronCresnetHelper;

namespace SimplSharpCore.Tests
{
    public class CresnetTests
    {
        public CresnetTests() { TestHost.Start(); }

        [Fact]
        public void QueryListsTheBusDevices()
        {
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, Query());
            // Each row is the id, model, touch-settable id as eight hex digits, version and
            // serial. A device with no serial leaves a trailing space. After DiscoverAllDevices
            // the list holds only the first two devices, so that call replaces the Query result
            // rather than adding to it.
            Assert.Equal(new[] { "3 PANEL-7 00A1B2C3 2.001.0010 ", "4 KEYPAD-8 00C0FFEE 1.200.0005 ", "37 SENSOR-1 00000000 1.003.0001 1234ABCDE5" },
                DiscoveredElementsList.Select(d => d.CresnetId + " " + d.DeviceModel + " " + d.TouchSettableId.ToString("X8") + " " + d.Version + " " + d.SerialNumber));
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, DiscoverAllDevices());
            Assert.Equal(new uint[] { 0x00A1B2C3, 0x00C0FFEE }, DiscoveredElementsList.Select(d => d.TouchSettableId));
        }

        [Fact]
        public void SetAndReportCresnetIdsByTouchSettableIdAndByCresnetId()
        {
            byte id;
            uint tsid;
            // Moves the device to id 5 and reads the pair back in both directions, then moves it
            // to 4 by its current id. Query lists the device at 4, so the bus ends as it began.
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, SetCresnetIdByTouchSettableID(0x00C0FFEE, 0x05));
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, ReportCresnetIdByTouchSettableID(0x00C0FFEE, out id));
            Assert.Equal(0x05, id);
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, ReportTouchSettableIDByCresnetId(0x05, out tsid));
            Assert.Equal(0x00C0FFEEu, tsid);
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, SetCresnetIdByCurrentCresnetId(0x05, 0x04));
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, ReportCresnetIdByTouchSettableID(0x00C0FFEE, out id));
            Assert.Equal(0x04, id);
        }

        [Fact]
        public void IdsOutOfRangeAndAbsentDevicesAreRefused()
        {
            byte id;
            uint tsid;
            // Ids 0x02 and 0xFF and a null touch-settable id give InvalidParameter. An unknown
            // touch-settable id gives Failure, and so does id 0x25 (37), though Query lists the
            // sensor at 37 with touch-settable id 0.
            Assert.Equal(eCresnetDiscoveryReturnValues.InvalidParameter, SetCresnetIdByTouchSettableID(0x00C0FFEE, 0x02));
            Assert.Equal(eCresnetDiscoveryReturnValues.InvalidParameter, SetCresnetIdByCurrentCresnetId(0x04, 0xFF));
            Assert.Equal(eCresnetDiscoveryReturnValues.InvalidParameter, ReportTouchSettableIDByCresnetId(0x02, out tsid));
            Assert.Equal(eCresnetDiscoveryReturnValues.InvalidParameter, SetCresnetIdByTouchSettableID(null, 0x05));
            Assert.Equal(eCresnetDiscoveryReturnValues.Failure, ReportCresnetIdByTouchSettableID(0x12345678, out id));
            Assert.Equal(eCresnetDiscoveryReturnValues.Failure, ReportTouchSettableIDByCresnetId(0x25, out tsid));
        }

        [Fact]
        public void LightAndPollCallsTheProgramForTheDeviceThenStops()
        {
            var calls = new BlockingCollection<DiscoveredDeviceElement[]>();
            // Stopping with nothing running gives UnknownError. While one device is being lit, a
            // second request gives InProgress. The callback first receives an array holding just
            // the lit device, then null after StopLightAndPoll.
            Assert.Equal(eCresnetDiscoveryReturnValues.UnknownError, StopLightAndPoll());
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, LightDeviceBySpecifiedTouchSettableId(0x00A1B2C3, calls.Add));
            Assert.Equal(eCresnetDiscoveryReturnValues.InProgress, LightAllDevices(null));
            DiscoveredDeviceElement[] found;
            Assert.True(calls.TryTake(out found, 5000));
            Assert.Equal("PANEL-7 3 2.001.0010", string.Join(",", found.Select(d => d.DeviceModel + " " + d.CresnetId + " " + d.Version)));
            Assert.Equal(eCresnetDiscoveryReturnValues.Success, StopLightAndPoll());
            Assert.True(calls.TryTake(out found, 5000));
            Assert.Null(found);
        }
    }
}

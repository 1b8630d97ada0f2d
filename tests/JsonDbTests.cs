/*
 * Tests the JsonDb store and the device reporting built on it, with another process changing the
 * store through the same native library. SetFromAnotherProgram runs python3, which loads
 * libJsonDb.so from beside the JsonDb assembly with ctypes, reads the JSON from standard input and
 * calls JsonDbSet. Subscriber callbacks arrive on other threads, so they are gathered in
 * BlockingCollections and read with Next. Keys are JSON shapes whose empty objects or nulls mark
 * the subtree wanted.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reporting;
using Xunit;
using R = Crestron.SimplSharp.JsonDb.eJsonDbResult;

namespace SimplSharpCore.Tests
{
    public class JsonDbTests
    {
        public JsonDbTests() { TestHost.Start(); }

        /// <summary>Another program of this machine sets json (partial, stored) through the same native library.</summary>
        private static void SetFromAnotherProgram(string json)
        {
            // The script exits with the negated return value, so a zero return from JsonDbSet
            // gives exit code 0, which the assertion requires.
            var start = new ProcessStartInfo("python3", "-c \"import ctypes, sys; sys.exit(-ctypes.CDLL(sys.argv[1]).JsonDbSet(sys.stdin.read().encode(), 1, 1))\" "
                + Path.Combine(Path.GetDirectoryName(typeof(JsonDb).Assembly.Location), "libJsonDb.so")) { UseShellExecute = false, RedirectStandardInput = true };
            using (var process = Process.Start(start))
            {
                // Closing standard input ends sys.stdin.read(), so the script can go on to the
                // call.
                process.StandardInput.Write(json);
                process.StandardInput.Close();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Waits up to five seconds for the next callback and fails the test when none comes.
        /// </summary>
        private static string Next(BlockingCollection<string> calls)
        {
            string json;
            Assert.True(calls.TryTake(out json, 5000));
            return json;
        }

        [Fact]
        public void SetMergesOrReplacesAndGetGivesTheSubtree()
        {
            R result;
            Assert.Equal(R.Success, JsonDb.Set("{\"T1\":{\"A\":{\"x\":1},\"B\":2}}"));
            // A default Set merges: A keeps x from the first Set and gains y, and the non-ASCII
            // value comes back as written.
            Assert.Equal(R.Success, JsonDb.Set("{\"T1\":{\"A\":{\"y\":\"é\"}}}"));
            Assert.Equal("{\"T1\":{\"A\":{\"x\":1,\"y\":\"é\"}}}", JsonDb.Get("{\"T1\":{\"A\":{}}}", out result));
            Assert.Equal(R.Success, result);

            // This form replaces T1 entirely, so A and B are gone and only C is left.
            Assert.Equal(R.Success, JsonDb.Set("{\"T1\":{\"C\":true}}", false, JsonDb.eSaveType.DataStored));
            Assert.Equal("{\"T1\":{\"C\":true}}", JsonDb.Get("{\"T1\":null}", out result));
            // With true, a key naming the missing member A still succeeds and returns the part
            // that exists; without it, the same key gives an empty string and FailureInvalidKey.
            Assert.Equal("{\"T1\":{\"C\":true}}", JsonDb.Get("{\"T1\":{\"C\":null,\"A\":null}}", true, out result));
            Assert.Equal(R.Success, result);
            Assert.Equal(string.Empty, JsonDb.Get("{\"T1\":{\"C\":null,\"A\":null}}", out result));
            Assert.Equal(R.FailureInvalidKey, result);
        }

        [Fact]
        public void BadJsonIsRefused()
        {
            R result;
            // An empty string is neither valid JSON to set or get nor a valid key to subscribe,
            // and unsubscribing a key never subscribed is an invalid key too.
            Assert.Equal(R.FailureInvalidJson, JsonDb.Set(""));
            JsonDb.Get("", out result);
            Assert.Equal(R.FailureInvalidJson, result);
            Assert.Equal(R.FailureInvalidKey, JsonDb.Subscribe("", s => { }));
            Assert.Equal(R.FailureInvalidKey, JsonDb.Unsubscribe("{\"NeverSubscribed\":{}}"));
        }

        [Fact]
        public void SubscribersHearSetsOfOtherProgramsAndTheirOwnUnlessIgnored()
        {
            var calls = new BlockingCollection<string>();
            var others = new BlockingCollection<string>();
            JsonDb.JsonDbCallback callback = calls.Add;
            // Own sets are heard while this is false, so the Set below reaches the callback as
            // well.
            JsonDb.IgnoreOwnSets(false);
            Assert.Equal(R.Success, JsonDb.Subscribe("{\"T2\":{\"Light\":{}}}", callback));
            // Subscribing the same key again is refused as a duplicate.
            Assert.Equal(R.FailureDuplicate, JsonDb.Subscribe("{\"T2\":{\"Light\":{}}}", callback));
            Assert.Equal(R.Success, JsonDb.Subscribe("{\"T3\":{}}", others.Add));

            SetFromAnotherProgram("{\"T2\":{\"Light\":{\"Level\":50},\"Fan\":1}}");
            // The callback gets only the subscribed subtree; Fan is left out.
            Assert.Equal("{\"T2\":{\"Light\":{\"Level\":50}}}", Next(calls));
            JsonDb.Set("{\"T2\":{\"Light\":{\"Level\":60}}}");
            Assert.Equal("{\"T2\":{\"Light\":{\"Level\":60}}}", Next(calls));

            Assert.Equal(R.Success, JsonDb.IgnoreOwnSets(true));
            // With own sets ignored, level 70 is never delivered, so the next call seen is the
            // other program's 80.
            JsonDb.Set("{\"T2\":{\"Light\":{\"Level\":70}}}");
            SetFromAnotherProgram("{\"T2\":{\"Light\":{\"Level\":80}}}");
            Assert.Equal("{\"T2\":{\"Light\":{\"Level\":80}}}", Next(calls));

            Assert.Equal(R.Success, JsonDb.Unsubscribe("{\"T2\":{\"Light\":{}}}"));
            SetFromAnotherProgram("{\"T2\":{\"Light\":{\"Level\":90}}}");
            SetFromAnotherProgram("{\"T3\":{\"x\":1}}");
            // calls is checked only after the later T3 set has been heard, and must have no entry
            // for level 90 after unsubscribing.
            Assert.Equal("{\"T3\":{\"x\":1}}", Next(others));
            Assert.Empty(calls);
            JsonDb.Unsubscribe("{\"T3\":{}}");
        }

        public class Lamp
        {
            /// <summary>
            /// Field names become JSON member names, as the expected Power and Level entries show.
            /// </summary>
            public bool Power;
            public int Level;
        }

        [Fact]
        public void DeviceReportingSendsUpdatesAndHearsPendingOnes()
        {
            var updates = new BlockingCollection<Tuple<object, Lamp>>();
            var sentinel = new BlockingCollection<string>();
            // Device slots sit under Device, AncillaryDevices, DevicesPerGroup and this program's
            // location; pending changes sit under the same path below Pending.
            string location = SimplSharpDeviceReporting<Lamp>.ProgramLocation;
            string slot = "{\"Device\":{\"AncillaryDevices\":{\"DevicesPerGroup\":{\"" + location + "\":{\"lamp-1\":{}}}}}}";
            string pending = "{\"Pending\":{\"Device\":{\"AncillaryDevices\":{\"DevicesPerGroup\":{\"" + location + "\":{\"lamp-1\":{\"Power\":false,\"Level\":10}}}}}}}";
            R result;
            using (var reporting = new SimplSharpDeviceReporting<Lamp>("lamp-1", "mine", (user, lamp) => updates.Add(Tuple.Create(user, lamp))))
            {
                // A second reporter for an id still in use throws.
                Assert.Throws<ArgumentException>(() => new SimplSharpDeviceReporting<Lamp>("lamp-1", null, null));
                reporting.SendUpdate(new Lamp { Power = true, Level = 40 });
                // SendUpdate writes the fields into the device's slot.
                Assert.Equal(slot.Replace("{}", "{\"Power\":true,\"Level\":40}"), JsonDb.Get(slot, out result));

                SetFromAnotherProgram(pending);
                Tuple<object, Lamp> update;
                // A pending change set elsewhere reaches the callback with the user object given
                // at construction and the fields parsed into a Lamp.
                Assert.True(updates.TryTake(out update, 5000));
                Assert.Equal("mine", update.Item1);
                Assert.Equal(10, update.Item2.Level);
                Assert.False(update.Item2.Power);
            }
            // Disposing empties the slot again, so Get returns the key unchanged.
            Assert.Equal(slot, JsonDb.Get(slot, out result));

            // T4 is set after the pending change, and its callback is awaited before updates is
            // checked, which must stay empty now that the reporter is disposed.
            JsonDb.Subscribe("{\"T4\":{}}", sentinel.Add);
            SetFromAnotherProgram(pending);
            SetFromAnotherProgram("{\"T4\":1}");
            Assert.Equal("{\"T4\":1}", Next(sentinel));
            Assert.Empty(updates);
            JsonDb.Unsubscribe("{\"T4\":{}}");
            // With the first reporter disposed, the same id can be taken again, even with a null
            // user object and callback.
            new SimplSharpDeviceReporting<Lamp>("lamp-1", null, null).Dispose();
        }
    }
}

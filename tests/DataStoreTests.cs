/*
 * Exercises the data store through its static API and its obsolete instance class: typed local
 * values, global values shared between programs under per-owner access flags, tag enumeration, and
 * limits on names, strings and types. TestHost.InProgram runs a block as another program number,
 * so values written in the test body are checked from there. GlobalAccess is one static setting
 * that fixes the access of each global value as it is written. Tests that change it set it back to
 * OTHERREADONLY so the next test starts from the same state.
 */
using System.Collections.Generic;
using Crestron.SimplSharp.CrestronDataStore;
using Xunit;
using static Crestron.SimplSharp.CrestronDataStore.CrestronDataStore;
using Store = Crestron.SimplSharp.CrestronDataStore.CrestronDataStoreStatic;

namespace SimplSharpCore.Tests
{
    public class DataStoreTests
    {
        public DataStoreTests() { TestHost.Start(); }

        [Fact]
        public void LocalValuesOfEachTypeAreKeptAndCleared()
        {
            // Each type has its own setter and getter. The values at the edges of their ranges
            // (uint above int.MaxValue, long.MinValue, ulong.MaxValue) check that no width is lost
            // in storage.
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalBoolValue("bool", true));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalByteValue("bytes", new byte[] { 1, 2, 255 }));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalIntValue("int", -7));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalUintValue("uint", 4000000000));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalLongValue("long", long.MinValue));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalULongValue("ulong", ulong.MaxValue));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalDoubleValue("double", 2.5));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalStringValue("string", "first"));
            // A 1600-character string is accepted and 1601 gives CDS_STRING_TOO_BIG. The refused
            // write leaves the 1600-character value in place, as the read below shows.
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalStringValue("string", new string('x', 1600)));
            Assert.Equal(CDS_ERROR.CDS_STRING_TOO_BIG, Store.SetLocalStringValue("string", new string('x', 1601)));

            bool b; byte[] bytes; int i; uint u; long l; ulong ul; double d; string s;
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalBoolValue("bool", out b));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalByteValue("bytes", out bytes));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalIntValue("int", out i));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalUintValue("uint", out u));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalLongValue("long", out l));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalULongValue("ulong", out ul));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalDoubleValue("double", out d));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalStringValue("string", out s));
            Assert.True(b);
            Assert.Equal(new byte[] { 1, 2, 255 }, bytes);
            Assert.Equal(-7, i);
            Assert.Equal(4000000000, u);
            Assert.Equal(long.MinValue, l);
            Assert.Equal(ulong.MaxValue, ul);
            Assert.Equal(2.5, d);
            Assert.Equal(new string('x', 1600), s);
            // An unknown tag gives CDS_RECORD_NOT_FOUND and no default value.
            Assert.Equal(CDS_ERROR.CDS_RECORD_NOT_FOUND, Store.GetLocalIntValue("unknown", out i));

            // clearLocal with a name removes only that tag, so double is still found. With an
            // empty name it removes every local tag.
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.clearLocal("int"));
            Assert.Equal(CDS_ERROR.CDS_RECORD_NOT_FOUND, Store.GetLocalIntValue("int", out i));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalDoubleValue("double", out d));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.clearLocal(""));
            Assert.Equal(CDS_ERROR.CDS_RECORD_NOT_FOUND, Store.GetLocalDoubleValue("double", out d));
            Assert.Equal(CDS_ERROR.CDS_RECORD_NOT_FOUND, Store.GetLocalStringValue("string", out s));
        }

        [Fact]
        public void FlushedAndUnflushedValuesSurviveARestart()
        {
            // Only the string is written before Flush; the uint and the global are set after it.
            // The block run as program 1 still reads all three.
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalStringValue("kept", "across"));
            Assert.True(Store.Flush());
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalUintValue("keptNumber", 42));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetGlobalIntValue("keptGlobal", 7));

            TestHost.InProgram(1, null, () =>
            {
                string s; uint u; int i;
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalStringValue("kept", out s));
                Assert.Equal("across", s);
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetLocalUintValue("keptNumber", out u));
                Assert.Equal(42u, u);
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetGlobalIntValue("keptGlobal", out i));
                Assert.Equal(7, i);
            });
        }

        [Fact]
        public void GlobalValuesFollowTheOwnersAccessRules()
        {
            // Three globals are written under three access flags. The owner can still read the
            // hidden one afterwards, whatever GlobalAccess now holds. Flush comes before switching
            // programs.
            Store.GlobalAccess = CSDAFLAGS.OTHERREADONLY;
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetGlobalIntValue("ro", 1));
            Store.GlobalAccess = CSDAFLAGS.OTHERREADWRITE;
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetGlobalIntValue("rw", 2));
            Store.GlobalAccess = CSDAFLAGS.OTHERHIDDEN;
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetGlobalIntValue("hidden", 3));
            Store.GlobalAccess = CSDAFLAGS.OTHERREADONLY;
            int value;
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetGlobalIntValue("hidden", out value));
            Assert.Equal(3, value);
            Assert.True(Store.Flush());

            // Program 2 runs with a registry value giving it a friendly name. The enumeration
            // below shows each global tag name followed by a backslash and its owner's name.
            TestHost.InProgram(2, new Dictionary<string, object> { { @"Crestron\Start\LogicEngine\App02\FriendName", "Other Program" } }, () =>
            {
                int value;
                // A read-only value can be read but not written by another program. A read-write
                // value can be read and written. A hidden value can be neither.
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetGlobalIntValue("ro", out value));
                Assert.Equal(1, value);
                Assert.Equal(CDS_ERROR.CDS_ACCESS_DENIED, Store.SetGlobalIntValue("ro", 10));
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetGlobalIntValue("rw", out value));
                Assert.Equal(2, value);
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetGlobalIntValue("rw", 20));
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetGlobalIntValue("rw", out value));
                Assert.Equal(20, value);
                Assert.Equal(CDS_ERROR.CDS_ACCESS_DENIED, Store.GetGlobalIntValue("hidden", out value));
                Assert.Equal(CDS_ERROR.CDS_ACCESS_DENIED, Store.SetGlobalIntValue("hidden", 30));
                // Adding a backslash and the owner's name to the tag reaches the owner's value for
                // reading, but clearing it from this program is refused.
                Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetGlobalIntValue(@"ro\Example Program", out value));
                Assert.Equal(1, value);
                Assert.Equal(CDS_ERROR.CDS_ACCESS_DENIED, Store.clearGlobal(@"ro\Example Program"));

                var names = new List<string>();
                string name = "";
                recInfo info;
                CDS_ERROR status;
                // The name passed in is replaced by the next tag. The last tag comes back with a
                // status other than CDS_SUCCESS, so the name is added after each call to keep that
                // last one. With CDS_EXT_NAME each name carries its owner, and hidden tags never
                // appear.
                do
                {
                    status = Store.GetNextGlobalTag(ref name, out info, CDS_ACTION.CDS_EXT_NAME);
                    names.Add(name);
                } while (status == CDS_ERROR.CDS_SUCCESS);
                Assert.Contains(@"ro\Example Program", names);
                Assert.Contains(@"rw\Other Program", names);
                Assert.DoesNotContain(names, n => n.StartsWith("hidden"));
            });
        }

        [Fact]
        public void NextTagListsTheTags()
        {
            // After the clear only two tags exist. From an empty name the first call gives the
            // first tag with CDS_SUCCESS, and the second gives the last tag with CDS_END_OF_TABLE.
            // An int value is reported with type Int16, and the owner is the current program's
            // name.
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.clearLocal(""));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalIntValue("first", 1));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalStringValue("second", "2"));
            string name = "";
            recInfo info;
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetNextLocalTag(ref name, out info));
            Assert.Equal("first", name);
            Assert.Equal(CDS_TYPE.Int16, info.type);
            Assert.Equal(CDS_ERROR.CDS_END_OF_TABLE, Store.GetNextLocalTag(ref name, out info));
            Assert.Equal("second", name);
            Assert.Equal(CDS_TYPE.String, info.type);
            Assert.Equal("Example Program", info.owner);

            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.clearGlobal(""));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetGlobalBoolValue("g1", true));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetGlobalDoubleValue("g2", 1.5));
            // Setting name back to empty restarts the enumeration. CDS_NAMEONLY returns the bare
            // tag without the owner. CDS_RESET starting from g2 returns g1, the first tag, again.
            name = "";
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetNextGlobalTag(ref name, out info, CDS_ACTION.CDS_EXT_NAME));
            Assert.Equal(@"g1\Example Program", name);
            Assert.Equal(CDS_ERROR.CDS_END_OF_TABLE, Store.GetNextGlobalTag(ref name, out info, CDS_ACTION.CDS_NAMEONLY));
            Assert.Equal("g2", name);
            Assert.Equal(CDS_TYPE.Double, info.type);
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.GetNextGlobalTag(ref name, out info, CDS_ACTION.CDS_RESET));
            Assert.Equal("g1", name);
        }

        [Fact]
        public void TheInstanceClassDoesTheSame()
        {
#pragma warning disable 618
            // The obsolete class, with warning 618 suppressed, shares state with the static API:
            // setting its GlobalAccess changes Store.GlobalAccess. After Close, access is set back
            // to read-only for later tests.
            var store = new CrestronDataStore();
#pragma warning restore 618
            store.GlobalAccess = CSDAFLAGS.OTHERREADWRITE;
            Assert.Equal(CSDAFLAGS.OTHERREADWRITE, Store.GlobalAccess);
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.SetLocalBoolValue("old.bool", true));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.SetLocalUintValue("old.uint", 9));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.SetGlobalIntValue("old.int", -9));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.SetGlobalDoubleValue("old.double", 0.25));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.SetGlobalStringValue("old.string", "s"));
            bool b; uint u; int i; double d; string s;
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.GetLocalBoolValue("old.bool", out b));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.GetLocalUintValue("old.uint", out u));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.GetGlobalIntValue("old.int", out i));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.GetGlobalDoubleValue("old.double", out d));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.GetGlobalStringValue("old.string", out s));
            // One string compare checks all five values read back.
            Assert.Equal("True 9 -9 0.25 s", string.Join(" ", b, u, i, d, s));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.clearLocal("old.uint"));
            Assert.Equal(CDS_ERROR.CDS_RECORD_NOT_FOUND, store.GetLocalUintValue("old.uint", out u));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, store.clearGlobal("old.string"));
            Assert.Equal(CDS_ERROR.CDS_RECORD_NOT_FOUND, store.GetGlobalStringValue("old.string", out s));
            Assert.True(store.Close());
            store.GlobalAccess = CSDAFLAGS.OTHERREADONLY;
        }

        [Fact]
        public void BadTagsAndValuesAreRefused()
        {
            // Tag names may be up to 64 characters. A null string gives CDS_WRONG_DATA_TYPE, and
            // an empty global name gives CDS_RECORD_NOT_FOUND. After OWNERREADONLY is assigned,
            // GlobalAccess reads back as OTHERREADONLY.
            Assert.Equal(CDS_ERROR.CDS_NAME_TOO_BIG, Store.SetLocalIntValue(new string('n', 65), 1));
            Assert.Equal(CDS_ERROR.CDS_SUCCESS, Store.SetLocalIntValue(new string('n', 64), 1));
            Assert.Equal(CDS_ERROR.CDS_WRONG_DATA_TYPE, Store.SetLocalStringValue("nothing", null));
            Assert.Equal(CDS_ERROR.CDS_RECORD_NOT_FOUND, Store.SetGlobalIntValue("", 1));
            Store.GlobalAccess = CSDAFLAGS.OWNERREADONLY;
            Assert.Equal(CSDAFLAGS.OTHERREADONLY, Store.GlobalAccess);
        }
    }
}

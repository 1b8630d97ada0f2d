/*
 * These tests exercise the CrestronIO file, directory, path, stream, reader/writer, GZip/Deflate
 * and zip types against real folders, and often check the results through System.IO. The
 * constructor gives each test instance a fresh, randomly named folder under TestHost.Folder, and
 * At builds paths inside it. The using aliases make CompressionMode, FileAttributes and SeekOrigin
 * resolve to the System.IO enums. Further tests change the hidden-directories setting through
 * Host.Set and restore it afterwards. They also check the rules on rooted paths and root casing,
 * and read an AsyncStream filled from a second thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronIO.Compression;
using SimplSharpExample;
using Xunit;
using CompressionMode = System.IO.Compression.CompressionMode;
using FileAttributes = System.IO.FileAttributes;
using SeekOrigin = System.IO.SeekOrigin;

namespace SimplSharpCore.Tests
{
    public class FileIOTests
    {
        private readonly string _dir;

        public FileIOTests()
        {
            TestHost.Start();
            // Eight hex characters of a new Guid name a folder for this instance, so tests never
            // see each other's files. The folder is not deleted afterwards.
            _dir = System.IO.Path.Combine(TestHost.Folder, "io-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            System.IO.Directory.CreateDirectory(_dir);
        }

        private string At(string name)
        {
            // Joins with a forward slash. Expected paths such as those from GetDirectories and
            // GetFiles are built the same way, so comparing the strings works.
            return _dir + "/" + name;
        }

        [Fact]
        public void FileCreatesWritesReadsCopiesMovesAndDeletes()
        {
            using (var writer = File.CreateText(At("a.txt")))
                writer.Write("one\n");
            using (var writer = File.AppendText(At("a.txt")))
                writer.WriteLine("two");
            Assert.Equal("\uFEFFone\ntwo" + Environment.NewLine, File.ReadToEnd(At("a.txt"), Encoding.UTF8));
            using (var reader = File.OpenText(At("a.txt")))
                Assert.Equal("one", reader.ReadLine());
            // CreateText on an existing file truncates it, so only "1\n" remains after the mark.
            using (var writer = File.CreateText(At("a.txt")))
                writer.Write("1\n");
            Assert.Equal("\uFEFF1\n", File.ReadToEnd(At("a.txt"), Encoding.UTF8));
            using (var stream = File.Create(At("b.bin")))
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            // Append mode writes after the three existing bytes, giving a length of 4.
            using (var stream = File.Open(At("b.bin"), FileMode.Append, FileAccess.Write))
                stream.WriteByte(4);
            using (var stream = File.OpenRead(At("b.bin")))
                Assert.Equal(4, stream.Length);

            File.Copy(At("a.txt"), At("c.txt"));
            // Copy does not overwrite an existing target; it throws IOException.
            Assert.Throws<IOException>(() => File.Copy(At("a.txt"), At("c.txt")));
            File.Move(At("c.txt"), At("d.txt"));
            Assert.False(File.Exists(At("c.txt")));
            Assert.True(File.Exists(At("d.txt")));
            // Times are compared with DateTime.Now, so they come back in local time.
            Assert.True(File.GetLastWriteTime(At("d.txt")) > DateTime.Now.AddMinutes(-1));
            Assert.True(File.GetCreationTime(At("d.txt")) <= DateTime.Now);
            Assert.True(File.GetLastAccessTime(At("d.txt")) <= DateTime.Now);
            File.Delete(At("d.txt"));
            Assert.False(File.Exists(At("d.txt")));
        }

        [Fact]
        public void FileInfoAndDirectoryInfoDescribeOpenCopyMoveDeleteAndList()
        {
            var dir = new DirectoryInfo(At("info"));
            Assert.False(dir.Exists);
            dir.Create();
            var sub = dir.CreateSubdirectory("sub");
            var file = new FileInfo(At("info/f.txt"));
            using (var writer = file.CreateText())
                writer.Write("abc");
            file.Refresh();
            Assert.Equal(6, file.Length); // UTF-8 mark and abc
            Assert.Equal(".txt", file.Extension);
            Assert.Equal(dir.FullName, file.DirectoryName);
            Assert.Equal("info", file.Directory.Name);
            Assert.Equal(dir.FullName, sub.Parent.FullName);
            using (var reader = file.OpenText())
                Assert.Equal("abc", reader.ReadToEnd());
            using (var stream = file.Open(FileMode.Open, FileAccess.Read))
            {
                // The file holds the three mark bytes followed by "abc". Seeking to offset 3 skips
                // the mark, so the first byte read is 'a'.
                stream.Seek(3, SeekOrigin.Begin);
                Assert.Equal('a', stream.ReadByte());
            }
            // Create truncates the file to zero length. The next CreateText restores the text for
            // the copy steps.
            using (var stream = file.Create())
                Assert.Equal(0, stream.Length);
            using (var writer = file.CreateText())
                writer.Write("abc");

            var copy = file.CopyTo(At("info/g.txt"));
            Assert.True(copy.Exists);
            copy.MoveTo(At("info/sub/h.txt"));
            Assert.True(System.IO.File.Exists(At("info/sub/h.txt")));
            // g.txt was moved into sub, so f.txt is the only file left at the top level.
            Assert.Equal("f.txt", dir.GetFiles().Single().Name);
            Assert.Equal("sub", dir.GetDirectories().Single().Name);
            // Sorting by name puts f.txt before sub, which fixes which entry is the FileInfo and
            // which the DirectoryInfo.
            var entries = dir.GetFileSystemInfos().OrderBy(e => e.Name).ToArray();
            Assert.IsType<FileInfo>(entries[0]);
            Assert.IsType<DirectoryInfo>(entries[1]);
            Assert.Equal(FileAttributes.Directory, entries[1].Attributes & FileAttributes.Directory);
            // The "*.txt" pattern leaves out the sub folder, so only f.txt matches.
            Assert.Single(dir.GetFileSystemInfos("*.txt"));

            file.Delete();
            Assert.False(System.IO.File.Exists(At("info/f.txt")));
            dir.Delete(true);
            Assert.False(System.IO.Directory.Exists(At("info")));
        }

        [Fact]
        public void DirectoryCreatesListsMovesAndDeletes()
        {
            Directory.CreateDirectory(At("d/x1"));
            Directory.Create(At("d/y1"));
            System.IO.File.WriteAllText(At("d/a.txt"), "");
            System.IO.File.WriteAllText(At("d/b.log"), "");
            Assert.True(Directory.Exists(At("d")));
            Assert.Equal(2, Directory.GetDirectories(At("d")).Length);
            Assert.Equal(new[] { At("d/x1") }, Directory.GetDirectories(At("d"), "x*"));
            Assert.Equal(2, Directory.GetFiles(At("d")).Length);
            Assert.Equal(new[] { At("d/b.log") }, Directory.GetFiles(At("d"), "*.log"));
            // Entries count both kinds: two folders plus two files make 4.
            Assert.Equal(4, Directory.GetFileSystemEntries(At("d")).Length);

            Directory.Move(At("d/x1"), At("d/x2"));
            Assert.False(Directory.Exists(At("d/x1")));
            Directory.Delete(At("d/x2"));
            // A non-recursive delete of a folder that still holds y1 and two files throws. The
            // recursive call then succeeds.
            Assert.Throws<IOException>(() => Directory.Delete(At("d")));
            Directory.Delete(At("d"), true);
            Assert.False(Directory.Exists(At("d")));

            // The application directory sits under Host.Folder at simpl/app01, and the root
            // directory comes back as string.Empty.
            Assert.Equal(System.IO.Path.Combine(Host.Folder, "simpl/app01"), Directory.GetApplicationDirectory());
            Assert.Equal(string.Empty, Directory.GetApplicationRootDirectory());
        }

        [Fact]
        public void PathHelpersAndFreeSpace()
        {
            Assert.Equal("/a/b.log", Path.ChangeExtension("/a/b.txt", ".log"));
            Assert.Equal("/a/b.txt", Path.Combine("/a", "b.txt"));
            Assert.Equal("/a", Path.GetDirectoryName("/a/b.txt"));
            Assert.Equal("b.txt", Path.GetFileName("/a/b.txt"));
            Assert.Equal("b", Path.GetFileNameWithoutExtension("/a/b.txt"));
            Assert.Equal(".txt", Path.GetExtension("/a/b.txt"));
            Assert.True(Path.HasExtension("b.txt"));
            Assert.True(Path.IsPathRooted("/a"));

            // The expected free space is the drive's free space minus 20971520 bytes (20 MiB),
            // floored at 0. A window of 64 << 20 bytes (64 MiB) either side allows for other
            // writes during the run.
            long expected = Math.Max(0, new System.IO.DriveInfo(_dir).TotalFreeSpace - 20971520);
            Assert.InRange(Path.GetFreeSpace(At("x.txt")), expected - (64 << 20), expected + (64 << 20));
            // The free space for the upper-case /RM path is compared with the drive at lower-case
            // /rm, within 8 MiB either side.
            long removable = new System.IO.DriveInfo("/rm").TotalFreeSpace;
            Assert.InRange(Path.GetFreeSpace("/RM/some/file"), removable - (8 << 20), removable + (8 << 20));
        }

        [Fact]
        public void StreamAndStringReadersAndWriters()
        {
            using (var writer = new StreamWriter(At("s.txt")))
            {
                // Write with a format string gives "n=5 ", and WriteLine(true) completes the line
                // as "True".
                writer.Write("n={0} ", 5);
                writer.WriteLine(true);
                writer.WriteLine("last");
            }
            using (var reader = new StreamReader(At("s.txt")))
            {
                // Peek returns the next character as an int without consuming it, so the first
                // ReadLine still starts at 'n'.
                Assert.Equal('n', reader.Peek());
                Assert.Equal("n=5 True", reader.ReadLine());
                Assert.Equal("last", reader.ReadLine());
                Assert.True(reader.EndOfStream);
            }

            var text = new StringWriter();
            // Setting NewLine to "\n" makes the expected text independent of the platform's line
            // ending.
            text.NewLine = "\n";
            text.WriteLine(42);
            text.Write('x');
            Assert.Equal("42\nx", text.ToString());
            var lines = new StringReader(text.ToString());
            Assert.Equal("42", lines.ReadLine());
            // After ReadLine consumed "42\n", ReadToEnd returns the rest, "x", which has no
            // trailing newline.
            Assert.Equal("x", lines.ReadToEnd());
        }

        [Fact]
        public void BinaryWriterThenReaderOverAFileAndAMemoryStream()
        {
            using (var writer = new BinaryWriter(At("v.bin")))
            {
                writer.Write(7);
                writer.Write("hé");
                writer.Write(2.5);
            }
            using (var reader = new BinaryReader(At("v.bin")))
            {
                Assert.Equal(7, reader.ReadInt32());
                Assert.Equal("hé", reader.ReadString());
                Assert.Equal(2.5, reader.ReadDouble());
                // After the int, string and double there is nothing left, so reading one more byte
                // throws EndOfStreamException.
                Assert.Throws<EndOfStreamException>(() => reader.ReadByte());
            }

            var memory = new MemoryStream();
            var binary = new BinaryWriter(memory);
            binary.Write((short)-2);
            binary.Write(true);
            // The writer is flushed and the stream rewound to 0; otherwise the reader would start
            // at the end.
            binary.Flush();
            memory.Position = 0;
            var back = new BinaryReader(memory);
            Assert.Equal(-2, back.ReadInt16());
            Assert.True(back.ReadBoolean());
            // The short takes 2 bytes and the bool 1, so the stream length is 3.
            Assert.Equal(3, back.Length);
        }

        [Fact]
        public void MemoryStreamWritesSeeksReadsAndCopies()
        {
            var memory = new MemoryStream();
            memory.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
            memory.WriteByte(5);
            // Five bytes were written, and seeking -3 from the end lands on position 2, which Seek
            // returns.
            Assert.Equal(2, memory.Seek(-3, SeekOrigin.End));
            var buffer = new byte[8];
            // Read asks for 8 bytes but only 3 remain, so it returns 3.
            Assert.Equal(3, memory.Read(buffer, 0, 8));
            Assert.Equal(new byte[] { 3, 4, 5 }, buffer.Take(3));
            // At the end of the stream ReadByte returns -1.
            Assert.Equal(-1, memory.ReadByte());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, memory.ToArray());
            var other = new MemoryStream();
            // WriteTo copies all 5 bytes even though the position is at the end.
            memory.WriteTo(other);
            Assert.Equal(5, other.Length);
        }

        [Fact]
        public void GZipAndDeflateRoundTripAndSystemReadsThem()
        {
            // "compress me " is 12 characters repeated 200 times, 2400 bytes of repetitive ASCII,
            // so compression must shrink it.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("compress me ", 200)));

            var gzipped = new MemoryStream();
            // The final true keeps gzipped open after the GZipStream is disposed. The deflate case
            // omits it and only calls ToArray afterwards.
            using (var gzip = new GZipStream(gzipped, CompressionMode.Compress, true))
                gzip.Write(data, 0, data.Length);
            var deflated = new MemoryStream();
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress))
                deflate.Write(data, 0, data.Length);
            Assert.True(gzipped.Length < data.Length);

            Assert.Equal(data, ReadAll(new GZipStream(new MemoryStream(gzipped.ToArray()), CompressionMode.Decompress)));
            Assert.Equal(data, ReadAll(new DeflateStream(new MemoryStream(deflated.ToArray()), CompressionMode.Decompress)));
            var system = new System.IO.MemoryStream();
            // System.IO.Compression decompresses the same bytes, so the output is standard GZip
            // and Deflate data.
            new System.IO.Compression.GZipStream(new System.IO.MemoryStream(gzipped.ToArray()), CompressionMode.Decompress).CopyTo(system);
            Assert.Equal(data, system.ToArray());
            // SetLength(0) empties the buffer so the deflate check does not see the GZip output.
            system.SetLength(0);
            new System.IO.Compression.DeflateStream(new System.IO.MemoryStream(deflated.ToArray()), CompressionMode.Decompress).CopyTo(system);
            Assert.Equal(data, system.ToArray());
        }

        /// <summary>
        /// Loops until Read returns 0, because a single Read may return fewer bytes than asked. The
        /// 100-byte buffer forces many reads for the 2400-byte data. The stream is closed before
        /// the bytes are returned.
        /// </summary>
        private static byte[] ReadAll(Stream stream)
        {
            var all = new System.IO.MemoryStream();
            var buffer = new byte[100];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                all.Write(buffer, 0, read);
            stream.Close();
            return all.ToArray();
        }

        [Fact]
        public void ZipAFolderAndUnzipItElsewhere()
        {
            System.IO.Directory.CreateDirectory(At("z/src/sub"));
            System.IO.File.WriteAllText(At("z/src/a.txt"), "alpha");
            System.IO.File.WriteAllText(At("z/src/sub/b.txt"), "beta");

            Assert.Equal(CrestronZIP.ResultCode.ZR_OK, CrestronZIP.Zip(At("z/all.zip"), At("z/src")));
            // The sub folder survives the round trip: b.txt is read back from out/sub.
            Assert.Equal(CrestronZIP.ResultCode.ZR_OK, CrestronZIP.Unzip(At("z/all.zip"), At("z/out")));
            Assert.Equal("alpha", System.IO.File.ReadAllText(At("z/out/a.txt")));
            Assert.Equal("beta", System.IO.File.ReadAllText(At("z/out/sub/b.txt")));
            // A missing archive is reported as ZR_NOFILE, not as an exception.
            Assert.Equal(CrestronZIP.ResultCode.ZR_NOFILE, CrestronZIP.Unzip(At("z/missing.zip"), At("z/out")));
        }

        [Fact]
        public void ProgramOneCannotListOpenOrDeleteAHiddenFolder()
        {
            System.IO.Directory.CreateDirectory(At("h/secret"));
            System.IO.File.WriteAllText(At("h/secret/s.txt"), "s");
            System.IO.File.WriteAllText(At("h/shown.txt"), "");
            System.IO.File.WriteAllText(At("h/hid.txt"), "");
            // The setting takes semicolon-separated paths; here one folder and one file are
            // hidden.
            Host.Set(@"Crestron\System\HiddenDirectories", At("h/secret") + ";" + At("h/hid.txt"));
            try
            {
                // secret is the only subfolder and it is hidden, so the listing is empty.
                Assert.Empty(Directory.GetDirectories(At("h")));
                Assert.Throws<InvalidDirectoryLocationException>(() => Directory.GetFiles(At("h/secret")));
                Assert.Throws<InvalidDirectoryLocationException>(() => new DirectoryInfo(At("h/secret")));
                Assert.Throws<InvalidDirectoryLocationException>(() => File.OpenRead(At("h/secret/s.txt")));
                // Exists reports false for hidden items instead of throwing, while shown.txt is
                // still found.
                Assert.False(File.Exists(At("h/secret/s.txt")));
                Assert.False(File.Exists(At("h/hid.txt")));
                Assert.True(File.Exists(At("h/shown.txt")));
                Assert.Throws<InvalidDirectoryLocationException>(() => Directory.Delete(At("h/secret"), true));
                Assert.Throws<InvalidDirectoryLocationException>(() => File.Delete(At("h/secret/s.txt")));
                // Both delete attempts threw before removing anything, so the file is still on
                // disk.
                Assert.True(System.IO.File.Exists(At("h/secret/s.txt")));
            }
            finally
            {
                // Cleared in finally, so the hidden list does not outlast this test even when an
                // assertion fails.
                Host.Set(@"Crestron\System\HiddenDirectories", "");
            }
        }

        [Fact]
        public void ReadToEndKeepsCharactersThatSpanTwoChunks()
        {
            // In UTF-8, é takes bytes 1023 and 1024, so it straddles the 1024-byte mark. € follows
            // at bytes 1025 to 1027, and the emoji takes bytes 2048 to 2051 and is a surrogate
            // pair in the string.
            string text = new string('a', 1023) + "é€" + new string('b', 1020) + "😀";
            // The file is written without a byte order mark, so the read text must equal the input
            // exactly.
            System.IO.File.WriteAllText(At("u.txt"), text, new UTF8Encoding(false));
            Assert.Equal(text, File.ReadToEnd(At("u.txt"), Encoding.UTF8));
        }

        [Fact]
        public void PathsMustBeRootedAndKnownRootsAreLowercased()
        {
            // A path that is not rooted is rejected with InvalidDirectoryLocationException.
            Assert.Throws<InvalidDirectoryLocationException>(() => File.OpenRead("relative.txt"));
            // Only the known root segments are lowercased. user and x.txt keep their case, and
            // X.txt below stays upper case.
            Assert.Equal("/romdisk/user/x.txt", new FileInfo("/ROMDISK/user/x.txt").FullName);
            Assert.Equal("/simpl/app01/X.txt", new FileInfo("/SIMPL/App01/X.txt").FullName);
        }

        [Fact]
        public void FileStreamCreatesTheFolderToWriteAndReportsAMissingFile()
        {
            // The missing new/dir folders are created so the write can proceed.
            using (var stream = new FileStream(At("new/dir/f.bin"), FileAccess.Write))
                stream.Write(new byte[] { 9 }, 0, 1);
            Assert.Equal(new byte[] { 9 }, System.IO.File.ReadAllBytes(At("new/dir/f.bin")));
            // A missing file and a missing folder raise different exceptions. Opening for read
            // does not create the folder.
            Assert.Throws<FileNotFoundException>(() => new FileStream(At("none.bin"), FileMode.Open));
            Assert.Throws<DirectoryNotFoundException>(() => new FileStream(At("none/f.bin"), FileMode.Open));
            Assert.False(System.IO.Directory.Exists(At("none")));
        }

        [Fact]
        public void AsyncStreamReadThroughAReaderWaitsForWritesUntilTheEnd()
        {
            // The reader's ReadToEnd blocks until the writer thread, after sleeping 100 ms, writes
            // both lines and calls SetEos. It then returns exactly what was written, and Join
            // waits for the writer to finish.
            var stream = new AsyncStream(new CCriticalSection());
            var writer = new Thread(() =>
            {
                Thread.Sleep(100);
                byte[] bytes = Encoding.ASCII.GetBytes("line 1\nline 2\n");
                stream.Write(bytes, 0, bytes.Length);
                stream.SetEos();
            });
            writer.Start();
            using (var reader = new StreamReader(stream))
                Assert.Equal("line 1\nline 2\n", reader.ReadToEnd());
            writer.Join();
        }
    }
}

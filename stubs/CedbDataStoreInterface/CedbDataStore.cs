/*
 * Stand-in for the host's record database (CEDB) as the data store uses it. A volume is a file of
 * this machine: a path such as \Application Data\simpldb.ext names a file under the host's folder,
 * the one that holds the programs' folders (simpl/appNN). The volume is read when it is mounted and
 * written at each change. It holds named tables of records; a record is a set of properties, and the
 * low byte of a property's id gives its value's type. Record ids are never 0 and never reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Crestron.SimplSharp;

namespace Crestron.CedbDataStoreInterface
{
    /// <summary>O_Create: the volume's file is made when it is missing.</summary>
    public enum FileFlags { O_Create }

    public enum CeDbOpenFlags { None, CompareName }

    public class CedbDataStoreVolume : IDisposable
    {
        private static readonly Dictionary<Guid, CedbDataStoreVolume> _mounted = new Dictionary<Guid, CedbDataStoreVolume>();
        private string _file;
        internal readonly Dictionary<string, CedbDataStoreTable> Tables = new Dictionary<string, CedbDataStoreTable>();
        internal int LastId;

        public bool IsMounted { get { return _file != null; } }
        public Guid CeGuid { get; private set; }

        public void Mount(string path, FileFlags flags)
        {
            string host = Path.Combine(InitialParametersClass.ProgramDirectory.ToString(), "..", "..");
            string file = Path.GetFullPath(Path.Combine(host, path.Replace('\\', '/').TrimStart('/')));
            lock (Tables)
            {
                _file = file;
                if (File.Exists(file))
                    Load();
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    Flush();
                }
            }
            CeGuid = Guid.NewGuid();
            lock (_mounted)
                _mounted[CeGuid] = this;
        }

        internal static CedbDataStoreVolume Find(Guid guid)
        {
            lock (_mounted)
                return _mounted[guid];
        }

        private void Load()
        {
            using (var reader = new BinaryReader(File.OpenRead(_file)))
            {
                LastId = reader.ReadInt32();
                for (int tables = reader.ReadInt32(); tables > 0; tables--)
                {
                    var table = new CedbDataStoreTable { Name = reader.ReadString(), Id = reader.ReadInt32() };
                    for (int records = reader.ReadInt32(); records > 0; records--)
                    {
                        var record = new CedbDataStoreRecord { Id = reader.ReadInt32() };
                        for (int properties = reader.ReadInt32(); properties > 0; properties--)
                        {
                            var property = new CeDbProperty(reader.ReadUInt32());
                            if (reader.ReadBoolean())
                                property.Read(reader);
                            record.Properties.Add(property);
                        }
                        table.Records.Add(record);
                    }
                    Tables[table.Name] = table;
                }
            }
        }

        /// <summary>Writes the volume to its file.</summary>
        public bool Flush()
        {
            if (!IsMounted)
                return false;
            lock (Tables)
                using (var writer = new BinaryWriter(File.Create(_file)))
                {
                    writer.Write(LastId);
                    writer.Write(Tables.Count);
                    foreach (CedbDataStoreTable table in Tables.Values)
                    {
                        writer.Write(table.Name);
                        writer.Write(table.Id);
                        writer.Write(table.Records.Count);
                        foreach (CedbDataStoreRecord record in table.Records)
                        {
                            writer.Write(record.Id);
                            writer.Write(record.Properties.Items.Count);
                            foreach (CeDbProperty property in record.Properties.Items.Values)
                            {
                                writer.Write(property.Id);
                                writer.Write(property.GetValue() != null);
                                property.Write(writer);
                            }
                        }
                    }
                }
            return true;
        }

        public void Dispose()
        {
            lock (_mounted)
                _mounted.Remove(CeGuid);
            _file = null;
        }
    }

    internal class CedbDataStoreTable
    {
        public string Name;
        public int Id;
        /// <summary>In the order of their ids.</summary>
        public readonly List<CedbDataStoreRecord> Records = new List<CedbDataStoreRecord>();
    }

    public class CedbDataStoreStore
    {
        private readonly CedbDataStoreVolume _volume;
        private readonly string _name;

        public CedbDataStoreStore(CedbDataStoreVolume volume, string name, int flags)
        {
            _volume = volume;
            _name = name;
        }

        private CedbDataStoreTable Table
        {
            get
            {
                CedbDataStoreTable table;
                lock (_volume.Tables)
                    return _volume.Tables.TryGetValue(_name, out table) ? table : null;
            }
        }

        /// <summary>The table's id in its volume; 0 while it doesn't exist.</summary>
        public int Id { get { return Table == null ? 0 : Table.Id; } }

        public void Create()
        {
            lock (_volume.Tables)
            {
                if (Table != null)
                    throw new InvalidOperationException("The table " + _name + " exists.");
                _volume.Tables[_name] = new CedbDataStoreTable { Name = _name, Id = ++_volume.LastId };
                _volume.Flush();
            }
        }

        /// <summary>A cursor on the table, or null when the table doesn't exist.</summary>
        public CeDbRecordSet Open(CeDbOpenFlags flags, int sortOrder)
        {
            CedbDataStoreTable table = Table;
            return table == null ? null : new CeDbRecordSet(_volume, table);
        }
    }

    public class CedbDataStoreInfo
    {
        public string Name;
        public int NumRecords;
    }

    public class CedbDataStoreOidInfo
    {
        private readonly Guid _volume;
        private readonly int _id;

        public CedbDataStoreOidInfo(Guid volume, int id)
        {
            _volume = volume;
            _id = id;
        }

        public CedbDataStoreInfo GetCedbDataStoreInfo()
        {
            CedbDataStoreVolume volume = CedbDataStoreVolume.Find(_volume);
            lock (volume.Tables)
                foreach (CedbDataStoreTable table in volume.Tables.Values)
                    if (table.Id == _id)
                        return new CedbDataStoreInfo { Name = table.Name, NumRecords = table.Records.Count };
            throw new KeyNotFoundException("No table " + _id);
        }
    }

    public class CedbDataStoreRecord
    {
        public int Id { get; internal set; }
        public CeDbPropertyCollection Properties { get; private set; }

        public CedbDataStoreRecord()
        {
            Properties = new CeDbPropertyCollection();
        }

        internal CedbDataStoreRecord Copy(int id)
        {
            var copy = new CedbDataStoreRecord { Id = id };
            foreach (CeDbProperty property in Properties.Items.Values)
                copy.Properties.Add(property.Copy());
            return copy;
        }
    }

    public class CeDbPropertyCollection
    {
        internal readonly Dictionary<uint, CeDbProperty> Items = new Dictionary<uint, CeDbProperty>();

        public bool Contains(uint id) { return Items.ContainsKey(id); }
        public CeDbProperty this[uint id] { get { return Items[id]; } }
        public void Add(CeDbProperty property) { Items[property.Id] = property; }
    }

    public class CeDbProperty
    {
        private static readonly Dictionary<uint, Type> _types = new Dictionary<uint, Type>
        {
            { 0x03, typeof(int) }, { 0x05, typeof(double) }, { 0x0B, typeof(bool) }, { 0x13, typeof(uint) },
            { 0x1F, typeof(string) }, { 0x40, typeof(DateTime) }, { 0x41, typeof(byte[]) },
        };
        private object _value;

        public uint Id { get; private set; }

        public CeDbProperty(uint id)
        {
            if (!_types.ContainsKey(id & 0xFF))
                throw new ArgumentException("Unknown property type " + (id & 0xFF));
            Id = id;
        }

        public object GetValue() { return _value; }

        /// <summary>value must be of the property's type.</summary>
        public void SetValue(object value)
        {
            if (value != null && value.GetType() != _types[Id & 0xFF])
                throw new ArgumentException(string.Format("Property {0:X8} holds {1}, not {2}", Id, _types[Id & 0xFF], value.GetType()));
            _value = value;
        }

        internal CeDbProperty Copy()
        {
            var bytes = _value as byte[];
            return new CeDbProperty(Id) { _value = bytes != null ? bytes.Clone() : _value };
        }

        internal void Write(BinaryWriter writer)
        {
            if (_value is int) writer.Write((int)_value);
            else if (_value is double) writer.Write((double)_value);
            else if (_value is bool) writer.Write((bool)_value);
            else if (_value is uint) writer.Write((uint)_value);
            else if (_value is string) writer.Write((string)_value);
            else if (_value is DateTime) writer.Write(((DateTime)_value).ToBinary());
            else if (_value is byte[])
            {
                writer.Write(((byte[])_value).Length);
                writer.Write((byte[])_value);
            }
        }

        internal void Read(BinaryReader reader)
        {
            switch (Id & 0xFF)
            {
                case 0x03: _value = reader.ReadInt32(); break;
                case 0x05: _value = reader.ReadDouble(); break;
                case 0x0B: _value = reader.ReadBoolean(); break;
                case 0x13: _value = reader.ReadUInt32(); break;
                case 0x1F: _value = reader.ReadString(); break;
                case 0x40: _value = DateTime.FromBinary(reader.ReadInt64()); break;
                case 0x41: _value = reader.ReadBytes(reader.ReadInt32()); break;
            }
        }
    }

    /// <summary>
    /// A cursor on a table. It stands at a record id: after that record is deleted, Read gives an
    /// empty record (Id 0) and MoveNext goes on to the record after it.
    /// </summary>
    public class CeDbRecordSet : IDisposable
    {
        private const int End = int.MaxValue;
        private readonly CedbDataStoreVolume _volume;
        private List<CedbDataStoreRecord> _records;
        private int _at;

        internal CeDbRecordSet(CedbDataStoreVolume volume, CedbDataStoreTable table)
        {
            _volume = volume;
            _records = table.Records;
        }

        private List<CedbDataStoreRecord> Records
        {
            get
            {
                if (_records == null)
                    throw new ObjectDisposedException("CeDbRecordSet");
                return _records;
            }
        }

        public bool MoveFirst()
        {
            lock (_volume.Tables)
            {
                _at = Records.Count > 0 ? Records[0].Id : End;
                return _at != End;
            }
        }

        public bool MoveNext()
        {
            lock (_volume.Tables)
            {
                CedbDataStoreRecord next = Records.Find(r => r.Id > _at);
                _at = next == null ? End : next.Id;
                return next != null;
            }
        }

        public void MoveTo(int id)
        {
            _at = id;
        }

        /// <summary>The record at the cursor, or an empty record with Id 0 when there is none.</summary>
        public CedbDataStoreRecord Read()
        {
            lock (_volume.Tables)
            {
                CedbDataStoreRecord record = Records.Find(r => r.Id == _at);
                if (record == null)
                    return new CedbDataStoreRecord();
                return record.Copy(record.Id);
            }
        }

        public void Insert(CedbDataStoreRecord record)
        {
            InsertAndReturnId(record);
        }

        public int InsertAndReturnId(CedbDataStoreRecord record)
        {
            lock (_volume.Tables)
            {
                CedbDataStoreRecord copy = record.Copy(++_volume.LastId);
                Records.Add(copy);
                _volume.Flush();
                return copy.Id;
            }
        }

        public void Update(CedbDataStoreRecord record)
        {
            lock (_volume.Tables)
                Records[IndexOf(record.Id)] = record.Copy(record.Id);
            _volume.Flush();
        }

        public void Delete(int id)
        {
            lock (_volume.Tables)
                Records.RemoveAt(IndexOf(id));
            _volume.Flush();
        }

        private int IndexOf(int id)
        {
            int index = Records.FindIndex(r => r.Id == id);
            if (index < 0)
                throw new KeyNotFoundException("No record " + id);
            return index;
        }

        public void Close()
        {
            _records = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}

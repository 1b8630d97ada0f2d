using System;
using System.Reflection;

namespace Crestron.SimplSharp.CrestronDataStore
{
	public class CrestronDataStore
	{
		[System.ObsoleteAttribute("Please use CrestronDataStoreStatic instead.")]
		public CrestronDataStore() { }

		~CrestronDataStore()
		{
			CrestronDataStoreStatic.Flush();
		}

		public bool Close()
		{
			CrestronDataStoreStatic.Flush();
			return true;
		}

		/// <summary>
		/// Access rights used for global records.
		/// </summary>
		public CSDAFLAGS GlobalAccess
		{
			get
			{
				return CrestronDataStoreStatic.GlobalAccess;
			}
			set
			{
				CrestronDataStoreStatic.GlobalAccess = value;
			}
		}


		public enum CDS_ERROR
		{
			CDS_SUCCESS,			// Function successfully observed the tag request
			CDS_DATABASE_NOT_FOUND,	// Database could not be found
			CDS_RECORD_NOT_FOUND,	// Record could not be found
			CDS_WRONG_DATA_TYPE,	// Record found could not be returned as Type
			CDS_END_OF_TABLE,		// End of table was found during use of GetNextTag
			CDS_ACCESS_DENIED,		// Data store denied access
			CDS_NAME_TOO_BIG,		// Tag name was too big
			CDS_STRING_TOO_BIG,		// String was too big
			CDS_MAX_RECORDS,		// Max records reached, could not write new record
			CDS_DATABASE_ERROR		// Internal database error
		}
		
		public enum CDS_ACTION
		{
			CDS_NAMEONLY,			
			CDS_RESET,				
			CDS_EXT_NAME			
		}
		
		/// <summary>
		/// Information used when creating a tag via the Set functions. Use the GetNextTag function
		/// to retrieve this data whenever necessary.
		/// </summary>
		public enum CDS_FIELDS
		{
			/// <summary>
			/// The tag is the unique keyword to the information stored in the record.
			/// </summary>
			IDNAME,
			/// <summary>
			/// Store the record's information data value in this field as ushort, short, asciiz or bit.
			/// This allows all five record data types to be handled using one base record format. The
			/// user can format this to suit special needs, if desired.
			/// </summary>
			IDDATA,
			/// <summary>
			/// Set this entry to current time (GetLocalTime).
			/// </summary>
			IDTIME,
			/// <summary>
			/// Assign this entry with your name or your company's name. The Type field information
			/// allows the programmer to act accordingly upon reading this record's data.
			/// </summary>
			IDOWNER,
			/// <summary>
			/// Set the access rights. This allows the protection against others edit or view your data.
			/// </summary>
			IDACCESS
		}

		/// <summary>
		/// The Crestron Data Store Flags
		/// </summary>
		[Flags]
		public enum CSDAFLAGS
		{
			/// <summary>
			/// Record can be only read by its owner.
			/// </summary>
			OWNERREADONLY = 0x001,
			/// <summary>
			/// Record can be both read and written by its owner.
			/// </summary>
			OWNERREADWRITE = 0x002,
			/// <summary>
			/// Record can be only read by non-owners.
			/// </summary>
			OTHERREADONLY = 0x010,
			/// <summary>
			/// Record can be both read and written by non-owners.
			/// </summary>
			OTHERREADWRITE = 0x020,
			/// <summary>
			/// Record can be neither read nor written by non-owners.
			/// </summary>
			OTHERHIDDEN = 0x040
		}

		/// <summary>
		/// Information used when creating a tag via the Set functions. Use the GetNextTag function
		/// to retrieve this data whenever necessary.
		/// </summary>
		[Flags]
		public enum CDS_TYPE
		{
			/// <summary>
			/// Signed 16-bit word (short)
			/// </summary>
			Int16 = 2,
			/// <summary>
			/// Unsigned 16-bit word (ushort)
			/// </summary>
			UInt16 = 18,
			/// <summary>
			/// Signed 32-bit word (int)
			/// </summary>
			Int32 = 3,
			/// <summary>
			/// Unsigned 32-bit word (uint)
			/// </summary>
			UInt32 = 19,
			/// <summary>
			/// Time stamp (DateTime)
			/// </summary>
			FileTime = 64,
			/// <summary>
			/// Pointer to string (string)
			/// </summary>
			String = 31,
			/// <summary>
			/// Boolean (bool)
			/// </summary>
			Bool = 11,
			/// <summary>
			/// Byte
			/// </summary>
			Byte = 65,
			/// <summary>
			/// Double
			/// </summary>
			Double = 5
		}

		/// <summary>
		/// Information used when creating a tag via the Set functions. Use the GetNextTag function
		/// to retrieve this data whenever necessary.
		/// </summary>
		public struct recInfo
		{
			/// <summary>
			/// See CDS_TYPE above. Will contain value depending upon tag data type.
			/// </summary>
			public CDS_TYPE type;
			/// <summary>
			/// User specified string indicating creator (max length = 15)
			/// </summary>
			public string owner;
			/// <summary>
			/// Time record was created; uses DateTime.FromFileTime( long )
			/// </summary>
			public DateTime date;
			/// <summary>
			/// Indication of read/write protections, see CSDAFLAGS above.
			/// </summary>
			public CSDAFLAGS access;
		}

		/// <summary>
		/// Returns the next Global data storage tag name, an entry pertaining to another module or source
		/// operating within the current control code.
		/// </summary>
		/// <param name="name">Passes back the name of the tag. This may be up to 359 characters in length.</param>
		/// <param name="info">Structure containing Data from the records associated with the tag name.</param>
		/// <param name="flags">Information on data fields to be returned.</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetNextGlobalTag( ref string name, out recInfo info, CDS_ACTION flags ) 
		{

			recInfo tempinfo = new recInfo();
			tempinfo.access = (CSDAFLAGS)0;
			tempinfo.date = CrestronEnvironment.GetLocalTime();
			tempinfo.owner ="";
			tempinfo.type = (CDS_TYPE)0;
			
			string tempname = name;
			CDS_ERROR temp = CrestronDataStoreStatic.GetNextGlobalTag(ref tempname, out tempinfo, flags);
			name = tempname;
			info = tempinfo;
			return temp;
		}

		/// <summary>
		/// Returns the next Local data storage tagname, an entry pertaining to the module or source
		/// operating within the current control code.
		/// </summary>
		/// <param name="name">Passes back the name of the tag. This may be up to 359 characters in length.</param>
		/// <param name="info">Structure containing Data from the records associated with the tag name.</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetNextLocalTag( ref string name, out recInfo info ) 
		{
			recInfo tempinfo = new recInfo();
			tempinfo.access = (CSDAFLAGS)0;
			tempinfo.date = CrestronEnvironment.GetLocalTime();
			tempinfo.owner ="";
			tempinfo.type = (CDS_TYPE)0;
			
			string tempname = name;
			CDS_ERROR temp = CrestronDataStoreStatic.GetNextLocalTag(ref tempname, out tempinfo);
			name = tempname;
			info = tempinfo;
			return temp;
		}

		/// <summary>
		/// Gets the Boolean value of a global tag
		/// </summary>
		/// <param name="tag">Unique identifier for a Boolean value.</param>
		/// <param name="value">Value assigned to global tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetGlobalBoolValue( string tag, out bool value ) 
		{
			bool tempvalue = false;
			CDS_ERROR temp = CrestronDataStoreStatic.GetGlobalBoolValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the UInt value of a global tag
		/// </summary>
		/// <param name="tag">Unique identifier for a UInt value.</param>
		/// <param name="value">Value assigned to global tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetGlobalUintValue( string tag, out uint value ) 
		{
			uint tempvalue = 0;
			CDS_ERROR temp = CrestronDataStoreStatic.GetGlobalUintValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the Int value of a global tag
		/// </summary>
		/// <param name="tag">Unique identifier for an Int value.</param>
		/// <param name="value">Value assigned to global tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetGlobalIntValue( string tag, out int value ) 
		{
			int tempvalue = 0;
			CDS_ERROR temp = CrestronDataStoreStatic.GetGlobalIntValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the Double value of a global tag
		/// </summary>
		/// <param name="tag">Unique identifier for a Double value.</param>
		/// <param name="value">Value assigned to global tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetGlobalDoubleValue( string tag, out double value ) 
		{
			double tempvalue = 0;
			CDS_ERROR temp = CrestronDataStoreStatic.GetGlobalDoubleValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the String value of a global tag
		/// </summary>
		/// <param name="tag">Unique identifier for a String value.</param>
		/// <param name="value">Value assigned to global tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetGlobalStringValue( string tag, out string value ) 
		{
			string tempvalue = string.Empty;
			CDS_ERROR temp = CrestronDataStoreStatic.GetGlobalStringValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the Boolean value of a local tag
		/// </summary>
		/// <param name="tag">Unique identifier for a Boolean value.</param>
		/// <param name="value">Value assigned to local tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetLocalBoolValue( string tag, out bool value ) 
		{
			bool tempvalue = false;
			CDS_ERROR temp = CrestronDataStoreStatic.GetLocalBoolValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the UInt value of a local tag
		/// </summary>
		/// <param name="tag">Unique identifier for a UInt value.</param>
		/// <param name="value">Value assigned to local tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetLocalUintValue( string tag, out uint value ) 
		{
			uint tempvalue = 0;
			CDS_ERROR temp = CrestronDataStoreStatic.GetLocalUintValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the Int value of a local tag
		/// </summary>
		/// <param name="tag">Unique identifier for an Int value.</param>
		/// <param name="value">Value assigned to local tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetLocalIntValue( string tag, out int value ) 
		{
			int tempvalue = 0;
			CDS_ERROR temp = CrestronDataStoreStatic.GetLocalIntValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the Double value of a local tag
		/// </summary>
		/// <param name="tag">Unique identifier for a Double value.</param>
		/// <param name="value">Value assigned to local tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetLocalDoubleValue( string tag, out double value ) 
		{
			double tempvalue = 0;
			CDS_ERROR temp = CrestronDataStoreStatic.GetLocalDoubleValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Gets the String value of a local tag
		/// </summary>
		/// <param name="tag">Unique identifier for a String value.</param>
		/// <param name="value">Value assigned to local tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR GetLocalStringValue( string tag, out string value ) 
		{
			string tempvalue = string.Empty;
			CDS_ERROR temp = CrestronDataStoreStatic.GetLocalStringValue(tag, out tempvalue);
			value = tempvalue;
			return temp;
		}

		/// <summary>
		/// Creates a new global tag and assigns the tag a Boolean value
		/// </summary>
		/// <param name="tag">Unique identifier for a Boolean value.</param>
		/// <param name="value">Value to set tag (true or false)</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetGlobalBoolValue( string tag, bool value ) 
		{
			return CrestronDataStoreStatic.SetGlobalBoolValue(tag, value);	
		}

		/// <summary>
		/// Creates a new global tag and assigns the tag a UInt value
		/// </summary>
		/// <param name="tag">Unique identifier for a UInt value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetGlobalUintValue( string tag, uint value ) 
		{
			return CrestronDataStoreStatic.SetGlobalUintValue(tag, value);
		}

		/// <summary>
		/// Creates a new global tag and assigns the tag an Int value
		/// </summary>
		/// <param name="tag">Unique identifier for an Int value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetGlobalIntValue( string tag, int value ) 
		{
			return CrestronDataStoreStatic.SetGlobalIntValue(tag, value);
		}

		/// <summary>
		/// Creates a new global tag and assigns the tag a double value
		/// </summary>
		/// <param name="tag">Unique identifier for a double value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetGlobalDoubleValue( string tag, double value ) 
		{
			return CrestronDataStoreStatic.SetGlobalDoubleValue(tag, value);
		}

		/// <summary>
		/// Creates a new global tag and assigns the tag a String value
		/// </summary>
		/// <param name="tag">Unique identifier for a String value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetGlobalStringValue( string tag, string value ) 
		{
			return CrestronDataStoreStatic.SetGlobalStringValue(tag, value);
		}

		/// <summary>
		/// Creates a new local tag and assigns the tag a Boolean value
		/// </summary>
		/// <param name="tag">Unique identifier for a Boolean value.</param>
		/// <param name="value">Value to set tag (true or false)</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetLocalBoolValue( string tag, bool value ) 
		{
			return CrestronDataStoreStatic.SetLocalBoolValue(tag, value);
		}

		/// <summary>
		/// Creates a new local tag and assigns the tag a UInt value
		/// </summary>
		/// <param name="tag">Unique identifier for a UInt value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetLocalUintValue( string tag, uint value ) 
		{
			return CrestronDataStoreStatic.SetLocalUintValue(tag, value);
		}

		/// <summary>
		/// Creates a new local tag and assigns the tag an Int value
		/// </summary>
		/// <param name="tag">Unique identifier for an Int value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetLocalIntValue( string tag, int value ) 
		{
			return CrestronDataStoreStatic.SetLocalIntValue(tag, value);
		}

		/// <summary>
		/// Creates a new local tag and assigns the tag a double value
		/// </summary>
		/// <param name="tag">Unique identifier for a double value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetLocalDoubleValue( string tag, double value ) 
		{
			return CrestronDataStoreStatic.SetLocalDoubleValue(tag, value);
		}

		/// <summary>
		/// Creates a new local tag and assigns the tag a String value
		/// </summary>
		/// <param name="tag">Unique identifier for a String value.</param>
		/// <param name="value">Value to set tag</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR SetLocalStringValue( string tag, string value ) 
		{
			return CrestronDataStoreStatic.SetLocalStringValue(tag, value);
		}	

		/// <summary>
		/// Clears the local tag
		/// </summary>
		/// <param name="tag">Unique identifier for a value.</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR clearLocal(string tag)
		{
			return CrestronDataStoreStatic.clearLocal(tag);
		}

		/// <summary>
		/// Clears the global tag
		/// </summary>
		/// <param name="tag">Unique identifier for a value.</param>
		/// <returns>Error code as CDS_ERROR.</returns>
		public CDS_ERROR clearGlobal(string tag)
		{
			return CrestronDataStoreStatic.clearGlobal(tag);
		}
	}
}

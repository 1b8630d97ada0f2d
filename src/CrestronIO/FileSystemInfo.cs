using System;
using System.IO;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp.CrestronIO
{
	/// <summary>
	/// Defines properties and methods common to all file system objects.
	/// </summary>
	public abstract class FileSystemInfo
	{
		/// <summary>
		/// Gets or sets the attributes of the current file or directory.
		/// </summary>
		public abstract FileAttributes Attributes { get; set; }        

		/// <summary>
        /// Gets the creation time of the current file system object.
		/// </summary>
		public abstract DateTime CreationTime { get; }

		/// <summary>
		/// Gets the string representing the extension part of the file.
		/// </summary>
		public abstract string Extension { get; }

		/// <summary>
		/// Gets the time the current file or directory was last accessed.
		/// </summary>
		public abstract DateTime LastAccessTime { get; }
        
        /// <summary>
        /// Gets the time when the current file or directory was last written to.
        /// </summary>
        public abstract DateTime LastWriteTime { get; }

		/// <summary>
		/// Refreshes the state of the object.
		/// </summary>
		public abstract void Refresh();

		/// <summary>
		/// Gets a value indicating whether the file exists.
		/// </summary>
		public abstract bool Exists { get; }

		/// <summary>
		/// For files, gets the name of the file. For directories, 
		/// gets the name of the last directory in the hierarchy 
		/// if a hierarchy exists. Otherwise, the Name property gets the name of the directory.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Deletes a file or directory.
		/// </summary>
		public abstract void Delete();

		/// <summary>
		/// Gets the full path of the directory or file.
		/// </summary>
		public abstract string FullName { get; }


	}
}

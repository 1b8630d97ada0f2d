namespace Crestron.SimplSharp.CrestronIO
{
	using System;
	using System.IO;
	using System.Text;
	using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes

	// Summary:
	//     Provides instance methods for the creation, copying, deletion, moving, and opening
	//     of files, and aids in the creation of Crestron.SimplSharp.CrestronIO.FileStream
	//     objects.
	public sealed class FileInfo : FileSystemInfo
	{
		internal System.IO.FileInfo _fileInfo;

		// Summary:
		//     Initializes a new instance of the Crestron.SimplSharp.CrestronIO.FileInfo
		//     class on the specified path.
		//
		// Parameters:
		//   fileName:
		//     A string specifying the path on which to create the Crestron.SimplSharp.CrestronIO.FileInfo.
		public FileInfo(string fileName)
		{
			try
			{
				Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref fileName);

				var directoryName = System.IO.Path.GetDirectoryName(fileName);

				if (directoryName == null)
					throw new InvalidDirectoryLocationException(fileName);

				DirectoryInfo parentDir = new DirectoryInfo(directoryName);
				if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(parentDir.FullName))
				{
					throw new InvalidDirectoryLocationException();
				}
				else if (!parentDir.Exists && !Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(parentDir.FullName))
				{
					throw new InvalidDirectoryLocationException();
				}
				else
				{
					System.IO.FileInfo fInfo = new System.IO.FileInfo(fileName);
					if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(fInfo))
					{
						throw new System.Security.SecurityException();
					}
					else
						_fileInfo = fInfo;
				}
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to access file '{0}'", fileName);
			}
		}

		// Summary:
		//     Permanently deletes a file.
		//
		// Exceptions:
		//   System.IO.IOException:
		//     The file is in use.-or-The current Crestron.SimplSharp.CrestronIO.FileSystemInfo
		//     object cannot be deleted.
		//
		//   System.UnauthorizedAccessException:
		//     The caller does not have the required permission.
		//
		// Remarks:
		//     Once a file is deleted, it cannot be recovered.
		public override void Delete()
		{
			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsFileDeleteable(_fileInfo))
				{
					this._fileInfo.Delete();
				}
				else
					throw new UnauthorizedAccessException();
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to delete file '{0}'", _fileInfo.Name);
			}
		}
		// Summary:
		//     Gets a value indicating whether a file exists.
		//
		// Returns:
		//     true if the file exists; false if the file does not exist or if the file is a directory.
		public override bool Exists
		{
			get { return _fileInfo.Exists; }
		}
		// Summary:
		//     Gets the name of the file.
		//
		// Returns:
		//     A string that is the name of the file, including the file extension.
		public override string Name
		{
			get { return _fileInfo.Name; }
		}
		// Summary:
		//     Gets or sets attributes associated with the current file.
		//
		// Returns:
		//     One of the Crestron.SimplSharp.CrestronIO.FileAttributes values.
		public override FileAttributes Attributes
		{
			get
			{
				try
				{
					return _fileInfo.Attributes;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get FileAttributes for '{0}'", _fileInfo.Name);
				}
			}
			set
			{
				try
				{
					this._fileInfo.Attributes = value;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Set FileAttributes for '{0}'", _fileInfo.Name);
				}
			}
		}
		// Summary:
		//     Gets the creation time of the current file or directory.
		//
		// Returns:
		//     The creation date and time of the current Crestron.SimplSharp.CrestronIO.FileSystemInfo
		//     object.
		public override System.DateTime CreationTime
		{
			get
			{
				try
				{
					return _fileInfo.CreationTime;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get CreationTime for '{0}'", _fileInfo.Name);
				}
			}
		}
		//
		// Summary:
		//     Gets a string representing the extension part of the file.
		//
		// Returns:
		//     A string containing the Crestron.SimplSharp.CrestronIO.FileSystemInfo extension.
		public override string Extension
		{
			get { return this._fileInfo.Extension; }
		}
		// Summary:
		//     Gets the time the current file or directory was last accessed.
		//
		// Returns:
		//     The time that the current file or directory was last accessed.
		public override System.DateTime LastAccessTime
		{
			get
			{
				try
				{
					return _fileInfo.LastAccessTime;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get LastAccessTime for '{0}'", _fileInfo.Name);
				}
			}
		}
		// Summary:
		//     Gets the time when the current file or directory was last written to.
		//
		// Returns:
		//     The time the current file was last written.
		public override System.DateTime LastWriteTime
		{
			get
			{
				try
				{
					return _fileInfo.LastWriteTime;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get LastWriteTime for '{0}'", _fileInfo.Name);
				}
			}
		}
		// Summary:
		//     Refreshes the state of the object.
		public override void Refresh()
		{
			try
			{
				_fileInfo.Refresh();
			}
			catch(System.Exception e)
			{
				throw e.LogAndProcessException("Unable to Refresh for '{0}'", _fileInfo.Name);
			}
		}
		//
		// Summary:
		//     Gets the full path of the directory or file.
		//
		// Returns:
		//     A string containing the full path.
		public override string FullName
		{
			get
			{
				try
				{
					return _fileInfo.FullName;
				}
				catch(System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get FullName of file '{0}'", _fileInfo.Name);
				}
			}
		}

		// Summary:
		//     Gets an instance of the parent directory.
		//
		// Returns:
		//     A Crestron.SimplSharp.CrestronIO.DirectoryInfo object representing the parent directory
		//     of this file.
		public DirectoryInfo Directory
		{
			get
			{
				try
				{
					var directory = _fileInfo.Directory;
					if (directory != null)
					{
						if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(directory.FullName))
							throw new System.Security.SecurityException();
						return new DirectoryInfo(directory.FullName);
					}
					return null;
				}
				catch(System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get DirectoryInfo of file '{0}'", _fileInfo.Name);
				}
			}
		}

		// Summary:
		//     Gets a string representing the directory's full path.
		//
		// Returns:
		//     A string representing the directory's full path.
		public string DirectoryName
		{
			get
			{
				if(this._fileInfo.DirectoryName == null) return null;
				try
				{
					if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(_fileInfo.DirectoryName))
						throw new System.Security.SecurityException();
					return _fileInfo.DirectoryName;
				}
				catch(System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get DirectoryName of file '{0}'", _fileInfo.Name);
				}
			}
		}

		// Summary:
		//     Gets the size, in bytes, of the current file.
		//
		// Returns:
		//     The size of the current file in bytes.
		//
		// Exceptions:
		//  System.IO.FileNotFoundException:
		//     The file does not exist or the Crestron.SimplSharp.CrestronIO.FileInfo.Exists property
		//     for the System.IO.FileInfo instance is false.
		//
		//  System.IO.IOException:
		//     The System.IO.FileInfo.Refresh method cannot update the state of the file or directory.
		public long Length
		{
			get
			{
				try
				{
					return _fileInfo.Length;
				}
				catch(System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get Length of file '{0}'", _fileInfo.Name);	
				}
			}
		}

		// Summary:
		//     Creates a Crestron.SimplSharp.CrestronIO.StreamWriter that appends text to the
		//     file represented by this instance of the Crestron.SimplSharp.CrestronIO.FileInfo.
		//
		// Returns:
		//     A new Crestron.SimplSharp.CrestronIO.StreamWriter.
		public StreamWriter AppendText()
		{
			return new StreamWriter(this._fileInfo.FullName, true);
		}

		// Summary:
		//     Copies an existing file to a new file.
		//
		// Parameters:
		//   destFileName:
		//     The name of the new file to copy to.
		//
		// Returns:
		//     A new file with a fully qualified path.
		//
		// Exceptions:
		//   System.IO.IOException:
		//     The file exists.-or- An I/O error has occurred, such as specifying the same file
		//     as the source and destination.-or-The application attempts to copy a file to a
		//     directory with a long path, which exceeds the system-defined maximum length.
		//   System.UnauthorizedAccessException:
		//     destFileName is a read-only file.-or- The caller does not have the required permission.
		//   System.ArgumentException:
		//     destFileName is an empty string (""). -or-destFileName contains one or more invalid
		//     characters.
		public FileInfo CopyTo(string destFileName)
		{
			Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref destFileName);
			try
			{
				string dirName = System.IO.Path.GetDirectoryName(destFileName);
				if (dirName == null) throw new InvalidDirectoryLocationException(destFileName);
				if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(dirName))
					throw new InvalidDirectoryLocationException();
				else
				{
					if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(destFileName)))
						throw new System.Security.SecurityException();
					else
					{
						System.IO.FileInfo cFileInfo = this._fileInfo.CopyTo(destFileName);
						return new FileInfo(cFileInfo.FullName);
					}
				}
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to copy file '{0}' to '{1}'", _fileInfo.Name, destFileName);
			}	
		}
		//
		// Summary:
		//     Copies an existing file to a new file, allowing the overwriting of an existing
		//     file.
		//
		// Parameters:
		//   destFileName:
		//     The name of the new file to copy to.
		//
		//   overwrite:
		//     true if the destination file can be overwritten; otherwise, false.
		//
		// Returns:
		//     A new file, or an overwrite of an existing file if overwrite is true. If the file
		//     exists and overwrite is false, a System.IO.IOException is thrown.
		//
		// Exceptions:
		//   System.IO.IOException:
		//     The file exists.-or- An I/O error has occurred, such as specifying the same file
		//     as the source and destination.
		//
		//   System.ArgumentException:
		//     destFileName is an empty string ("").-or-destFileName contains one or more of the
		//     invalid characters defined in System.IO.Path.GetInvalidPathChars.
		public FileInfo CopyTo(string destFileName, bool overwrite)
		{
			Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref destFileName);
			try
			{
				string dirName = System.IO.Path.GetDirectoryName(destFileName);
				if (dirName == null) throw new InvalidDirectoryLocationException(destFileName);
				if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(dirName))
					throw new InvalidDirectoryLocationException();
				else
				{
					if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(destFileName)))
						throw new System.Security.SecurityException();
					else
					{
						System.IO.FileInfo cFileInfo = this._fileInfo.CopyTo(destFileName, overwrite);
						return new FileInfo(cFileInfo.FullName);
					}
				}
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to copy (overwrite) file '{0}' to '{1}'", _fileInfo.Name, destFileName);
			}	
		}

		// Summary:
		//     Creates a file.
		//
		// Returns:
		//     A new file.
		public FileStream Create()
		{
			return new FileStream(this._fileInfo.FullName, FileMode.Create);
		}
		// Summary:
		//     Creates a Crestron.SimplSharp.CrestronIO.StreamWriter that writes a new text file.
		//
		// Returns:
		//     A new Crestron.SimplSharp.CrestronIO.StreamWriter.
		//
		// Exceptions:
		//   System.ArgumentException:
		//     path is a zero-length string, contains only white space, or contains one or more
		//     invalid characters.
		//
		//   System.ArgumentNullException:
		//     path is null.
		//
		//   System.IO.FileNotFoundException:
		//     path is invalid, such as referring to an unmapped drive.
		//
		//   System.IO.IOException:
		//     path includes an incorrect or invalid syntax for file name, directory name, or volume
		//     label.-or- There is an open handle on the file, either from a manual call to Close
		//     or because program execution ended without closing the file.
		//
		//   System.Security.SecurityException:
		//     The caller does not have the required permission.
		public StreamWriter CreateText()
		{
			return new StreamWriter(this._fileInfo.FullName, false, Encoding.UTF8);
		}

		// Summary:
		//     Moves a specified file to a new location, providing the option to specify a new
		//     file name.
		//
		// Parameters:
		//   destFileName:
		//     The path to move the file to, which can specify a new file name.
		//
		// Exceptions:
		//   System.ArgumentNullException:
		//     The destFileName parameter is null.
		//
		//   System.ArgumentException:
		//     The destFileName parameter is an empty string, contains only white space, or contains
		//     one or more invalid characters.
		//
		//   System.IO.DirectoryNotFoundException:
		//     The destination directory for destFileName could not be found.
		//
		//   System.IO.IOException:
		//     The file already exists or an I/O error has occurred.
		//
		//   System.Security.SecurityException:
		//     The caller does not have the required permission.
		//Remarks:
		//     The destination file cannot already exist.
		public void MoveTo(string destFileName)
		{
			Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref destFileName);
			try
			{
				string dirName = System.IO.Path.GetDirectoryName(destFileName);
				if (dirName == null) throw new InvalidDirectoryLocationException(destFileName);
				if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(dirName))
				{
					if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(destFileName)))
						throw new System.Security.SecurityException();
					else
						this._fileInfo.MoveTo(destFileName);
				}
				else
					throw new InvalidDirectoryLocationException();
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to move file '{0}' to '{1}'", _fileInfo.Name, destFileName);
			}
		}

		// Summary:
		//     Opens a file with the specified mode.
		//
		// Parameters:
		//   mode:
		//     A Crestron.SimplSharp.CrestronIO.FileMode constant specifying the mode in which
		//     to open the file.
		//
		// Returns:
		//     A Crestron.SimplSharp.CrestronIO.FileStream that represents the opened file.
		public FileStream Open(FileMode mode)
		{
			return new FileStream(this._fileInfo.FullName, mode);
		}

		// Summary:
		//     Opens a file in the specified mode with read, write, or read/write access.
		//
		// Parameters:
		//   mode:
		//     A Crestron.SimplSharp.CrestronIO.FileMode constant specifying the mode (for example,
		//     Crestron.SimplSharp.CrestronIO.FileMode.Create or Crestron.SimplSharp.CrestronIO.FileMode.Append)
		//     in which to open the file.
		//
		//   access:
		//     A Crestron.SimplSharp.CrestronIO.FileAccess constant specifying whether to open
		//     the file with Crestron.SimplSharp.CrestronIO.FileAccess.Read, Crestron.SimplSharp.CrestronIO.FileAccess.Write,
		//     or Crestron.SimplSharp.CrestronIO.FileAccess.ReadWrite file access.
		//
		// Returns:
		//     A Crestron.SimplSharp.CrestronIO.FileStream object that represents the opened file
		//     with the specified mode and access.
		public FileStream Open(FileMode mode, FileAccess access)
		{
			return new FileStream(this._fileInfo.FullName, mode, access);
		}

		// Summary:
		//     Opens a file in the specified mode with read, write, or read/write access and the
		//     specified sharing option.
		//
		// Parameters:
		//   mode:
		//     A Crestron.SimplSharp.CrestronIO.FileMode constant specifying the mode (for example,
		//     Crestron.SimplSharp.CrestronIO.FileMode.Create or Crestron.SimplSharp.CrestronIO.FileMode.Append)
		//     in which to open the file.
		//
		//   access:
		//     A Crestron.SimplSharp.CrestronIO.FileAccess constant specifying whether to open
		//     the file with Crestron.SimplSharp.CrestronIO.FileAccess.Read, Crestron.SimplSharp.CrestronIO.FileAccess.Write,
		//     or Crestron.SimplSharp.CrestronIO.FileAccess.ReadWrite file access.
		//
		//   share:
		//     A Crestron.SimplSharp.CrestronIO.FileShare constant specifying the type of access
		//     other threads have to the file.
		//
		// Returns:
		//     A Crestron.SimplSharp.CrestronIO.FileStream object that represents the opened file
		//     with the specified mode, access, and sharing options.
		public FileStream Open(FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(this._fileInfo.FullName, mode, access, share);
		}

		// Summary:
		//     Creates a read-only Crestron.SimplSharp.CrestronIO.FileStream.
		//
		// Returns:
		//     A new read-only Crestron.SimplSharp.CrestronIO.FileStream object.
		//
		// Exceptions:
		//
		//  System.ArgumentNullException:
		//     The path is null.
		//
		//  System.IO.FileNotFoundException:
		//     The file cannot be found, such as when Crestron.SimplSharp.CrestronIO.FileMode.Truncate or Crestron.SimplSharp.CrestronIO.FileMode.Open,
		//     and the file specified by path does not exist. The file must already exist in these
		//     modes.
		//
		//  System.IO.IOException: An I/O error, such as specifying Crestron.SimplSharp.CrestronIO.FileMode.CreateNew
		//     when the file specified by path already exists, occurred.-or-The stream has been
		//     closed.
		public FileStream OpenRead()
		{
			return new FileStream(this._fileInfo.FullName, FileMode.Open, FileAccess.Read);
		}

		// Summary:
		//     Creates a Crestron.SimplSharp.CrestronIO.StreamReader with UTF8 encoding that reads
		//     from an existing text file.
		//
		// Returns:
		//     A new Crestron.SimplSharp.CrestronIO.StreamReader with UTF8 encoding.
		//
		// Exceptions:
		//   System.ArgumentException:
		//     The file path is empty, contains only white spaces, or contains invalid characters.
		//
		//   System.IO.FileNotFoundException:
		//     The file cannot be found.
		//
		//   System.ArgumentNullException:
		//     The file path is null.
		//
		//   System.Security.SecurityException
		//     You do not have the required permission.
		public StreamReader OpenText()
		{
			return new StreamReader(this._fileInfo.FullName, Encoding.UTF8);
		}

		// Summary:
		//     Creates a Crestron.SimplSharp.CrestronIO.FileStream with Crestron.SimplSharp.CrestronIO.FileAccess.Write
		//     access.
		//
		// Returns:
		//     A Crestron.SimplSharp.CrestronIO.FileStream object with Crestron.SimplSharp.CrestronIO.FileAccess.Write
		//     permission.
		//
		// Exceptions:
		//
		//  System.UnauthorizedAccessException:
		//     The caller does not have the required permission.-or-The file is an executable file
		//     that is in use.
		//
		//  System.IO.IOException:An I/O error such as the file is read-only, is a device, or is a
		//     directory.
		//
		//  System.ArgumentException:
		//     path is empty, contains only white space, or contains one or more invalid characters.-or-path
		//     refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in a NTFS environment.
		//
		//  System.ArgumentNullException:
		//     path is null.
		//
		//  System.NotSupportedException:
		//     path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in a non-NTFS
		//     environment.
		//
		//  System.IO.DirectoryNotFoundException:
		//     The specified path is invalid, such as being on an unmapped drive.
		//
		//  System.IO.PathTooLongException:
		//     The length of path exceeds the maximum supported length of the system. For example,
		//     for a file-based Crestron.SimplSharp.CrestronIO.FileStream, path must not exceed
		//     260 characters.
		public FileStream OpenWrite()
		{
			return new FileStream(this._fileInfo.FullName, FileMode.OpenOrCreate, FileAccess.Write);
		}
	} // class FileInfo
} // namespace Crestron.SimplSharp.CrestronIO

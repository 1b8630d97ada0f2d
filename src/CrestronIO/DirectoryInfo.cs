namespace Crestron.SimplSharp.CrestronIO
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes

	// Summary:
	//     Exposes instance methods for creating, moving, and enumerating through directories and
	//     subdirectories. This class cannot be inherited.
	public sealed class DirectoryInfo : FileSystemInfo
	{
		internal System.IO.DirectoryInfo _diretoryInfo;

		// Summary:
		//     Initializes a new instance of the Crestron.SimplSharp.CrestronIO.DirectoryInfo class
		//     on the specified path.
		//
		// Parameters:
		//   dirPath:
		//     A string specifying the path on which to create the Crestron.SimplSharp.CrestronIO.DirectoryInfo.
		public DirectoryInfo(string dirPath)
		{
			Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref dirPath);

			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(System.IO.Path.GetFullPath(dirPath)))
					throw new InvalidDirectoryLocationException();
				_diretoryInfo = new System.IO.DirectoryInfo(dirPath);
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to access directory '{0}'", dirPath);
			}
		}

		// Summary:
		//     Creates a subdirectory or subdirectories on the specified path. The specified path
		//     can be relative to this instance of the Crestron.SimplSharp.CrestronIO.DirectoryInfo
		//     class.
		//
		// Parameters:
		//   dirPath:
		//     The specified path. This cannot be a different disk volume or UNC name.
		//
		// Returns:
		//     The last directory specified in path.
		public DirectoryInfo CreateSubdirectory(string dirPath)
		{
			DirectoryInfo tempDir = null;
			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(System.IO.Path.Combine(_diretoryInfo.FullName, dirPath)))
					throw new InvalidDirectoryLocationException();
				tempDir = new DirectoryInfo(_diretoryInfo.CreateSubdirectory(dirPath).FullName);
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to access directory '{0}'", dirPath);
			}


			return tempDir;
		}

		// Summary:
		//     Returns an array of Crestron.SimplSharp.CrestronIO.FileSystemInfo objects.
		//
		// Returns:
		//     An array of FileSystemInfo objects.
		public FileSystemInfo[] GetFileSystemInfos()
		{
			System.IO.FileSystemInfo[] fsiArray;
			List<FileSystemInfo> retList = new List<FileSystemInfo>();
			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(System.IO.Path.GetFullPath(this._diretoryInfo.FullName)))
					throw new InvalidDirectoryLocationException();
				fsiArray = _diretoryInfo.GetFileSystemInfos();
				foreach (System.IO.FileSystemInfo fsi in fsiArray)
				{
					if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(System.IO.Path.GetFullPath(fsi.FullName))
						&& !Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(fsi.FullName)))
						retList.Add(fsi is System.IO.FileInfo ? (FileSystemInfo)new FileInfo(fsi.FullName) : new DirectoryInfo(fsi.FullName));
				}
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to access directory '{0}'", this._diretoryInfo.FullName);
			}
			return retList.ToArray();
		}

		// Summary:
		//     Retrieves an array of Crestron.SimplSharp.CrestronIO.FileSystemInfo objects with
		//     the search pattern provided.
		//
		// Parameters:
		//   searchPattern:
		//     The search pattern string (such as "*.txt").
		//
		// Returns:
		//     An array of FileSystemInfo objects.
		public FileSystemInfo[] GetFileSystemInfos(string searchPattern)
		{
			System.IO.FileSystemInfo[] fsiArray;
			List<FileSystemInfo> retList = new List<FileSystemInfo>();
			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(System.IO.Path.GetFullPath(this._diretoryInfo.FullName)))
					throw new InvalidDirectoryLocationException();
				fsiArray = _diretoryInfo.GetFileSystemInfos(searchPattern);
				foreach (System.IO.FileSystemInfo fsi in fsiArray)
				{
					if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(System.IO.Path.GetFullPath(fsi.FullName))
						&&  !Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(fsi.FullName)))
						retList.Add(fsi is System.IO.FileInfo ? (FileSystemInfo)new FileInfo(fsi.FullName) : new DirectoryInfo(fsi.FullName));
				}
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to access directory '{0}'", this._diretoryInfo.FullName);
			}
			return retList.ToArray();
		}

		// Summary:
		//     Gets a value indicating whether the directory exists.
		//
		// Returns:
		//     true if the directory exists; otherwise, false.
		public override bool Exists
		{
			get { return _diretoryInfo.Exists; }
		}
		// Summary:
		//     Gets the name of this Crestron.SimplSharp.CrestronIO.DirectoryInfo instance.
		//
		// Returns:
		//     The directory name.
		public override string Name
		{
			get { return _diretoryInfo.Name; }
		}

		// Summary:
		//     Creates a directory.
		public void Create()
		{
			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(_diretoryInfo.FullName))
				{
					_diretoryInfo.Create();
				}
				else
					throw new InvalidDirectoryLocationException();
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to Create directory '{0}'", _diretoryInfo.Name);
			}
		}

		// Summary:
		//     Permanently deletes a directory.
		public override void Delete()
		{
			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(_diretoryInfo.FullName))
				{
					this._diretoryInfo.Delete();
				}
				else
					throw new InvalidDirectoryLocationException();
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to Delete directory '{0}'", _diretoryInfo.Name);
			}
		}

		// Summary:
		//     Deletes a Crestron.SimplSharp.CrestronIO.DirectoryInfo (if it is empty) and, once its
		//     contents have been deleted, can also delete any subdirectories.
		//
		// Parameters:
		//   recursive:
		//     true to delete this Crestron.SimplSharp.CrestronIO.DirectoryInfo, its subdirectories,
		//     and files; otherwise, false.
		public void Delete(bool recursive)
		{
			try
			{
				if (Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(_diretoryInfo.FullName))
				{
					if (recursive)
					{
						DeleteDirectoryContents(new DirectoryInfo(_diretoryInfo.FullName));
					}
					else
					{
						this._diretoryInfo.Delete();
					}
				}
				else
					throw new InvalidDirectoryLocationException();

			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to recursively Delete directory '{0}'", _diretoryInfo.Name);
			}
		}
		private void DeleteDirectoryContents(DirectoryInfo dir)
		{
			try
			{
				if ((dir.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					FileSystemInfo[] childElements  = dir.GetFileSystemInfos();
					foreach (FileSystemInfo childElement in childElements)
					{
						DeleteDirectoryContents(new DirectoryInfo(childElement.FullName));
					}
					dir.Delete();
				}
				else
				{
					File.Delete(dir.FullName);
				}
			}
			catch(System.Exception e)
			{
				if (InitialParametersClass.IsShowExtraDevEnabled)
				{
					ErrorLog.Info(String.Format("DeleteDirectoryContents: {0} : {1}", dir.FullName, e));
				}
				throw;
			}
		}
		// Summary:
		//     Gets or sets the Crestron.SimplSharp.CrestronIO.FileAttributes of the current
		//     Crestron.SimplSharp.CrestronIO.DirectoryInfo.
		//
		// Returns:
		//     The FileAttributes of the current FileSystemInfo.
		public override FileAttributes Attributes
		{
			get {
				try
				{
					return _diretoryInfo.Attributes;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get FileAttributes for '{0}'", _diretoryInfo.Name);
				}
			}
			set {
				try
				{
					this._diretoryInfo.Attributes = value;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Set FileAttributes for '{0}'", _diretoryInfo.Name);
				}
			}
		}
		// Summary:
		//     Gets the creation time of the current Crestron.SimplSharp.CrestronIO.DirectoryInfo.
		//
		// Returns:
		//     The creation date and time of the current Crestron.SimplSharp.CrestronIO.DirectoryInfo
		//     object.
		public override System.DateTime CreationTime
		{
			get
			{
				try
				{
					return _diretoryInfo.CreationTime;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get CreationTime for '{0}'", _diretoryInfo.Name);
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
			get { return _diretoryInfo.Extension; }
		}
		// Summary:
		//     Gets the time the current file or directory was last accessed.
		//
		// Returns:
		//     The time that the current file or directory was last accessed.
		public override System.DateTime LastAccessTime
		{
			get {
				try
				{
					return _diretoryInfo.LastAccessTime;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get LastAccessTime for '{0}'", _diretoryInfo.Name);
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
			get {
				try
				{
					return _diretoryInfo.LastWriteTime;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get LastWriteTime for '{0}'", _diretoryInfo.Name);
				}
			}
		}
		// Summary:
		//     Refreshes the state of the object.
		public override void Refresh()
		{
			try
			{
				_diretoryInfo.Refresh();
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to Refresh for '{0}'", _diretoryInfo.Name);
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
			get {
				try
				{
					return _diretoryInfo.FullName;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to Get FullName for '{0}'", _diretoryInfo.Name);
				}
			}
		}

		// Summary:
		//     Gets the parent directory of a specified subdirectory.
		//
		// Returns:
		//     The parent directory, or null if the path is null or if the file path denotes a root
		//     (such as "\", "C:", or "* server\share").
		public DirectoryInfo Parent
		{
			get
			{
				try
				{
					System.IO.DirectoryInfo parent = _diretoryInfo.Parent;
					if (parent != null)
					{
						if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(parent.FullName))
							throw new System.Security.SecurityException();
						return new DirectoryInfo(parent.FullName);
					}
					return null;
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to access Parent directory of '{0}'", _diretoryInfo.Name);
				}
			}
		}

		// Summary:
		//     Gets the root portion of a path.
		//
		// Returns:
		//     An object that represents the root of the path. For example, "C:\" is returned if
		//     the path is "C:\MyDir\MySubDir". null is returned if the path does not contain root
		//     information.
		public DirectoryInfo Root
		{
			get {
				try
				{
					System.IO.DirectoryInfo root = _diretoryInfo.Root;
					if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(root.FullName)) return new DirectoryInfo(root.FullName);
					throw new System.Security.SecurityException();
				}
				catch (System.Exception e)
				{
					throw e.LogAndProcessException("Unable to access Root directory of '{0}'", _diretoryInfo.Name);
				}
			}
		}

		// Summary:
		//     Gets the subdirectories of the current directory.
		//
		// Returns:
		//     An array of Crestron.SimplSharp.CrestronIO.DirectoryInfo objects.
		public DirectoryInfo[] GetDirectories()
		{
			try
			{
				System.IO.DirectoryInfo[] foundDirInfo = this._diretoryInfo.GetDirectories();
				return ConvertSYSDirInfoToCDirInfo(foundDirInfo);
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to GetDirectories of '{0}'", _diretoryInfo.Name);
			}
		}
		//
		// Summary:
		//     Returns the subdirectories of the current directory that match the specified search
		//     pattern.
		//
		// Parameters:
		//   searchPattern:
		//     The search string, such as "System*", to match against the names of subdirectories
		//     in the current directory. This parameter cannot end in two periods ("..") or contain
		//     two periods ("..") followed by Path.DirectorySeparatorChar or Path.AltDirectorySeparatorChar
		//     or contain any of the characters in Path.InvalidPathChars.
		//
		// Returns:
		//     An array of Crestron.SimplSharp.CrestronIO.DirectoryInfo objects that satisfy
		//     searchPattern.
		public DirectoryInfo[] GetDirectories(string searchPattern)
		{
			try
			{
				System.IO.DirectoryInfo[] foundDirInfo = this._diretoryInfo.GetDirectories(searchPattern);
				return ConvertSYSDirInfoToCDirInfo(foundDirInfo);
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to GetDirectories by Pattern of '{0}'", _diretoryInfo.Name);
			}
		}
		//
		// Summary:
		//     Returns a file list from the current directory.
		//
		// Returns:
		//     An array of Crestron.SimplSharp.CrestronIO.FileInfo objects.
		public FileInfo[] GetFiles()
		{
			try
			{
				System.IO.FileInfo[] foundFileInfoArray = this._diretoryInfo.GetFiles();
				return ConvertSYSFileInfoToCFileInfo(foundFileInfoArray);
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to GetFiles of '{0}'", _diretoryInfo.Name);
			}
		}
		//
		// Summary:
		//     Returns a file list from the current directory matching the given search pattern.
		//
		// Parameters:
		//   searchPattern:
		//     A string containing a search pattern.
		//
		// Returns:
		//     An array of type Crestron.SimplSharp.CrestronIO.FileInfo.
		public FileInfo[] GetFiles(string searchPattern)
		{
			try
			{
				System.IO.FileInfo[] foundFileInfoArray = this._diretoryInfo.GetFiles(searchPattern);
				return ConvertSYSFileInfoToCFileInfo(foundFileInfoArray);
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to GetFiles by Pattern of '{0}'", _diretoryInfo.Name);
			}
		}

		// Summary:
		//     Moves a Crestron.SimplSharp.CrestronIO.DirectoryInfo instance and its contents to a new path.
		//
		// Parameters:
		//   destDirName:
		//     The name and path to which to move this directory. The destination cannot be another
		//     disk volume or a directory with the identical name. It can be an existing directory
		//     to which you want to add this directory as a subdirectory.
		//
		// Exceptions:
		//   System.IO.IOException:
		//     An attempt was made to move a directory to a different volume. -or-destDirName already
		//     exists.-or-You are not authorized to access this path.-or-The directory being moved
		//     and the destination directory have the same name.-or-The application attempts to
		//     move a directory with a long path, which exceeds the system-defined maximum length.
		//   System.UnauthorizedAccessException:
		//     The caller does not have sufficient permissions to perform this operation.
		//   System.ArgumentNullException:
		//     The destDirName parameter is null.
		//   System.ArgumentException:
		//     destDirName is an empty string (""). -or-destDirName contains one or more of the
		//     invalid characters defined in System.IO.Path.GetInvalidPathChars.-or-destDirName
		//     refers to a device that is not a disk drive.
		//   System.IO.DirectoryNotFoundException:
		//     The directory represented by this System.IO.DirectoryInfo object does not exist
		//     or could not be found.
		//
		// Remarks:
		//     This method does not work across disk volumes.
		public void MoveTo(string destDirName)
		{
			Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref destDirName);
			try
			{
				if (!Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(_diretoryInfo.FullName) || !Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(destDirName))
					throw new System.Security.SecurityException();

				if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(destDirName))
					this._diretoryInfo.MoveTo(destDirName);
				else
					throw new InvalidDirectoryLocationException();
			}
			catch (System.Exception e)
			{
				throw e.LogAndProcessException("Unable to MoveTo of '{0}' to '{1}'", _diretoryInfo.Name, destDirName);
			}
		}

		//mostly a conversion tool so counting on only allowable files/dirs are copying at the parrent level
		private DirectoryInfo[] ConvertSYSDirInfoToCDirInfo(System.IO.DirectoryInfo[] dirInfoArray)
		{
			List<DirectoryInfo> retList = new List<DirectoryInfo>();
			for (int c = 0; c < dirInfoArray.Length; c++)
			{
				System.IO.DirectoryInfo di1 = dirInfoArray[c];
				if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(di1.FullName))
					retList.Add(new DirectoryInfo(di1.FullName));
			}
			return retList.ToArray();
		}

		private FileInfo[] ConvertSYSFileInfoToCFileInfo(System.IO.FileInfo[] fileInfoArray)
		{
			List<FileInfo> retList = new List<FileInfo>();
			for (int c = 0; c < fileInfoArray.Length; c++)
			{
				System.IO.FileInfo fi1 = fileInfoArray[c];
				if (!Program0HiddenDirAndFileSystemHandling.IsFileHidden(fi1))
					retList.Add(new FileInfo(fi1.FullName));
			}
			return retList.ToArray();
		}
	} // class DirectoryInfo
} // namespace Crestron.SimplSharp.CrestronIO

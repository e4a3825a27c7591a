using System;
using System.IO;
using System.Text;

namespace Com.SellaTo.Utils
{
	/// <summary>
	/// A collection of methods that simplifies many IO operations.
	/// </summary>
	internal class FileUtils
	{
		#region public utility method - write bytes to file system
		/// <summary>
		/// FileMode.Create replaces any existing file.
		/// </summary>
		public static void ToFileSystem(string path, byte[] data)
		{
			ToFileSystem(path, data, FileMode.Create);
		}

		public static void ToFileSystem(string path, byte[] data, FileMode fileMode)
		{
			FileStream fs;
			fs = new FileStream(path, fileMode);
			BinaryWriter bw = new BinaryWriter(fs);
				
			try
			{
				fs.Write(data, 0, data.Length);
				fs.Flush();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				bw.Close();
				fs.Close();
			}
		}

		/// <summary>
		/// Returns a byte[] containing the raw data of the file information.
		/// </summary>
		/// <param name="fi"></param>
		/// <returns></returns>
		public static byte[] ReadBytes(FileInfo fi)
		{ 
			FileStream fs = File.OpenRead(fi.FullName);
			try
			{ 
				//create buffer  
				byte[] buffer = new byte[fs.Length];

				int bytesRead = fs.Read(buffer, 0, (int)(fs.Length));

				return buffer;
			}
			catch (Exception e)
			{ // toss out to calling method
				throw e;
			}
			finally
			{ // clean up
				fs.Close();
			}
		}
		#endregion

		#region get file as string/save as file
		/// <summary>
		/// reads a file and returns a string of its contents
		/// </summary>
		/// <remarks>WARNING: don't use to read big files! Returns only 1st 2 Gigabytes of file contents.</remarks>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string GetAsString(string filename)
		{
			string returnStr = null;

			// StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8.
			FileStream targetFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
			StreamReader sr = new StreamReader(targetFile);
			returnStr = sr.ReadToEnd();
			sr.Close();
			targetFile.Close();

			return returnStr;
		}
		

		public static void SaveAsFile(string filename, string contents, bool overwrite)
		{
			FileStream fs;
			if (overwrite)
			{
				fs = new FileStream(filename, FileMode.Create);
			}
			else
			{
				// CreateNew throws IOException if the file exists, so overwrite false never
				// replaces a file.
				fs = new FileStream(filename, FileMode.CreateNew);
			}

			// StreamWriter writes UTF-8 without a byte order mark by default.
			StreamWriter sw = new StreamWriter(fs);
			sw.Write(contents);
			sw.Close();
			fs.Close();
		}

		public static void SaveAsFile(string filename, string contents)
		{
			SaveAsFile(filename, contents, true);
		}
		#endregion

		#region create temp file
		public static System.IO.FileStream CreateTempFile(string parentFolder)
		{
			string tempFolder = parentFolder;
			// parentFolder must be non-empty; reading its last character throws otherwise.
			if (tempFolder[tempFolder.Length-1] != System.IO.Path.DirectorySeparatorChar)
			{
				tempFolder += System.IO.Path.DirectorySeparatorChar;
			}

			string tempfile = tempFolder;

			// find a filename that's not already taken, to save to
			do
			{
				// Eight random characters plus ".tmp", drawn again until no file by that name
				// exists.
				tempfile = tempFolder + StringUtils.RandomAlphaNumericString(8) + ".tmp";
			} while (System.IO.File.Exists(tempfile));

			// create the temp file
			return System.IO.File.Create(tempfile);
		}

		public static System.IO.FileStream CreateTempFile()
		{
			return CreateTempFile(System.IO.Path.GetTempPath());
		}
		#endregion

		#region create directory
		public static DirectoryInfo CreateUniqueAndSafeDirectory(
			string rootDirName, string subdirName, int subdirNameLength)
		{
			return CreateUniqueAndSafeDirectory(new DirectoryInfo(rootDirName), subdirName, subdirNameLength);
		}

		public static DirectoryInfo CreateUniqueAndSafeDirectory(
			DirectoryInfo rootDir, string subdirName, int subdirNameLength)
		{
			// A missing root returns null rather than throwing.
			if (!rootDir.Exists)
			{
				return null;
			}

			string safeSubdirName = GetSafeFilename(subdirName, subdirNameLength);

			string tempSubdirName = safeSubdirName;
			int i = 1;
			// GetDirectories treats the name as a search pattern; safe names hold only letters,
			// digits and underscores, so no wildcard can match.
			while (rootDir.GetDirectories(tempSubdirName).Length > 0) // if exists, create another name
			{
				++i;
				tempSubdirName = safeSubdirName;
				// Numbering starts at 2, and the base is cut so the total stays within
				// subdirNameLength: "report" with limit 6 becomes "repor2", then "repor3".
				if ((subdirNameLength != -1) && ((tempSubdirName.Length + i.ToString().Length) > subdirNameLength))
				{
					tempSubdirName = tempSubdirName.Substring(0, subdirNameLength - i.ToString().Length);
				}

				tempSubdirName += i.ToString();
			}

			return rootDir.CreateSubdirectory(tempSubdirName);
		}

		public static string GetSafeFilename(string fileOrDirName)
		{
			return GetSafeFilename(fileOrDirName, -1);
		}
		/// <summary>
		/// This will return a filename that is guaranteed safe for most operating systems.
		/// </summary>
		/// <param name="fileOrDirName"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static string GetSafeFilename(string fileOrDirName, int length)
		{
			StringBuilder filename = new StringBuilder(fileOrDirName);

			// Walks backward so Remove at i only shifts characters already checked.
			for (int i = filename.Length-1; i >= 0; --i)
			{
				if ((filename[i] == '/') || (filename[i] == '\\') || (filename[i] == ':') || 
				    (filename[i] == '*') || (filename[i] == '?') || (filename[i] == '"') || 
				    (filename[i] == '<') || (filename[i] == '>') || (filename[i] == '|') ||
				    (filename[i] == ' '))
				{
					// Separators, reserved characters and spaces become underscores; any other
					// character outside A-Z, a-z, 0-9 and _ is dropped, so "a b/é.txt" gives
					// "a_b_txt".
					filename[i] = '_';
				}
				else if ((filename[i] < 'a') || (filename[i] > 'z')) // a-z
				{
					if ((filename[i] < 'A') || (filename[i] > 'Z')) // A-Z
					{
						if ((filename[i] < '0') || (filename[i] > '9')) // 0-9
						{
							if (filename[i] != '_')
							{   // not _ or '0'-'9' 'A'-'Z' 'a'-'z'
								filename.Remove(i, 1);
							}
						}
					}
				}

				// else char is fine
			}

			// shorten length if necessary
			if ((length != -1) && (filename.Length > length))
			{
				// Cut after cleaning, so the length counts kept characters; -1 means no limit. The
				// result can be empty.
				filename.Remove(length, filename.Length - length);
			}

			return filename.ToString();
		}
		#endregion

		#region get/create subdirectory
		public static DirectoryInfo CreateOrGetSubdirectory(DirectoryInfo root, string subdirname)
		{
			// The name is used as a search pattern, so wildcards in subdirname can match another
			// directory.
			DirectoryInfo[] existingDirs = root.GetDirectories(subdirname);
			if (existingDirs.Length > 0)
			{
				return existingDirs[0];
			}

			return root.CreateSubdirectory(subdirname);
		}

		public static DirectoryInfo CreateOrGetSafeSubdirectory(DirectoryInfo root,
			string subdirname, int subdirNameLength)
		{
			DirectoryInfo[] existingDirs = root.GetDirectories(GetSafeFilename(subdirname, subdirNameLength));
			if (existingDirs.Length > 0)
			{
				return existingDirs[0];
			}

			// The raw name is passed on and cleaned the same way there.
			return CreateUniqueAndSafeDirectory(root, subdirname, subdirNameLength);
		} 
		#endregion

		#region get relative path
		/// <summary>
		/// Given a root path and the path to a file, this will return the relative path (relative to root path).
		/// </summary>
		/// <param name="root"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetRelativePath(DirectoryInfo root, string path)
		{
			// Case-sensitive prefix match. The next character must be a separator, or root must
			// end with one, so root "/a" does not claim "/ab/x".
			if (path.StartsWith(root.FullName) && ((path.Length == root.FullName.Length) ||
				(path[root.FullName.Length] == System.IO.Path.DirectorySeparatorChar) ||
				root.FullName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())))
			{
				{
					int pos = root.FullName.Length;
					// Skips the separator after root so the result has none at its start; a path
					// equal to root gives "".
					if ((pos < path.Length) && (path[pos] == System.IO.Path.DirectorySeparatorChar))
					{
						++pos;
					}
					return path.Substring(pos);
				}
			}

			// it's local root or another path that's not under the root
			return path;
		} 
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Configuration;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using NetCommonLib;

namespace NetDataLib
{
	class ClientWarningWriter
	{
		const string SIMSW_FOLDER_NAME = "Zalrevel Simulation";
		public string ApplicationDescription { get; private set; }
		private Queue<WriteableData> theQueue = new Queue<WriteableData>();
		private string fileName = "";
		private string pathName = "Logs";
		private int maxSize = 10000000;
		private int messagesToSizeCheck;
		private long logFileCreateTime;
		private object writeLock = new object();

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern int GetShortPathName( [MarshalAs(UnmanagedType.LPTStr)] string pathName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortName, uint cbShortName);
	
		[DllImport("kernel32.dll")]
		static extern void OutputDebugString(string lpOutputString);

		/// <summary>
		/// Constructor
		/// </summary>
		public ClientWarningWriter()
		{
			string appDesc = "";
			string clientOrServer = "";
			string EnableInstructorMonitorString = ConfigurationManager.AppSettings["enableInstructorMonitor"];
			string EnablePupilMonitorString = ConfigurationManager.AppSettings["enablePupilMonitor"];
			string EnableVoiceConferenceString = ConfigurationManager.AppSettings["IsVoiceConferenceApplication"];
			string isServerApplicationString = ConfigurationManager.AppSettings["IsServerApplication"];
			string logMaxSizeString = ConfigurationManager.AppSettings["logMaxSize"];

			//A default max size if we dont have the parameter in the Configuration.
			if (!int.TryParse(logMaxSizeString, out maxSize))
			{
				maxSize = 10000000;
			}

			// The first setting equal to "true" wins, in this order; the match is case-sensitive,
			// so "True" is not recognised.
			if (EnableInstructorMonitorString == "true")
			{
				clientOrServer = "Client";
				appDesc = "IA";
			}
			else if (EnablePupilMonitorString == "true")
			{
				clientOrServer = "Client";
				appDesc = "PM";
			}
			else if (EnableVoiceConferenceString == "true")
			{
				clientOrServer = "Client";
				appDesc = "VC";
			}
			else if (isServerApplicationString == "true")
			{
				clientOrServer = "Server";
				appDesc = "SE";
			}
			else
			{
				clientOrServer = "Client";
				appDesc = "Unknown";
			}


			ApplicationDescription = appDesc;

			pathName = Path.Combine(Path.GetTempPath(), SIMSW_FOLDER_NAME, clientOrServer + "Logs");
			// The path is used with backslash separators, as in GetFilePath.
			pathName = pathName.Replace('/', '\\');

			DateTime now = System.DateTime.Now;
			fileName = appDesc + "_" + now.ToString("yyyy-MM-dd_HHmmss");
			// Checked before the first write, so the new file is not yet counted.
			if (this.GetDirectorySize() > this.maxSize)
			{
				this.DeleteOldestFile();
			}

			string folder_path = TryGetBaseFolder();

			//when COMMON APPLICATION DATA is used as base this should be in user prosile, because the path can't be written
			string user_folder_path = folder_path + Path.DirectorySeparatorChar + clientOrServer;
			//this is due to the fact that we have a monitor and session engine in the same solution; hence I need to create a new folder to avoid that they overlap
			string logFolderShortCutFilename = String.Format("Click here to open {0} logs", clientOrServer);
			string shortcutpath = user_folder_path + Path.DirectorySeparatorChar + logFolderShortCutFilename + ".lnk";

			// The folder holding the shortcut is created only when the shortcut file does not
			// exist yet.
			if (!File.Exists(shortcutpath))
				Directory.CreateDirectory(user_folder_path);
			UpdateFolderShortCut(shortcutpath, pathName, logFolderShortCutFilename);

			// Taken after the start-up cleanup; AddData stores time offsets from this point.
			logFileCreateTime = Stopwatch.GetTimestamp();

			this.WriteInitialEntry();
		}

		public string GetFilePath()
		{
			return pathName + "\\" + fileName + ".txt";
		}

		/// <summary>
		/// The default path to SimSW. In Win7 this is Zalrevel inside C:\ProgramData, in WinXP its Zalrevel/SimSW inside Document and Settings
		/// It's safe to try to create a folder in this path
		/// Also there is a option to load this information from a XML-file.
		/// </summary>
		/// <returns></returns>
		public static string TryGetBaseFolder()
		{
			string folder_path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + Path.DirectorySeparatorChar + SIMSW_FOLDER_NAME;
			try
			{
				//Try to get the XML
				string xmlFilePath = null;
				try
				{
					xmlFilePath = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Zalrevel Medical\\SimSW", "FilePathSettings", null) as String;
				}
				catch
				{
				}
				if (xmlFilePath == null || !System.IO.File.Exists(xmlFilePath))
				{
					//We can safely assume this location
					xmlFilePath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical"), "SimSW"), "FileLocations.xml");
					
				}
				string xmlString = System.IO.File.ReadAllText(xmlFilePath);
				//Needless to say hackiness will ensue :)
				//To only grab the FileLocation section, we cut off there
				int base_index = xmlString.IndexOf("<FileLocation>Base</FileLocation>");
				// If the marker is missing, IndexOf returns -1 and Substring throws; the catch
				// below then keeps the user profile default.
				xmlString = xmlString.Substring(base_index); 
				int path_value_start_index = xmlString.IndexOf("<Path>") + "<Path>".Length;
				int path_value_end_index = xmlString.IndexOf("</Path>");
				xmlString = xmlString.Substring(path_value_start_index, path_value_end_index - path_value_start_index);

				//So we have our location, if we have a Special folder as the base of the path we have to use this information to resolve it to an physical location
				if (xmlString.IndexOf('{') == 0)
				{
					int placeholder_end_index = xmlString.IndexOf('}');
					String placeholder = xmlString.Substring(1, placeholder_end_index - 1);
					//We have our placeholder, now we use it to generate the right special folder location
					Environment.SpecialFolder folder;
					if (Enum.TryParse<Environment.SpecialFolder>(placeholder, out folder))
					{
						xmlString = Environment.GetFolderPath(folder) + Path.DirectorySeparatorChar + xmlString.Substring(placeholder_end_index + 1);
					}
				}
				//We then use this as the basefolder
				folder_path = Path.GetFullPath(xmlString);
			}
			catch
			{
				//Whatever wrong with the XML, we're not safe and therefore we just guess it.
			}
			return folder_path;
		}

		public void UpdateFolderShortCut(string source, string folder, string description)
		{
			// Only the directory part is shortened; the file name is kept as is.
			source = GetShortName( source );
			folder = GetShortName( folder );

			IWshRuntimeLibrary.WshShellClass shell = new IWshRuntimeLibrary.WshShellClass();
			IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(source);
			try
			{
				// An existing shortcut is rewritten only if it still points at a target containing
				// "explorer"; other targets are left untouched.
				if (!System.IO.File.Exists(source) || shortcut.TargetPath.Contains("explorer"))
				{
					shortcut.TargetPath = folder;
					shortcut.Description = description;
					shortcut.Save();
				}
			}
			catch (Exception)
			{
				
			}
		}

		private string GetShortName(string longName)
		{
			string dir = Path.GetDirectoryName(longName);
			StringBuilder shortName = new StringBuilder(300);

			// A return of zero means the call failed, e.g. when the directory does not exist, and
			// the long name is used instead.
			long length = GetShortPathName(dir, shortName, 300);
			if (length != 0)
			{
				return Path.Combine(shortName.ToString(), Path.GetFileName(longName) );
			}

			return longName;
		}

		private class WriteableData
		{
			public long TimeStamp;
			public ExceptionData Data;

			public WriteableData(long timeStamp, ExceptionData data)
			{
				TimeStamp = timeStamp;
				Data = data;
			}
		}


		/// <summary>
		/// Add new data to write. 
		/// Note that the data is written when we have time to do it so it will not appear in log immediately.
		/// </summary>
		/// <param name="aData"></param>
		public void AddData(ExceptionData aData)
		{
			long now = Stopwatch.GetTimestamp();

			bool shouldStartWorker = false;
			lock (theQueue)
			{
				// The timestamp is stored relative to the log file creation in Stopwatch ticks,
				// not as wall-clock time.
				theQueue.Enqueue(new WriteableData(now - logFileCreateTime, aData));
				if (!workerRunning)
				{
					workerRunning = true;
					shouldStartWorker = true;
				}
			}

			if(shouldStartWorker)
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Worker));
		}

		public static void DebugOutput(string text)
		{
			OutputDebugString(text);
			Trace.WriteLine(text);
		}

		private void EnsureWriteText(string path, string text)
		{
			// The counter only numbers calls in the debug output; it is not protected by a lock.
			writeCount++;
			int thisWriteNumber = writeCount;
			bool hadError = false;
			int failCount = 0;
			// Up to 10 attempts: the first two failures wait 10 ms, the rest 100 ms, about 0.8 s
			// in all before the exception.
			for (failCount = 0; failCount < 10; failCount++)
			{
				// The lock is released before sleeping so other writers are not blocked during the
				// back-off.
				lock (writeLock)
				{
					try
					{
						File.AppendAllText(path, text);
						if (hadError)
						{
							DebugOutput("ClientWarningWriter. Succeeded writing to file after error (Function call number=" + thisWriteNumber + ")");
						}
						return;
					}
					catch (Exception e)
					{
						hadError = true;
						DebugOutput("ClientWarningWriter. Could not write to file, trying again (Function call number=" + thisWriteNumber + ") " + e.Message);
					}
				}
			
				Thread.Sleep(failCount < 2 ? 10 : 100);
			}

			string failure = "ClientWarningWriter. Failed writing to file (Function call number=" + thisWriteNumber + ")";
			DebugOutput(failure);
			throw new Exception(failure);
		}

		/// <summary>
		/// Write entry with info about the environment when the software is started.
		/// </summary>
		private void WriteInitialEntry()
		{
			List<string> lines = new List<string>();
			lines.Add("\nLog start time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			lines.Add("Process ID: " + Process.GetCurrentProcess().Id.ToString());
			lines.Add("Microsoft.NET Version: " + Environment.Version);
			lines.Add("MachineName: " + Environment.MachineName);
			lines.Add("ProcessorCount: " + Environment.ProcessorCount);
			lines.Add("OSVersion: " + Environment.OSVersion);
			lines.Add("Is64BitOperatingSystem: " + Environment.Is64BitOperatingSystem);
			lines.Add("Is64BitProcess: " + Environment.Is64BitProcess);
			lines.Add("WorkingSet: " + Environment.WorkingSet);
			lines.Add("CommandLine: " + Environment.CommandLine);
			lines.Add("UserName: " + Environment.UserName);
			lines.Add("UserDomainName: " + Environment.UserDomainName);

			string extra = string.Join(Environment.NewLine, lines.ToArray());
			WriteMessage("Start", DateTime.Now, ApplicationDescription, extra, null);
		}

		/// <summary>
		/// Write an actual message
		/// </summary>
		/// <param name="type"></param>
		/// <param name="time"></param>
		/// <param name="source"></param>
		/// <param name="text"></param>
		/// <param name="stack"></param>
		private void WriteMessage(string type, DateTime time, string source, string text, string stack)
		{
			if (string.IsNullOrEmpty(type))
				type = "<null>";
			if (string.IsNullOrEmpty(text))
				text = "<null>";
			if (string.IsNullOrEmpty(source))
				source = "<null>";
			// A leading space separates the bracketed header from the text, e.g. "[10:15:00.123
			// Start IA] ...".
			if (!text.StartsWith(" "))
				text = " " + text;

			string finalString = string.Format("[{0} {1} {2}]{3}", time.ToString("HH:mm:ss.fff"), type, source, text);
			if (!string.IsNullOrEmpty(stack))
				finalString += Environment.NewLine + "Stack: " + Environment.NewLine + stack;

			string writeString = finalString + Environment.NewLine;

			string localFilePath = Path.Combine(pathName, fileName + ".txt");
			EnsureWriteText(localFilePath, writeString);
		}


		/// <summary>
		/// Actually writes a message
		/// </summary>
		/// <param name="aData"></param>
		private void WriteData(WriteableData aData)
		{
			messagesToSizeCheck--;
			try
			{
				// The directory scan runs only when the counter reaches zero, and a deletion
				// resets it to 1000. The field starts at zero, so the first message checks the
				// size; after a check without deletion the counter keeps going negative and every
				// message checks again.
				if (messagesToSizeCheck <= 0 && this.GetDirectorySize() > maxSize)
				{
					DeleteOldestFile();
					messagesToSizeCheck = 1000;
				}
			}
			catch (Exception)
			{
			}

			string type = ClientWarningManager.GetPrioString(aData.Data);
			DateTime time = aData.Data.mDateTime;
			string text = ClientWarningManager.GetWarningString(aData.Data);
			string source = ClientWarningManager.GetSourceString(aData.Data);
			string stack = null;
			// Only fatal, error and debug entries carry a stack trace; other priorities are
			// written without one.
			switch (aData.Data.mPriority)
			{
				case ExceptionData.prio_enum.PRIO_4_FATAL:
				case ExceptionData.prio_enum.PRIO_3_ERROR:
				case ExceptionData.prio_enum.PRIO_2_DEBUG:
				stack = ClientWarningManager.GetStackString(aData.Data);
					break;
			}
			
			WriteMessage(type, time, source, text, stack);
		}

		/// <summary>
		/// This function runs on a separate thread doing the actual writing so we can't interfere with the main thread.
		/// </summary>
		/// <param name="stateInfo"></param>
		private void Worker(object stateInfo)
		{
			// The flag is already set by AddData under the queue lock; it is cleared below once
			// the queue was seen empty.
			workerRunning = true;
			WriteableData data;
			bool hasMoreData = true;
			while (hasMoreData)
			{
				lock (theQueue)
				{
					data = null;
					if (theQueue.Count > 0)
						data = theQueue.Dequeue();
					// Decided under the same lock as the dequeue and AddData's check, so the loop
					// ends, and the flag is cleared, only when the queue was empty at that moment:
					// an item enqueued later starts a worker of its own.
					hasMoreData = data != null;
					if (!hasMoreData)
						workerRunning = false;
				}

				if (data != null)
				{
					try
					{
						WriteData(data);
					}
					catch (Exception)
					{
						// EnsureWriteText has told of the failed write; the worker goes on with the
						// next message.
					}
				}
			}
		}

		private bool workerRunning = false;
		private int writeCount = 0;

		#region Functions to limit the total file size

		private long GetDirectorySize()
		{
			long size = 0;
			DirectoryInfo dirInfo = new DirectoryInfo(pathName);
			if (!dirInfo.Exists)
				dirInfo = System.IO.Directory.CreateDirectory(pathName);

			// The pattern takes the first six characters of the file name, e.g. "IA_201" from
			// "IA_2024-01-05_101500", so it matches every log of the same application type. For
			// "Unknown" it takes "Unknow"; a name shorter than six characters would throw here.
			FileInfo[] filesInDir = dirInfo.GetFiles(fileName.Substring(0, 6) + "*"); //Should get all files from the same application type
			foreach (FileInfo f in filesInDir)
			{
				size += f.Length;
			}

			return size;
		}



		private void DeleteOldestFile()
		{
			FileInfo fileToDelete = null;
			DirectoryInfo dirInfo = new DirectoryInfo(pathName);
			if (!dirInfo.Exists)
			{
				return;
			}

			// Same six-character prefix as in GetDirectorySize, so only files of this application
			// type are counted and deleted.
			FileInfo[] filesInDir = dirInfo.GetFiles(fileName.Substring(0, 6) + "*"); //Find all files from the same application type
			// At least three matching files must exist before one is removed, so a folder over the
			// limit with only one or two logs keeps them all.
			if (filesInDir.Length <= 2)
			{
				return;
			}

			//pick the oldest one
			foreach (FileInfo f in filesInDir)
			{
				if (fileToDelete == null)
					fileToDelete = f;
				else if (f.CreationTime < fileToDelete.CreationTime)
					fileToDelete = f;
			}
			// Name includes ".txt" while fileName does not; the current log is never deleted.
			if (fileToDelete != null && !fileToDelete.Name.Equals(fileName + ".txt"))
			{
				try
				{
					fileToDelete.Delete();
				}
				catch (IOException)
				{
					//This happens sometimes if we cant delete the file
				}
			}
		}

		#endregion
	}
}

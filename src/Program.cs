/*
 * Prompts for an install directory, rewrites Server\config\resto.properties so it holds a jar
 * allow-list key and two SFTP keys, copies two jars and two JSP pages from the working directory
 * into Server\exploded, then creates Server\Reports with an inheritable Everyone rule. All steps
 * run in order in one try block. An IOException or UnauthorizedAccessException stops the run at
 * the failing step, keeps earlier changes and prints its message; other exceptions are not caught.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;

namespace installer {
	class Program {
		static void Main() {
			try {
				Console.WriteLine("Enter iikoRMS directory:");
				string path = Console.ReadLine();
				// ReadLine returns null only at end of input; an empty line passes here and is
				// rejected by Directory.Exists.
				if (path == null) {
					throw new IOException("No Path specified");
				}
				if (!Directory.Exists(path)) {
					throw new IOException("No such Directory");
				}
				// The trailing backslash lets every later path be built by appending "Server\\..."
				// directly.
				if (!path.EndsWith("\\")) {
					path += "\\";
				}

				// These flags record which keys were seen, so only missing ones are appended after
				// the loop.
				bool allowedLib = false;
				bool username = false;
				bool password = false;

				List<string> descrFile = new List<string>();

				Directory.CreateDirectory(String.Format("{0}Server\\config\\", path));
				// A fresh install gets an empty file, so the read below does not fail.
				if (!File.Exists(String.Format("{0}Server\\config\\resto.properties", path))) {
					File.Create(String.Format("{0}Server\\config\\resto.properties", path)).Close();
				}
				List<string> lines = new List<string>();
				// The whole file is read into memory because the same file is truncated and
				// rewritten below.
				using (var reader = new StreamReader(File.Open(String.Format("{0}Server\\config\\resto.properties", path),
					FileMode.Open, FileAccess.Read, FileShare.None))) {
					string temStr;
					while ((temStr = reader.ReadLine()) != null) {
						lines.Add(temStr);
					}
					reader.Close();
				}
				foreach (string line in lines) {
					string newLine = line;
					// Only missing jars are appended. Example: "web-inf-lib-jar-files-allowed="
					// becomes "...=, Polling.jar, jsch-0.1.54.jar", and Replace then gives "...=
					// Polling.jar, jsch-0.1.54.jar".
					if (line.Contains("web-inf-lib-jar-files-allowed")) {
						if (!line.Contains("Polling.jar")) {
							newLine += ", Polling.jar";
						}
						if (!line.Contains("jsch-0.1.54.jar")) {
							newLine += ", jsch-0.1.54.jar";
						}
						newLine = newLine.Replace("=,", "=");
						allowedLib = true;
					} else if (line.Contains("pj-sftp-username")) {
						newLine = "pj-sftp-username=SFTP_USERNAME";
						username = true;
					} else if (line.Contains("pj-sftp-password")) {
						newLine = "pj-sftp-password=SFTP_PASSWORD";
						password = true;
					}
					descrFile.Add(newLine);
				}
				if (!allowedLib) {
					descrFile.Add("web-inf-lib-jar-files-allowed=Polling.jar, jsch-0.1.54.jar");
				}
				if (!username) {
					descrFile.Add("pj-sftp-username=SFTP_USERNAME");
				}
				if (!password) {
					descrFile.Add("pj-sftp-password=SFTP_PASSWORD");
				}

				// Truncate empties the existing file before the rebuilt lines are written.
				using (var writer = new StreamWriter(File.Open(String.Format("{0}Server\\config\\resto.properties", path),
					FileMode.Truncate, FileAccess.Write, FileShare.None))) {
					foreach (var descrLine in descrFile) {
						writer.WriteLine(descrLine);
					}
					writer.Close();
				}

				Directory.CreateDirectory(String.Format("{0}Server\\exploded\\WEB-INF\\lib\\", path));
				Directory.CreateDirectory(String.Format("{0}Server\\exploded\\service\\", path));
				
				// Sources resolve against the current working directory, and existing targets are
				// overwritten.
				File.Copy("jsch-0.1.54.jar", String.Format("{0}Server\\exploded\\WEB-INF\\lib\\jsch-0.1.54.jar", path), true);
				File.Copy("Polling.jar", String.Format("{0}Server\\exploded\\WEB-INF\\lib\\Polling.jar", path), true);
				File.Copy("PJ_ReportSender.jsp", String.Format("{0}Server\\exploded\\service\\PJ_ReportSender.jsp", path), true);
				File.Copy("PJ_Franchise_Config.jsp", String.Format("{0}Server\\exploded\\service\\PJ_Franchise_Config.jsp", path), true);
				
				Directory.CreateDirectory(String.Format("{0}Server\\Reports", path));
				
				// Existing rules are kept; the new allow rule for the world SID is inherited by
				// subfolders and files.
				DirectorySecurity dSecurity = Directory.GetAccessControl(String.Format("{0}Server\\Reports", path));
				SecurityIdentifier identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				dSecurity.AddAccessRule(new FileSystemAccessRule(identifier, FileSystemRights.ReadData | FileSystemRights.WriteData
					| FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes
					| FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes
					| FileSystemRights.Delete | FileSystemRights.ReadPermissions
					| FileSystemRights.Synchronize, InheritanceFlags.ContainerInherit
					| InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
				Directory.SetAccessControl(String.Format("{0}Server\\Reports", path), dSecurity);
				
				Console.WriteLine("Successfully installed.");
				Console.ReadLine();
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				Console.WriteLine(e.Message);
				Console.ReadLine();
			}
		}
	}
}

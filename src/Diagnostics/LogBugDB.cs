/*
 * Records a bug report by writing its title, description and attached file names into crash.log,
 * in a fixed subfolder of the user's Personal folder; each call overwrites the previous file.
 */
namespace Eldenex.Diagnostics
{
	using System;
	using System.IO;

	public class LogBugDB : IBugDatabase
	{
		#region IBugDatabase Members

		public void SubmitBug(string title, string description, string[] attachedFiles)
		{
			// Any failure, from creating the folder to the write, is caught and dropped, so
			// SubmitBug never throws.
			try
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				path = Path.Combine(path, "Eldenex\\ItzaBitza");

				// test if directory exists and if not create it
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				path = Path.Combine(path, "crash.log");

				using (FileStream stream = File.Open(path, FileMode.Create))
				{
					StreamWriter writer = new StreamWriter(stream);
					writer.Write(title);
					writer.Write(description);
					writer.Write(String.Join(Environment.NewLine, attachedFiles ?? new string[0]));
					writer.Flush();
				}
			}
			catch
			{
			}
		}
		#endregion
	}
}

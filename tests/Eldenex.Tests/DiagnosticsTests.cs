using System;
using System.Collections.Generic;
using System.IO;
using Eldenex.Diagnostics;
using Xunit;

namespace Eldenex.Tests
{
	public class DiagnosticsTests
	{
		class RecordingDB : IBugDatabase
		{
			public List<object[]> Bugs = new List<object[]>();

			public void SubmitBug(string title, string description, string[] attachedFiles)
			{
				Bugs.Add(new object[] { title, description, attachedFiles });
			}
		}

		[Fact]
		public void TrackersPassReportsOnOrDropThem()
		{
			RecordingDB db = new RecordingDB();
			BugTracker tracker = new EndUserBugTracker(new Game(), db);
			tracker.QueryUserForBug("Crash", "At start", new[] { "a.log" });
			tracker.QueryUserForBug();
			Assert.Equal(new object[] { "Crash", "At start", new[] { "a.log" } }, db.Bugs[0]);
			Assert.Equal(new object[] { "", "", new string[0] }, db.Bugs[1]);

			new NullBugTracker(new Game()).QueryUserForBug();
			new EndUserBugTracker(new Game(), new NullBugDB()).QueryUserForBug("Crash", "At start", null);
		}

		[Fact]
		public void LogBugDBWritesCrashLogUnderDocuments()
		{
			// Mono reads the documents folder once per process, so the test uses the real one and
			// puts back what it found.
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Eldenex\\ItzaBitza");
			string log = Path.Combine(dir, "crash.log");
			bool hadDir = Directory.Exists(dir);
			byte[] old = File.Exists(log) ? File.ReadAllBytes(log) : null;
			try
			{
				new LogBugDB().SubmitBug("Crash", "At start", new string[0]);
				string text = File.ReadAllText(log);
				Assert.StartsWith("CrashAt start", text);
			}
			finally
			{
				if (old != null)
					File.WriteAllBytes(log, old);
				else if (hadDir)
					File.Delete(log);
				else if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}
	}
}

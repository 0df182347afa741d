/*
 * End-to-end tests that launch the built program under mono in a fresh temporary folder and check
 * what it writes. The constructor lays out the folder, and Run starts the process, waits for it
 * and captures both of its output streams into fields. Each test then checks those fields and the
 * files the process left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace JoinTwoFile.Tests
{
	// Runs the built JoinTwoFile.exe under mono, as a user would, in a fresh working folder
	// that holds the stand-in profile where the program's fixed profile path leads.
	public class JoinTests
	{
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		string profile;
		string stdout, stderr;

		public JoinTests()
		{
			// On Unix a path starting with C: is not rooted, so Path.Combine puts this folder tree
			// inside dir rather than at a drive root.
			string profiles = Path.Combine(dir, "C:/Program Files/Windows Media Components/Encoder/Profiles");
			Directory.CreateDirectory(profiles);
			profile = Path.Combine(profiles, "scmeda.prx");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scmeda.prx"), profile);
			// The trailing space is what makes the two clips, copied byte for byte, read "first
			// clip second clip".
			File.WriteAllText(Path.Combine(dir, "source1.avi"), "first clip ");
			File.WriteAllText(Path.Combine(dir, "b.avi"), "second clip");
		}

		void Run(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JoinTwoFile.exe") + "\" " + arguments);
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = info.RedirectStandardError = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			Process process = Process.Start(info);
			// A process still running after 30 seconds is killed so the stream reads below can
			// finish. The assertion comes only after both streams are captured.
			bool ended = process.WaitForExit(30000);
			if (!ended)
				process.Kill();
			stdout = process.StandardOutput.ReadToEnd();
			// Mono's X11 driver sometimes prints this line while it starts; it is not the program's.
			stderr = process.StandardError.ReadToEnd().Replace("Could not set X locale modifiers\n", "");
			Assert.True(ended, "the program did not end");
		}

		string Output(string name)
		{
			return File.ReadAllText(Path.Combine(dir, name));
		}

		[Fact]
		public void JoinsTwoClipsBackToBack()
		{
			Run("source1.avi b.avi out.wmv");
			Assert.Equal("first clip second clip", Output("out.wmv"));
			Assert.Contains("Encoder Starting", stdout);
			Assert.Contains("Encoder Running Pass 1 of 1", stdout);
			Assert.EndsWith("Encoder Stopped" + Environment.NewLine, stdout);
			Assert.Equal("", stderr);
		}

		[Fact]
		public void MissingAndEmptyArgumentsKeepTheDefaults()
		{
			// The first argument is empty and the third is missing. The test expects the program
			// to fall back to source1.avi and joinedFile.wmv.
			Run("\"\" b.avi");
			Assert.Equal("first clip second clip", Output("joinedFile.wmv"));
		}

		[Fact]
		public void ErrorsAreReportedAndNothingIsWritten()
		{
			// none.avi does not exist, so the check before encoding should name it on stderr, and
			// no output file should be created.
			Run("none.avi b.avi out.wmv");
			Assert.Contains("none.avi", stderr);
			Assert.False(File.Exists(Path.Combine(dir, "out.wmv")));

			// Replacing the copied profile with text that is not XML makes the profile load fail.
			File.WriteAllText(profile, "not a profile");
			Run("source1.avi b.avi out.wmv");
			Assert.NotEqual("", stderr);
			Assert.False(File.Exists(Path.Combine(dir, "out.wmv")));
		}
	}
}

/*
 * Drives the main form end to end against the launcher found on PATH. The tests cover showing a
 * selected host's stored settings, writing edits with Apply or OK, closing without writing on
 * Cancel, and applying one edit to several selected hosts. They also cover the save prompt when
 * the selection changes, removing hosts, a launcher killed on timeout and a host that can't be
 * resolved. Each test starts with no stored settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace wmpiconfig.Tests
{
	/// <summary>The host jobs, each through the launcher stand-in.</summary>
	public class HostSettingsTests
	{
		const string Host = Driver.Host;
		static readonly string OtherHost = Driver.OtherHost;

		public HostSettingsTests()
		{
			Driver.ForgetStoredSettings();
		}

		[Fact]
		public void SelectingAHostShowsItsStoredSettings()
		{
			// OtherHost is this machine's own name, so both entries resolve but each keeps its own
			// settings file.
			using (Driver driver = new Driver(Host, OtherHost))
			{
				Driver.Launcher(OtherHost, "-set channel shm -set log yes");
				driver.Select(Host);
				// Nothing is stored for Host, so channel shows its default, auto.
				Assert.Equal(HostProps.ChannelOption.auto, driver.Shown.channel);
				driver.Select(OtherHost);
				Assert.Equal(HostProps.ChannelOption.shm, driver.Shown.channel);
				Assert.Equal(HostProps.LogOption.Yes, driver.Shown.log);
				Assert.False(driver.Shown.isDirty);
			}
		}

		[Fact]
		public void ApplyWritesTheEditsAndTheyLastAfterARestart()
		{
			using (Driver driver = new Driver(Host))
			{
				driver.Select(Host);
				driver.Edit("Use Logging", HostProps.LogOption.Yes);
				// The edit enables Apply, and applying disables it again.
				Assert.True(driver.Control<Button>("button_Apply").Enabled);
				driver.Click("button_Apply_Click");
				Assert.False(driver.Control<Button>("button_Apply").Enabled);
			}
			// A new form reads the value back from the launcher, which shows it was stored and not
			// only held in the grid.
			using (Driver driver = new Driver(Host))
			{
				driver.Select(Host);
				Assert.Equal(HostProps.LogOption.Yes, driver.Shown.log);
			}
		}

		[Fact]
		public void OkAppliesAndClosesAndCancelClosesWithoutWriting()
		{
			using (Driver driver = new Driver(Host))
			{
				driver.Select(Host);
				driver.Edit("Priority", "1");
				driver.Click("button_OK_Click");
				Assert.True(driver.Form.IsDisposed);
			}
			using (Driver driver = new Driver(Host))
			{
				driver.Select(Host);
				driver.Edit("Priority", "4");
				driver.Click("cancel_button_Click");
				Assert.True(driver.Form.IsDisposed);
			}
			// Only the value applied with OK is stored; the 4 edited before Cancel was never
			// written.
			Assert.Equal("1", Driver.Stored(Host, "priority"));
		}

		[Fact]
		public void OneEditAppliesToEverySelectedHost()
		{
			using (Driver driver = new Driver(Host, OtherHost))
			{
				// With both hosts selected, the grid shows the first host's settings, and the edit
				// is sent to each.
				driver.Select(Host, OtherHost);
				driver.Edit("Priority", "1");
				driver.Click("button_Apply_Click");
			}
			Assert.Equal("1", Driver.Stored(Host, "priority"));
			Assert.Equal("1", Driver.Stored(OtherHost, "priority"));
		}

		[Fact]
		public void SelectingAnotherHostAsksToSavePendingEdits()
		{
			using (Driver driver = new Driver(Host, OtherHost))
			{
				driver.Select(Host);
				driver.Edit("Priority", "1");
				// The answer is queued before the selection change that raises the prompt; Yes
				// writes Host's pending priority first.
				driver.AnswerMessage("Yes");
				driver.Select(OtherHost);
				Assert.Equal("1", Driver.Stored(Host, "priority"));

				driver.Edit("Priority", "4");
				// No discards the edit, so nothing is stored for OtherHost and selecting it again
				// shows the default 2:3.
				driver.AnswerMessage("No");
				driver.Select(Host);
				Assert.Null(Driver.Stored(OtherHost, "priority"));
				driver.Select(OtherHost);
				Assert.Equal("2:3", driver.Shown.priority);
				Assert.Equal(2, driver.Messages.Count(message => message == "Do you want to save the changes you've made?"));
			}
		}

		[Fact]
		public void RemoveTakesTheSelectedHostsOutAndIsEnabledOnlyWithASelection()
		{
			// The unresolvable name is still listed, and it is the only one left after the other
			// two are removed.
			using (Driver driver = new Driver(Host, OtherHost, "no-such-host.invalid"))
			{
				Button remove = driver.Control<Button>("button_RemoveFromList");
				Assert.False(remove.Enabled);
				driver.Select(Host, OtherHost);
				Assert.True(remove.Enabled);
				driver.Click("button_RemoveFromList_Click");
				Assert.Equal(new object[] { "no-such-host.invalid" }, driver.Hosts.Items.Cast<object>());
				Assert.False(remove.Enabled);
			}
		}

		[Fact]
		public void AfterALauncherIsKilledOnTimeoutTheNextHostIsRead()
		{
			// A launcher that never answers, found in the current folder before the stand-in on PATH.
			string hanging = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "hanging");
			Directory.CreateDirectory(hanging);
			File.WriteAllText(Path.Combine(hanging, "mpiexec.smpd.exe"), "#!/bin/sh\nexec sleep 60\n");
			Process.Start("chmod", "+x " + Path.Combine(hanging, "mpiexec.smpd.exe")).WaitForExit();
			string stubs = Environment.CurrentDirectory;
			using (Driver driver = new Driver(Host, OtherHost))
			{
				Driver.Launcher(OtherHost, "-set log yes");
				// Only the form's read of Host runs while the folder holding the launcher that
				// never answers is current; OtherHost's setting was stored before this.
				Environment.CurrentDirectory = hanging;
				driver.AnswerMessage("OK");
				driver.Select(Host);
				Environment.CurrentDirectory = stubs;
				driver.Select(OtherHost);
				// Exactly one message, for Host, appears, and OtherHost is still read normally
				// once the form gives up on the first launcher.
				Assert.Equal(new[] { Host + ": unable to detect Intel(R) MPI settings" }, driver.Messages);
				Assert.Equal(HostProps.LogOption.Yes, driver.Shown.log);
			}
		}

		[Fact]
		public void AHostThatDoesNotExistShowsTheLaunchersError()
		{
			using (Driver driver = new Driver("no-such-host.invalid"))
			{
				// Each answer is queued before the action that shows its box; the launcher exits
				// with 2 when the name doesn't resolve.
				driver.AnswerMessage("OK");
				driver.Select("no-such-host.invalid");
				driver.Edit("Priority", "1");
				driver.AnswerMessage("OK");
				driver.Click("button_Apply_Click");
				Assert.Equal(2, driver.Messages.Count);
				Assert.Contains("no-such-host.invalid: unable to detect", driver.Messages[0]);
				Assert.Contains("returned error code: 2", driver.Messages[0]);
				Assert.Contains("no-such-host.invalid: unable to apply the changes", driver.Messages[1]);
			}
		}
	}
}

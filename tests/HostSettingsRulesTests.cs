/*
 * Tests how the form turns the launcher's name-then-value listing into a HostProps when a host is
 * selected, and how Apply sends edited properties back as -set pairs. Each test starts with
 * nothing stored for localhost, because the constructors forget every stored setting first.
 */
using Xunit;

namespace wmpiconfig.Tests
{
	/// <summary>How ReadOutput reads what the launcher lists.</summary>
	public class ReadOutputTests
	{
		const string Host = Driver.Host;

		/// <summary>
		/// xUnit builds a new instance for each test, so this runs before every test.
		/// </summary>
		public ReadOutputTests()
		{
			Driver.ForgetStoredSettings();
		}

		[Fact]
		public void ReadsPairsSkipsUnknownNamesAndValuesAndDropsATrailingName()
		{
			using (Driver driver = new Driver(Host))
			{
				// The last value holds a line break, so the listing ends with the name "timeout" alone.
				Driver.Launcher(Host, "-set frobnicate 1 -set channel shm -set internode_channel bogus -set timeout 30 -set logfile \"run.log\ntimeout\"");
				// Selecting the host is what makes the form run the launcher and read its listing.
				driver.Select(Host);
				Assert.Equal(HostProps.ChannelOption.shm, driver.Shown.channel);
				// The unknown value bogus is skipped, so the property keeps its default, auto.
				Assert.Equal(HostProps.InternodeChannelOption.auto, driver.Shown.internode_channel);
				// Still 30: the lone trailing timeout line has no value after it and is dropped.
				Assert.Equal("30", driver.Shown.timeout);
				Assert.Equal("run.log", driver.Shown.logfile);
				// Reading the listing must not count as an edit.
				Assert.False(driver.Shown.isDirty);
			}
		}

		[Fact]
		public void ReadsYesInAnyCaseAsYes()
		{
			using (Driver driver = new Driver(Host))
			{
				// Case is ignored, and the launcher's names differ from the property names:
				// exitcodes becomes print_exit_code, plaintext plain_text and delegate
				// use_delegation.
				Driver.Launcher(Host, "-set log YES -set exitcodes Yes -set noprompt yes -set plaintext yes -set localonly yes -set delegate yes -set nocache yes -set sspi_protect YES");
				driver.Select(Host);
				HostProps shown = driver.Shown;
				Assert.Equal(HostProps.LogOption.Yes, shown.log);
				Assert.Equal(HostProps.PrintExitCodeOption.Yes, shown.print_exit_code);
				Assert.Equal(HostProps.NoPromptOption.Yes, shown.noprompt);
				Assert.Equal(HostProps.PlainTextOption.Yes, shown.plain_text);
				Assert.Equal(HostProps.LocalOnlyOption.Yes, shown.localonly);
				Assert.Equal(HostProps.DelegationOption.Yes, shown.use_delegation);
				Assert.Equal(HostProps.NoCacheOption.Yes, shown.nocache);
				Assert.Equal(HostProps.SSPIProtectOption.Yes, shown.sspi_protect);
			}
		}
	}

	/// <summary>How putHostProps hands the settings to the launcher.</summary>
	public class PutHostPropsTests
	{
		const string Host = Driver.Host;

		public PutHostPropsTests()
		{
			Driver.ForgetStoredSettings();
		}

		/// <summary>
		/// Arguments come in pairs of grid label and value, such as "Priority", "1". Disposing the
		/// driver closes the form, so the caller reads what was stored.
		/// </summary>
		void Apply(params object[] labelsAndValues)
		{
			using (Driver driver = new Driver(Host))
			{
				driver.Select(Host);
				for (int i = 0; i < labelsAndValues.Length; i += 2)
				{
					driver.Edit((string)labelsAndValues[i], labelsAndValues[i + 1]);
				}
				driver.Click("button_Apply_Click");
			}
		}

		[Fact]
		public void SendsEmptyTextAsTheKeyword()
		{
			// Every emptied field is stored as a keyword: hosts falls back to localhost, and
			// priority falls back to 2:3.
			Apply("Use Hosts", "", "Timeout", "", "Log File Name", "", "Log File Max Size", "", "App Paths", "", "Priority", "");
			Assert.Equal("localhost", Driver.Stored(Host, "hosts"));
			Assert.Equal("infinite", Driver.Stored(Host, "timeout"));
			Assert.Equal("none", Driver.Stored(Host, "logfile"));
			Assert.Equal("unlimited", Driver.Stored(Host, "max_logfile_size"));
			Assert.Equal("none", Driver.Stored(Host, "app_path"));
			Assert.Equal("2:3", Driver.Stored(Host, "priority"));
		}

		[Fact]
		public void SendsAValueWithSpacesWhole()
		{
			// A value with a space or a semicolon must reach the launcher as one argument.
			Apply("Use Hosts", "node1 node2", "App Paths", "C:\\My Apps;C:\\bin");
			Assert.Equal("node1 node2", Driver.Stored(Host, "hosts"));
			Assert.Equal("C:\\My Apps;C:\\bin", Driver.Stored(Host, "app_path"));
		}
	}
}

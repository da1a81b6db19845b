/*
 * Checks that when the current user's registry has no key holding smpdPassword, selecting a host
 * first runs the registration tool, which creates the key, and the host's settings are then read.
 */
using Microsoft.Win32;
using Xunit;

namespace wmpiconfig.Tests
{
	public class PasswordCheckTests
	{
		const string Key = "Software\\Intel\\MPI";

		[Fact]
		public void WithNoPasswordSelectingAHostRunsTheRegistrationToolFirst()
		{
			Driver.ForgetStoredSettings();
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
			using (Driver driver = new Driver(Driver.Host))
			{
				Driver.Launcher(Driver.Host, "-set log yes");
				Assert.Null(Registry.CurrentUser.OpenSubKey(Key));
				driver.Select(Driver.Host);
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
				{
					Assert.NotNull(key.GetValue("smpdPassword"));
				}
				Assert.Equal(HostProps.LogOption.Yes, driver.Shown.log);
			}
		}
	}
}

/*
 * Tests that the add-hosts dialog, answered by the Driver, adds each named host once, and adds
 * nothing on Cancel or on empty text.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace wmpiconfig.Tests
{
	public class AddHostsTests
	{
		[Fact]
		public void AddAddsEachNamedHostOnce()
		{
			using (Driver driver = new Driver())
			{
				// Commas, semicolons and a doubled colon all separate names here, and the repeated
				// localhost is listed only once.
				driver.AddHosts("localhost, vm;localhost::", DialogResult.OK);
				Assert.Equal(new object[] { "localhost", "vm" }, driver.Hosts.Items.Cast<object>());
			}
		}

		[Fact]
		public void CancelOrEmptyTextAddsNothing()
		{
			using (Driver driver = new Driver())
			{
				driver.AddHosts("localhost", DialogResult.Cancel);
				driver.AddHosts("", DialogResult.OK);
				Assert.Empty(driver.Hosts.Items);
			}
		}
	}
}

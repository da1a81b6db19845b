using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace wmpiconfig.Tests
{
	public class AddHostsTests
	{
		static void AddHosts(Driver driver, string text, DialogResult result)
		{
			driver.WhenShown<AddHostsDialog>(dialog =>
			{
				dialog.textBox_Hosts.Text = text;
				((Button)(result == DialogResult.OK ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
			});
			driver.Click("button_AddToList_Click");
		}

		[Fact]
		public void AddAddsEachNamedHostOnce()
		{
			Driver driver = new Driver();
			AddHosts(driver, "localhost, vm;localhost::", DialogResult.OK);
			Assert.Equal(new object[] { "localhost", "vm" }, driver.Hosts.Items.Cast<object>());
		}

		[Fact]
		public void CancelOrEmptyTextAddsNothing()
		{
			Driver driver = new Driver();
			AddHosts(driver, "localhost", DialogResult.Cancel);
			AddHosts(driver, "", DialogResult.OK);
			Assert.Empty(driver.Hosts.Items);
		}
	}
}

using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms are driven on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace wmpiconfig.Tests
{
	/// <summary>
	/// Drives a wmpiconfig form as a person would: through its own event handlers and controls,
	/// answering each modal dialog it shows from a timer that ticks inside that dialog's loop.
	/// </summary>
	class Driver
	{
		public readonly wmpiconfig Form = new wmpiconfig();

		public T Control<T>(string name)
		{
			return (T)typeof(wmpiconfig).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public ListBox Hosts
		{
			get { return Control<ListBox>("listBox_Hosts"); }
		}

		public void Click(string handler)
		{
			try
			{
				typeof(wmpiconfig).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { Form, EventArgs.Empty });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>Runs answer on the next modal form of type T that the code under test shows.</summary>
		public void WhenShown<T>(Action<T> answer) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open is T && open.Visible)
					{
						timer.Stop();
						answer((T)open);
						return;
					}
				}
			};
			timer.Start();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms are driven on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace wmpiconfig.Tests
{
	/// <summary>
	/// Drives a shown wmpiconfig form as a person would: through its own event handlers and
	/// controls, answering the modal dialogs it shows, in order, from a timer that ticks inside
	/// each dialog's loop. The stand-ins of stubs/ are on PATH.
	/// </summary>
	class Driver : IDisposable
	{
		public const string Host = "localhost";
		public static readonly string OtherHost = Dns.GetHostName();
		static readonly string home = Environment.GetEnvironmentVariable("HOME");

		static Driver()
		{
			// Mono fixes the registry's place from HOME when the test run starts.
			if (!home.StartsWith(Path.GetTempPath()))
			{
				throw new InvalidOperationException("Run the tests with HOME set to a throw-away folder, as the README's test command does.");
			}
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));
			Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			// Mono looks for a program started through the shell in the current folder, as the
			// README's start command has it.
			Environment.CurrentDirectory = stubs;
		}

		public readonly wmpiconfig Form = new wmpiconfig();
		public readonly List<string> Messages = new List<string>();
		readonly Queue<KeyValuePair<string, Action<Form>>> answers = new Queue<KeyValuePair<string, Action<Form>>>();
		readonly Timer timer = new Timer();
		Form answered;

		public Driver(params string[] hosts)
		{
			Form.Show();
			timer.Interval = 50;
			timer.Tick += delegate { Answer(); };
			timer.Start();
			if (hosts.Length > 0)
			{
				AddHosts(string.Join(" ", hosts), DialogResult.OK);
			}
		}

		public void Dispose()
		{
			timer.Dispose();
			Form.Dispose();
		}

		/// <summary>Forgets every host's settings that the launcher stand-in has stored.</summary>
		public static void ForgetStoredSettings()
		{
			if (Directory.Exists(Path.Combine(home, ".mpiexec.smpd")))
			{
				Directory.Delete(Path.Combine(home, ".mpiexec.smpd"), true);
			}
		}

		/// <summary>Runs the launcher stand-in for the host with the words after smpd.exe.</summary>
		public static string Launcher(string host, string words)
		{
			Process process = new Process();
			process.StartInfo.FileName = "mpiexec.smpd.exe";
			process.StartInfo.Arguments = "-host " + host + " smpd.exe " + words;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.Start();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}

		/// <summary>The value that the launcher stand-in lists for the host under name, or null.</summary>
		public static string Stored(string host, string name)
		{
			string[] lines = Launcher(host, "-enumerate").Split('\n');
			int index = Array.IndexOf(lines, name);
			return index == -1 ? null : lines[index + 1];
		}

		public T Control<T>(string name)
		{
			return (T)typeof(wmpiconfig).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public ListBox Hosts
		{
			get { return Control<ListBox>("listBox_Hosts"); }
		}

		/// <summary>The settings that the property list shows (the first selected host's).</summary>
		public HostProps Shown
		{
			get { return (HostProps)Control<PropertyGrid>("propertyGrid_Settings").SelectedObject; }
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

		public void AddHosts(string text, DialogResult result)
		{
			WhenShown("AddHostsDialog", form =>
			{
				AddHostsDialog dialog = (AddHostsDialog)form;
				dialog.textBox_Hosts.Text = text;
				((Button)(result == DialogResult.OK ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
			});
			Click("button_AddToList_Click");
		}

		/// <summary>Answers the next message box with the named button and keeps its text.</summary>
		public void AnswerMessage(string button)
		{
			WhenShown("MessageBoxForm", box =>
			{
				Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
				foreach (Control control in box.Controls)
				{
					if (control is Button && control.Text.Replace("&", "") == button)
					{
						((Button)control).PerformClick();
					}
				}
			});
		}

		/// <summary>Selects exactly these hosts in the list, one change at a time.</summary>
		public void Select(params string[] hosts)
		{
			for (int i = 0; i < Hosts.Items.Count; i++)
			{
				bool selected = Array.IndexOf(hosts, Hosts.Items[i]) != -1;
				if (Hosts.GetSelected(i) != selected)
				{
					Hosts.SetSelected(i, selected);
				}
			}
		}

		/// <summary>Sets a property in the property list as an edit in the grid does.</summary>
		public void Edit(string label, object value)
		{
			PropertyGrid grid = Control<PropertyGrid>("propertyGrid_Settings");
			GridItem root = (GridItem)typeof(PropertyGrid).GetProperty("RootGridItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid, null);
			foreach (GridItem item in root.GridItems)
			{
				if (item.Label == label)
				{
					item.GetType().GetMethod("SetValue").Invoke(item, new object[] { value, null });
					return;
				}
			}
			throw new ArgumentException("no property " + label);
		}

		void WhenShown(string formType, Action<Form> answer)
		{
			answers.Enqueue(new KeyValuePair<string, Action<Form>>(formType, answer));
		}

		void Answer()
		{
			if (answers.Count == 0)
			{
				return;
			}
			foreach (Form open in Application.OpenForms)
			{
				if (open.Visible && open != answered && open.GetType().Name == answers.Peek().Key)
				{
					answered = open;
					answers.Dequeue().Value(open);
					return;
				}
			}
		}
	}
}

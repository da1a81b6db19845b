/*
 * Shows a dialog for viewing and editing per-host launcher settings. The user adds host names to a
 * list, and selecting hosts loads a HostProps object for each one by running the mpiexec launcher
 * with an enumerate command and parsing its name/value output. Loaded objects are cached in a map
 * from host name to HostProps. applyChanges writes back every object whose isDirty flag is set,
 * running the launcher once per host with a -set pair for each option. Each launch blocks the UI
 * thread until either a process-exit event or a 20-second timer event fires. The launcher path is
 * resolved from registry values, with a bare file name as the fallback.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Text;
using Microsoft.Win32;

namespace wmpiconfig
{
/// <summary>
/// The whole tool is this one form. Main runs it, and the event handlers below drive every load and
/// save.
/// </summary>
public class wmpiconfig : System.Windows.Forms.Form
{
	private System.Windows.Forms.Button button_Cancel;
	private System.ComponentModel.Container components;
	private System.Windows.Forms.ListBox listBox_Hosts;
	private System.Windows.Forms.Button button_AddToList;
	private System.Windows.Forms.Button button_OK;
	private System.Windows.Forms.Button button_Apply;
	private System.Windows.Forms.Button button_RemoveFromList;
	private System.Windows.Forms.Label label_HostList;
	private System.Windows.Forms.Label label_HostListTip;
	private System.Windows.Forms.Label label_PropertyGrid;
	private System.Windows.Forms.Label label_PropertyGridTip;
	private System.Windows.Forms.PropertyGrid propertyGrid_Settings;
	/// <summary>
	/// Every host in the list box is a key here. The value stays null until the host is first
	/// selected, then holds the loaded HostProps, and goes back to null after a discard so the next
	/// selection reloads it from the host.
	/// </summary>
	Hashtable mapHostName2Props;
	/// <summary>
	/// Set by onMpiexecExited and waited on together with objMpiexecTimeoutEvent. Because it is an
	/// AutoResetEvent, the wait that it wakes also clears it.
	/// </summary>
	AutoResetEvent objMpiexecExitedEvent;

	public wmpiconfig()
	{
		InitializeComponent();
		// The designer also wires an empty handler to this event, so both run on each selection
		// change.
		listBox_Hosts.SelectedIndexChanged += new EventHandler(onHostListSelectionChanged);
		propertyGrid_Settings.PropertyValueChanged += new PropertyValueChangedEventHandler(onPropertyValueChanged);
		mapHostName2Props = new Hashtable();
		// Both events start unsignaled, so a wait blocks until a launcher exits or a timer fires.
		objMpiexecExitedEvent = new AutoResetEvent(false);
		objMpiexecTimeoutEvent = new AutoResetEvent(false);
	}

	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Builds the layout. Apply and Remove start disabled, the host list allows multiple selection,
	/// Enter triggers OK through AcceptButton, and Esc triggers Cancel through CancelButton.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(wmpiconfig));
		this.button_Cancel = new System.Windows.Forms.Button();
		this.listBox_Hosts = new System.Windows.Forms.ListBox();
		this.button_AddToList = new System.Windows.Forms.Button();
		this.button_OK = new System.Windows.Forms.Button();
		this.button_Apply = new System.Windows.Forms.Button();
		this.propertyGrid_Settings = new System.Windows.Forms.PropertyGrid();
		this.button_RemoveFromList = new System.Windows.Forms.Button();
		this.label_HostList = new System.Windows.Forms.Label();
		this.label_HostListTip = new System.Windows.Forms.Label();
		this.label_PropertyGrid = new System.Windows.Forms.Label();
		this.label_PropertyGridTip = new System.Windows.Forms.Label();
		this.label_Copyright = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// button_Cancel
		// 
		this.button_Cancel.Anchor = System.Windows.Forms.AnchorStyles.None;
		this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.button_Cancel.Location = new System.Drawing.Point(357, 454);
		this.button_Cancel.Name = "button_Cancel";
		this.button_Cancel.Size = new System.Drawing.Size(75, 23);
		this.button_Cancel.TabIndex = 14;
		this.button_Cancel.Text = "&Cancel";
		this.button_Cancel.Click += new System.EventHandler(this.cancel_button_Click);
		// 
		// listBox_Hosts
		// 
		this.listBox_Hosts.FormattingEnabled = true;
		this.listBox_Hosts.HorizontalScrollbar = true;
		this.listBox_Hosts.Location = new System.Drawing.Point(12, 66);
		this.listBox_Hosts.Name = "listBox_Hosts";
		this.listBox_Hosts.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
		this.listBox_Hosts.Size = new System.Drawing.Size(155, 381);
		this.listBox_Hosts.TabIndex = 18;
		this.listBox_Hosts.SelectedIndexChanged += new System.EventHandler(this.listBox_Hosts_SelectedIndexChanged);
		// 
		// button_AddToList
		// 
		this.button_AddToList.Location = new System.Drawing.Point(12, 454);
		this.button_AddToList.Name = "button_AddToList";
		this.button_AddToList.Size = new System.Drawing.Size(75, 23);
		this.button_AddToList.TabIndex = 19;
		this.button_AddToList.Text = "Add...";
		this.button_AddToList.UseVisualStyleBackColor = true;
		this.button_AddToList.Click += new System.EventHandler(this.button_AddToList_Click);
		// 
		// button_OK
		// 
		this.button_OK.Location = new System.Drawing.Point(276, 454);
		this.button_OK.Name = "button_OK";
		this.button_OK.Size = new System.Drawing.Size(75, 23);
		this.button_OK.TabIndex = 20;
		this.button_OK.Text = "OK";
		this.button_OK.UseVisualStyleBackColor = true;
		this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
		// 
		// button_Apply
		// 
		this.button_Apply.Enabled = false;
		this.button_Apply.Location = new System.Drawing.Point(440, 454);
		this.button_Apply.Name = "button_Apply";
		this.button_Apply.Size = new System.Drawing.Size(75, 23);
		this.button_Apply.TabIndex = 21;
		this.button_Apply.Text = "Apply";
		this.button_Apply.UseVisualStyleBackColor = true;
		this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
		// 
		// propertyGrid_Settings
		// 
		this.propertyGrid_Settings.Location = new System.Drawing.Point(178, 66);
		this.propertyGrid_Settings.Name = "propertyGrid_Settings";
		this.propertyGrid_Settings.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
		this.propertyGrid_Settings.Size = new System.Drawing.Size(337, 381);
		this.propertyGrid_Settings.TabIndex = 22;
		this.propertyGrid_Settings.ToolbarVisible = false;
		// 
		// button_RemoveFromList
		// 
		this.button_RemoveFromList.Enabled = false;
		this.button_RemoveFromList.Location = new System.Drawing.Point(93, 454);
		this.button_RemoveFromList.Name = "button_RemoveFromList";
		this.button_RemoveFromList.Size = new System.Drawing.Size(75, 23);
		this.button_RemoveFromList.TabIndex = 23;
		this.button_RemoveFromList.Text = "Remove";
		this.button_RemoveFromList.UseVisualStyleBackColor = true;
		this.button_RemoveFromList.Click += new System.EventHandler(this.button_RemoveFromList_Click);
		// 
		// label_HostList
		// 
		this.label_HostList.AutoSize = true;
		this.label_HostList.Location = new System.Drawing.Point(12, 7);
		this.label_HostList.Name = "label_HostList";
		this.label_HostList.Size = new System.Drawing.Size(48, 13);
		this.label_HostList.TabIndex = 24;
		this.label_HostList.Text = "Host List";
		// 
		// label_HostListTip
		// 
		this.label_HostListTip.Location = new System.Drawing.Point(12, 24);
		this.label_HostListTip.Name = "label_HostListTip";
		this.label_HostListTip.Size = new System.Drawing.Size(155, 43);
		this.label_HostListTip.TabIndex = 25;
		this.label_HostListTip.Text = "Select host(s) to get/set properties or to remove it(them) from the list:";
		this.label_HostListTip.Click += new System.EventHandler(this.label_HostListTip_Click);
		// 
		// label_PropertyGrid
		// 
		this.label_PropertyGrid.AutoSize = true;
		this.label_PropertyGrid.Location = new System.Drawing.Point(179, 7);
		this.label_PropertyGrid.Name = "label_PropertyGrid";
		this.label_PropertyGrid.Size = new System.Drawing.Size(65, 13);
		this.label_PropertyGrid.TabIndex = 26;
		this.label_PropertyGrid.Text = "Property List";
		// 
		// label_PropertyGridTip
		// 
		this.label_PropertyGridTip.AutoSize = true;
		this.label_PropertyGridTip.Location = new System.Drawing.Point(179, 24);
		this.label_PropertyGridTip.Name = "label_PropertyGridTip";
		this.label_PropertyGridTip.Size = new System.Drawing.Size(205, 13);
		this.label_PropertyGridTip.TabIndex = 27;
		this.label_PropertyGridTip.Text = "Get/set properties for the selected host(s):";
		// 
		// label_Copyright
		// 
		this.label_Copyright.Location = new System.Drawing.Point(15, 485);
		this.label_Copyright.Name = "label_Copyright";
		this.label_Copyright.Size = new System.Drawing.Size(500, 26);
		this.label_Copyright.TabIndex = 28;
		this.label_Copyright.Text = "Copyright© 2007-2015, Intel Corporation. All rights reserved.";
		// 
		// wmpiconfig
		// 
		this.AcceptButton = this.button_OK;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.CancelButton = this.button_Cancel;
		this.ClientSize = new System.Drawing.Size(523, 513);
		this.Controls.Add(this.label_Copyright);
		this.Controls.Add(this.label_PropertyGridTip);
		this.Controls.Add(this.label_PropertyGrid);
		this.Controls.Add(this.label_HostListTip);
		this.Controls.Add(this.label_HostList);
		this.Controls.Add(this.button_RemoveFromList);
		this.Controls.Add(this.propertyGrid_Settings);
		this.Controls.Add(this.button_Apply);
		this.Controls.Add(this.button_OK);
		this.Controls.Add(this.button_AddToList);
		this.Controls.Add(this.listBox_Hosts);
		this.Controls.Add(this.button_Cancel);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimumSize = new System.Drawing.Size(504, 256);
		this.Name = "wmpiconfig";
		this.Text = "Intel®  MPI Library Configuration Settings";
		this.Load += new System.EventHandler(this.wmpiconfig_Load);
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion

	/// <summary>
	/// Windows Forms needs a single-threaded apartment on the UI thread.
	/// </summary>
	[STAThread]
	static void Main() 
	{
		Application.Run(new wmpiconfig());
	}

	private void cancel_button_Click(object sender, System.EventArgs e) 
	{
		Close();
	}

	private void wmpiconfig_Load(object sender, System.EventArgs e)
	{
	}

	private void button_OK_Click(object sender, System.EventArgs e)
	{
		// Dirty hosts are written before closing, because Close itself saves nothing.
		applyChanges();
		Close();                  
	}

	private void button_Apply_Click(object sender, System.EventArgs e)
	{
		applyChanges();
	}

	private void button_AddToList_Click(object sender, System.EventArgs e)
	{
		// The dialog's text box is read directly once the user confirms with OK.
		AddHostsDialog dlg = new AddHostsDialog();
		if (dlg.ShowDialog() == DialogResult.OK)
		{
			string text = dlg.textBox_Hosts.Text;
			// For example, "nodeA, nodeB;nodeC" splits into "nodeA", "", "nodeB" and "nodeC". The
			// empty piece left between a comma and a space is dropped by the length check below.
			char [] delimiter = " ,;:".ToCharArray();
			string [] hosts = text.Split(delimiter);
			foreach (string host in hosts)
			{
				string hostname = host.Trim();
				// A name already in the list is skipped, so each host appears once.
				if (hostname.Length > 0 && listBox_Hosts.FindStringExact(hostname) == -1)
				{
					listBox_Hosts.Items.Add(hostname);
					// A null value marks the host as not yet loaded; updatePropertyGrid fills it
					// in on first selection.
					mapHostName2Props[hostname] = null;
				}
			}
		}                        
	}

	private void button_RemoveFromList_Click(object sender, System.EventArgs e)
	{
		int objDeleteItemsCount = listBox_Hosts.SelectedItems.Count;
		if (objDeleteItemsCount > 0)
		{
			// The selection is copied first because removing items from the list box changes
			// SelectedItems while it would be iterated.
			string [] hostnames = new string[objDeleteItemsCount];
			listBox_Hosts.SelectedItems.CopyTo(hostnames, 0);
			for (int i = 0; i < objDeleteItemsCount; i ++)
			{
				string hostname = hostnames[i];
				listBox_Hosts.Items.Remove(hostname);
                if (mapHostName2Props[hostname] != null)
                {
                    mapHostName2Props[hostname] = null;
                }
				// Dropping the key means applyChanges no longer visits this host.
				mapHostName2Props.Remove(hostname);
			}
		}
	}

	private void onHostListSelectionChanged(object sender, System.EventArgs e)
	{
		// SelectedIndex is -1 when nothing is selected, so Remove is enabled only while at least
		// one host is selected.
		if (listBox_Hosts.SelectedIndex != -1)
		{
			button_RemoveFromList.Enabled = true;
		}
		else
		{
			button_RemoveFromList.Enabled = false;
		}
		// The check covers every cached host, not only the ones just deselected, and runs after
		// the selection has already moved.
		if (isPropPageDirty())
		{
			DialogResult result = MessageBox.Show("Do you want to save the changes you've made?", "wmpiconfig utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (result == DialogResult.Yes)
			{
				applyChanges();
			}
			else
			{
				// Dirty objects are dropped, so those hosts are read again from the launcher on
				// their next selection.
				discardChanges();
			}
		}
        updatePropertyGrid();
	}

	private void onPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
	{
		// Any grid edit enables Apply. Only applyChanges and discardChanges disable it again.
		button_Apply.Enabled = true;
	}

	private void updatePropertyGrid()
	{
		// One slot per selected host. With several objects the PropertyGrid shows their shared
		// properties, and an edit is applied to all of them.
		object [] selectedObjects = new Object[listBox_Hosts.SelectedItems.Count];
		int index = 0;
		foreach (string hostname in listBox_Hosts.SelectedItems)
		{
			HostProps propPageInstance = mapHostName2Props[hostname] as HostProps;
			if (propPageInstance == null)
			{
				propPageInstance = new HostProps();
				// This call blocks until the launcher exits or about 20 seconds pass, so selecting
				// several unloaded hosts can stall the dialog for that long per host.
				getHostProps(hostname, propPageInstance);
				// The object is cached even when loading reported an error, so it then keeps
				// whatever values HostProps starts with.
				mapHostName2Props[hostname] = propPageInstance;
			}
			selectedObjects[index++] = propPageInstance;
		}
		propertyGrid_Settings.SelectedObjects = selectedObjects;
	}

	private void applyChanges()
	{
		// Null entries, meaning hosts never loaded or discarded, are skipped. Only loaded objects
		// marked dirty are sent.
		foreach (string hostname in mapHostName2Props.Keys)
		{
			HostProps propPageInstance = mapHostName2Props[hostname] as HostProps;
			if (propPageInstance != null)
			{
				if (propPageInstance.isDirty == true)
				{
					putHostProps(hostname, propPageInstance);
					// The flag is cleared after the write so a later Apply does not resend the
					// same host.
					propPageInstance.isDirty = false;
				}
			}
		}
		button_Apply.Enabled = false;
	}

	private void discardChanges()
	{
		// Names are collected first and nulled in a second pass, so the table is not modified
		// while its Keys are being enumerated.
		ArrayList dirtyHosts = new ArrayList();
		foreach (string hostname in mapHostName2Props.Keys)
		{
			HostProps propPageInstance = mapHostName2Props[hostname] as HostProps;
			if (propPageInstance != null)
			{
				if (propPageInstance.isDirty == true)
				{
					dirtyHosts.Add(hostname);
				}
			}
		}

		foreach (string hostname in dirtyHosts)
		{
			mapHostName2Props[hostname] = null;
		}
		button_Apply.Enabled = false;
	}

	/// <summary>
	/// Returns true at the first loaded object marked dirty; unloaded hosts never count.
	/// </summary>
	private bool isPropPageDirty()
	{
		foreach (string hostname in mapHostName2Props.Keys)
		{
			HostProps propPageInstance = mapHostName2Props[hostname] as HostProps;
			if (propPageInstance != null)
			{
				if (propPageInstance.isDirty == true)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Runs the launcher on the host to enumerate its settings. The output is parsed by ReadOutput
	/// on a worker thread while this thread waits for exit or timeout. Example arguments for host
	/// nodeA: "-timeout 20 -noprompt -path {SMPD_PATH} -n 1 -host nodeA smpd.exe -enumerate".
	/// </summary>
	private void getHostProps(string sHostName, HostProps objHostProps)
	{
		// May start a registration tool and wait for it before any launcher runs.
		verifyEncryptedPasswordExists();
		// The braces stay literal because only the appended part goes through AppendFormat; the
		// constructor does no formatting.
		StringBuilder arg_list = new StringBuilder("-timeout 20 -noprompt -path {SMPD_PATH} -n 1 -host ");
		arg_list.AppendFormat("{0} smpd.exe -enumerate", sHostName);

		string fileName = getMpiexecFileName();
		Process process = new Process();
		process.StartInfo.FileName = fileName;
		process.StartInfo.Arguments = arg_list.ToString();
		// Output is read on another thread while this one waits, so the child process is not
		// stalled writing to a full pipe.
		process.StartInfo.RedirectStandardOutput = true;
		process.StartInfo.CreateNoWindow = true;
		process.StartInfo.UseShellExecute = false;
		process.EnableRaisingEvents = true;
		// Exit is signalled through objMpiexecExitedEvent, which the wait below watches.
		process.Exited += new EventHandler(onMpiexecExited);

		Cursor.Current = Cursors.WaitCursor;
		process.Start();

		ReadOutputDelegate call = ReadOutput;
		// The synchronized wrapper makes the reader safe to use from the worker thread.
		System.IO.TextReader stream = System.IO.TextReader.Synchronized(
			process.StandardOutput);
		// ReadOutput runs asynchronously and fills objHostProps until the stream ends.
		IAsyncResult result = call.BeginInvoke(stream, objHostProps, null, null);

		// A one-shot timer: with AutoReset false it raises the timeout event at most once.
		System.Timers.Timer objTimer = new System.Timers.Timer(20000);
		objTimer.AutoReset = false;
		objTimer.Elapsed += new ElapsedEventHandler(onMpiexecTimeout);
		objTimer.Enabled = true;

		WaitHandle[] events = new WaitHandle[2] { objMpiexecExitedEvent, objMpiexecTimeoutEvent };
		// WaitAny returns the index of the event that fired, 0 for exit and 1 for timeout, and
		// blocks the UI thread meanwhile.
		int iResult = WaitHandle.WaitAny(events);
		objTimer.Stop();
		objTimer.Close();
		objTimer = null;

		Cursor.Current = Cursors.Default;

		switch (iResult)
		{
			case 0:
				// ExitCode can be read here because the process has exited.
				if (process.ExitCode != 0)
				{
					StringBuilder error = new StringBuilder("");
					error.AppendFormat("{0}: unable to detect Intel(R) MPI settings\nmpiexec utility returned error code: {1}\nPlease check that the host name is specified correctly",
						sHostName, process.ExitCode);
					MessageBox.Show(error.ToString(), "Error",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				break;
			case 1:
				if (process != null)
				{
					process.Kill();
					// The killed launcher's Exited would set the exit event after this wait and
					// end the next wait at once, so it is raised here and cleared.
					process.WaitForExit();
					objMpiexecExitedEvent.Reset();
					process = null;
					MessageBox.Show(sHostName + ": unable to detect Intel(R) MPI settings", "Error",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				break;
			default: // something unexpected
				break;
		} //switch

		// EndInvoke waits for ReadOutput to finish, so objHostProps is complete before the caller
		// caches it. Any exception raised in ReadOutput is rethrown here.
		call.EndInvoke(result);
		if (process != null)
		{
			process.Close();
		}
	}

	/// <summary>
	/// Writes every option in one launcher run. For example, channel shm with an empty hosts field
	/// yields "... -host nodeA smpd.exe -set channel shm -set internode_channel ... -set hosts
	/// localhost ...".
	/// </summary>
	private void putHostProps(string sHostName, HostProps objHostProps)
	{
		verifyEncryptedPasswordExists();
		StringBuilder arg_list = new StringBuilder("-timeout 20 -noprompt -path {SMPD_PATH} -n 1 -host ");
		arg_list.AppendFormat("{0} smpd.exe", sHostName);

		// optionValue is reused by each option block below, and each block sets it before
		// appending.
		string optionName = "";
		string optionValue = "";

		optionName = "channel";
		switch(objHostProps.channel)
		{
			case HostProps.ChannelOption.auto:
				optionValue = "auto";
				break;
			case HostProps.ChannelOption.rdma:
				optionValue = "rdma";
				break;
			case HostProps.ChannelOption.rdssm:
				optionValue = "rdssm";
				break;
			case HostProps.ChannelOption.shm:
				optionValue = "shm";
				break;
			case HostProps.ChannelOption.sock:
				optionValue = "sock";
				break;
			case HostProps.ChannelOption.ssm:
				optionValue = "ssm";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "internode_channel";
		switch(objHostProps.internode_channel)
		{
			case HostProps.InternodeChannelOption.auto:
				optionValue = "auto";
				break;
			case HostProps.InternodeChannelOption.rdma:
				optionValue = "rdma";
				break;
			case HostProps.InternodeChannelOption.rdssm:
				optionValue = "rdssm";
				break;
			case HostProps.InternodeChannelOption.shm:
				optionValue = "shm";
				break;
			case HostProps.InternodeChannelOption.sock:
				optionValue = "sock";
				break;
			case HostProps.InternodeChannelOption.ssm:
				optionValue = "ssm";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "hosts";
		// An empty text field is sent as a fixed default value. A value containing a space is
		// wrapped in double quotes so it stays one argument: C:\My Apps becomes "C:\My Apps".
		if (objHostProps.hosts.Length == 0)
		{
			optionValue = "localhost";
		}
		else
		{
			optionValue = objHostProps.hosts;
			if (optionValue.Contains(" "))
			{
				optionValue = '"' + optionValue + '"';
			}
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "timeout";
		if (objHostProps.timeout.Length == 0)
		{
			optionValue = "infinite";
		}
		else
		{
			optionValue = objHostProps.timeout;
			if (optionValue.Contains(" "))
			{
				optionValue = '"' + optionValue + '"';
			}
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "log";
		switch(objHostProps.log)
		{
			case HostProps.LogOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.LogOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "logfile";
		if (objHostProps.logfile.Length == 0)
		{
			optionValue = "none";
		}
		else
		{
			optionValue = objHostProps.logfile;
			if (optionValue.Contains(" "))
			{
				optionValue = '"' + optionValue + '"';
			}
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "max_logfile_size";
		if (objHostProps.max_log_file_size.Length == 0)
		{
			optionValue = "unlimited";
		}
		else
		{
			optionValue = objHostProps.max_log_file_size;
			if (optionValue.Contains(" "))
			{
				optionValue = '"' + optionValue + '"';
			}
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);
      
		optionName = "app_path";
		if (objHostProps.app_paths.Length == 0)
		{
			optionValue = "none";
		}
		else
		{
			optionValue = objHostProps.app_paths;
			if (optionValue.Contains(" "))
			{
				optionValue = '"' + optionValue + '"';
			}
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "exitcodes";
		switch(objHostProps.print_exit_code)
		{
			case HostProps.PrintExitCodeOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.PrintExitCodeOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "noprompt";
		switch(objHostProps.noprompt)
		{
			case HostProps.NoPromptOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.NoPromptOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "priority";
		if (objHostProps.priority.Length == 0)
		{
			// An empty priority is sent as the literal default shown.
			optionValue = "2:3";
		}
		else
		{
			optionValue = objHostProps.priority;
			if (optionValue.Contains(" "))
			{
				optionValue = '"' + optionValue + '"';
			}
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "plaintext";
		switch(objHostProps.plain_text)
		{
			case HostProps.PlainTextOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.PlainTextOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);
      
		optionName = "localonly";
		switch(objHostProps.localonly)
		{
			case HostProps.LocalOnlyOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.LocalOnlyOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "delegate";
		switch(objHostProps.use_delegation)
		{
			case HostProps.DelegationOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.DelegationOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "nocache";
		switch(objHostProps.nocache)
		{
			case HostProps.NoCacheOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.NoCacheOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		optionName = "sspi_protect";
		switch(objHostProps.sspi_protect)
		{
			case HostProps.SSPIProtectOption.Yes:
				optionValue = "yes";
				break;
			case HostProps.SSPIProtectOption.No:
				optionValue = "no";
				break;
		}
		arg_list.AppendFormat(" -set {0} {1}", optionName, optionValue);

		string fileName = getMpiexecFileName();
		Process process = new Process();
		process.StartInfo.FileName = fileName;
		process.StartInfo.Arguments = arg_list.ToString();
		// Output is not redirected because nothing is parsed from a set run.
		process.StartInfo.CreateNoWindow = true;
		process.StartInfo.UseShellExecute = false;
		process.EnableRaisingEvents = true;
		process.Exited += new EventHandler(onMpiexecExited);

		Cursor.Current = Cursors.WaitCursor;
		process.Start();

		System.Timers.Timer objTimer = new System.Timers.Timer(20000);
		objTimer.AutoReset = false;
		objTimer.Elapsed += new ElapsedEventHandler(onMpiexecTimeout);
		objTimer.Enabled = true;

		WaitHandle[] events = new WaitHandle[2] { objMpiexecExitedEvent, objMpiexecTimeoutEvent };
		// Same exit-or-timeout wait as in getHostProps: index 0 is exit, index 1 is timeout.
		int iResult = WaitHandle.WaitAny(events);
		objTimer.Stop();
		objTimer.Close();
		objTimer = null;

		Cursor.Current = Cursors.Default;

		switch (iResult)
		{
			case 0:
				if (process.ExitCode != 0)
				{
					StringBuilder error = new StringBuilder("");
					error.AppendFormat("{0}: unable to apply the changes\nmpiexec utility returned error code: {1}\nPlease check that the host name is specified correctly",
						sHostName, process.ExitCode);
					MessageBox.Show(error.ToString(), "Error",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				break;
			case 1:
				if (process != null)
				{
					process.Kill();
					// The killed launcher's Exited would set the exit event after this wait and
					// end the next wait at once, so it is raised here and cleared.
					process.WaitForExit();
					objMpiexecExitedEvent.Reset();
					process = null;
					MessageBox.Show(sHostName + ": unable to apply the changes", "Error",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				break;
			default: // something unexpected
				break;
		} //switch
		if (process != null)
		{
			process.Close();
		}
	}


  /// <summary>
  /// Set by onMpiexecTimeout from the timer's thread and waited on beside the exit event.
  /// </summary>
  private AutoResetEvent objMpiexecTimeoutEvent;

  // mpiexec exited notification handler
  private void onMpiexecExited(object sender, EventArgs e)
  {
      // Process.Exited fires on a thread other than the UI thread; setting the event wakes the
      // blocked WaitAny.
      objMpiexecExitedEvent.Set();
  }

  // timeout notification handler
  private void onMpiexecTimeout(Object source, ElapsedEventArgs e)
  {
      // Elapsed runs on a thread-pool thread. It sets the event, which ends the wait with index 1.
      objMpiexecTimeoutEvent.Set();
  }

	/// <summary>
	/// If the current user's registry key has no smpdPassword value, runs the registration tool
	/// that sits next to the launcher and waits for it to close. Every exception is swallowed, so a
	/// missing key or tool never stops the launch that follows.
	/// </summary>
	private void verifyEncryptedPasswordExists()
	{
		try
		{
			bool bNeedEncryptedPassword = true;
			RegistryKey userImpiRegKey = Registry.CurrentUser.OpenSubKey("Software\\Intel\\MPI");
			if (userImpiRegKey != null)
			{
				Object userSmpdPassword = userImpiRegKey.GetValue("smpdPassword");
				userImpiRegKey.Close();
				if (userSmpdPassword != null)
				{
					bNeedEncryptedPassword = false;
				}
			}
			if (bNeedEncryptedPassword)
			{
				string fileName = getMpiexecFileName();
				// For example, C:\x\bin\mpiexec.smpd.exe becomes C:\x\bin\wmpiregister.exe.
				string wmpiregisterfilename = fileName.Replace("mpiexec.smpd.exe", "wmpiregister.exe");
				Process process = new Process();
				process.StartInfo.FileName = wmpiregisterfilename;
				process.Start();
				process.WaitForExit();
			}
		}
		catch (Exception)
		{}
	}

	/// <summary>
	/// Resolves the launcher path in this order: InstallDir plus bin\mpiexec.smpd.exe, then the
	/// SMPD binary value with its file name swapped, then the bare file name. A candidate is kept
	/// only if the file exists, and any exception falls back to the bare name.
	/// </summary>
	private string getMpiexecFileName()
	{
		String result = "";
		try
		{
			Object envObj;
			RegistryKey impiRegKey = Registry.LocalMachine.OpenSubKey("Software\\Intel\\MPI");
			if (impiRegKey != null)
			{
				envObj = impiRegKey.GetValue("InstallDir");
				impiRegKey.Close();
				if (envObj != null)
				{
					result = envObj.ToString();
					// Both D:\mpi\ and D:\mpi become D:\mpi\bin\mpiexec.smpd.exe.
					if (result.EndsWith("\\"))
					{
						result += "bin\\mpiexec.smpd.exe";
					}
					else
					{
						result += "\\bin\\mpiexec.smpd.exe";
					}
					if (System.IO.File.Exists(result) == false)
					{
						result = "";
					}
				}
			}
			if (result == "")
			{
				impiRegKey = Registry.LocalMachine.OpenSubKey("Software\\Intel\\MPI\\SMPD");
				if (impiRegKey != null)
				{
					envObj = impiRegKey.GetValue("binary");
					impiRegKey.Close();
					if (envObj != null)
					{
						// Replace changes every occurrence, so X\bin\smpd.exe becomes
						// X\bin\mpiexec.smpd.exe.
						result = envObj.ToString().Replace("smpd.exe", "mpiexec.smpd.exe");
						if (System.IO.File.Exists(result) == false)
						{
							result = "";
						}
					}
				}
			}
			if (result == "")
			{
				result = "mpiexec.smpd.exe";
			}
			result = result.Trim();
		}
		catch (Exception)
		{
			result = "mpiexec.smpd.exe";
		}
		return result;
	}


	/// <summary>
	/// Matches ReadOutput's signature so it can be started with BeginInvoke and joined with
	/// EndInvoke.
	/// </summary>
	private delegate void ReadOutputDelegate(System.IO.TextReader stream, HostProps objHostProps);
	/// <summary>
	/// Reads the output as alternating lines, a name and then its value, and stops at end of stream
	/// or on a name with no value line. Names and values compare case-insensitively, and unknown
	/// names are ignored. For example, the lines "log" and "YES" set LogOption.Yes.
	/// </summary>
	private void ReadOutput(System.IO.TextReader objOutputStream, HostProps objHostProps)
	{
	   for (;;)
	   {
		 string name = objOutputStream.ReadLine();
		 if (name == null)
		 {
			break;
		 }
		 string value = objOutputStream.ReadLine();
		 if (value == null)
		 {
			break;
		 }
		 if (name.Equals("channel", System.StringComparison.OrdinalIgnoreCase))
		 {
			// A channel value not in this list leaves the current setting unchanged.
			if (value.Equals("auto", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.channel = HostProps.ChannelOption.auto;
			}
			else if (value.Equals("rdma", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.channel = HostProps.ChannelOption.rdma;
			}
			else if (value.Equals("rdssm", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.channel = HostProps.ChannelOption.rdssm;
			}
			else if (value.Equals("shm", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.channel = HostProps.ChannelOption.shm;
			}
			else if (value.Equals("sock", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.channel = HostProps.ChannelOption.sock;
			}
			else if (value.Equals("ssm", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.channel = HostProps.ChannelOption.ssm;
			}
		 }
		 else if (name.Equals("internode_channel", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("auto", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.internode_channel = HostProps.InternodeChannelOption.auto;
			}
			else if (value.Equals("rdma", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.internode_channel = HostProps.InternodeChannelOption.rdma;
			}
			else if (value.Equals("rdssm", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.internode_channel = HostProps.InternodeChannelOption.rdssm;
			}
			else if (value.Equals("shm", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.internode_channel = HostProps.InternodeChannelOption.shm;
			}
			else if (value.Equals("sock", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.internode_channel = HostProps.InternodeChannelOption.sock;
			}
			else if (value.Equals("ssm", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.internode_channel = HostProps.InternodeChannelOption.ssm;
			}
		 }
		 else if (name.Equals("hosts", System.StringComparison.OrdinalIgnoreCase))
		 {
			objHostProps.hosts = value;
		 }
		 else if (name.Equals("timeout", System.StringComparison.OrdinalIgnoreCase))
		 {
			objHostProps.timeout = value;
		 }
		 else if (name.Equals("log", System.StringComparison.OrdinalIgnoreCase))
		 {
			// Any value other than "yes" maps to No, and so do the other yes/no options below.
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.log = HostProps.LogOption.Yes;
			}
			else
			{
				objHostProps.log = HostProps.LogOption.No;
			}
		 }
		 else if (name.Equals("logfile", System.StringComparison.OrdinalIgnoreCase))
		 {
			objHostProps.logfile = value;
		 }
		 else if (name.Equals("max_logfile_size", System.StringComparison.OrdinalIgnoreCase))
		 {
			objHostProps.max_log_file_size = value;
		 }
		 else if (name.Equals("app_path", System.StringComparison.OrdinalIgnoreCase))
		 {
			objHostProps.app_paths = value;
		 }
		 else if (name.Equals("phrase", System.StringComparison.OrdinalIgnoreCase))
		 {
			objHostProps.pass_phrase = value;
		 }
		 else if (name.Equals("exitcodes", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.print_exit_code = HostProps.PrintExitCodeOption.Yes;
			}
			else
			{
				objHostProps.print_exit_code = HostProps.PrintExitCodeOption.No;
			}
		 }
		 else if (name.Equals("noprompt", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.noprompt = HostProps.NoPromptOption.Yes;
			}
			else
			{
				objHostProps.noprompt = HostProps.NoPromptOption.No;
			}
		 }
		 else if (name.Equals("priority", System.StringComparison.OrdinalIgnoreCase))
		 {
			objHostProps.priority = value;
		 }
		 else if (name.Equals("plaintext", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.plain_text = HostProps.PlainTextOption.Yes;
			}
			else
			{
				objHostProps.plain_text = HostProps.PlainTextOption.No;
			}
		 }
		 else if (name.Equals("localonly", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.localonly = HostProps.LocalOnlyOption.Yes;
			}
			else
			{
				objHostProps.localonly = HostProps.LocalOnlyOption.No;
			}
		 }
		 else if (name.Equals("delegate", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.use_delegation = HostProps.DelegationOption.Yes;
			}
			else
			{
				objHostProps.use_delegation = HostProps.DelegationOption.No;
			}
		 }
		 else if (name.Equals("nocache", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.nocache = HostProps.NoCacheOption.Yes;
			}
			else
			{
				objHostProps.nocache = HostProps.NoCacheOption.No;
			}
		 }
		 else if (name.Equals("sspi_protect", System.StringComparison.OrdinalIgnoreCase))
		 {
			if (value.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
			{
				objHostProps.sspi_protect = HostProps.SSPIProtectOption.Yes;
			}
			else
			{
				objHostProps.sspi_protect = HostProps.SSPIProtectOption.No;
			}
		 }
	  }
	  // Cleared after all assignments so a freshly loaded object starts clean and applyChanges
	  // does not resend it.
	  objHostProps.isDirty = false;
	}

	/// <summary>
	/// The designer wires this handler. It runs alongside onHostListSelectionChanged, which does
	/// the actual work.
	/// </summary>
	private void listBox_Hosts_SelectedIndexChanged(object sender, System.EventArgs e)
	{
	}

	private void label_HostListTip_Click(object sender, System.EventArgs e)
	{
	}

	private System.Windows.Forms.Label label_Copyright;
}
}

/*
 * Holds one set of launcher settings as a plain property bag whose attributes let a property grid
 * show each value with a display name, a help text and a default, hide or lock some values, and
 * offer the enum members as fixed choices. The constructor fills every backing field with the same
 * value its DefaultValue attribute names and then clears isDirty. Each property setter writes its
 * field and raises isDirty, so the one public flag records whether any setting has changed since
 * construction or since outside code last cleared it.
 */
using System.ComponentModel;

namespace wmpiconfig
{
    public class HostProps
    {
        /// <summary>
        /// The member names are what a property grid lists as choices, so renaming a member changes
        /// the text the user sees and picks.
        /// </summary>
        public enum ChannelOption
        {
            sock,
            shm,
            ssm,
            rdma,
            rdssm,
            auto
        }
        /// <summary>
        /// Same member names as ChannelOption but a separate type, so a value of one cannot be
        /// assigned to the other without a cast and the two settings stay independent.
        /// </summary>
        public enum InternodeChannelOption
        {
            sock,
            shm,
            ssm,
            rdma,
            rdssm,
            auto
        }
        /// <summary>
        /// Yes is declared first and so has the underlying value 0, making default(LogOption) Yes
        /// rather than No; the same holds for every Yes/No enum below, which is why the constructor
        /// sets No explicitly.
        /// </summary>
        public enum LogOption
        {
            Yes,
            No
        }
        public enum PrintExitCodeOption
        {
            Yes,
            No
        }
        public enum NoPromptOption
        {
            Yes,
            No
        }
        public enum LocalOnlyOption
        {
            Yes,
            No
        }
        public enum PlainTextOption
        {
            Yes,
            No
        }
        public enum DelegationOption
        {
            Yes,
            No
        }
        public enum NoCacheOption
        {
            Yes,
            No
        }
        public enum SSPIProtectOption
        {
            Yes,
            No
        }
        /// <summary>
        /// Assigns the backing fields directly rather than through the properties, so no setter
        /// runs. Every value here equals the DefaultValue attribute on its property; a property
        /// grid compares against that attribute to decide whether a value counts as changed and can
        /// be reset, so the two must be edited together.
        /// </summary>
        public HostProps()
        {
            _channel = ChannelOption.auto;
            _internode_channel = InternodeChannelOption.auto;
            _hosts = "localhost";
            _timeout = "infinite";
            _log = LogOption.No;
            _logfile = "none";
            _max_log_file_size = "unlimited";
            _port = 8678;
            _app_paths = "none";
            _pass_phrase = "";
            _print_exit_code = PrintExitCodeOption.No;
            _noprompt = NoPromptOption.No;
            _priority = "2:3";
            _plain_text = PlainTextOption.No;
            _localonly = LocalOnlyOption.No;
            _use_delegation = DelegationOption.No;
            _nocache = NoCacheOption.No;
            _sspi_protect = SSPIProtectOption.No;
            // Set last so the instance starts out clean whatever the assignments above did.
            isDirty = false;
        }

        private ChannelOption _channel;
        /// <summary>
        /// Every property below follows this pattern: the getter returns the field, and the setter
        /// stores the new value and sets isDirty even when the value is unchanged. No setter ever
        /// clears the flag.
        /// </summary>
        [DefaultValue(ChannelOption.auto)]
        [Description("Specifies what communication mechanism to use")]
        [DisplayName("Channel")]
        public ChannelOption channel
        {
            get { return _channel; }
            set { _channel = value; isDirty = true; }
        }

        private InternodeChannelOption _internode_channel;
        [Description("Specifies what mechanism to use for internode communications")]
        [DefaultValue(InternodeChannelOption.auto)]
        [DisplayName("Internode Channel")]
        public InternodeChannelOption internode_channel
        {
            get { return _internode_channel; }
            set { _internode_channel = value; isDirty = true; }
        }

        /// <summary>
        /// Free text: the description shows space-separated host names, but nothing here splits,
        /// checks or trims it, and any string, including null, is accepted.
        /// </summary>
        private string _hosts;
        [Description("Specifies what hosts will be used for Intel(R) MPI jobs. Example: host1 host2")]
        [DefaultValue("localhost")]
        [DisplayName("Use Hosts")]
        public string hosts
        {
            get { return _hosts; }
            set { _hosts = value; isDirty = true; }
        }

        private string _timeout;
        /// <summary>
        /// Like logfile, max_log_file_size and app_paths, this keeps a word ("infinite") as its
        /// default in a string field rather than a number, so code reading it must recognise that
        /// word; no format is checked on set.
        /// </summary>
        [DefaultValue("infinite")]
        [DisplayName("Timeout")]
        [Description("Forces mpiexec to terminate a job in <timeout> seconds after its start. By default, no timeout.")]
        public string timeout
        {
            get { return _timeout; }
            set { _timeout = value; isDirty = true; }
        }

        private LogOption _log;
        [DefaultValue(LogOption.No)]
        [Description("Indicates whether to use the log version of Intel(R) MPI library")]
        [DisplayName("Use Logging")]
        public LogOption log
        {
            get { return _log; }
            set { _log = value; isDirty = true; }
        }

        private string _logfile;
        [DisplayName("Log File Name")]
        [DefaultValue("none")]
        [Description("Absolute or relative path to the log file generated during the run. The relative path is calculated using the current working directory")]
        public string logfile
        {
            get { return _logfile; }
            set { _logfile = value; isDirty = true; }
        }

        private string _max_log_file_size;
        [Description("Specifies the maximum log file size in bytes. By default, the size is unlimited.")]
        [DisplayName("Log File Max Size")]
        [DefaultValue("unlimited")]
        public string max_log_file_size
        {
            get { return _max_log_file_size; }
            set { _max_log_file_size = value; isDirty = true; }
        }

        private int _port;
        /// <summary>
        /// ReadOnly(true) only stops editing in the grid; the public setter still works from code
        /// and still marks the object dirty.
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("SMPD Port")]
        [DefaultValue(8678)]
        [Description("Specifies the port that the smpd is listening on")]
        public int port
        {
            get { return _port; }
            set { _port = value; isDirty = true; }
        }

        private string _app_paths;
        [DisplayName("App Paths")]
        [Description("Specifies paths to search for user executables. The list is semicolon separated.")]
        [DefaultValue("none")]
        public string app_paths
        {
            get { return _app_paths; }
            set { _app_paths = value; isDirty = true; }
        }

        /// <summary>
        /// Empty by default and, like port, locked in the grid, so only code can give it a value.
        /// </summary>
        private string _pass_phrase;
        [DisplayName("PassPhrase")]
        [ReadOnly(true)]
        [DefaultValue("")]
        [Description("Specifies the passphrase to authenticate connections to smpd with")]
        public string pass_phrase
        {
            get { return _pass_phrase; }
            set { _pass_phrase = value; isDirty = true; }
        }

        private PrintExitCodeOption _print_exit_code;
        [DisplayName("Print Exit Code")]
        [Description("Specifies whether to print exit code for every MPI process")]
        [DefaultValue(PrintExitCodeOption.No)]
        public PrintExitCodeOption print_exit_code
        {
            get { return _print_exit_code; }
            set { _print_exit_code = value; isDirty = true; }
        }

        private NoPromptOption _noprompt;
        [DisplayName("No Prompt")]
        [Description("Prevents mpiexec from prompting for user credentials")]
        [DefaultValue(NoPromptOption.No)]
        public NoPromptOption noprompt
        {
            get { return _noprompt; }
            set { _noprompt = value; isDirty = true; }
        }

        private string _priority;
        /// <summary>
        /// Stored unparsed; the default "2:3" follows the class[:level] form from the description,
        /// giving class 2 and level 3.
        /// </summary>
        [Description("Sets the process startup priority class and optionally level: class[:level]")]
        [DisplayName("Priority")]
        [DefaultValue("2:3")]
        public string priority
        {
            get { return _priority; }
            set { _priority = value; isDirty = true; }
        }

        private PlainTextOption _plain_text;
        [DefaultValue(PlainTextOption.No)]
        [Description("Specifies whether to encrypt the data on the wire or not")]
        [DisplayName("Plain Text")]
        public PlainTextOption plain_text
        {
            get { return _plain_text; }
            set { _plain_text = value; isDirty = true; }
        }

        private LocalOnlyOption _localonly;
        [DefaultValue(LocalOnlyOption.No)]
        [Description("Specifies whether to launch MPI processes only on the local machine")]
        [DisplayName("Local Only")]
        public LocalOnlyOption localonly
        {
            get { return _localonly; }
            set { _localonly = value; isDirty = true; }
        }

        private DelegationOption _use_delegation;
        /// <summary>
        /// As with the other Yes/No settings, the grid shows a choice between the two names rather
        /// than a checkbox.
        /// </summary>
        [DefaultValue(DelegationOption.No)]
        [DisplayName("Use delegation")]
        [Description("Specifies whether to use passwordless delegation to launch MPI processes")]
        public DelegationOption use_delegation
        {
            get { return _use_delegation; }
            set { _use_delegation = value; isDirty = true; }
        }

        private NoCacheOption _nocache;
        [DefaultValue(NoCacheOption.No)]
        [Description("SMPD: Do not use cache")]
        [DisplayName("No Cache")]
        public NoCacheOption nocache
        {
            get { return _nocache; }
            set { _nocache = value; isDirty = true; }
        }

        private SSPIProtectOption _sspi_protect;
        /// <summary>
        /// Last of the settings; any new setting should follow the same field, attributes and
        /// dirty-marking setter, with a matching constructor default.
        /// </summary>
        [Description("SMPD: Security Service Provider Interface protection")]
        [DisplayName("SSPI Protection")]
        [DefaultValue(SSPIProtectOption.No)]
        public SSPIProtectOption sspi_protect
        {
            get { return _sspi_protect; }
            set { _sspi_protect = value; isDirty = true; }
        }

        /// <summary>
        /// Hidden from the grid, and a public field rather than a property. Only the constructor
        /// clears it here, so code that consumes the change state must reset it itself afterwards.
        /// </summary>
        [Browsable(false)]
        public bool isDirty;
    }
}

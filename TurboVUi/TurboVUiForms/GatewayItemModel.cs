using System;

namespace TurboVUiForms
{
    /// <summary>
    /// A saved gateway as the settings list shows it (the alias over the address) and as the
    /// gateway editor binds it.
    /// </summary>
    public class GatewayItemModel : ListViewItemModel
    {
        private string username, password, gatewayVersion, radioVersion;
        private DateTime lastConnected;

        public GatewayItemModel() : this("", "", "", "", "", "", DateTime.MinValue) { }

        public GatewayItemModel(string alias, string address, string username, string password, string gatewayVersion, string radioVersion, DateTime lastConnected)
        {
            Alias = alias;
            Address = address;
            this.username = username;
            this.password = password;
            this.gatewayVersion = gatewayVersion;
            this.radioVersion = radioVersion;
            this.lastConnected = lastConnected;
            GatewayDeleteCommand = new DeleteCommand(this);
        }

        public string Alias { get { return Title; } set { Title = value; OnPropertyChanged(); } }
        public string Address { get { return Detail; } set { Detail = value; OnPropertyChanged(); } }
        public string Username { get { return username; } set { Set(ref username, value); } }
        public string Password { get { return password; } set { Set(ref password, value); } }
        public string GatewayVersion { get { return gatewayVersion; } set { Set(ref gatewayVersion, value); } }
        public string RadioVersion { get { return radioVersion; } set { Set(ref radioVersion, value); } }
        public DateTime LastConnected { get { return lastConnected; } set { Set(ref lastConnected, value); } }

        public DeleteCommand GatewayDeleteCommand { get; private set; }

        /// <summary>
        /// The major number of "major.minor.build"; 8 when the version was never learned (null or
        /// empty). Text that does not start with a number throws FormatException.
        /// </summary>
        public static int GetGatewayMajorVersionFromString(string version)
        {
            if (string.IsNullOrWhiteSpace(version)) return 8;
            return int.Parse(version.Trim().Split('.')[0]);
        }

        public class DeleteCommand : RowCommand
        {
            private readonly GatewayItemModel item;

            public DeleteCommand(GatewayItemModel item)
            {
                this.item = item;
            }

            public event Action<GatewayItemModel> OnExecute;

            public override void Execute(object parameter)
            {
                OnExecute?.Invoke(item);
            }
        }
    }
}

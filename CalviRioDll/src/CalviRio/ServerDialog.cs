using System;
using System.Windows.Forms;

namespace CalviRio {
    /// <summary>
    /// Shown by the DebugServer and DebugAgent runs while their services run in this process;
    /// closing it ends the run.
    /// </summary>
    public partial class ServerDialog : Form {

        public ServerDialog() {
            InitializeComponent();
        }

        private void mCloseButton_Click(object sender, EventArgs e) {
            Close();
        }

        private void ServerDialog_FormClosed(object sender, FormClosedEventArgs e) {
            // Closing ends the debug run: the services started in this process stop with it.
            SolviVel.StopApplication(ProductModule.PlatformService, null);
            SolviVel.StopApplication(ProductModule.AgentService, null);
        }
    }
}

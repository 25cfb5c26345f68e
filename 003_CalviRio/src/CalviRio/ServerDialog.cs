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
    }
}

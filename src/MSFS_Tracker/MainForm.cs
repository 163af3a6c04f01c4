/*
 * Main window that starts and ends a SimConnectManager session on button clicks, shows whether it
 * is connected, and shows the latest reading as text. Connect is given this window's handle, so
 * the session's notifications arrive as WM_USER_SIMCONNECT messages in WndProc. WndProc hands each
 * one to ReceiveMessage, whose handlers can raise OnAircraftDataReceived and so refill dataLabel.
 * The status is read again after every click and every such message, because the connection can
 * change there too.
 */
using System.Windows.Forms;

namespace MSFS_Tracker
{
    /// <summary>
    /// The main window: owns the SimConnect session and receives its notifications in WndProc.
    /// </summary>
    public class MainForm : Form
    {
        internal readonly SimConnectManager simConnectManager = new SimConnectManager();
        internal readonly Button connectButton = new Button { Text = "Connect", Dock = DockStyle.Bottom };
        internal readonly Button disconnectButton = new Button { Text = "Disconnect", Dock = DockStyle.Bottom };
        internal readonly Label statusLabel = new Label { Dock = DockStyle.Top };
        internal readonly Label dataLabel = new Label { Dock = DockStyle.Fill };

        public MainForm()
        {
            Text = "MSFS Tracker";
            Width = 800;
            // Reading Handle creates the window handle if it does not exist yet.
            connectButton.Click += (sender, e) => { simConnectManager.Connect(Handle); ShowStatus(); };
            disconnectButton.Click += (sender, e) => { simConnectManager.Disconnect(); ShowStatus(); };
            simConnectManager.OnAircraftDataReceived += aircraftData => dataLabel.Text = AircraftDataHelper.AircraftDataToString(aircraftData);
            // The Fill label comes first because docking lays out from the end of the collection,
            // so it only gets the space the top label and the buttons leave.
            Controls.AddRange(new Control[] { dataLabel, statusLabel, connectButton, disconnectButton });
            ShowStatus();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == SimConnectManager.WM_USER_SIMCONNECT)
            {
                simConnectManager.ReceiveMessage();
                // The message may have been a quit that ended the session.
                ShowStatus();
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Closing the window ends the session.
            simConnectManager.Dispose();
            base.OnFormClosed(e);
        }

        private void ShowStatus()
        {
            statusLabel.Text = simConnectManager.IsConnected() ? "Connected" : "Disconnected";
        }
    }
}

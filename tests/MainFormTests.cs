using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using MSFS_Tracker;
using Xunit;

/// <summary>Drives the main window under Xvfb, the SimConnect stand-in reading a copy of stubs/aircraft.txt.</summary>
public class MainFormTests : IDisposable
{
    /// <summary>
    /// The line expected for the values in the copied aircraft.txt.
    /// </summary>
    const string Line = "C172#3500#52.30912#4.76389#-2.35#10.50#271.3#110.4#106.0#8.3#0#12.4#240#8.7#29.92#121#0";
    readonly string aircraftFile = Path.GetTempFileName();
    readonly StringWriter console = new StringWriter();
    readonly MainForm form = new MainForm();
    int readings;

    public MainFormTests()
    {
        File.Copy("aircraft.txt", aircraftFile, true);
        Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN", aircraftFile);
        Console.SetOut(console);
        // Counts readings independently of the label.
        form.simConnectManager.OnAircraftDataReceived += aircraftData => readings++;
        form.Show();
    }

    public void Dispose()
    {
        form.Close();
        File.Delete(aircraftFile);
        // Gives the console a real stdout writer again after the capture.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }

    /// <summary>
    /// Runs pending queued callbacks and timers until the condition holds or the time runs out. It
    /// returns the condition's final value, so callers can assert on it.
    /// </summary>
    static bool PumpUntil(Func<bool> condition, int milliseconds = 3000)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.ElapsedMilliseconds < milliseconds)
            Application.DoEvents();
        return condition();
    }

    void Connect()
    {
        form.connectButton.PerformClick();
        Assert.True(PumpUntil(() => console.ToString().Contains("Connected to sim")));
    }

    [Fact]
    public void PollShowsTheFileAsALineAndSendsItOverUdp()
    {
        // Binding the receiver before connecting keeps the datagram from being sent while nothing
        // listens.
        using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["UdpPort"]))))
        {
            Connect();
            // A second click while connected only logs that the window is already connected.
            form.connectButton.PerformClick();
            Assert.Contains("Al verbonden met SimConnect", console.ToString());
            form.simConnectManager.requestData();

            Assert.True(PumpUntil(() => form.dataLabel.Text == Line));
            Assert.Contains("Data ontvangen: " + Line, console.ToString());
            Assert.Equal("Connected", form.statusLabel.Text);
            // Makes Receive throw after 3 s instead of blocking forever.
            receiver.Client.ReceiveTimeout = 3000;
            var sender = new IPEndPoint(IPAddress.Any, 0);
            Assert.Equal(Line, Encoding.UTF8.GetString(receiver.Receive(ref sender)));
        }
    }

    [Fact]
    public void WithoutASimulatorConnectLogsAndStaysDisconnected()
    {
        File.Delete(aircraftFile);
        form.connectButton.PerformClick();
        Assert.Contains("Kan niet verbinden met SimConnect: ", console.ToString());
        Assert.Equal("Disconnected", form.statusLabel.Text);
    }

    [Fact]
    public void SimulatorQuitEndsTheSession()
    {
        Connect();
        // With the file gone, the next request queues a bare reply, which ReceiveMessage raises as
        // a quit.
        File.Delete(aircraftFile);
        form.simConnectManager.requestData();
        Assert.True(PumpUntil(() => form.statusLabel.Text == "Disconnected"));
        Assert.Contains("Disconnected from sim", console.ToString());
    }

    [Fact]
    public void DisconnectDropsPendingReadingsAndMayBeRepeated()
    {
        Connect();
        form.simConnectManager.requestData();
        form.disconnectButton.PerformClick();
        form.disconnectButton.PerformClick();
        // Gives any queued notification 300 ms to arrive. A count of zero then shows the pending
        // reading was never raised.
        PumpUntil(() => false, 300);
        Assert.Equal(0, readings);
        Assert.Equal("Disconnected", form.statusLabel.Text);
    }

    [Fact]
    public void MissingSimvarIsLoggedAsAnException()
    {
        File.WriteAllText(aircraftFile, "Title=C172\n");
        Connect();
        form.simConnectManager.requestData();
        Assert.True(PumpUntil(() => readings == 1));
        Assert.Contains("Exception received: ", console.ToString());
    }

    [Fact]
    public void AfterReconnectATimerTickSendsOneRequest()
    {
        Connect();
        form.disconnectButton.PerformClick();
        form.connectButton.PerformClick();
        // Waits for a reading that no test call requested, then pumps another 500 ms and expects
        // exactly one reading in total.
        Assert.True(PumpUntil(() => readings > 0, 4000));
        PumpUntil(() => false, 500);
        Assert.Equal(1, readings);
    }

    [Fact]
    public void MainOpensTheWindowAndClosingItEndsTheSession()
    {
        // Program.Main blocks in Application.Run, so a Forms timer on this thread runs inside that
        // loop. It connects the newest open form and then closes it, which ends Run.
        var timer = new Timer { Interval = 100 };
        MainForm opened = null;
        timer.Tick += (sender, e) =>
        {
            timer.Stop();
            opened = (MainForm)Application.OpenForms[Application.OpenForms.Count - 1];
            opened.connectButton.PerformClick();
            opened.Close();
        };
        timer.Start();
        Program.Main();
        Assert.False(opened.simConnectManager.IsConnected());
    }
}

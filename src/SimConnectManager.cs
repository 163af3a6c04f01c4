/*
 * Connects to the flight simulator through SimConnect and defines one block of 17 aircraft
 * variables. It polls that block every 2 seconds with a Windows Forms timer. Replies are
 * dispatched only when the owning window sees WM_USER_SIMCONNECT and calls ReceiveMessage. Each
 * reply is raised as OnAircraftDataReceived, logged, and sent over UDP. Connect must run first
 * with the window handle. Disconnect, reached directly, through Dispose or when the sim quits,
 * releases SimConnect and the UDP client and stops polling.
 */
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class SimConnectManager : IDisposable
{
    /// <summary>
    /// Ties the variable list, the struct registration and each request to the same SimConnect
    /// definition id.
    /// </summary>
    enum DEFINITIONS
    {
        AircraftData,
    }

    /// <summary>
    /// Id stamped on every poll, so that replies can be recognised in OnRecvSimobjectDataBytype.
    /// </summary>
    enum DATA_REQUESTS
    {
        REQUEST_1
    };

    /// <summary>
    /// The user message id SimConnect posts to the window; the owner's message handler must compare
    /// against it before calling ReceiveMessage.
    /// </summary>
    public const int WM_USER_SIMCONNECT = 0x402;

    private SimConnect simConnect;
    private MSFS_Tracker.UDPClientManager udpClientManager;
    /// <summary>
    /// The timer outlives Disconnect. Without this flag, each reconnect would add another Tick
    /// handler and send duplicate requests per tick.
    /// </summary>
    private bool isTimerEventHandlerAttached = false;

    public delegate void AircraftDataReceived(AircraftData aircraftData);
    public event AircraftDataReceived OnAircraftDataReceived;

    /// <summary>
    /// A Windows Forms timer raises Tick on the UI thread, the same thread that pumps the
    /// SimConnect messages. One instance is reused across connections.
    /// </summary>
    private Timer timer = new Timer();

    public void Connect(IntPtr handle)
    {
        if (simConnect == null)
        {
            try
            {
                // The handle and WM_USER_SIMCONNECT tell SimConnect which window to post to when
                // data is waiting.
                simConnect = new SimConnect("MSFS Listener", handle, WM_USER_SIMCONNECT, null, 0);

                // Definitions and handlers must be in place before the timer starts issuing
                // requests.
                initDataRequest();

                udpClientManager = new MSFS_Tracker.UDPClientManager();

                // Poll every 2000 ms.
                timer.Interval = 2000;
                AttachTimerEventHandler();
                timer.Start();
            }
            catch (COMException e)
            {
                // If the constructor throws, simConnect stays null and the timer is not started,
                // so a later Connect can retry.
                Console.WriteLine("Kan niet verbinden met SimConnect: " + e.Message);
            }
        }
        else
        {
            Console.WriteLine("Al verbonden met SimConnect");
        }
    }

    private void AttachTimerEventHandler()
    {
        if (!isTimerEventHandlerAttached)
        {
            timer.Tick += (sender, e) => requestData();
            isTimerEventHandlerAttached = true;
        }
    }

    /// <summary>
    /// The owner's message handler calls this after matching WM_USER_SIMCONNECT. Queued replies
    /// then run the OnRecv handlers on the calling thread. After Disconnect this does nothing.
    /// </summary>
    public void ReceiveMessage()
    {
        simConnect?.ReceiveMessage();
    }

    /// <summary>
    /// Each reference is nulled after release, so repeated calls are harmless and Connect can build
    /// fresh objects. The Tick handler stays attached.
    /// </summary>
    public void Disconnect()
    {
        if (simConnect != null)
        {
            simConnect.Dispose();
            simConnect = null;
        }

        if (udpClientManager != null)
        {
            udpClientManager.Dispose();
            udpClientManager = null;
        }
        timer.Stop();
    }

    public void Dispose()
    {
        Disconnect();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Definition entries are appended in call order. RegisterDataDefineStruct copies the reply
    /// into AircraftData in that order, so the struct's fields must match this sequence and these
    /// types.
    /// </summary>
    private void initDataRequest()
    {
        // Add event handlers for SimConnect events
        simConnect.OnRecvOpen += OnRecvOpen;
        simConnect.OnRecvQuit += OnRecvQuit;

        //Adding data lines to DataDefinition
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Title", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Plane Pitch Degrees", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Plane Bank Degrees", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Plane Heading Degrees Magnetic", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Airspeed Indicated", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Ground Velocity", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Vertical Speed", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        // Boolean variables are requested as FLOAT64, so they arrive as 0.0 or 1.0.
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Sim On Ground", "bool", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Ambient Wind Velocity", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Ambient Wind Direction", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Ambient Temperature", "celsius", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Barometer Pressure", "inHg", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Fuel Total Quantity Weight", "kilogram", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simConnect.AddToDataDefinition(DEFINITIONS.AircraftData, "Plane in Parking State", "bool", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

        // Register the SimConnect variables with the data parameter struct
        simConnect.RegisterDataDefineStruct<AircraftData>(DEFINITIONS.AircraftData);

        // Get the data that has been asked for
        simConnect.OnRecvSimobjectDataBytype += OnRecvSimobjectDataBytype;

        // Catch all the exceptions
        simConnect.OnRecvException += OnRecvException;
    }

    private void OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
    {
        Console.WriteLine("Connected to sim");
    }

    private void OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
    {
        Console.WriteLine("Disconnected from sim");
        // After this, requestData finds simConnect null and ticks do nothing.
        Disconnect();
    }

    private void OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
    {
        // dwException is SimConnect's numeric exception code, logged as is.
        Console.WriteLine("Exception received: " + data.dwException);
    }

    private void OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
    {
        if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_1)
        {
            // The cast works only because the struct was registered for this definition. The reply
            // then holds an AircraftData object rather than raw bytes.
            AircraftData aircraftData = (AircraftData)data.dwData[0];
            OnAircraftDataReceived?.Invoke(aircraftData);
            Console.WriteLine("Data ontvangen: " + MSFS_Tracker.AircraftDataHelper.AircraftDataToString(aircraftData));
            // Replies only arrive after Connect has created the UDP client. Disconnect nulls
            // simConnect, which stops further dispatch.
            udpClientManager.SendData(aircraftData);
        }
    }

    /// <summary>
    /// True as soon as the SimConnect object exists, even before OnRecvOpen has fired.
    /// </summary>
    public bool IsConnected()
    {
        return simConnect != null;
    }
    public void requestData()
    {
        Console.WriteLine("Requesting data");
        // Object type USER with radius 0 asks for the user's aircraft only, and each call gets one
        // reply.
        simConnect?.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_1, DEFINITIONS.AircraftData, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
    }
}

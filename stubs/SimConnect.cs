// Stand-in for the simulator's managed SimConnect client, which needs the running simulator.
// The simulated user aircraft is a text file named by the environment variable SIMCONNECT_STANDIN,
// one "Simvar Name=value" line per simvar (numbers in invariant culture). Without that file the
// simulator counts as not running; once it is deleted, the simulator counts as quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.FlightSimulator.SimConnect
{
    public enum SIMCONNECT_DATATYPE { FLOAT64, STRING256 }

    public enum SIMCONNECT_SIMOBJECT_TYPE { USER }

    /// <summary>A reply of its own type only tells that the simulator quit.</summary>
    public class SIMCONNECT_RECV { }

    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV { }

    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        public uint dwException;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public object[] dwData;
    }

    public delegate void RecvHandler<T>(SimConnect sender, T data);

    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_UNUSED = uint.MaxValue;

        /// <summary>Sent for a simvar of the definition that the aircraft file lacks or can't parse.</summary>
        const uint UnknownSimvar = 1;

        public event RecvHandler<SIMCONNECT_RECV_OPEN> OnRecvOpen;
        public event RecvHandler<SIMCONNECT_RECV> OnRecvQuit;
        public event RecvHandler<SIMCONNECT_RECV_EXCEPTION> OnRecvException;
        public event RecvHandler<SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE> OnRecvSimobjectDataBytype;

        readonly string aircraftFile = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN");
        readonly IntPtr hWnd;
        readonly uint userEventWin32;
        readonly Queue<SIMCONNECT_RECV> replies = new Queue<SIMCONNECT_RECV>();
        readonly Dictionary<Enum, List<Tuple<string, SIMCONNECT_DATATYPE>>> definitions = new Dictionary<Enum, List<Tuple<string, SIMCONNECT_DATATYPE>>>();
        readonly Dictionary<Enum, Type> structs = new Dictionary<Enum, Type>();
        static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        public SimConnect(string name, IntPtr hWnd, uint userEventWin32, WaitHandle hEventHandle, uint configIndex)
        {
            if (aircraftFile == null || !File.Exists(aircraftFile))
                throw new COMException("No simulator is running (SIMCONNECT_STANDIN names no file)");
            this.hWnd = hWnd;
            this.userEventWin32 = userEventWin32;
            Queue(new SIMCONNECT_RECV_OPEN());
        }

        public void AddToDataDefinition(Enum defineId, string datumName, string unitsName, SIMCONNECT_DATATYPE datumType, float epsilon, uint datumId)
        {
            if (!definitions.ContainsKey(defineId))
                definitions[defineId] = new List<Tuple<string, SIMCONNECT_DATATYPE>>();
            definitions[defineId].Add(Tuple.Create(datumName, datumType));
        }

        public void RegisterDataDefineStruct<T>(Enum defineId)
        {
            structs[defineId] = typeof(T);
        }

        /// <summary>
        /// Reads the aircraft file anew, packs the definition's data in its order into one block of
        /// bytes and lays the registered struct over it.
        /// </summary>
        public void RequestDataOnSimObjectType(Enum requestId, Enum defineId, uint radiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            if (!File.Exists(aircraftFile))
            {
                Queue(new SIMCONNECT_RECV());
                return;
            }
            var values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(aircraftFile))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }

            var block = new List<byte>();
            foreach (var datum in definitions[defineId])
            {
                string value;
                double number = 0;
                bool known = values.TryGetValue(datum.Item1, out value);
                if (datum.Item2 == SIMCONNECT_DATATYPE.STRING256)
                {
                    var text = new byte[256];
                    byte[] bytes = Encoding.Default.GetBytes(value ?? "");
                    Array.Copy(bytes, text, Math.Min(bytes.Length, 255));
                    block.AddRange(text);
                }
                else
                {
                    known = known && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                    block.AddRange(BitConverter.GetBytes(number));
                }
                if (!known)
                    Queue(new SIMCONNECT_RECV_EXCEPTION { dwException = UnknownSimvar });
            }

            GCHandle pinned = GCHandle.Alloc(block.ToArray(), GCHandleType.Pinned);
            try
            {
                object data = Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), structs[defineId]);
                Queue(new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE { dwRequestID = Convert.ToUInt32(requestId), dwData = new[] { data } });
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>Raises the events of the queued replies in order.</summary>
        public void ReceiveMessage()
        {
            while (replies.Count > 0)
            {
                SIMCONNECT_RECV reply = replies.Dequeue();
                if (reply is SIMCONNECT_RECV_OPEN)
                    OnRecvOpen?.Invoke(this, (SIMCONNECT_RECV_OPEN)reply);
                else if (reply is SIMCONNECT_RECV_EXCEPTION)
                    OnRecvException?.Invoke(this, (SIMCONNECT_RECV_EXCEPTION)reply);
                else if (reply is SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE)
                    OnRecvSimobjectDataBytype?.Invoke(this, (SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE)reply);
                else
                    OnRecvQuit?.Invoke(this, reply);
            }
        }

        public void Dispose()
        {
            replies.Clear();
        }

        /// <summary>
        /// Queues a reply and notifies the window with message userEventWin32 in its WndProc, as the
        /// simulator's posted message would.
        /// </summary>
        void Queue(SIMCONNECT_RECV reply)
        {
            replies.Enqueue(reply);
            Control window = Control.FromHandle(hWnd);
            if (window == null)
                return;
            var message = Message.Create(hWnd, (int)userEventWin32, IntPtr.Zero, IntPtr.Zero);
            window.BeginInvoke((Action)(() => wndProc.Invoke(window, new object[] { message })));
        }
    }
}

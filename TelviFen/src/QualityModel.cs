/*
 * Runs repeated ping, data-transfer and device-type measurements per connection and reports each
 * result through QualityChanged. AddMeasurement records a Measurement and enqueues its own
 * periodic action, keyed by the connection's ThreadId, with Tools.ActionThreadManager. Each tick
 * calls FindNext to pick the oldest due measurement for that connection and runs the matching
 * test. The measurements list is shared by callers and ticks and is guarded by locking the list
 * itself. RemoveMeasurement and Clear stop the periodic actions, while setting IsEnabled false
 * only makes ticks find nothing.
 */
using System;
using System.Net;
using ZalrevelConnectionLib;
using System.Collections.Generic;
using Inssider;

namespace TelviFen
{
    public class QualityModel
    {
        /// <summary>
        /// The period passed to Enqueue for every measurement's periodic action.
        /// </summary>
        const int TimerInterval = 20;

        int pingTimeout;
        int largePingTimeout;
        int count;

        public enum MeasurementType { Ping, Transfer, TypeCheck };
        public delegate void QualityChangedHandler(IPAddress client, object quality, double performance, MeasurementType type, string name);
        public event QualityChangedHandler QualityChanged;

        class Measurement
        {
            public string Name;
            public ConnectionServiceClient Connection;
            public MeasurementType Type;
            public int Bytes;
            public int Interval;
            /// <summary>
            /// Starts at 1 so that reading kbps before any test cannot divide by zero.
            /// </summary>
            public int Duration = 1;
            public DateTime DateTime;
            public bool IsTested = false;

            public long TaskId { get; set; }

            /// <summary>
            /// The multiplier of 2 counts a transfer's bytes both out and back. With Duration in
            /// ms, for example 250000 bytes in 250 ms gives 8 * (2 * 250000 / 250) = 16000, that is
            /// 16 Mbps; the integer division truncates.
            /// </summary>
            public int kbps
            {
                get
                {
                    int multiplier = ((Type == MeasurementType.Transfer) ? 2 : 1);
                    return (int)(8 * ((long)multiplier * Bytes / Duration));
                }
            }
        }

        List<Measurement> measurements = new List<Measurement>();

        public bool IsEnabled { get; set; }


        public QualityModel()
        {
            this.IsEnabled = true;

            pingTimeout = Tools.GetAppSettingOrDefault<int>("ApplicationPingTimeout", 1000);
            largePingTimeout = Tools.GetAppSettingOrDefault<int>("ApplicationLargePingTimeout", 2000);
        }

        /// <summary>
        /// Stops and removes every measurement of this connection.
        /// </summary>
        public void RemoveMeasurement(ConnectionServiceClient connection)
        {
            lock (measurements)
            {
                // FindAll returns a separate list, so removing from measurements inside this loop
                // does not disturb the enumeration.
                foreach (var m in measurements.FindAll(m => m.Connection == connection))
                {
                    Tools.ActionThreadManager.StopPeriodicAction(m.TaskId);
                    measurements.Remove(m);
                }
            }
        }

        public void AddMeasurement(ConnectionServiceClient connection,
                    MeasurementType type,
                    string name,
                    int bytes,
                    int interval)
        {
            lock (measurements)
            {
                Measurement m = new Measurement()
                {
                    Name = name,
                    Bytes = bytes,
                    Type = type,
                    Connection = connection,
                    Interval = interval,
                    DateTime = DateTime.Now
                };

                measurements.Add(m);

                // Every measurement gets its own periodic action, so a connection with three
                // measurements has three ticks; the id kept here is what RemoveMeasurement and
                // Clear stop.
                m.TaskId = Tools.ActionThreadManager.Enqueue(
                    connection.ThreadId,
                    qualityMeasurement_Tick,
                    connection,
                    -1,
                    TimerInterval);
            }
        }

        public void Clear()
        {
            lock (measurements)
            {
                foreach (var m in measurements)
                {
                    // Each periodic action is stopped before the list is emptied, otherwise it
                    // would lose its TaskId and keep running.
                    Tools.ActionThreadManager.StopPeriodicAction(m.TaskId);
                }
                measurements.Clear(); 
            }
        }

        private string SpeedFormat(double val, string unit)
        {
            return DataTools.RoundToSignificantDigits(val, 2) + " " + unit;
        }

        private void RaiseQualityChanged(Measurement m, object quality, double performance)
        {
            // Marking the measurement tested and stamping the time makes FindNext wait Interval
            // before picking it again and sort it behind older ones. The quality value is a string
            // for ping and transfer tests and a DeviceType for type checks.
            m.IsTested = true;
            m.DateTime = System.DateTime.Now;
            if (this.QualityChanged != null)
            {
                this.QualityChanged(m.Connection.Address, quality, performance, m.Type, m.Name);
            }
        }

        private void DataTransferTest(Measurement m)
        {
            // client needs to be connected
            if (m.Connection.IsPermanentlyFailed)
            {
                // A permanently failed connection is reported and stamped without any connect
                // attempt, so it is reported again after each Interval.
                this.RaiseQualityChanged(m, "Connection failed.", 0);
                return;
            }
            if (!m.Connection.IsConnected)
            {
                Log.WriteLine("Connecting to server " + m.Connection.Address.ToString() + " - " + m.Connection.IsPermanentlyFailed);
                // After a successful connect nothing is reported and IsTested stays unchanged, so
                // the measurement stays due and runs on a later tick.
                if (!m.Connection.Connect())
                    this.RaiseQualityChanged(m, "Connecting...", 0);
                return;
            }

            string unformattedSpeed;
            double performance = 0.0;

            try
            {

                Int64 t1 = 0;
                Int64 t2 = 0;
                Int64 freq = 0;
                // The payload is verifiable so the echoed bytes can be compared with it below.
                Byte[] outbytes = DataTools.CreateVerifiableBytes(m.Bytes);

                AppTools.QueryPerformanceFrequency(ref freq);
                AppTools.QueryPerformanceCounter(ref t1);
                Byte[] inbytes = m.Connection.SpeedRoundtrip(outbytes);
                AppTools.QueryPerformanceCounter(ref t2);

                // Counter ticks become milliseconds. For example, freq 10000000 and a difference
                // of 2500000 give 250 ms. A roundtrip under 1 ms counts as 1 ms, so the kbps read
                // below never divides by 0.
                m.Duration = Math.Max(1, (int)((t2 - t1) * 1000 / freq));

                double Mbps = m.kbps / 1000.0;
                unformattedSpeed = SpeedFormat(Mbps, "Mbps");

                // The speed text was already built from the measured duration, so on corrupted or
                // missing echo data the text still shows a speed while performance is 0.
                if (inbytes == null || !DataTools.Equals(inbytes, outbytes))
                {
                    performance = 0;
                    m.Duration = 1; // speed indicator is unreliable if the data is corrupted
                    
                }
                else
                {
                    performance = Mbps;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Connection to " + m.Connection.Address + " failed: " + ex.Message);
                // Performance stays 0 and the failure is still reported, so the measurement is
                // stamped and retried once Interval passes.
                unformattedSpeed = "Failed " + ex.Message;
            }

            this.RaiseQualityChanged(m, unformattedSpeed, performance);
        }

        private void PingTest(Measurement m)
        {
            string unformattedSpeed;
            double performance;

            // A payload of more than 1 byte gets the large-ping timeout, and the same test below
            // decides whether the ping is scored as throughput or as latency.
            int timeout = (m.Bytes > 1) ? largePingTimeout : pingTimeout;
            long ping = NetworkTools.Ping(m.Connection.Address, m.Bytes, timeout);
            m.Duration = (int)ping;

            if (ping == -1)
            {
                // For a 1000 ms timeout this reads "> " followed by the formatted 1000 msec.
                unformattedSpeed = "> " + SpeedFormat(timeout, "msec");
                performance = 0;
            }
            else 
            {
                unformattedSpeed = SpeedFormat(ping, "msec");
                if (m.Bytes > 1)
                {
                    if (ping == 0)
                    {
                        unformattedSpeed = "Max speed";
                        performance = 1000;
                    }
                    else
                    {
                        // For example, 65536 bytes in 50 ms gives 65536 / 0.05 / 1048576 = 1.25,
                        // then * 8 * 2 = 20 Mbps.
                        double speed = m.Bytes / ((double)ping / 1000) / 1048576 * 8 * 2; // 2 is for round trip
                        unformattedSpeed = SpeedFormat(speed, "Mbps");
                        performance = speed;
                    }
                }
                else
                {
                    if (ping == -1 || ping >= 10)
                    {
                        performance = 0;
                    }
                    else
                    {
                        // Latency scores fall linearly: 0 ms scores 1.0, 4 ms scores 0.6, and 10
                        // ms or more scores 0.
                        performance = (10.0 - ping) / 10.0;
                    }
                }
            }

            this.RaiseQualityChanged(m, unformattedSpeed, performance);
        }

        private void TypeCheckTest(Measurement m)
        {
            DeviceType dt = ComputerInfo.Instance.GetDeviceType(m.Connection.Address);
            // The DeviceType itself is reported as the quality, with performance fixed at 1.0.
            RaiseQualityChanged(m, dt, 1.0);
        }

        void qualityMeasurement_Tick(object sender)
        {
            count++;

            var client = sender as ConnectionServiceClient;

            // A disconnected client skips the tick entirely; nothing is stamped, so its
            // measurements stay due.
            if (!client.IsConnected)
                return;

            // One tick runs at most one measurement, the oldest due one for this connection, which
            // need not be the measurement whose periodic action fired.
            var m = FindNext(sender as ConnectionServiceClient);

            if (m == null)
                return;

            if (m.Type == MeasurementType.Transfer)
                DataTransferTest(m);
            else if (m.Type == MeasurementType.Ping)
                PingTest(m);
            else if (m.Type == MeasurementType.TypeCheck)
                TypeCheckTest(m);
        }

        int MeasurementAgeSort(Measurement a, Measurement b)
        {
            // Null entries compare as equal, so they don't disturb the order.
            if (a == null || b == null)
                return 0;

            return a.DateTime.CompareTo(b.DateTime);

        }

        Measurement FindNext(ConnectionServiceClient connection)
        {
            if (!this.IsEnabled)
                return null;

            lock (measurements)
            {

                // oldest are first
                measurements.Sort(MeasurementAgeSort);

                // find the first one matching the client
                foreach (var m in measurements)
                {
                    if (m != null && (m.Connection == connection))
                    {
                        // An untested measurement is due at once. A tested one is due only after
                        // more than Interval ms, so with Interval 5000, one reported at 10:00:00
                        // is due after 10:00:05.
                        if (!m.IsTested)
                            return m;

                        double ts = System.DateTime.Now.Subtract(m.DateTime).TotalMilliseconds;
                        if (ts > m.Interval)
                            return m;
                    }
                }
            }
            return null;
        }
    }

}

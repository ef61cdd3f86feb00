/*
 * Feeds simulated sensor telegrams into a fishing gear manager. Setting a simulation level starts
 * a background thread that wakes every two seconds. For each sensor value whose type does not
 * start with "*", it ticks that value's simulator and passes a datagram carrying a $PSIMP,D1
 * sentence to DataReceived. The digital and analog value simulators keep tick counters seeded from
 * their keys, and whenever a counter is a multiple of 5 they also send a $PSIMP,F1 definition
 * telegram for their sensor through DataReceived. The worker and the stop paths share a terminate
 * event: setting it ends the worker at its next wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using Lornevia.Framework.Base;
using Lornevia.CommonAndInterfaces.TopsideApiInterfaces;


using Lornevia.Framework.Base.MessageLog;

using Lornevia.CommonAndInterfaces.ManagedInterfaces;
namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Owns one worker thread and the event that stops it. The worker reads the manager's sensor
    /// table and the current level on every pass, so changing SimulationLevel takes effect at the
    /// next two-second wake-up without restarting the thread.
    /// </summary>
    public class PISimulation : IDisposable
    {
        /// <summary>
        /// Created unstarted in the constructor; SetSimulationLevel starts it, and Dispose or
        /// TerminateSimulationThread signal it to end.
        /// </summary>
        private Thread workerThread;
        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne, and the worker returns on that wait. It is
        /// null after a stop path has closed it, which SetSimulationLevel treats as a reason to
        /// build a new event and thread.
        /// </summary>
        private AutoResetEvent terminateThread = new AutoResetEvent(false);
        /// <summary>
        /// Phase input for the Send...Data waveforms, which scale count % 100; SetSimulationLevel
        /// resets it to 0.
        /// </summary>
        private double count;
        /// <summary>
        /// The same manager is held twice: through the interface for DataReceived and
        /// newMakeSensor, and as the concrete class for sensorDictionarySorted and ignoreNMEATlg,
        /// which the worker reads directly.
        /// </summary>
        private IFishingGearMgr iFishingGearMgr;
        /// <summary>
        /// Backing field for SimulationLevel; the worker reads it at the start of every pass.
        /// </summary>
        private PISimulationType simulationLevel;
        private FishingGearMgr fishingGearMgr;
        /// <summary>
        /// Only prepares the worker; nothing runs until SimulationLevel is set to a level that
        /// SetSimulationLevel accepts.
        /// </summary>
        public PISimulation(FishingGearMgr fishingGearMgr)
        {

            iFishingGearMgr = fishingGearMgr;
            this.fishingGearMgr = fishingGearMgr;
            workerThread = new Thread(new ThreadStart(BackgroundWorkerThread));
            workerThread.Name = "BackgroundWorkerThread";
            workerThread.Priority = ThreadPriority.BelowNormal;

        }


        /// <summary>
        /// Does no cleanup; the thread and event are released only through Dispose or
        /// TerminateSimulationThread.
        /// </summary>
        ~PISimulation()
        {

        }

        #region IDisposable Members

        /// <summary>
        /// Signals the worker, then waits up to one second for it to leave its loop. The worker
        /// only sees the signal at its WaitOne, so a pass already in progress finishes first. Join
        /// is skipped for a never-started thread because Join on an unstarted thread throws
        /// ThreadStateException.
        /// </summary>
        public void Dispose()
        {
            if (terminateThread != null)
                this.terminateThread.Set();
            if (this.workerThread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                this.workerThread.Join(1000);
            }
            // A worker still busy keeps the event: it ends at its next wait
            if (terminateThread != null && !this.workerThread.IsAlive)
            {
                this.terminateThread.Close();
                this.terminateThread = null;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The setter passes the backing field itself by reference, so SetSimulationLevel can
        /// overwrite it. Reading the property back after assigning a level whose integer value is 5
        /// or more returns Vertical_Geometry2.
        /// </summary>
        public PISimulationType SimulationLevel
        {
            set { this.simulationLevel = value; SetSimulationLevel(ref simulationLevel); }
            get { return this.simulationLevel; }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts the worker for any level other than NoSimulation whose integer value is below 5.
        /// Example: a level with value 3 resets count and starts the worker if it is not running. A
        /// level with value 7 rewrites the field to Vertical_Geometry2 and starts nothing. Setting
        /// NoSimulation leaves a running worker alive, and it idles on each pass.
        /// </summary>
        private void SetSimulationLevel(ref PISimulationType simulationLevel)
        {
            if (simulationLevel != PISimulationType.NoSimulation)
            {
                if ((int)simulationLevel < 5)
                {
                    count = 0;
                    // Start on a thread that is already running throws ThreadStateException, so a
                    // live worker is left alone.
                    if (!this.workerThread.IsAlive)
                    {
                        // A thread still Unstarted with a live event is reused as is. A rebuild
                        // happens when the thread has already run or a stop path has closed and
                        // nulled the event.
                        if (this.workerThread.ThreadState != System.Threading.ThreadState.Unstarted || terminateThread == null)
                        {
                            // a terminated worker can not start again: a new one with a new event
                            terminateThread = new AutoResetEvent(false);
                            workerThread = new Thread(new ThreadStart(BackgroundWorkerThread));
                            workerThread.Name = "BackgroundWorkerThread";
                            workerThread.Priority = ThreadPriority.BelowNormal;
                        }
                        this.workerThread.Start();
                    }
                }
                else
                {
                    // The ref parameter aliases the backing field here, so this writes through to
                    // SimulationLevel.
                    simulationLevel = PISimulationType.Vertical_Geometry2;
                }
            }


        }

        /// <summary>
        /// Same shutdown as Dispose but waits only 1 ms, so it can return while the worker is still
        /// waking or mid-pass. In that case the event stays open and stays signalled, and the
        /// worker returns the next time it reaches WaitOne.
        /// </summary>
        public void TerminateSimulationThread()
        {
            if (terminateThread != null)
                terminateThread.Set();

            if (this.workerThread.ThreadState != System.Threading.ThreadState.Unstarted)
                this.workerThread.Join(1);
            if (terminateThread != null && !this.workerThread.IsAlive)
            {
                this.terminateThread.Close();
                this.terminateThread = null;
            }
        }

        /// <summary>
        /// Overwrites slots 0–7, 12–17 and 22–27 of a definition array, which must hold at least 28
        /// entries, with placeholder type codes and zero offsets for the given sensor number. Other
        /// slots are left as the caller had them.
        /// </summary>
        private void BuildNoneSensor(object[] arr, int sensorNo)
        {
            arr[0] = sensorNo;
            arr[1] = "N";
            arr[2] = "N1";
            arr[3] = "N";
            arr[4] = "N";
            arr[5] = "N";
            arr[6] = "N";
            arr[7] = "N";
            arr[12] = 1;
            arr[13] = 0;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 0.0;
            arr[23] = 0.0;
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;
        }

        /// <summary>
        /// Loops until the terminate event is signalled, doing at most one pass every two seconds.
        /// A pass does nothing while the level is NoSimulation or the manager's ignoreNMEATlg flag
        /// is set.
        /// </summary>
        private void BackgroundWorkerThread()
        {

            do
            {
                if (terminateThread != null)
                {
                    // WaitOne serves as both the pacing timer and the stop check: a timeout
                    // (false) lets the pass run, and a signal (true) ends the thread.
                    if (terminateThread.WaitOne(2000, false)) return;
                    if (this.simulationLevel != PISimulationType.NoSimulation)
                    {
                        // Locking the Values collection only excludes other code that locks the
                        // same object. The ticks and DataReceived calls below, including
                        // definition telegrams sent from inside Tick, all run while it is held.
                        lock (this.fishingGearMgr.sensorDictionarySorted.Values)
                        {
                            if (!this.fishingGearMgr.ignoreNMEATlg)
                            {
                                foreach (Sensor sensor in this.fishingGearMgr.sensorDictionarySorted.Values)
                                {
                                    SortedDictionary<string, SensorValueBase> listSensorValue = sensor.sensorValueDictionarySorted;
                                    foreach (SensorValueBase sensorValue in listSensorValue.Values)
                                    {

                                        // Values whose type begins with "*" get no tick and no
                                        // datagram; the definition builders skip them too.
                                        if (sensorValue.sensorType.Value.StartsWith("*"))
                                            continue;
                                        // Tick runs before the values are read, so the datagram
                                        // carries the post-tick SensorValue, SensorRate and
                                        // Quality.
                                        sensorValue.iValueSimulator.Tick();
                                        // Slot layout: 0 time, 1 date, 2 type, 3 unit, 4 sensor
                                        // number, 5 measurement number, 6 channel, 7 value, 8
                                        // rate, 9 quality, 10–15 fixed numbers, and 16 the
                                        // sentence built from slots 2–15.
                                        object[] sensorDatagram = new object[17];
                                        DateTime now = DateTime.Now;
                                        // Time is hhmmss from two-digit fields, so 9:05:07 becomes
                                        // 090507. The date is ddmmyy, taking the last two digits
                                        // of a four-digit year. Now is read separately for each
                                        // value, so values in one pass can carry different
                                        // seconds.
                                        String time = now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
                                        String date = now.Day.ToString("D2") + now.Month.ToString("D2") + now.Year.ToString().Substring(2, 2);
                                        sensorDatagram[0] = time;
                                        sensorDatagram[1] = date;
                                        sensorDatagram[2] = sensorValue.sensorType.Value;
                                        sensorDatagram[3] = sensorValue.iValueSimulator.Unit;
                                        sensorDatagram[4] = sensor.sensorNumber.Value;
                                        sensorDatagram[5] = sensorValue.measurementNo.Value;
                                        sensorDatagram[6] = sensorValue.channel.Value;
                                        sensorDatagram[7] = sensorValue.iValueSimulator.SensorValue;
                                        sensorDatagram[8] = sensorValue.iValueSimulator.SensorRate;
                                        sensorDatagram[9] = sensorValue.iValueSimulator.Quality;
                                        sensorDatagram[10] = 0;
                                        sensorDatagram[11] = 160;
                                        sensorDatagram[12] = 100;
                                        sensorDatagram[13] = 20;
                                        sensorDatagram[14] = 1;
                                        sensorDatagram[15] = 0;
                                        // Value and rate are rounded to one decimal and any comma
                                        // is turned into a dot. Under a culture with a decimal
                                        // comma, 12.36 therefore still yields 12.4 rather than
                                        // 12,4, which would otherwise add a field to the
                                        // comma-separated sentence.
                                        sensorDatagram[16] =
                                            "$PSIMP,D1,,," +
                                            Convert.ToString(sensorDatagram[2]) + "," +
                                            Convert.ToString(sensorDatagram[3]) + "," +
                                            Convert.ToString(sensorDatagram[4]) + "," +
                                            Convert.ToString(sensorDatagram[5]) + "," +
                                            Convert.ToString(sensorDatagram[6]) + "," +
                                            Convert.ToDouble(sensorDatagram[7]).ToString("F1").Replace(",",".") + "," +
                                            Convert.ToDouble(sensorDatagram[8]).ToString("F1").Replace(",", ".") + "," +
                                            Convert.ToString(sensorDatagram[9]) + "," +
                                            Convert.ToString(sensorDatagram[10]) + "," +
                                            Convert.ToString(sensorDatagram[11]) + "," +
                                            Convert.ToString(sensorDatagram[12]) + "," +
                                            Convert.ToString(sensorDatagram[13]) + "," +
                                            Convert.ToString(sensorDatagram[14]) + "," +
                                            Convert.ToString(sensorDatagram[15]) + "*E2";

                                        // DataReceived takes the array boxed as object by
                                        // reference; each value gets its own new array.
                                        object EPIData = sensorDatagram;
                                        iFishingGearMgr.DataReceived(ref EPIData, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            } while (true);
        }

        /// <summary>
        /// Registers sensors 1 and 2 through newMakeSensor, with channels 1/10 and 2/15 and Y and Z
        /// offsets in slots 22 and 23. It then sends placeholder definitions for numbers 3 to 6
        /// through DataReceived. One 33-entry array is rewritten and passed on every call, so a
        /// receiver that keeps the reference sees later contents.
        /// </summary>
        private void SendTwinSpread_HeigthDepth_Definition()
        {
            object[] arr = new object[33];

            arr[0] = 1;
            arr[1] = "F";
            arr[2] = "S1";


            arr[3] = "S1";
            arr[4] = "N1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 1;
            arr[13] = 10;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = -3.0;//deltaY
            arr[23] = 0.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            object EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, null, 0);

            arr[0] = 2;
            arr[1] = "N";
            arr[2] = "H1";
            arr[3] = "D1";
            arr[4] = "N1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 2;
            arr[13] = 15;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 1.0;//deltaY
            arr[23] = 2.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, null, 0);

            // Placeholder entries go through DataReceived rather than newMakeSensor.
            for (int i = 3; i <= 6; i++)
            {
                BuildNoneSensor(arr, i);
                EPIData = arr;
                iFishingGearMgr.DataReceived(ref EPIData, 0);
            }

        }
        /// <summary>
        /// Sends four datagrams that match the channels defined above: S1 on sensor 1, channels 1
        /// and 10, then H1 and D1 on sensor 2, channels 2 and 15. Values are count % 100 scaled per
        /// channel. With count 37 the first gives value 18.5 and rate 7.4, and the fourth gives 37
        /// and 14.8. Slot 16 stays null here, and one array is reused for all four calls.
        /// </summary>
        private void SendTwinSpread_HeigthDepth_Data()
        {
            object[] sensorDatagram = new object[17];
            DateTime now = DateTime.Now;
            String time = now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
            String date = now.Day.ToString("D2") + now.Month.ToString("D2") + now.Year.ToString().Substring(2, 2);
            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "S1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 1;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 1;
            sensorDatagram[7] = count % 100 * 0.5;
            sensorDatagram[8] = count % 100 * 0.2;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;
            object EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "S1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 1;
            sensorDatagram[5] = 2;
            sensorDatagram[6] = 10;
            sensorDatagram[7] = count % 100 * 0.25;
            sensorDatagram[8] = count % 100 * 0.1;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;

            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = "time";
            sensorDatagram[1] = "date";
            sensorDatagram[2] = "H1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 2;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 2;
            sensorDatagram[7] = count % 100 * 0.75;
            sensorDatagram[8] = count % 100 * 0.3;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;
            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = "time";
            sensorDatagram[1] = "date";
            sensorDatagram[2] = "D1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 2;
            sensorDatagram[5] = 2;
            sensorDatagram[6] = 15;
            sensorDatagram[7] = count % 100 * 1;
            sensorDatagram[8] = count % 100 * 0.4;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;
            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

        }
        /// <summary>
        /// Registers sensor 1 with type X1 on channels 5 and 6 and zero offsets, then placeholder
        /// definitions for numbers 2 to 6.
        /// </summary>
        private void SendGeometry_Definition()
        {
            object[] arr = new object[33];

            arr[0] = 1;
            arr[1] = "F";
            arr[2] = "X1";


            arr[3] = "X1";
            arr[4] = "N1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 5;
            arr[13] = 6;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 0.0;//deltaY
            arr[23] = 0.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            object EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, null, 0);


            for (int i = 2; i <= 6; i++)
            {
                BuildNoneSensor(arr, i);
                EPIData = arr;
                iFishingGearMgr.DataReceived(ref EPIData, 0);
            }

        }
        /// <summary>
        /// Sends two datagrams for X1 on sensor 1, measurements 1 and 2 on channels 5 and 6, as
        /// SendGeometry_Definition defines them. The second uses half the first's factors, so count
        /// 20 gives values 10 then 5.
        /// </summary>
        private void SendGeometry_Data()
        {

            object[] sensorDatagram = new object[17];
            DateTime now = DateTime.Now;
            String time = now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
            String date = now.Day.ToString("D2") + now.Month.ToString("D2") + now.Year.ToString().Substring(2, 2);
            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "X1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 1;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 5;
            sensorDatagram[7] = count % 100 * 0.5;
            sensorDatagram[8] = count % 100 * 0.2;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;
            object EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "X1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 1;
            sensorDatagram[5] = 2;
            sensorDatagram[6] = 6;
            sensorDatagram[7] = count % 100 * 0.25;
            sensorDatagram[8] = count % 100 * 0.1;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;

            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

        }
        /// <summary>
        /// Registers sensor 1 with types S1 and D1 on channels 2 and 10 plus a "*V1" entry, passing
        /// "21_D1" as newMakeSensor's second argument. Sensor 2 gets D1 on channel 3 plus a "*W1"
        /// entry. Numbers 3 to 6 get placeholders. The "*" entries are the kind the worker and
        /// definition builders skip.
        /// </summary>
        private void SendVertical_Geometry_Definition1()
        {
            object[] arr = new object[33];

            arr[0] = 1;
            arr[1] = "N";
            arr[2] = "S1";

            arr[3] = "D1";
            arr[4] = "*V1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 2;
            arr[13] = 10;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 0.0;//deltaY
            arr[23] = 0.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            object EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, "21_D1", 0);


            arr[0] = 2;
            arr[1] = "N";
            arr[2] = "D1";

            arr[3] = "*W1";
            arr[4] = "N1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 3;
            arr[13] = 0;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 0.0;//deltaY
            arr[23] = 0.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, null, 0);


            for (int i = 3; i <= 6; i++)
            {
                BuildNoneSensor(arr, i);
                EPIData = arr;
                iFishingGearMgr.DataReceived(ref EPIData, 0);
            }

        }
        /// <summary>
        /// Sends datagrams matching SendVertical_Geometry_Definition1: S1 and D1 on sensor 1
        /// (channels 2 and 10), then D1 on sensor 2 (channel 3), with factors 0.5/0.2, 0.25/0.1 and
        /// 0.75/0.3 on count % 100.
        /// </summary>
        private void SendVertical_Geometry_Data1()
        {

            object[] sensorDatagram = new object[17];
            DateTime now = DateTime.Now;
            String time = now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
            String date = now.Day.ToString("D2") + now.Month.ToString("D2") + now.Year.ToString().Substring(2, 2);
            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "S1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 1;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 2;
            sensorDatagram[7] = count % 100 * 0.5;
            sensorDatagram[8] = count % 100 * 0.2;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;
            object EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "D1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 1;
            sensorDatagram[5] = 2;
            sensorDatagram[6] = 10;
            sensorDatagram[7] = count % 100 * 0.25;
            sensorDatagram[8] = count % 100 * 0.1;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;

            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = "time";
            sensorDatagram[1] = "date";
            sensorDatagram[2] = "D1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 2;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 3;
            sensorDatagram[7] = count % 100 * 0.75;
            sensorDatagram[8] = count % 100 * 0.3;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;

            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);
        }

        /// <summary>
        /// Like SendVertical_Geometry_Definition1, but sensor 1 holds only S1 and "*V1", and
        /// newMakeSensor receives "21_D1,31_D1". Sensors 2 and 3 each get D1 on channels 3 and 4
        /// plus "*W1", and numbers 4 to 6 get placeholders.
        /// </summary>
        private void SendVertical_Geometry_Definition2()
        {
            object[] arr = new object[33];

            arr[0] = 1;
            arr[1] = "N";
            arr[2] = "S1";

            arr[3] = "*V1";
            arr[4] = "N1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 2;
            arr[13] = 10;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 0.0;//deltaY
            arr[23] = 0.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            object EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, "21_D1,31_D1", 0);


            arr[0] = 2;
            arr[1] = "N";
            arr[2] = "D1";

            arr[3] = "*W1";
            arr[4] = "N1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 3;
            arr[13] = 0;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 0.0;//deltaY
            arr[23] = 0.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, null, 0);


            arr[0] = 3;
            arr[1] = "N";
            arr[2] = "D1";

            arr[3] = "*W1";
            arr[4] = "N1";
            arr[5] = "N1";
            arr[6] = "N1";
            arr[7] = "N1";
            arr[12] = 4;
            arr[13] = 0;
            arr[14] = 0;
            arr[15] = 0;
            arr[16] = 0;
            arr[17] = 0;
            arr[22] = 0.0;//deltaY
            arr[23] = 0.0;//deltaZ
            arr[24] = 0.0;
            arr[25] = 0.0;
            arr[26] = 0.0;
            arr[27] = 0.0;

            EPIData = arr;
            iFishingGearMgr.newMakeSensor(arr, null, 0);

            for (int i = 4; i <= 6; i++)
            {
                BuildNoneSensor(arr, i);
                EPIData = arr;
                iFishingGearMgr.DataReceived(ref EPIData, 0);
            }

        }
        /// <summary>
        /// Sends datagrams matching SendVertical_Geometry_Definition2: S1 on sensor 1 channel 2,
        /// then D1 on sensor 2 channel 3 and on sensor 3 channel 4.
        /// </summary>
        private void SendVertical_Geometry_Data2()
        {

            object[] sensorDatagram = new object[17];
            DateTime now = DateTime.Now;
            String time = now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
            String date = now.Day.ToString("D2") + now.Month.ToString("D2") + now.Year.ToString().Substring(2, 2);
            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "S1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 1;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 2;
            sensorDatagram[7] = count % 100 * 0.5;
            sensorDatagram[8] = count % 100 * 0.2;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;
            object EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = time;
            sensorDatagram[1] = date;
            sensorDatagram[2] = "D1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 2;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 3;
            sensorDatagram[7] = count % 100 * 0.25;
            sensorDatagram[8] = count % 100 * 0.1;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;

            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);

            sensorDatagram[0] = "time";
            sensorDatagram[1] = "date";
            sensorDatagram[2] = "D1";
            sensorDatagram[3] = "M";
            sensorDatagram[4] = 3;
            sensorDatagram[5] = 1;
            sensorDatagram[6] = 4;
            sensorDatagram[7] = count % 100 * 0.75;
            sensorDatagram[8] = count % 100 * 0.3;
            sensorDatagram[9] = 22;
            sensorDatagram[10] = 0;
            sensorDatagram[11] = 160;
            sensorDatagram[12] = 100;
            sensorDatagram[13] = 20;
            sensorDatagram[14] = 1;
            sensorDatagram[15] = 0;

            EPIData = sensorDatagram;
            iFishingGearMgr.DataReceived(ref EPIData, 0);
        }

        #endregion

    }


    /// <summary>
    /// On/off simulator. SensorValue is 1 or 0, and SensorRate counts how many times the tick
    /// counter has reached a multiple of 30. Definition telegrams for the owning sensor go out from
    /// Tick.
    /// </summary>
    public class DigitalSimulatorValue : IValueSimulator
    {
        private string sensorKey;
        private IFishingGearMgr iFishingGearMgr;
        /// <summary>
        /// Seeded from the first three characters of the whole key. Simulators with different keys
        /// therefore reach the multiples of 5, 10, 30 and 60 on different ticks.
        /// </summary>
        private int counter;
        private int minuteCounter;
        /// <summary>
        /// Starts at 1 and stays 1 until the counter first reaches a multiple of 60.
        /// </summary>
        double sensorState = 1;
        private string[] sensorValueKey;
        private int sensorValueIndex;

        public DigitalSimulatorValue(String sensorKey, 
            IFishingGearMgr iFishingGearMgr,
            int sensorValueIndex)
        {
            this.sensorKey = sensorKey;
            this.sensorValueIndex = sensorValueIndex;
            // The split parts are what sensorValueIndex selects when GenerateDefinitionTelegram
            // checks the sensor's value table.
            this.sensorValueKey = sensorKey.Split(',');
            this.iFishingGearMgr = iFishingGearMgr;
            // Throws if the key is shorter than three characters or does not start with three
            // digits.
            counter = Convert.ToInt32(this.sensorKey.Substring(0, 3));
        }

        /// <summary>
        /// The %5 test uses the counter before the increment; the others use it after. Because 60
        /// is a multiple of 10, reaching 60 sets the state to 1 and then to 0, and reaching 70 sets
        /// it back to 1, so the value is 0 for 10 of every 60 ticks. With a seed of 25, the first
        /// tick sends a definition and the fifth tick brings the counter to 30, raising
        /// minuteCounter to 1.
        /// </summary>
        public void Tick()
        {
            if ((counter % 5) == 0)
                GenerateDefinitionTelegram();
            counter++;
            if ((counter % 30) == 0)
                minuteCounter++;
            if ((counter % 10) == 0)
                sensorState = 1.0;
            if ((counter % 60) == 0)
                sensorState = 0.0;

        }

        public double SensorValue
        {
            get
            {
                return sensorState;
            }
        }

        /// <summary>
        /// Reports minuteCounter, a tally of multiples of 30 passed, rather than a change per time.
        /// </summary>
        public double SensorRate
        {
            get
            {
                return minuteCounter;
            }
        }

        /// <summary>
        /// Constant 22, the same quality the fixed Send...Data datagrams carry.
        /// </summary>
        public Int32 Quality
        {
            get
            {
                return 22;
            }
        }

        /// <summary>
        /// Empty, so the worker's datagram has an empty unit field for digital values.
        /// </summary>
        public string Unit
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Sends only when the manager holds the sensor under the whole key and that sensor has a
        /// value under this simulator's key part. Up to two non-"*" values fill slots 2/12/22 and
        /// 3/13/23 in sorted key order; a third or later is counted but not stored. Example: sensor
        /// 7, update rate 2, one value X1 on channel 5 gives
        /// $PSIMP,F1,7,2,X1,,,,,,5,,,,,,0.0,,,,,*.
        /// </summary>
        private void GenerateDefinitionTelegram()
        {
            Sensor sensor;
            if (this.iFishingGearMgr.SensorDictionarySorted.TryGetValue(
                sensorKey,
                out sensor))
            {
                SortedDictionary<String, SensorValueBase> listSensorValue =
                    sensor.sensorValueDictionarySorted;
                if (sensorValueIndex < this.sensorValueKey.Length &&
                    listSensorValue.ContainsKey(sensorValueKey[sensorValueIndex]))
                {
                object[] arr = new object[33];


                 // This local shadows the tick counter field and counts the non-"*" values seen.
                 int counter = 0;
            arr[0] = sensor.sensorNumber.Value;
            arr[1] = sensor.dataUpdateRate.Value;
            arr[2] = null;
            arr[3] = null;
            arr[4] = null;
            arr[5] = null;
            arr[6] = null;
            arr[7] = null;
            arr[12] = null;
            arr[13] = null;
            arr[14] = null;
            arr[15] = null;
            arr[16] = null;
            arr[17] = null;
            arr[22] = null;
            arr[23] = null;
            arr[24] = null;
            arr[25] = null;
            arr[26] = null;
            arr[27] = null;

            foreach (SensorValueBase sensorValue in listSensorValue.Values)
            {

                if (sensorValue.sensorType.Value.StartsWith("*"))
                    continue;
                if (counter == 0)
                {
                    arr[2] = sensorValue.sensorType.Value;
                    arr[12] = sensorValue.channel.Value;
                    arr[22] = 0.0;

                }
                if (counter == 1)
                {
                    arr[3] = sensorValue.sensorType.Value;
                    arr[13] = sensorValue.channel.Value;
                    arr[23] = 0.0;
                }
                counter++;
            }


            string nmea = "$PSIMP,F1,";
            nmea += sensor.sensorNumber.Value.ToString();

            // Any count other than 1 or 2 logs a debug message, and the sentence then holds only
            // the prefix and sensor number.
            if (counter == 1)
            {
                nmea += "," + sensor.dataUpdateRate.Value.ToString() +
                    "," + arr[2].ToString() +

                    ",,,,,," +
                    arr[12].ToString() +
                    ",,,,,,0.0,,,,,*";
            }
            else if (counter == 2)
            {
                nmea += "," + sensor.dataUpdateRate.Value.ToString() +
                    "," + arr[2].ToString() +
                    "," + arr[3].ToString() +
                    ",,,,,," +
                    arr[12].ToString() +
                    "," + arr[13].ToString() +
                    ",,,,,0.0,0.0,,,,*";

            }
            else
            {
                MsgLog.LogDebugMessage("Unknown MeasurementType");
            }
                    // The sentence rides in slot 32 of the same array that carries the slots
                    // above.
                    arr[32] = nmea;  //EPI_NMEAStringData

            object EPIData = arr;
                    this.iFishingGearMgr.DataReceived(ref EPIData, 0);

            }


        }
        }
    }


    /// <summary>
    /// Waveform simulator whose unit, amplitude and rate sign come from markers in its part of the
    /// key. The default is unit M with a maximum of 100.
    /// </summary>
    public class AnalogSimulatorValue : IValueSimulator
    {
        private int counter;
        private string sensorKey;
        private IFishingGearMgr iFishingGearMgr;
        private double newValue;
        private double oldValue;
        private double sensorRate;
        private string[] sensorValueKey;
        private int sensorValueIndex;
        private string unit = "M";
        private double maxValue = 100;
        private double rateInvert = 1;

        public AnalogSimulatorValue(String sensorKey, 
            IFishingGearMgr iFishingGearMgr,
            int sensorValueIndex)
        {
            this.sensorKey = sensorKey;
            this.sensorValueIndex = sensorValueIndex;
            this.sensorValueKey = sensorKey.Split(',');
            this.iFishingGearMgr = iFishingGearMgr;
            // The selection below runs only when sensorValueIndex addresses a part of the
            // comma-split key; otherwise counter starts at 0 and the defaults stay. Later tests
            // win, so a part containing both _T and _L ends with unit D and a maximum of 25.
            if (this.sensorValueIndex < this.sensorValueKey.Length)
            {
                // The three-digit prefix times 10 sets the starting phase. Any such value, like
                // the 0 used when the index is out of range, is a multiple of 5, so the first Tick
                // always sends a definition telegram.
                counter = Convert.ToInt32(sensorValueKey[sensorValueIndex].Substring(0, 3)) * 10;
                if (sensorValueKey[sensorValueIndex].Contains("_T"))
                {
                    unit = "C";
                    maxValue = 10;
                }
                if (sensorValueKey[sensorValueIndex].Contains("_L") ||
                    sensorValueKey[sensorValueIndex].Contains("_I"))
                {
                    unit = "D";
                    maxValue = 25;
                }
                if (sensorValueKey[sensorValueIndex].Contains("_D"))
                {
                    // _D only flips the sign of the reported rate; the waveform itself is
                    // unchanged.
                    rateInvert = -1;
                }
            }
        }
        /// <summary>
        /// Indexing the key part here requires sensorValueIndex to address a part of the split key.
        /// _ED is tested first, so it wins over _L and _I and pins value and rate at 0. Every
        /// waveform repeats every 120 ticks.
        /// </summary>
        public void Tick()
        {
            if ((counter % 5) == 0)
                GenerateDefinitionTelegram();
            counter++;
            if (sensorValueKey[sensorValueIndex].Contains("_ED"))
            {
                newValue = 0;
                sensorRate = 0;
                return;
            }

            else if (sensorValueKey[sensorValueIndex].Contains("_L") ||
                sensorValueKey[sensorValueIndex].Contains("_I"))
            {
                oldValue = newValue;
                // For _L or _I the value is a full sine of amplitude maxValue, e.g. 25 at counter
                // 30 and -25 at counter 90, so it goes negative for half of each period.
                newValue = maxValue * (System.Math.Sin(
                    System.Math.PI*((counter % 120)) / 60.0));
                // The change since the previous tick is halved and multiplied by 60, a per-minute
                // figure when ticks are 2 seconds apart as the worker paces them. Example with
                // maximum 25, counter 30 to 31: the value goes from 25 to about 24.966 and the
                // rate is about -1.03, or +1.03 with _D.
                sensorRate = rateInvert * ((newValue - oldValue)/2)*60;
            }

            else
            {
                oldValue = newValue;
                // For other markers the value stays between 0.4 and 0.6 of maxValue: 40 to 60 by
                // default, or 4 to 6 for _T.
                newValue = maxValue * (0.5 + 0.1 * System.Math.Sin(
                    System.Math.PI * ((counter % 120)) / 60.0));
                // oldValue starts at 0, so the first rate after construction is taken against 0.
                // At counter 1 with maximum 100 the value is about 50.52 and the rate about
                // 1515.7.
                sensorRate = rateInvert * ((newValue - oldValue) / 2) * 60;
            }
        }

        /// <summary>
        /// Builds the same $PSIMP,F1 definition telegram as DigitalSimulatorValue, under the same
        /// conditions. Each simulator of a sensor sends its own copy whenever its counter is a
        /// multiple of 5.
        /// </summary>
        private void GenerateDefinitionTelegram()
        {
            Sensor sensor;
            if (this.iFishingGearMgr.SensorDictionarySorted.TryGetValue(
                sensorKey,
                out sensor))
            {
                SortedDictionary<String, SensorValueBase> listSensorValue =
                    sensor.sensorValueDictionarySorted;
                if (sensorValueIndex < this.sensorValueKey.Length &&
                    listSensorValue.ContainsKey(sensorValueKey[sensorValueIndex]))
                {
                object[] arr = new object[33];


                 // Shadows the tick counter field and counts the non-"*" values seen.
                 int counter = 0;
            arr[0] = sensor.sensorNumber.Value;
            arr[1] = sensor.dataUpdateRate.Value;
            arr[2] = null;
            arr[3] = null;
            arr[4] = null;
            arr[5] = null;
            arr[6] = null;
            arr[7] = null;
            arr[12] = null;
            arr[13] = null;
            arr[14] = null;
            arr[15] = null;
            arr[16] = null;
            arr[17] = null;
            arr[22] = null;
            arr[23] = null;
            arr[24] = null;
            arr[25] = null;
            arr[26] = null;
            arr[27] = null;

            foreach (SensorValueBase sensorValue in listSensorValue.Values)
            {

                if (sensorValue.sensorType.Value.StartsWith("*"))
                    continue;
                if (counter == 0)
                {
                    arr[2] = sensorValue.sensorType.Value;
                    arr[12] = sensorValue.channel.Value;
                    arr[22] = 0.0;

                }
                if (counter == 1)
                {
                    arr[3] = sensorValue.sensorType.Value;
                    arr[13] = sensorValue.channel.Value;
                    arr[23] = 0.0;
                }
                counter++;
            }


            string nmea = "$PSIMP,F1,";
            nmea += sensor.sensorNumber.Value.ToString();

            if (counter == 1)
            {
                nmea += "," + sensor.dataUpdateRate.Value.ToString() +
                    "," + arr[2].ToString() +

                    ",,,,,," +
                    arr[12].ToString() +
                    ",,,,,,0.0,,,,,*";
            }
            else if (counter == 2)
            {
                // Example with types S1 and D1 on channels 2 and 10 of sensor 1, update rate 2:
                // $PSIMP,F1,1,2,S1,D1,,,,,,2,10,,,,,0.0,0.0,,,,*.
                nmea += "," + sensor.dataUpdateRate.Value.ToString() +
                    "," + arr[2].ToString() +
                    "," + arr[3].ToString() +
                    ",,,,,," +
                    arr[12].ToString() +
                    "," + arr[13].ToString() +
                    ",,,,,0.0,0.0,,,,*";

            }
            else
            {
                MsgLog.LogDebugMessage("Unknown MeasurementType");
            }
                    arr[32] = nmea;  //EPI_NMEAStringData

            object EPIData = arr;
                    this.iFishingGearMgr.DataReceived(ref EPIData, 0);

            }
        }
        }

        /// <summary>
        /// Last value computed by Tick; 0 before the first tick and for _ED parts.
        /// </summary>
        public double SensorValue
        {
            get
            {
                return newValue;
            }
        }
        /// <summary>
        /// Signed per-tick change scaled as in Tick; 0 before the first tick.
        /// </summary>
        public double SensorRate
        {
            get
            {
                return sensorRate;
            }
        }
        public Int32 Quality
        {
            get
            {
                return 22;
            }
        }
        /// <summary>
        /// M by default, C for _T and D for _L or _I, fixed at construction.
        /// </summary>
        public string Unit
        {
            get
            {
                return unit;
            }
        }
    }
}

/*
 * The component the host creates. It reads the sensor library when it loads its configuration,
 * turns the PI receiver's telegrams into sensors and sensor values, and re-raises their
 * SensorValuesChanged. It serves the parameters the forms use: the sensor state with its alarm
 * limits, calibration, the NMEA output filter, the receiver settings and the trawl parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear;
using Lornevia.Framework.Base.Interfaces;
using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Interop.Parameter;
using Lornevia.Framework.Parameter.Provider;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Every sensor collection (sensorDictionarySorted, librarySensorTypesKeys,
    /// alarmSettingsDictionary) is keyed by the same sensor key and changed under a lock on
    /// sensorDictionarySorted.Values. Because C# locks are reentrant, methods that take this lock
    /// can call each other on one thread.
    /// </summary>
    public class FishingGearMgr : ParameterProviderComponentBase, IFishingGearMgr
    {
        /// <summary>
        /// The sensors, keyed by sensor key. Changed and walked under a lock on its Values.
        /// </summary>
        public SortedDictionary<string, Sensor> sensorDictionarySorted = new SortedDictionary<string, Sensor>();

        /// <summary>
        /// Set while sensors are replaced; the simulation sends nothing meanwhile.
        /// </summary>
        public bool ignoreNMEATlg;

        /// <summary>
        /// Bit flags compared against NMEAFilterOutput. Bit 1 passes the texts of data telegrams
        /// and bit 2 passes the texts of definitions. A filter value of 3 passes both and 0 passes
        /// neither.
        /// </summary>
        private const int NmeaFilterData = 1;
        private const int NmeaFilterDefinition = 2;

        private StringParameter fishingGearType = new StringParameter();
        /// <summary>
        /// Rebuilt by publishSensorState after every sensor change. A client's write is read back
        /// as alarm limits only while sensorStateModification equals AlarmModificationString.
        /// </summary>
        private StringParameter sensorStateXML = new StringParameter();
        private StringParameter sensorStateModification = new StringParameter();
        /// <summary>
        /// Writing 1 starts calibrate on a background task, and calibrate sets it back to 0 when
        /// done.
        /// </summary>
        private IntParameter calibrationInitiate = new IntParameter();
        private IntParameter nmeaFilterOutput = new IntParameter();

        private ILibraryData iLibraryData;
        /// <summary>
        /// Maps a sensor key to its library key so publishSensorState and calibrate can find the
        /// library entry. Those methods index it directly, so any sensor added without an entry
        /// would throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> librarySensorTypesKeys = new Dictionary<string, string>();   // by sensor key
        /// <summary>
        /// Holds one AlarmSettings per sensor key; the object is shared with the sensor created in
        /// addSensor.
        /// </summary>
        private Dictionary<string, AlarmSettings> alarmSettingsDictionary = new Dictionary<string, AlarmSettings>();   // by sensor key
        /// <summary>
        /// Created in the constructor and disposed in OnStop.
        /// </summary>
        private PISimulation piSimulation;
        /// <summary>
        /// Stays null when no IWindowManager is available, so every use of it checks for null.
        /// </summary>
        private TopBarRegistrator topBarRegistrator;

        public FishingGearMgr()
        {
            ComponentName = EKText.FishingGearManagerString;
            ComponentDescription = "Fishing Gear Manager";
            ComponentId = 0;

            Add(fishingGearType.Initialize(EKText.FishingGearTypeString, "Fishing Gear Type", "Bottom"));   // Bottom or Pelagic
            Add(sensorStateXML.Initialize(EKText.SensorStateXMLString, "Sensors and their alarm limits", "<Object />"));
            Add(sensorStateModification.Initialize(EKText.SensorStateModificationString, "Sensor State Modification", ""));
            Add(calibrationInitiate.Initialize(EKText.CalibrationInitiateString, "Calibration Initiate", 0));
            Add(nmeaFilterOutput.Initialize(EKText.NMEAFilterOutputString, "NMEA Filter Output", 0));

            // Receiver settings, held for the receiver
            Add(new StringParameter().Initialize(EKText.InterferenceFilterString, "Interference Filter", "Off"));
            Add(new IntParameter().Initialize(EKText.InterferenceFilterLevelString, "Interference Filter Level", 1, 1, 5, 1));
            Add(new StringParameter().Initialize(EKText.AnalogFilterString, "Analog Filter", "Off"));
            Add(new StringParameter().Initialize(EKText.DigitalFilterString, "Digital Filter", "Off"));
            Add(new StringParameter().Initialize(EKText.AGCString, "AGC", "On"));
            Add(new StringParameter().Initialize(EKText.ManualGainString, "Manual Gain", "Off"));
            Add(new StringParameter().Initialize(EKText.MultiPathFilterString, "Multi Path Filter", "Off"));
            Add(new StringParameter().Initialize(EKText.WaterTypeString, "Water Type", "Salt"));
            Add(new IntParameter().Initialize(EKText.ReceiverDetectionThresholdString, "Receiver Detection Threshold", 5, 1, 10, 5));
            Add(new IntParameter().Initialize(EKText.MaxVesselSpeedString, "Max Vessel Speed", 10, 1, 30, 10));
            Add(new BoolParameter().Initialize(EKText.SensorNumber4TimeResetString, "Sensor Number 4 Time Reset", false));

            // Trawl parameters
            Add(new DoubleParameter().Initialize("ManualTrawlOpening", "Manual Trawl Opening", 20, 0, 100, 20));
            Add(new BoolParameter().Initialize("TrawlOpeningManual", "Trawl Opening Manual", false));
            Add(new DoubleParameter().Initialize("ManualDistance2Trawl", "Manual Distance to Trawl", 500, 0, 5000, 500));
            Add(new BoolParameter().Initialize("Distance2TrawlManual", "Distance to Trawl Manual", false));

            // Subscribes before the simulation exists, so parameter changes are handled from the
            // start.
            ParameterChanged += ParameterChangeEvent;
            piSimulation = new PISimulation(this);
        }

        /// <summary>
        /// Where NMEA sentences go: the receiver's own texts as NMEAFilterOutput lets them, and the
        /// definitions that calibration makes. Handed in by the host; without one nothing is written.
        /// </summary>
        public TextWriter NmeaOutput { get; set; }

        /// <summary>
        /// Passes the level straight through to the simulation object.
        /// </summary>
        public PISimulationType SimulationLevel
        {
            get { return piSimulation.SimulationLevel; }
            set { piSimulation.SimulationLevel = value; }
        }

        /// <summary>
        /// Re-raised from each sensor's own event, with this manager as sender.
        /// </summary>
        public event EventHandler<SensorValuesChangedArgs> SensorValuesChanged;

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers that walk it should lock on its
        /// Values as this class does.
        /// </summary>
        public SortedDictionary<string, Sensor> SensorDictionarySorted
        {
            get { return sensorDictionarySorted; }
        }

        public string FishingGearType
        {
            get { return fishingGearType.Value; }
        }

        #region ParameterProviderComponentBase

        /// <summary>
        /// Reads SensorLib.xml from beside this assembly.
        /// </summary>
        protected override bool OnLoadConfiguration()
        {
            // If the library cannot be read, the error is logged and false is returned without
            // calling the base class, and iLibraryData stays null.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Looks for SensorLib.xml in the folder of this assembly, not the working
                // directory.
                xmlDoc.Load(Path.Combine(Path.GetDirectoryName(typeof(FishingGearMgr).Assembly.Location), "SensorLib.xml"));
                iLibraryData = new LibraryData(xmlDoc);
            }
            catch (Exception e)
            {
                MsgLog.LogExMessage("FishingGearManager: SensorLib.xml not read", e, MessageType.Error, true);
                return false;
            }

            return base.OnLoadConfiguration();
        }

        protected override bool OnAcquireServices()
        {
            // The "as" cast gives null if the service is missing or of another type, and then no
            // top bar registration happens.
            IWindowManager windowManager = Integrator.GetService(typeof(IWindowManager)) as IWindowManager;
            if (windowManager != null)
            {
                topBarRegistrator = new TopBarRegistrator(windowManager);
            }

            return base.OnAcquireServices();
        }

        protected override bool OnStop()
        {
            // The simulation is disposed before the top bar registration is removed.
            piSimulation.Dispose();
            if (topBarRegistrator != null)
            {
                topBarRegistrator.UnRegister();
            }

            return base.OnStop();
        }

        protected override IEnumerable GetChildren()
        {
            // Hands the live sensor collection to the base class as its child parameter providers.
            return sensorDictionarySorted.Values;
        }

        #endregion

        public ILibraryData getLibraryDataInterface()
        {
            return iLibraryData;
        }

        public void DataReceived(ref object vData, int sourceId)
        {
            // Any input other than an object array is dropped without a log entry.
            object[] datagram = vData as object[];
            if (datagram == null)
            {
                return;
            }

            // One lock covers both telegram kinds, so a data update never runs while sensors are
            // being replaced.
            lock (sensorDictionarySorted.Values)
            {
                if (datagram.Length == 17)
                {
                    // Slot 16 holds the NMEA text, which is written only when filter bit 1 is set.
                    writeNmea(datagram[16], NmeaFilterData);
                    // Built in the same form as addSensor's value keys. For example, slot 4 = 3,
                    // slot 5 = 1 and slot 2 = "D" give "031_D", which matches a value of sensor 3
                    // with measurement number 1 and type "D".
                    string sensorValueKey = Convert.ToInt32(datagram[4]).ToString("D2") + Convert.ToString(datagram[5]) + "_" + Convert.ToString(datagram[2]);
                    Sensor sensor = getConnectionSensor(sensorValueKey);
                    if (sensor != null)
                    {
                        sensor.UpdateSensor(sensorValueKey, datagram);
                    }
                    else
                    {
                        // Data for a value no sensor holds is logged at debug level and dropped.
                        MsgLog.LogDebugMessage("FishingGearManager: no sensor holds " + sensorValueKey);
                    }
                }
                else if (datagram.Length == 33 || datagram.Length == 21)
                {
                    // In both definition layouts the last slot holds the NMEA text, written only
                    // when filter bit 2 is set.
                    writeNmea(datagram[datagram.Length - 1], NmeaFilterDefinition);
                    newMakeSensor(datagram, null, sourceId);
                }
                else
                {
                    MsgLog.LogDebugMessage("FishingGearManager: unknown telegram of " + datagram.Length + " slots");
                }
            }
        }

        /// <summary>
        /// Makes, refreshes, replaces or removes the sensor of a definition's sensor number.
        /// </summary>
        public void newMakeSensor(object[] sensorDatagram, string connectionSensorValueIDs, int sourceId)
        {
            // Slot 0 holds the sensor number, which identifies the sensor to refresh or replace.
            int sensorNo = Convert.ToInt32(sensorDatagram[0]);
            // Types are always in slots 2 to 7. Channels start at slot 8 in the 21-slot layout and
            // at slot 12 in the 33-slot layout, so the type in slot 3 pairs with channel slot 9 or
            // 13.
            int channelSlot = sensorDatagram.Length == 21 ? 8 : 12;
            StringBuilder librarySensorTypesKey = new StringBuilder();
            StringBuilder definition = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                string sensorType = Convert.ToString(sensorDatagram[2 + i]);
                // Empty types and types starting with "N" count as unused and leave both the
                // library key and the definition unchanged.
                if (string.IsNullOrEmpty(sensorType) || sensorType.StartsWith("N"))
                {
                    continue;
                }

                // Every used type, including derived "*" types, goes into the library key. For
                // example, types "A" and "*B" give the key "A*B".
                librarySensorTypesKey.Append(sensorType);
                // Derived types are kept out of the definition because getDefinition leaves them
                // out too. For example, type "A" on channel 7 adds "A:7,".
                if (!sensorType.StartsWith("*"))
                {
                    definition.Append(sensorType + ":" + Convert.ToInt32(sensorDatagram[channelSlot + i]) + ",");
                }
            }

            lock (sensorDictionarySorted.Values)
            {
                Sensor oldSensor = null;
                // Finds the first existing sensor with the same number; at most one is expected,
                // since a match is removed before a new one is added.
                foreach (Sensor sensor in sensorDictionarySorted.Values)
                {
                    if (sensor.sensorNumber.Value == sensorNo)
                    {
                        oldSensor = sensor;
                        break;
                    }
                }

                // A definition equal to the current one only counts as a refresh and keeps the
                // sensor and its alarm settings. The strings must match exactly, order included:
                // this method uses slot order, while getDefinition walks the values in key order.
                // An empty definition never counts as a refresh.
                if (oldSensor != null && definition.Length > 0 && getDefinition(oldSensor) == definition.ToString())
                {
                    oldSensor.DefinitionCount++;
                    oldSensor.DefinitionRefreshDetected = true;
                    return;
                }

                string libraryKey = librarySensorTypesKey.ToString();
                // An unknown type combination is logged, and any existing sensor with this number
                // is left in place.
                if (libraryKey.Length > 0 && !iLibraryData.librarySensorDictionary.ContainsKey(libraryKey))
                {
                    MsgLog.LogDebugMessage("FishingGearManager: sensor " + libraryKey + " not found in library");
                    return;
                }

                // Keeps the simulation silent while the old sensor is removed and the new one is
                // added.
                ignoreNMEATlg = true;
                if (oldSensor != null)
                {
                    removeSensor(oldSensor);
                }

                // An empty library key means every slot was unused, so an existing sensor is
                // removed and no new sensor is added.
                if (libraryKey.Length > 0)
                {
                    addSensor(sensorNo, sensorDatagram, libraryKey, connectionSensorValueIDs);
                }

                ignoreNMEATlg = false;
                // Publishes the state after every replacement or removal, so clients see new
                // sensors with zeroed limits.
                publishSensorState();
            }
        }

        public void makeGearSensor(object[] sensorDatagram)
        {
            // A gear sensor goes through the same path with no connection IDs and source 0.
            newMakeSensor(sensorDatagram, null, 0);
        }

        public Sensor getConnectionSensor(string connectionSensorValueID)
        {
            // Searches linearly and returns the first sensor whose values include the key.
            lock (sensorDictionarySorted.Values)
            {
                foreach (Sensor sensor in sensorDictionarySorted.Values)
                {
                    if (sensor.sensorValueDictionarySorted.ContainsKey(connectionSensorValueID))
                    {
                        return sensor;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The non-derived types and channels of a sensor, written as newMakeSensor writes a definition's.
        /// </summary>
        private string getDefinition(Sensor sensor)
        {
            // Produces "type:channel," for each non-derived value, in the key order of the value
            // dictionary.
            StringBuilder definition = new StringBuilder();
            foreach (SensorValueBase sensorValue in sensor.sensorValueDictionarySorted.Values)
            {
                if (!sensorValue.sensorType.Value.StartsWith("*"))
                {
                    definition.Append(sensorValue.sensorType.Value + ":" + sensorValue.channel.Value + ",");
                }
            }

            return definition.ToString();
        }

        private void addSensor(int sensorNo, object[] sensorDatagram, string libraryKey, string connectionSensorValueIDs)
        {
            ISensorLibraryData sensorLibraryData = iLibraryData.librarySensorDictionary[libraryKey];
            List<string> sensorValueKeys = new List<string>();
            for (int i = 0; i < sensorLibraryData.SensorTypes.Length; i++)
            {
                if (sensorLibraryData.SensorTypes[i] != null)
                {
                    // For example, sensor 3 with MeasurementNumber 2 and type "D" gives "032_D".
                    // Null library types are skipped.
                    sensorValueKeys.Add(sensorNo.ToString("D2") + sensorLibraryData.MeasurementNumber[i] + "_" + sensorLibraryData.SensorTypes[i]);
                }
            }

            // The sensor key is all value keys joined by commas, such as "031_D,032_T". Because it
            // begins with the sensor number, different sensor numbers give different keys.
            string sensorKey = string.Join(",", sensorValueKeys);
            // A new sensor starts with every alarm limit, message and audio flag at 0. The same
            // object is stored in alarmSettingsDictionary, so later reads write into what the
            // sensor holds.
            AlarmSettings alarmSettings = new AlarmSettings();
            Sensor sensor = new Sensor(this, sensorDatagram, sensorKey, iLibraryData, libraryKey, alarmSettings, true);
            sensor.connectionSensorValueIDs = connectionSensorValueIDs;
            // Services are acquired before the values are created and before the sensor's event is
            // subscribed.
            sensor.AcquireServices(Integrator);
            sensor.CreateSensorValues(sensorDatagram, "");
            sensor.SensorValuesChanged += SensorOnSensorValuesChanged;
            // Add throws ArgumentException if the key is already present; newMakeSensor removes a
            // sensor with the same number before this.
            sensorDictionarySorted.Add(sensorKey, sensor);
            librarySensorTypesKeys[sensorKey] = libraryKey;
            alarmSettingsDictionary[sensorKey] = alarmSettings;

            if (topBarRegistrator != null)
            {
                topBarRegistrator.Register(sensor.sensorName.Value, sensorDictionarySorted);
            }
        }

        private void removeSensor(Sensor sensor)
        {
            // Unsubscribes first so the removed sensor's events are no longer re-raised, then
            // releases its parameters and drops all three dictionary entries.
            sensor.SensorValuesChanged -= SensorOnSensorValuesChanged;
            sensor.ReleaseAllParameters();
            sensorDictionarySorted.Remove(sensor.SensorKey);
            librarySensorTypesKeys.Remove(sensor.SensorKey);
            alarmSettingsDictionary.Remove(sensor.SensorKey);
        }

        /// <summary>
        /// Publishes SensorStateXML: one Sensor element per sensor with one SensorValue element per
        /// value, in the form AlarmLimitForm reads and writes back.
        /// </summary>
        private void publishSensorState()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement objectElement = xmlDoc.CreateElement("Object");
            xmlDoc.AppendChild(objectElement);
            foreach (Sensor sensor in sensorDictionarySorted.Values)
            {
                // The entry supplies MaxRange and MeasurementUnit for each value.
                ISensorLibraryData sensorLibraryData = iLibraryData.librarySensorDictionary[librarySensorTypesKeys[sensor.SensorKey]];
                AlarmSettings alarmSettings = alarmSettingsDictionary[sensor.SensorKey];
                XmlElement sensorElement = xmlDoc.CreateElement("Sensor");
                sensorElement.SetAttribute("LabelId", sensor.sensorNumber.Value.ToString());
                sensorElement.SetAttribute("SensorName", sensor.sensorName.Value);
                foreach (SensorValueBase sensorValue in sensor.sensorValueDictionarySorted.Values)
                {
                    // Measurement numbers start at 1: measurement 1 uses slot 0. AlarmSettings has
                    // 6 slots, so a number outside 1 to 6 throws IndexOutOfRangeException.
                    int index = sensorValue.measurementNo.Value - 1;
                    XmlElement valueElement = xmlDoc.CreateElement(EKText.SensorValueString);
                    valueElement.SetAttribute(EKText.SensorValueNameString, sensorValue.sensorValueName.Value);
                    valueElement.SetAttribute(EKText.SensorValueNameUserString, sensorValue.sensorValueNameUser.Value);
                    valueElement.SetAttribute(EKText.MaxRangeString, sensorLibraryData.MaxRange[index]);
                    valueElement.SetAttribute(EKText.MeasurementTypeString, sensorValue.measurementType.Value);
                    valueElement.SetAttribute(EKText.SensorGroupTypeString, sensorValue.sensorGroupType.Value);
                    valueElement.SetAttribute(EKText.MeasurementUnitString, sensorLibraryData.MeasurementUnit[index]);
                    // Invariant culture writes 12.5 as "12.5" whatever the host's locale, and
                    // readAlarmSettings parses it the same way.
                    valueElement.SetAttribute(EKText.AlarmLimitHiString, alarmSettings.AlarmLimitHi[index].ToString(CultureInfo.InvariantCulture));
                    valueElement.SetAttribute(EKText.AlarmLimitLoString, alarmSettings.AlarmLimitLo[index].ToString(CultureInfo.InvariantCulture));
                    valueElement.SetAttribute(EKText.AlarmMessageString, alarmSettings.AlarmMessage[index].ToString());
                    valueElement.SetAttribute(EKText.AlarmAudioString, alarmSettings.AlarmAudio[index].ToString());
                    sensorElement.AppendChild(valueElement);
                }

                objectElement.AppendChild(sensorElement);
            }

            // The whole document replaces the previous value in one assignment.
            sensorStateXML.Value = xmlDoc.OuterXml;
        }

        /// <summary>
        /// Reads the alarm limits of a client's SensorStateXML into each sensor's AlarmSettings, by
        /// value index, and hands them to the sensor's values.
        /// </summary>
        private void readAlarmSettings(string sensorStateXml)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Malformed XML, a missing attribute or an unparsable number is caught below and
                // logged. Limits already read by then stay in effect.
                xmlDoc.LoadXml(sensorStateXml);
                lock (sensorDictionarySorted.Values)
                {
                    foreach (XmlNode sensorNode in xmlDoc.DocumentElement.SelectNodes("Sensor"))
                    {
                        // Matches by sensor number, and every sensor with that number is updated,
                        // since the loop does not stop at the first match.
                        int sensorNo = Convert.ToInt32(sensorNode.Attributes["LabelId"].InnerText);
                        foreach (Sensor sensor in sensorDictionarySorted.Values)
                        {
                            if (sensor.sensorNumber.Value == sensorNo)
                            {
                                readAlarmSettings(sensor, sensorNode.SelectNodes(EKText.SensorValueString));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogExMessage("FishingGearManager: SensorStateXML not read", e, MessageType.Error, true);
            }
        }

        private void readAlarmSettings(Sensor sensor, XmlNodeList valueNodes)
        {
            AlarmSettings alarmSettings = alarmSettingsDictionary[sensor.SensorKey];
            int position = 0;
            foreach (SensorValueBase sensorValue in sensor.sensorValueDictionarySorted.Values)
            {
                // Pairs values by position: the n-th SensorValue element goes to the n-th value in
                // key order, the same order publishSensorState writes. XmlNodeList returns null
                // past its end, so missing elements end the loop early and extra ones are ignored.
                XmlNode valueNode = valueNodes[position++];
                if (valueNode == null)
                {
                    break;
                }

                // Writes into the slot of the value's measurement number, as publishSensorState
                // reads it.
                int index = sensorValue.measurementNo.Value - 1;
                alarmSettings.AlarmLimitHi[index] = Convert.ToDouble(valueNode.Attributes[EKText.AlarmLimitHiString].InnerText, CultureInfo.InvariantCulture);
                alarmSettings.AlarmLimitLo[index] = Convert.ToDouble(valueNode.Attributes[EKText.AlarmLimitLoString].InnerText, CultureInfo.InvariantCulture);
                alarmSettings.AlarmMessage[index] = Convert.ToInt32(valueNode.Attributes[EKText.AlarmMessageString].InnerText);
                alarmSettings.AlarmAudio[index] = Convert.ToInt32(valueNode.Attributes[EKText.AlarmAudioString].InnerText);
                // The value gets the whole settings object, not only its own slot.
                sensorValue.SetAlarmNew(alarmSettings);
            }
        }

        /// <summary>
        /// Sets each calibratable value's offset so that its current reading becomes zero, writes the
        /// new definition of each sensor whose offsets changed, then sets CalibrationInitiate back to 0.
        /// </summary>
        private void calibrate()
        {
            try
            {
                lock (sensorDictionarySorted.Values)
                {
                    foreach (Sensor sensor in sensorDictionarySorted.Values)
                    {
                        ISensorLibraryData sensorLibraryData = iLibraryData.librarySensorDictionary[librarySensorTypesKeys[sensor.SensorKey]];
                        bool offsetsChanged = false;
                        foreach (SensorValueBase sensorValue in sensor.sensorValueDictionarySorted.Values)
                        {
                            // Only values the library marks as calibratable are changed, and a
                            // reading that is already 0 is skipped.
                            if (sensorLibraryData.Calibration[sensorValue.measurementNo.Value - 1] != 0 && sensorValue.sensorValue.Value != 0)
                            {
                                // Moves the offset by the current reading: offset 0.5 with reading
                                // 2.0 becomes -1.5.
                                sensorValue.offset.Value = sensorValue.offset.Value - sensorValue.sensorValue.Value;
                                offsetsChanged = true;
                            }
                        }

                        // A calibration definition is written whatever NMEAFilterOutput says; only
                        // a missing writer stops it.
                        if (offsetsChanged && NmeaOutput != null)
                        {
                            NmeaOutput.WriteLine(sensor.CalculateNewDefinitionNMEA());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogExMessage("FishingGearManager: calibration failed", e, MessageType.Error, true);
            }

            // Reset outside the try block, so it returns to 0 even after a failure and the waiting
            // form is released.
            calibrationInitiate.Value = 0;
        }

        private void writeNmea(object nmeaText, int nmeaFilter)
        {
            // The filter bit must be set. For example, filter 2 with flag 1 gives 2 & 1 = 0, so
            // the text is not written.
            if (NmeaOutput != null && nmeaText != null && (nmeaFilterOutput.Value & nmeaFilter) == nmeaFilter)
            {
                NmeaOutput.WriteLine(nmeaText);
            }
        }

        private void ParameterChangeEvent(object sender, ParameterChangedEventArgs args)
        {
            // Client writes are read as alarm limits only in alarm modification mode; otherwise
            // they are ignored here.
            if (args.Name == EKText.SensorStateXMLString && sensorStateModification.Value == EKText.AlarmModificationString)
            {
                readAlarmSettings((string)args.Value);
            }
            else if (args.Name == EKText.CalibrationInitiateString && (int)args.Value == 1)
            {
                Task.Run(new Action(calibrate));   // the calibration form waits for CalibrationInitiate to return to 0
            }
        }

        private void SensorOnSensorValuesChanged(object sender, SensorValuesChangedArgs args)
        {
            // Copied to a local first, so a handler removed between the check and the call cannot
            // cause a null call.
            EventHandler<SensorValuesChangedArgs> handlers = SensorValuesChanged;
            if (handlers != null)
            {
                handlers(this, args);
            }
        }
    }
}

/*
 * Models one fishing-gear sensor as a parameter provider built from a definition datagram and a
 * sensor library entry. CreateSensorValues turns each library sensor type into an analog or
 * digital sensor value, stored under a composed key and exposed as children. UpdateSensor routes
 * incoming datagrams to those values by key and channel. When derived types are configured, it
 * combines two source values (slots), possibly owned by other sensors, into the derived values.
 * CalculateNewDefinitionNMEA writes the current layout back out as a comma-separated definition
 * sentence, and value-change events are re-raised stamped with this sensor's list name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear;
using Lornevia.Framework.Base.Interfaces;
using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Interop.Parameter;
using Lornevia.Framework.Parameter.Interfaces;
using Lornevia.Framework.Parameter.Provider;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Owns the sensor values it creates, forwards their change events and releases them in
    /// ReleaseAllParameters.
    /// </summary>
    public class Sensor : ParameterProviderComponentBase
    {
        /// <summary>
        /// Keyed by sensor number (two digits), measurement number, "_" and sensor type, so
        /// enumeration follows that key order in every loop that walks the values, including the
        /// definition sentence.
        /// </summary>
        public SortedDictionary<string, SensorValueBase> sensorValueDictionarySorted = new SortedDictionary<string, SensorValueBase>();

        public IntParameter sensorNumber = new IntParameter();
        public IntParameter sensorAlive = new IntParameter();
        public StringParameter sensorNameUser = new StringParameter();
        public StringParameter sensorName = new StringParameter();
        public StringParameter labelID = new StringParameter();
        public StringParameter derivedSensorValueType = new StringParameter();
        public StringParameter ConnectionSensorValueIDs = new StringParameter();
        public StringParameter dataUpdateRate = new StringParameter();
        public BoolParameter SensorViewVisible = new BoolParameter();
        /// <summary>
        /// Receives each created value's key in creation order, for list views.
        /// </summary>
        public StringListParameter sensorValueList = new StringListParameter();

        /// <summary>
        /// Source slots for derived values; filled by the first two non-derived analog values
        /// created, then possibly replaced by values of connected sensors in
        /// setConnectionSensorValues4DerivedValues.
        /// </summary>
        private SensorValueBase firstSensorValue;
        private SensorValueBase secondSensorValue;
        /// <summary>
        /// Analog values whose library type starts with "*"; each is recomputed from the two slots
        /// instead of from datagrams.
        /// </summary>
        private List<SensorValueBase> derivedSensorValueList = new List<SensorValueBase>();
        /// <summary>
        /// Stays true until a derived calculation pass gets past the null-slot check, so connection
        /// resolution is retried on every update until both slots are set.
        /// </summary>
        private bool firstUpdate = true;

        public string SensorListName { get; set; }
        public string SensorKey { get; set; }
        public int DefinitionCount { get; set; }
        public int SensorAlive { get; set; }

        public string connectionSensorValueIDs { get; set; }
        public double manualInputRangeValue { get; set; }

        /// <summary>
        /// Set to false in the constructor; this class never changes it again.
        /// </summary>
        public bool DefinitionRefreshDetected { get; set; }

        private ILibraryData iLibraryData;
        private string librarySensorTypesKey;
        private IFishingGearMgr iFishingGearMgr;

        private AlarmSettings alarmSettings;

        /// <summary>
        /// History counters seen at the last derived calculation; a new one runs only after both
        /// source values have advanced.
        /// </summary>
        private int firstSensorPreviousHistoryInfoCounter;
        private int secondSensorPreviousHistoryInfoCounter;

        /// <summary>
        /// Reads the sensor number from datagram element 0 and the update rate from element 1; the
        /// library entry named by librarySensorTypesKey supplies the names, label and derived type.
        /// </summary>
        public Sensor(IFishingGearMgr iFishingGearMgr, object[] sensorDatagram, string sensorKey, ILibraryData iLibraryData, string librarySensorTypesKey, AlarmSettings alarmSettings, bool visible)
        {
            this.iLibraryData = iLibraryData;
            this.librarySensorTypesKey = librarySensorTypesKey;

            this.iFishingGearMgr = iFishingGearMgr;

            SensorKey = sensorKey;

            int sensorNumberTemp = Convert.ToInt32(sensorDatagram[0]);
            // The number is zero-padded to two digits, so sensor 7 becomes "Sensor_07", which is
            // also the component name.
            string sensorNo = sensorNumberTemp.ToString("D2"); // example: "01"
            SensorListName = "Sensor_" + sensorNo;
            dataUpdateRate.Value = Convert.ToString(sensorDatagram[1]);

            // Runs before alarmSettings is stored; nothing in InitializeParameters reads it.
            InitializeParameters(SensorListName, "PI-Sensor", sensorNo, dataUpdateRate.Value, visible);

            DefinitionCount = 0;
            DefinitionRefreshDetected = false;

            this.alarmSettings = alarmSettings;
        }

        /// <summary>
        /// Registers all parameters with the base provider and hooks ParameterChangeEvent; the
        /// library lookup must find librarySensorTypesKey or initialization cannot complete.
        /// </summary>
        private void InitializeParameters(string name, string description, string sensorNo, string dataUpdateRate, bool visible)
        {
            ComponentName = name;
            ComponentDescription = description;
            ComponentId = 0;

            // library connection!!
            ISensorLibraryData sensorLibraryData = iLibraryData.librarySensorDictionary[this.librarySensorTypesKey];

            Add(sensorValueList.Initialize(EKText.SensorValueListString, "Fishing Gear Sensor List", new string[] {}));   // Sensor value list for list view
            // The number parsed here comes back from the two-digit string, so "01" is stored as 1.
            Add(sensorNumber.Initialize(EKText.SensorNoString, description + " Number", Convert.ToInt32(sensorNo), 0, 20, 1));  // Sensor Number
            Add(this.dataUpdateRate.Initialize(EKText.DataUpdateRateString, description + " DataUpdateRate", dataUpdateRate));   // Sensor dataUpdateRate
            Add(sensorNameUser.Initialize(EKText.SensorNameUserString, description + " sensorNameUser", sensorLibraryData.SensorNameUser));   // Sensor name User
            Add(sensorName.Initialize(EKText.SensorNameString, description + " sensorName", sensorLibraryData.SensorName));   // Sensor name
            Add(labelID.Initialize(EKText.LabelIDString, "Label ID", sensorLibraryData.LabelId));   // ID
            Add(derivedSensorValueType.Initialize(EKText.DerivedSensorValueTypeString, description + " Derived SensorValue Type", sensorLibraryData.SensorTypeDerived));   // Derived sensor type
            Add(SensorViewVisible.Initialize(EKText.SensorViewVisibleString, "SensorView Visible", visible));   // SensorView visible
            Add(sensorAlive.Initialize(EKText.SensorAliveString, "Sensor Alive Status", 1));   // Sensor Alive Status
            Add(ConnectionSensorValueIDs.Initialize(EKText.ConnectionSensorIDsString, "ConnectionSensorValueIDs ", ""));   // ConnectionSensorValueIDs (only used when configuration is loaded)
            // Mirrors the alive parameter's initial value of 1.
            SensorAlive = 1;

            ParameterChanged += ParameterChangeEvent;
        }

               
        #region ParameterProviderComponentBase

        protected override bool OnLoadConfiguration()
        {
            return base.OnLoadConfiguration();
        }

        protected override bool OnAcquireServices()
        {
            return base.OnAcquireServices();
        }

        protected override bool OnReleaseServices()
        {
            return base.OnReleaseServices();
        }

        protected override bool OnStart()
        {
            return base.OnStart();
        }

        protected override bool OnStop()
        {
            return base.OnStop();
        }

        /// <summary>
        /// Exposes the sensor values as this component's children, in key order.
        /// </summary>
        protected override IEnumerable GetChildren()
        {
            return sensorValueDictionarySorted.Values;
        }

        #endregion

        /// <summary>
        /// Ignores a datagram whose key is unknown or whose element 6 channel differs from the
        /// stored value's channel; the inner null and channel checks repeat that test, so their log
        /// branches are reached only if the value changed in between.
        /// </summary>
        public void UpdateSensor(string sensorValueKey, object[] sensorDatagram)
        {
            SensorValueBase sensorValue;
            if (sensorValueDictionarySorted.TryGetValue(sensorValueKey, out sensorValue) && sensorValue.channel == Convert.ToInt32(sensorDatagram[6]))
            {
                if (sensorValue != null)
                {
                    if (sensorValue.channel.Value == Convert.ToInt32(sensorDatagram[6]))
                    {
                        sensorValue.UpdateSensorValue(sensorDatagram);
                        // Spins until the file-time clock ticks, so the timestamp set below is
                        // later than any taken before this update.
                        var timeBefore = DateTime.Now.ToFileTime();
                        var timeNow = timeBefore;
                        while (timeBefore == timeNow)   // make sure timeTemp time stamp differs from previous timestamps.
                        {
                            timeNow = DateTime.Now.ToFileTime();
                        }
                        // A non-zero sampleValueTime is one of the conditions
                        // ProcessDerivedSensorValue needs before it computes.
                        sensorValue.sampleValueTime = (ulong)DateTime.Now.ToFileTime();

                        // derived values in use
                        if (derivedSensorValueList.Count > 0)
                        {
                            ProcessDerivedSensorValue();
                        }
                    }
                    else
                    {
                        MsgLog.LogDebugMessage("FishingGearManager/Sensor: UpdateSensor Failed caused by wrong channel number");
                    }
                }
                else
                {
                    MsgLog.LogDebugMessage("FishingGearManager/Sensor: UpdateSensor Failed");
                }
            }
        }

        /// <summary>
        /// Resolves the source slots once, then recomputes derived values only when both sources
        /// have a timestamp and both history counters moved since the last pass.
        /// </summary>
        private void ProcessDerivedSensorValue()
        {
            // derived values in use
            if (firstUpdate)
            {
                setConnectionSensorValues4DerivedValues();
            }

            // Returning here skips resetting firstUpdate, so the next update tries the connection
            // lookup again.
            if (firstSensorValue == null || secondSensorValue == null)
            {
                return;
            }
           // Both counters must differ; if only one source updated, the derived value waits for
           // the other.
           if (firstSensorValue.sampleValueTime > 0 && secondSensorValue.sampleValueTime > 0 && firstSensorPreviousHistoryInfoCounter != firstSensorValue.infoHistoryCounter.Value && secondSensorPreviousHistoryInfoCounter != secondSensorValue.infoHistoryCounter.Value)
           {
                UpdateDerivedSensorValue();

                firstSensorPreviousHistoryInfoCounter = firstSensorValue.infoHistoryCounter.Value;
                secondSensorPreviousHistoryInfoCounter = secondSensorValue.infoHistoryCounter.Value;
           }

            firstUpdate = false;
        }

        /// <summary>
        /// One ID keeps a local value in the first slot and takes the second slot from the
        /// connected sensor, except for "M1", which leaves the local slots. Two IDs take both slots
        /// from other sensors. Any other count or a null string changes nothing.
        /// </summary>
        private void setConnectionSensorValues4DerivedValues()
        {
            // set connection sensor values
            if (connectionSensorValueIDs != null)
            {
                // An empty string still splits into one empty element, which takes the single-ID
                // path.
                string[] connectionSensorValueIDsSplit = connectionSensorValueIDs.Split(',');

                
                if (connectionSensorValueIDsSplit.Length == 1)
                {
                    // set first and second sensor values... one is already connected
                    if (firstSensorValue != null)
                    {
                       
                        // A first slot whose type does not start with "S" is copied into the
                        // second; otherwise a filled second slot is copied into the first. Both
                        // slots then hold the same value until the lookup below replaces the
                        // second.
                        if (!firstSensorValue.sensorType.Value.StartsWith("S"))
                        {
                            // sensorvalue is not in sensor!!! switch sensor value to seconds
                            secondSensorValue = firstSensorValue;
                        }
                        else if (secondSensorValue != null)
                        {
                            // sensorvalue is not in sensor!!! switch sensor value to seconds
                            firstSensorValue = secondSensorValue;
                        }
                    }

                    // set connection sensor value
                    if (connectionSensorValueIDsSplit[0] != "M1")
                    {
                        // Can set the slot to null when no sensor or value matches, which makes
                        // ProcessDerivedSensorValue return early.
                        secondSensorValue = getConnectedSensorValue(connectionSensorValueIDsSplit[0]);
                    }
                }

                // Replaces both slots outright, whatever was assigned locally in
                // CreateSensorValue.
                if (connectionSensorValueIDsSplit.Length == 2)
                {
                    // set first and second sensor values
                    firstSensorValue = getConnectedSensorValue(connectionSensorValueIDsSplit[0]);
                    secondSensorValue = getConnectedSensorValue(connectionSensorValueIDsSplit[1]);
                }
            }
        }

        /// <summary>
        /// Asks the fishing gear manager for the sensor owning the ID, then scans its values for
        /// one whose rebuilt key equals the ID exactly; returns null if either step finds nothing.
        /// </summary>
        private SensorValueBase getConnectedSensorValue(string connectionSensorValueID)
        {
            Sensor connectionSensor = iFishingGearMgr.getConnectionSensor(connectionSensorValueID);
            SensorValueBase connectionSensorValue = null;

            if (connectionSensor != null)
            {
                SortedDictionary<string, SensorValueBase> connectionSensorValueDictionarySorted = connectionSensor.sensorValueDictionarySorted;

                foreach (SensorValueBase sensorValue in connectionSensorValueDictionarySorted.Values)
                {
                    // Rebuilds the key in the same shape as CreateSensorValue, so IDs must be
                    // written in that form.
                    string sensorValueKey = connectionSensor.sensorNumber.Value.ToString("D02") + sensorValue.measurementNo.ToString() + "_" + (string)sensorValue.sensorType;

                    if (sensorValueKey == connectionSensorValueID)
                    {
                        connectionSensorValue = sensorValue;
                        break;
                    }
                }
            }
            return connectionSensorValue;
        }

        /// <summary>
        /// Only the listed derived types are computed; any other value, including "None" set in
        /// CreateSensorValue, leaves derived values untouched.
        /// </summary>
        private void UpdateDerivedSensorValue()
        {

            if (derivedSensorValueType.Value == "*TS" || derivedSensorValueType.Value == "*G1" || derivedSensorValueType.Value == "*G2" || derivedSensorValueType.Value == "*W1" || derivedSensorValueType.Value == "*V1" || derivedSensorValueType.Value == "*H1" || derivedSensorValueType.Value.StartsWith("*HD"))
            {

                foreach (SensorValueBase  derivedSensorValue in derivedSensorValueList)
                {
                    // Derived values take the first source's sample time, and every SetValue below
                    // records history under that time.
                    derivedSensorValue.sampleTime = firstSensorValue.sampleTime;
                    derivedSensorValue.SetFileTime(derivedSensorValue.sampleTime);

                    int derivedSensorValueQuality;

                    if (derivedSensorValueType.Value == "*H1")
                    {
                        derivedSensorValueQuality = (int)firstSensorValue.quality;

                        derivedSensorValue.SetValue(derivedSensorValue.quality, derivedSensorValueQuality, derivedSensorValue.historyQualities, derivedSensorValue.sampleTime);

                        double derivedSensorValueSensorValue = 0;

                        // *H1 gets a value only at the library's maximum quality: first value plus
                        // manualInputRangeValue, for example 12.5 plus 2.0 gives 14.5; at any
                        // lower quality it is set to 0.
                        if (derivedSensorValueQuality == iLibraryData.quality.maximumValue)
                        {
                            derivedSensorValueSensorValue = firstSensorValue.sensorValue + manualInputRangeValue;
                        }
                        derivedSensorValue.SetValue(derivedSensorValue.sensorValue, derivedSensorValueSensorValue, derivedSensorValue.historyValues, derivedSensorValue.sampleTime);
                    }
                    else
                    {
                        // Takes the lower of the two qualities: first 3 and second 2 gives 2, so
                        // one degraded source degrades the result.
                        derivedSensorValueQuality = (int)(((int)firstSensorValue.quality >= (int)secondSensorValue.quality) ? secondSensorValue.quality : firstSensorValue.quality);

                        derivedSensorValue.SetValue(derivedSensorValue.quality, derivedSensorValueQuality, derivedSensorValue.historyQualities, derivedSensorValue.sampleTime);


                        double derivedSensorValueSensorValue = 0;

                        // Below maximum quality the value is written as 0 instead of being
                        // computed.
                        if (derivedSensorValueQuality == iLibraryData.quality.maximumValue)
                        {
                            // calculate derived sensor value                    

                            int index = 0;
                            // Uses the first non-null formula entry of the library definition.
                            while (iLibraryData.librarySensorDictionary[this.librarySensorTypesKey].Formula[index] == null)
                            {
                                ++index;
                            }

                            string formula = iLibraryData.librarySensorDictionary[this.librarySensorTypesKey].Formula[index];

                            // Only the operator is read from the formula: "-" is checked before
                            // "+", so a formula with both subtracts. For example, 10.0 and 4.0
                            // give 6.0 with "-" and 14.0 with "+"; with neither, the value stays
                            // 0.
                            if (formula.Contains("-"))
                            {
                                derivedSensorValueSensorValue = firstSensorValue.sensorValue - (double)secondSensorValue.sensorValue;
                            }
                            else if (formula.Contains("+"))
                            {
                                derivedSensorValueSensorValue = firstSensorValue.sensorValue + (double)secondSensorValue.sensorValue;
                            }
                            else
                            {
                                MsgLog.LogDebugMessage("FishingGearManager/Sensor: Unknown formula operator");
                            }
                        }
                        derivedSensorValue.SetValue(derivedSensorValue.sensorValue, derivedSensorValueSensorValue, derivedSensorValue.historyValues, derivedSensorValue.sampleTime);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one sensor value for library index sensorValueIndex and slots it into the derived
        /// list or a source slot; a null or unknown group type creates nothing and only logs.
        /// </summary>
        private void CreateSensorValue(int sensorValueIndex, int channel, double offset, string installationSide)
        {
            SensorValueBase sensorValue = null;
            // Example: sensor number 3, measurement number 1 and type "TS" give "031_TS";
            // SortedDictionary.Add throws if the key already exists.
            string sensorValueKey = sensorNumber.Value.ToString("D2") + iLibraryData.librarySensorDictionary[librarySensorTypesKey].MeasurementNumber[sensorValueIndex] + "_" + iLibraryData.librarySensorDictionary[librarySensorTypesKey].SensorTypes[sensorValueIndex];

            if (iLibraryData.librarySensorDictionary[librarySensorTypesKey].SensorGroupType[sensorValueIndex] != null)
            {
                if (iLibraryData.librarySensorDictionary[librarySensorTypesKey].SensorGroupType[sensorValueIndex] == EKText.AnalogString)
                {
                    // Each value gets its own simulator bound to this sensor's key and index, and
                    // receives its channel, offset and installation side.
                    sensorValueDictionarySorted.Add(sensorValueKey, sensorValue = new AnalogSensorValue(new AnalogSimulatorValue(SensorKey, iFishingGearMgr, sensorValueIndex), iFishingGearMgr, sensorValueKey, iLibraryData, this.librarySensorTypesKey, sensorValueIndex, alarmSettings, channel, offset, installationSide));
                    if (sensorValue != null)
                    {
                        // Services come from this sensor's Integrator, so the sensor must have
                        // acquired its own services before values are created.
                        sensorValue.AcquireServices(Integrator);
                        sensorValue.SensorValuesChanged += SensorValueOnSensorValuesChanged;

                        // A "*" type is derived. When no connection IDs are set and the library's
                        // first type starts with "S", only a "*TS" value is kept; any other
                        // derived type switches the sensor's derived type to "None", which
                        // disables derived calculation. A non-derived analog value fills the first
                        // free slot, and a third is not slotted.
                        if (this.iLibraryData.librarySensorDictionary[this.librarySensorTypesKey].SensorTypes[sensorValueIndex].StartsWith("*"))
                        {
                            // derived value
                            if (connectionSensorValueIDs == null && this.iLibraryData.librarySensorDictionary[this.librarySensorTypesKey].SensorTypes[0].StartsWith("S"))
                            {
                                // only add derived sensor value if GPS connection exists
                                if (this.iLibraryData.librarySensorDictionary[this.librarySensorTypesKey].SensorTypes[sensorValueIndex].StartsWith("*TS"))
                                {
                                    derivedSensorValueList.Add(sensorValue);
                                }
                                else
                                {
                                    derivedSensorValueType.Value = "None";
                                }
                            }
                            else
                            {
                                derivedSensorValueList.Add(sensorValue);
                            }
                        }
                        else
                        {
                            // analog value
                            if (firstSensorValue != null && secondSensorValue != null)
                            {
                                // no more free slots
                            }
                            else
                            {
                                // free slot spare
                                if (firstSensorValue == null)
                                {
                                    // first slot free
                                    firstSensorValue = sensorValue;
                                }
                                else if(secondSensorValue == null)
                                {
                                    // second slot free
                                    secondSensorValue = sensorValue;
                                }
                            } 
                        }
                    }

                }
                else if (iLibraryData.librarySensorDictionary[librarySensorTypesKey].SensorGroupType[sensorValueIndex] == EKText.DigitalString)
                {                    
                    // Digital values get no slot or derived handling; they only forward change
                    // events.
                    sensorValueDictionarySorted.Add(sensorValueKey, sensorValue = new DigitalSensorValue(new DigitalSimulatorValue(SensorKey, iFishingGearMgr, sensorValueIndex), iFishingGearMgr, sensorValueKey, iLibraryData, this.librarySensorTypesKey, sensorValueIndex, alarmSettings, channel, offset, installationSide));
                    if (sensorValue != null)
                    {
                        sensorValue.AcquireServices(Integrator);
                        sensorValue.SensorValuesChanged += SensorValueOnSensorValuesChanged;
                    }
                }
                else
                {
                    MsgLog.LogDebugMessage("FishingGearManager/Sensor: Unknown Sensor Group");
                }
            }

            if (sensorValue != null)
            {
                // Copies the property into the parameter so a configured connection is kept with
                // the parameters.
                if (connectionSensorValueIDs != null)   // update connectionSensorValueIDs
                {
                    ConnectionSensorValueIDs.Value = connectionSensorValueIDs;
                }
                sensorValueList.Add(sensorValueKey);
            }
            else
            {
                MsgLog.LogDebugMessage("FishingGearManager/Sensor: Sensor Value create failed");
            }
        }

        private void SensorValueOnSensorValuesChanged(object sender, SensorValuesChangedArgs args)
        {            
            OnSensorValuesChanged(args);
        }

        /// <summary>
        /// Walks the library's sensor types; derived ("*") types get channel 0 and offset 0, and
        /// every other type needs a channel and offset in the datagram.
        /// </summary>
        public void CreateSensorValues(object[] sensorDatagram, string installationSide)    // Map Nmea sensor definition's to internal sensor values
        {
            int index = 0;
            for (index = 0; index < iLibraryData.librarySensorDictionary[librarySensorTypesKey].SensorTypes.Length; index++)   // loop to count library count
            {
                if (iLibraryData.librarySensorDictionary[librarySensorTypesKey].SensorTypes[index] != null)
                {
                    int shortCableChannel = 0;
                    double offset = 0;
                    if (!iLibraryData.librarySensorDictionary[librarySensorTypesKey].SensorTypes[index].StartsWith("*"))   // no shortcable for derived values
                    {
                        // A 33-element datagram holds channels from element 12 and offsets from
                        // element 22, so index 2 reads elements 14 and 24; a 21-element one starts
                        // at 8 and 14.
                        if (sensorDatagram.Length == 33 && sensorDatagram[12 + index] != null && sensorDatagram[22 + index] != null)    // 5channel sensor
                        {
                            shortCableChannel = Convert.ToInt32(sensorDatagram[12 + index].ToString());
                            offset = Convert.ToDouble(sensorDatagram[22 + index].ToString());
                        }
                        else if (sensorDatagram.Length == 21 && sensorDatagram[8 + index] != null && sensorDatagram[14 + index] != null)  // TSS-3 (2CH) sensor
                        {
                            shortCableChannel = Convert.ToInt32(sensorDatagram[8 + index].ToString());
                            offset = Convert.ToDouble(sensorDatagram[14 + index].ToString());
                        }
                        else
                        {
                            // A non-derived type without channel data, or with any other datagram
                            // length, gets no sensor value at all.
                            continue;
                        }
                    }
                    CreateSensorValue(index, shortCableChannel, offset, installationSide);
                }
            }
        }


        /// <summary>
        /// An alive parameter changed to 0 marks the sensor dead, and a sensor number changed to 0
        /// sets it alive again; the cast expects a boxed int.
        /// </summary>
        private void ParameterChangeEvent(object sender, ParameterChangedEventArgs args)
        {
            if (args.Name == sensorAlive.Name)
            {
                if ((int)args.Value == 0)
                {
                    SensorAlive = 0;
                }
            }
            else if (args.Name == sensorNumber.Name)
            {
                if ((int)args.Value == 0)
                {
                    SensorAlive = 1;
                }
            }
            else
            {
                MsgLog.LogDebugMessage("ParameterChangeEvent argument not found");
            }
        }

        /// <summary>
        /// Detaches and cleans up every child and then this provider; UpdateSensor reads the
        /// derived list's count, so it must not be called after this.
        /// </summary>
        public void ReleaseAllParameters()
        {
            foreach (SensorValueBase sensorValue in sensorValueDictionarySorted.Values)
            {
                sensorValue.SensorValuesChanged -= SensorValueOnSensorValuesChanged;
                sensorValue.ReleaseServices();
                sensorValue.CleanupParameters();
            }
            derivedSensorValueList = null;
            CleanupParameters();
            firstSensorValue = null;
            secondSensorValue = null;           
        }

        /// <summary>
        /// Writes three blocks of MaxSensors fields: type codes, channels and offsets. Derived
        /// values leave their field empty, and each block is padded with empty fields, the offset
        /// block with one fewer.
        /// </summary>
        public string CalculateNewDefinitionNMEA()  // Must skip derived values!!
        {
            // Example with number 3, rate 1, MaxSensors 4 and types "TS1" and "*TS": the type
            // block reads "TS,,,," after "$PSIMP,F1,3,1,".
            string def = "$PSIMP,F1,";  // A_PSIMP_EM302_Sensor_Number_DataUpdateRate
            def += sensorNumber.Value;
            def += "," + dataUpdateRate.Value + ",";  // comma separated

            foreach (SensorValueBase sensorValue in sensorValueDictionarySorted.Values)
            {
                if (!sensorValue.sensorType.Value.StartsWith("*"))
                {
                    if (sensorValue.sensorType.Value.Length > 2)
                    {
                        // Keeps only the first two characters of longer types, so "TS1" is written
                        // as "TS".
                        def += sensorValue.sensorType.Value.Remove(2, sensorValue.sensorType.Value.Length - 2) + ",";
                    }
                    else
                    {
                        def += sensorValue.sensorType.Value + ",";
                    }
                }
                else
                {
                    def += ",";
                }
            }

            // Runs zero times when there are MaxSensors values or more.
            for (int i = 0; i < iLibraryData.iSensorLibraryCommon.MaxSensors - sensorValueDictionarySorted.Count; i++)
            {
                def += ",";
            }

            foreach (SensorValueBase sensorValue in sensorValueDictionarySorted.Values)
            {
                if (!sensorValue.sensorType.Value.StartsWith("*"))
                {
                    def += sensorValue.channel.Value.ToString() + ",";
                }
                else
                {
                    def += ",";
                }
            }

            for (int i = 0; i < iLibraryData.iSensorLibraryCommon.MaxSensors - sensorValueDictionarySorted.Count; i++)
            {
                def += ",";
            }

            foreach (SensorValueBase sensorValue in sensorValueDictionarySorted.Values)
            {
                if (!sensorValue.sensorType.Value.StartsWith("*"))
                {
                    // One decimal place; a comma produced by the current culture is turned into a
                    // dot, so 2.5 always appears as "2.5".
                    def += sensorValue.offset.Value.ToString("F1").Replace(",", ".") + ",";
                }
                else
                {
                    def += ",";
                }
            }

            for (int i = 0; i < iLibraryData.iSensorLibraryCommon.MaxSensors - 1 - sensorValueDictionarySorted.Count; i++)
            {
                def += ",";
            }

            // Ends the sentence with "*".
            def += "*"; // end character

            return def;
        }

        #region SensorValuesChanged Event
        public event EventHandler<SensorValuesChangedArgs> SensorValuesChanged;

        /// <summary>
        /// Labels the forwarded event with this sensor's list name, so listeners can tell which
        /// sensor sent it.
        /// </summary>
        private void OnSensorValuesChanged(SensorValuesChangedArgs args)
        {
            // Copies the delegate into a local so the null check and the call below use the same
            // subscriber list.
            EventHandler<SensorValuesChangedArgs> handlers = SensorValuesChanged;
            args.SensorName = SensorListName;
            if (handlers != null)
            {
                handlers(this, args);
            }
        }
        #endregion
    }
}

/*
 * Keeps one sensor reading as a set of framework parameters with bounded histories. A subclass
 * first calls IntializeParametersBase, which registers the parameters with names, ranges and
 * initial values from the sensor library. It also calls setLibraryData, whose MaxQueueSize caps
 * every history queue. Datagrams arrive through UpdateSensorValue, which dispatches to the virtual
 * SetSensorValueNew. A subclass can pass the object array to SetSensorValueNewBase, which builds a
 * file-time stamp from elements 0 and 1, clamps and stores the value, quality and status readings,
 * appends to the histories and raises SensorValuesChanged.
 */
using System;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Parameter.Provider;

namespace Lornevia.EquipmentManagement
{
      public class SensorValueBase : ParameterProviderComponentBase
    {
        #region variables declaration

        /// <summary>
        /// File time (100-ns ticks since 1601, UTC) of the latest datagram, set by
        /// SetSensorValueNewBase and used as the timestamp of every parameter update from that
        /// datagram.
        /// </summary>
        public ulong sampleTime = 0;
        public ulong sampleValueTime = 0;
        /// <summary>
        /// Used to indicate the buffer index.
        /// </summary>
        int m_sensorValueIndex = 0;   // To be used in Read, current buffer.

        /// <summary>
        /// this object is to provide value simulation.
        /// </summary>
        public IValueSimulator iValueSimulator = null;

        /// <summary>
        /// This has reference to sensor library data.
        /// </summary>
        ILibraryData m_iLibraryData = null; //This interface has the general sensor library data

        #endregion variables declaration

        #region Parameters declaration
        public IntParameter channel = new IntParameter();  // this is the channel that is being used.
        public IntParameter measurementNo = new IntParameter();  // measurement number of this sensor. This is 0 for primary sensor trawl opening.
        public StringParameter sensorType = new StringParameter();
        public StringParameter sensorValueNameUser = new StringParameter();
        public StringParameter sensorValueName = new StringParameter();
        public StringParameter measurementType = new StringParameter();
        public StringParameter installationSide = new StringParameter();
        public DoubleParameter offset = new DoubleParameter();
        public DoubleParameter sensorValue = new DoubleParameter();
        public IntParameter quality = new IntParameter();
        /// <summary>
        /// historyFileTime gains an entry for every datagram, but historyValues and
        /// historyQualities only when their datagram element is non-null. Their counts can
        /// therefore differ.
        /// </summary>
        public LongLongQueueParameter historyFileTime = new LongLongQueueParameter();
        public IntQueueParameter historyQualities = new IntQueueParameter();
        public DoubleQueueParameter historyValues = new DoubleQueueParameter();
        public IntParameter infoHistoryCounter = new IntParameter();
        public StringParameter sensorGroupType = new StringParameter();
        /// <summary>
        /// These status readings are updated from datagram elements 10 to 15 and keep no history.
        /// </summary>
        private IntParameter Interference = new IntParameter();
        private DoubleParameter SignalLevel = new DoubleParameter();
        private DoubleParameter NoiseLevel = new DoubleParameter();
        private IntParameter Gain = new IntParameter();
        private IntParameter Cable = new IntParameter();
        private IntParameter Error = new IntParameter();
 #endregion Parameters declaration


        #region Constructor
        public SensorValueBase()
        {
        }
        #endregion Constructor

        #region ParameterProviderComponentBase methods

        /// <summary>
        /// The lifecycle overrides add nothing and defer entirely to
        /// ParameterProviderComponentBase.
        /// </summary>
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

        #endregion ParameterProviderComponentBase methods

        #region sensor handle methods

        /// <summary>
        /// A null valueObject leaves both the parameter and the history untouched. The value is
        /// parsed from its string form, so "3.5" or "abc" throws FormatException to the caller.
        /// </summary>
        public void SetValue(IntParameter parameter, object valueObject, IntQueueParameter history, ulong time)
        {
            if (valueObject != null)
            {
                int value = Convert.ToInt32(valueObject.ToString());
                // Out-of-range values are clamped, not rejected. With MaxValue 100, an input of
                // 130 is stored as 100. The bounds are the ones passed to Initialize in
                // IntializeParametersBase.
                if (parameter.MaxValue < value)
                {
                    value = parameter.MaxValue;
                }
                else if (parameter.MinValue > value)
                {
                    value = parameter.MinValue;
                }
                parameter.TimedUpdate(value, time);
                if (history != null)
                {
                    // Needs m_iLibraryData from setLibraryData whenever a history is given. The
                    // queue grows by one and then drops its oldest entry if it exceeds
                    // MaxQueueSize. With MaxQueueSize 3 and [a,b,c], adding d gives [b,c,d]. The
                    // ElementCount attribute is refreshed after each change.
                    history.Enqueue(value);
                    if (history.Count > m_iLibraryData.iSensorLibraryCommon.MaxQueueSize)
                        history.Dequeue();
                    ((ParameterBase)history).SetAttribute("ElementCount", history.Count);
                }
            }
        }

        public void SetValue(DoubleParameter parameter, object valueObject, DoubleQueueParameter history, ulong time)
        {
            if (valueObject != null)
            {
                double value = Convert.ToDouble(valueObject.ToString());
                if (parameter.MaxValue < value)
                {
                    value = parameter.MaxValue;
                }
                else if (parameter.MinValue > value)
                {
                    value = parameter.MinValue;
                }
                parameter.TimedUpdate(value, time);
                if (history != null)
                {
                    history.Enqueue(value);
                    if (history.Count > m_iLibraryData.iSensorLibraryCommon.MaxQueueSize)
                        history.Dequeue();
                    ((ParameterBase)history).SetAttribute("ElementCount", history.Count);
                }
            }
        }

        /// <summary>
        /// Uses the same add-then-trim rule as the value histories, so the time queue also holds at
        /// most MaxQueueSize entries.
        /// </summary>
        public void SetFileTime(ulong time)
        {
            historyFileTime.Enqueue(time);
            if (historyFileTime.Count > m_iLibraryData.iSensorLibraryCommon.MaxQueueSize)
                historyFileTime.Dequeue();
            ((ParameterBase)historyFileTime).SetAttribute("ElementCount", historyFileTime.Count);
        }

        /// <summary>
        /// Element 0 is read as hhmmss and element 1 as ddmmyy. Anything that is not exactly six
        /// characters, including a null element (Convert.ToString gives ""), falls back to the
        /// current clock time.
        /// </summary>
        private ulong UpdateSampleTime(object[] sensorDatagram)
        {
            ulong sampleTime = 0;
            string sensorDate = Convert.ToString(sensorDatagram[1]);
            string sensorTime = Convert.ToString(sensorDatagram[0]);
            if (sensorTime.Length != 6 || sensorDate.Length != 6)
            {
                sampleTime = (ulong)DateTime.Now.ToFileTime();
            }
            else
            {
                if (sensorTime.Length == 6 && sensorDate.Length == 6)
                {
                    // Example: date "150624" and time "134502" give 15 June 2024, 13:45:02 local
                    // time, which ToFileTime then converts to UTC ticks. Non-digit text throws
                    // FormatException, and an impossible date such as month 13 throws
                    // ArgumentOutOfRangeException.
                    int day = Convert.ToInt32(sensorDate.Substring(0, 2));
                    int month = Convert.ToInt32(sensorDate.Substring(2, 2));
                    int year = Convert.ToInt32(sensorDate.Substring(4, 2));

                    // Two-digit years pivot at 50: "51" becomes 1951, while "50" and "24" become
                    // 2050 and 2024.
                    if (year > 50)
                        year += 1900;
                    else
                        year += 2000;

                    int hour = Convert.ToInt32(sensorTime.Substring(0, 2));
                    int minute = Convert.ToInt32(sensorTime.Substring(2, 2));
                    int second = Convert.ToInt32(sensorTime.Substring(4, 2));
                    DateTime dateTimeSample = new DateTime(year, month, day, hour, minute, second);
                    sampleTime = (ulong)dateTimeSample.ToFileTime();
                }
                else
                {
                    MsgLog.LogDebugMessage("FishingGearManager: Unknown FileTime");
                }
            }
            return sampleTime;
        }

        /// <summary>
        /// Provides the library whose MaxQueueSize bounds the history queues. It must be called
        /// before any SetValue with a history or any SetFileTime.
        /// </summary>
        protected void setLibraryData(ILibraryData iLibraryData, int index)
        {
            this.m_iLibraryData = iLibraryData;
            m_sensorValueIndex = index;
        }

        /// <summary>
        /// This method must be called by each childs to initialize sensor value.
        /// </summary>
        protected void IntializeParametersBase(IValueSimulator iValueSimulator, string name, int channel, double offset, string sensorTypesKey, int index, ILibraryData iLibraryData, string installationSide)
        {
            //do the initialization for all general variables here.
            this.iValueSimulator = iValueSimulator;

            // Per-value library entries are parallel arrays indexed by index. If no library record
            // is found, every text defaults to "" and the measurement number to 0.
            ISensorLibraryData iSensorLibraryData = iLibraryData.librarySensorDictionary[sensorTypesKey];
            string tempSensorType = "";
            string tempSensorValueNameUser = "";
            string tempSensorValueName = "";
            string tempSensorGroupType = "";
            string tempMeasurementType = "";
            int tempMeasurementNo = 0;
            double tempMaxRange = 0;

            // this is planned for fishing Gear manager only
            // the library is already been read for trawl sensor. and the values will set in here.
            if (iSensorLibraryData != null)
            {
                tempSensorType = iSensorLibraryData.SensorTypes[index];
                tempSensorValueNameUser = iSensorLibraryData.SensorValueNameUser[index];
                tempSensorValueName = iSensorLibraryData.SensorValueName[index];
                tempSensorGroupType = iSensorLibraryData.SensorGroupType[index];
                tempMeasurementType = iSensorLibraryData.MeasurementType[index];
                tempMeasurementNo = iSensorLibraryData.MeasurementNumber[index];
                tempMaxRange = Convert.ToDouble(iSensorLibraryData.MaxRange[index], CultureInfo.InvariantCulture);
            }

            // Only the empty string is replaced by "Port"; a null value is kept as null.
            if (installationSide == "")
            {
                installationSide = "Port";
            }

            // Names the component after the caller's name, but describes it with the library value
            // name. That value name also prefixes every parameter description below.
            ComponentName = name;
            ComponentDescription = tempSensorValueName;
            ComponentId = 0;

            Add(sensorType.Initialize(EKText.SensorTypeString, tempSensorValueName, tempSensorType));
            Add(this.sensorGroupType.Initialize(EKText.SensorGroupTypeString, tempSensorValueName, tempSensorGroupType));
            Add(sensorValueNameUser.Initialize(EKText.SensorValueNameUserString, "Sensor Value User Name", tempSensorValueNameUser));         // this will be from library
            Add(sensorValueName.Initialize(EKText.SensorValueNameString, "Sensor Value Name", tempSensorValueName));                            // this will be from library
            Add(measurementType.Initialize(EKText.MeasurementTypeString, "Measurement Type", tempMeasurementType));
            Add(this.historyFileTime.Initialize(EKText.HistoryFileTimeString, tempSensorValueName + " List Time Values", new ulong[] { }));                      // this belongs to the sensor
            // These bounds are the MinValue and MaxValue that SetValue later clamps against. The
            // channel and offset take the caller's values as their current value but the library's
            // limits, and each reading takes its initial value from the library.
            Add(this.measurementNo.Initialize(EKText.MeasurementNoString, tempSensorValueName + " Measurement Number", tempMeasurementNo, 0, iLibraryData.iSensorLibraryCommon.MaxSensorValues, 1));
            Add(this.channel.Initialize(EKText.ChannelString, tempSensorValueName + " Communication Channel Number", channel, iLibraryData.channel.minimumValue, iLibraryData.channel.maximumValue, iLibraryData.channel.defaultValue));
            Add(sensorValue.Initialize(EKText.SensorValueString, tempSensorValueName + " value", iLibraryData.sensorValue.initialValue, iLibraryData.sensorValue.minimumValue, iLibraryData.sensorValue.maximumValue, iLibraryData.sensorValue.defaultValue));
            Add(this.historyValues.Initialize(EKText.HistoryValuesString, tempSensorValueName + " List Values", new double[] { }));                        // this belongs to the sensor
            Add(quality.Initialize(EKText.QualityString, tempSensorValueName + " Quality", iLibraryData.quality.initialValue, iLibraryData.quality.minimumValue, iLibraryData.quality.maximumValue, iLibraryData.quality.defaultValue));
            Add(this.historyQualities.Initialize(EKText.HistoryQualitiesString, tempSensorValueName + " List Qualities", new int[] { }));          // this belongs to the sensor
            Add(this.Interference.Initialize(EKText.InterferenceString, tempSensorValueName + " Interference Detection", iLibraryData.interference.initialValue, iLibraryData.interference.minimumValue, iLibraryData.interference.maximumValue, iLibraryData.interference.defaultValue));
            Add(this.SignalLevel.Initialize(EKText.SignalLevelString, tempSensorValueName + " Signal Level", iLibraryData.signalLevel.initialValue, iLibraryData.signalLevel.minimumValue, iLibraryData.signalLevel.maximumValue, iLibraryData.signalLevel.defaultValue));
            Add(this.NoiseLevel.Initialize(EKText.NoiseLevelString, tempSensorValueName + " Noise Level", iLibraryData.noiseLevel.initialValue, iLibraryData.noiseLevel.minimumValue, iLibraryData.noiseLevel.maximumValue, iLibraryData.noiseLevel.defaultValue));
            Add(this.Gain.Initialize(EKText.GainValueString, tempSensorValueName + " Gain Value", iLibraryData.gain.initialValue, iLibraryData.gain.minimumValue, iLibraryData.gain.maximumValue, iLibraryData.gain.defaultValue));
            Add(this.Cable.Initialize(EKText.CableString, tempSensorValueName + " Cable Info.", iLibraryData.cable.initialValue, iLibraryData.cable.minimumValue, iLibraryData.cable.maximumValue, iLibraryData.cable.defaultValue));
            Add(this.Error.Initialize(EKText.ErrorString, tempSensorValueName + " Error Report", iLibraryData.error.initialValue, iLibraryData.error.minimumValue, iLibraryData.error.maximumValue, iLibraryData.error.defaultValue));
            Add(this.offset.Initialize(EKText.OffsetString, tempSensorValueName + " Calibration Offset", offset, iLibraryData.offset.minimumValue, iLibraryData.offset.maximumValue, iLibraryData.offset.defaultValue));
            Add(this.installationSide.Initialize(EKText.InstallationSideString, tempSensorValueName + " Installation Side", installationSide));
            // Counts datagrams handled by SetSensorValueNewBase, starting at 0.
            Add(infoHistoryCounter.Initialize("infoHistoryCounter", "History Counter", 0));
        }

        protected void SetSensorValueNewBase(object[] sensorDatagram)
        {
            // The timestamp and time-history entry are made outside the try block. A malformed
            // date or time therefore throws to the caller before any value is updated or the
            // counter moves.
            this.sampleTime = UpdateSampleTime(sensorDatagram);
            SetFileTime(this.sampleTime);
            try
            {
                // Steps run in order, and a failure part-way leaves the earlier parameters
                // updated. For example, a datagram shorter than 16 elements updates value and
                // quality, then is stopped by IndexOutOfRangeException, which the general catch
                // logs.
                infoHistoryCounter.Value++;
                SetValue(sensorValue, sensorDatagram[7], historyValues, this.sampleTime);
                SetValue(quality, sensorDatagram[9], historyQualities, this.sampleTime);

                // Raised only after both value and quality are stored, so listeners receive the
                // pair from the same datagram.
                OnSensorValuesChanged((double)sensorValue, (int)quality);

                SetValue(Interference, sensorDatagram[10], null, this.sampleTime);
                SetValue(SignalLevel, sensorDatagram[11], null, this.sampleTime);
                SetValue(NoiseLevel, sensorDatagram[12], null, this.sampleTime);
                SetValue(Gain, sensorDatagram[13], null, this.sampleTime);
                SetValue(Cable, sensorDatagram[14], null, this.sampleTime);
                SetValue(Error, sensorDatagram[15], null, this.sampleTime);
            }
            catch (ArgumentOutOfRangeException e)
            {
                // Range errors from the parameter updates are logged separately from other
                // failures. Neither kind propagates.
                MsgLog.LogExMessage("SensorValueBase:  SetSensorValue illegal", e, Lornevia.Framework.Base.Interfaces.MessageType.Error, true);
            }
            catch (Exception e)
            {
                MsgLog.LogExMessage("Some unknown failure in SensorValueBase.SetSensorValue", e, Lornevia.Framework.Base.Interfaces.MessageType.Error, true);
            }
        }
        #endregion sensor handle methods


        #region access methods

        /// <summary>
        /// The base SetSensorValueNew is empty, so a datagram has effect only through a subclass
        /// override.
        /// </summary>
        public void UpdateSensorValue(Object[] sensorDatagram)
        {
            SetSensorValueNew(sensorDatagram);
        }


        public virtual void SetSensorValueNew(Object[] sensorDatagram)
        {
        }

        public virtual void SetAlarmNew(AlarmSettings alarmSettings)
        {
        }
        #endregion access methods

        /// <summary>
        /// If this event is active, the listener will be in sync with SensorValues.
        /// </summary>
        public event EventHandler<Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear.SensorValuesChangedArgs> SensorValuesChanged;

        /// <summary>
        /// When this event is enabled, listeners will be in sync with sensor values.
        /// </summary>
        /// <param name="sensorValue"></param>
        /// <param name="qualityValue"></param>
        public void OnSensorValuesChanged(double sensorValue, int qualityValue)
        {
            // Copying the delegate into a local first means a subscriber removed after the null
            // check cannot make the invocation fail on a null reference.
            EventHandler<Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear.SensorValuesChangedArgs> handlers = this.SensorValuesChanged;
            if (handlers != null)
            {
                // The first event argument is always an empty string, and the component name
                // identifies the sender.
                handlers(this, new Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear.SensorValuesChangedArgs("",this.ComponentName, sensorValue, qualityValue));
            }
        }

    }
}

/*
 * Models one analog sensor input channel as a set of framework parameters. The constructor stores
 * its settings, hands the library data to the base, and registers the common sensor parameters
 * through the base. It then adds a rate value, its history queue, the maximum range and the unit,
 * all titled after the library entry for its sensor type and index. Each incoming datagram is
 * first checked against the alarm limits at this index when alarm settings exist, then passed to
 * the base. Element 8 of the datagram is stored as the rate value. SetAlarmNew swaps the settings
 * used by later datagrams.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lornevia.Framework.Parameter.Interfaces;
using Lornevia.Framework.Parameter.Interop;
using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Parameter.Provider;
using Lornevia.Framework.Base;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// This class describes Analog sensor input channels.
    /// </summary>
    public class AnalogSensorValue : SensorValueBase
    {
        #region private member variables

        private ILibraryData iLibraryData = null;
        /// <summary>
        /// Index into both the library's per-type arrays and the AlarmSettings arrays.
        /// </summary>
        private int sensorValueIndex;
        private string sensorTypesKey;
        private IFishingGearMgr iFishingGearMgr;
        /// <summary>
        /// Null turns alarm checking off in SetSensorValueNew.
        /// </summary>
        private AlarmSettings alarmSettings;
        /// <summary>
        /// Channel name, shown in parentheses in the alarm text.
        /// </summary>
        private string name;

        #endregion private member variables


        #region public member variables    

        /// <summary>
        /// Updated from datagram element 8, with its past values kept in historyRateValues.
        /// </summary>
        private DoubleParameter rateValue = new DoubleParameter();

        private DoubleQueueParameter historyRateValues = new DoubleQueueParameter();
                
        public DoubleParameter maximumRange = new DoubleParameter();

        public StringParameter unit = new StringParameter();

        #endregion public member variables


        #region constructor


        /// <summary>
        /// Class constructor
        /// </summary>
        public AnalogSensorValue(IValueSimulator iValueSimulator,
                                 IFishingGearMgr iFishingGearMgr,
                                 string name,
                                 ILibraryData iLibraryData,
                                 string sensorTypesKey,
                                 int index,
                                 AlarmSettings alarmSettings,
                                 int channel,
                                 double offset,
                                 string installationSide)
        {
            this.iFishingGearMgr     = iFishingGearMgr;
            this.iLibraryData        = iLibraryData;
            this.sensorValueIndex    = index;
            this.sensorTypesKey      = sensorTypesKey;
            this.alarmSettings       = alarmSettings;
            this.name                = name;

            // Library data reaches the base before any parameter is created.
            setLibraryData(iLibraryData, index);

            Initialize(iValueSimulator,
                       name,
                       sensorTypesKey,
                       index,
                       iLibraryData,
                       channel,
                       offset,
                       installationSide);
        }
                     
        #endregion constructor Created methods

        #region Destructor Created methods
        private void Initialize(IValueSimulator iValueSimulator,
                                string name,                          
                                string sensorTypesKey,
                                int index,
                                ILibraryData iLibraryData,
                                int                    channel,
                                double                 offset,
                                string                 installationSide)
        {
            // Common parameters are created first, then the analog-specific ones, both from the
            // same library entry.
            IntializeParametersBase(iValueSimulator,
                                name,
                                channel,
                                offset,                          
                                sensorTypesKey,
                                index,
                                iLibraryData,
                                installationSide);
                            
            IntializeParameters(name,sensorTypesKey,index,iLibraryData);            
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~AnalogSensorValue()
        {
        }

        #endregion Destructor Created methods


        #region IEquipmentBase methods

       
        #region IEquipmentBase unused methods


        /// <summary>
        /// Called after the config file has been read. The derived class override this if it 
        /// wants to read its own configuration. It must always remember to call base.OnLoadConfiguration();        
        /// </summary>
        protected override bool OnLoadConfiguration()
        {
            return base.OnLoadConfiguration();
        }


        /// <summary>
        /// Virtual used to acquire all needed services(all other equipment and framework facilites). 
        /// Must call base.OnAcquireServices() to acquire all "automatic" services     
        /// </summary>
        protected override bool OnAcquireServices()
        {
            return base.OnAcquireServices();
        }


        /// <summary>
        /// This method is called during the Terminate process. All acquire services must be 
        /// released and all owned services(those created by this class) must be terminated. This routine
        /// must also remember to call the base class OnReleaseServices()
        /// </summary>
        protected override bool OnReleaseServices()
        {
            return base.OnReleaseServices();
        }


        /// <summary>
        /// Virtual method called after successful registration of all facilites and equipment and when the 
        /// StartUp() method is called. Equipment that needs to do its own local initilization, i.e
        /// Generate its own parameters can do this withe a call to this method.
        /// Returns <value>false</value> if it fails. <value>Must</value> call base.OnStart()
        /// </summary>
        protected override bool OnStart()
        {
            return base.OnStart();
        }

        protected override bool OnStop()
        {
            return base.OnStop();
        }


        #endregion IEquipmentBase unused methods
        #endregion IEquipmentBase methods

               
        /// <summary>
        /// Ignores null. The prefix test runs on a lowercased copy, but the text as given is what
        /// gets stored.
        /// </summary>
        private void SetUnit(object unit)
        {
            if (unit == null)
                return;

            string unitTemp = unit.ToString();
            string unitLower = unitTemp.ToLower();

            if (unitLower.StartsWith("") || unitLower.StartsWith(" ") || unitLower.StartsWith("m") || unitLower.StartsWith("c"))
                this.unit.Value = unitTemp;
            else
                MsgLog.LogDebugMessage("Unknown UnitType");
        }


        /// <summary>
        /// Looks up the library entry for sensorTypesKey and reads this index from its
        /// SensorValueName, MaxRange and MeasurementUnit arrays. Every parameter title starts with
        /// that sensor name.
        /// </summary>
        private void IntializeParameters(string name, string sensorTypesKey, int index, ILibraryData iLibraryData)
        {

            string sensorName = iLibraryData.librarySensorDictionary[sensorTypesKey].SensorValueName[index];
            // MaxRange is converted with invariant culture, so "25.5" becomes 25.5.
            double maximumRangeTemp   = Convert.ToDouble(iLibraryData.librarySensorDictionary[sensorTypesKey].MaxRange[index], CultureInfo.InvariantCulture);
            string unitTemp = iLibraryData.librarySensorDictionary[sensorTypesKey].MeasurementUnit[index];

            // Rate limits and defaults come from the library's shared rateValue settings, not from
            // the sensor entry.
            Add(rateValue.Initialize(EKText.RateValueString,
                                         sensorName + " Rate Value",
                                         iLibraryData.rateValue.initialValue,
                                         iLibraryData.rateValue.minimumValue,
                                         iLibraryData.rateValue.maximumValue,
                                         iLibraryData.rateValue.defaultValue));

            // The history queue starts empty.
            Add(historyRateValues.Initialize(EKText.HistoryRateValuesString,
                                            sensorName + " List Rate Values",
                                            new double[0]));

            Add(maximumRange.Initialize(EKText.MaximumRangeString,
                                         sensorName + " Maximum Range",
                                         maximumRangeTemp));

            Add(unit.Initialize(EKText.UnitString,
                                    sensorName + " Unit",
                                    unitTemp));         
        }

        /// <summary>
        /// The alarm check runs before the base handles the datagram. Element 8 then becomes the
        /// rate value, stored together with its history and sampleTime.
        /// </summary>
        public override void SetSensorValueNew(object[] sensorDatagram)
        {
            if (alarmSettings != null)
            {
                AlarmProcess(sensorDatagram);
            }
            SetSensorValueNewBase(sensorDatagram);

            SetValue(this.rateValue, sensorDatagram[8], this.historyRateValues, this.sampleTime);
        }

        /// <summary>
        /// Passing null stops alarm checks for later datagrams.
        /// </summary>
        public override void SetAlarmNew(AlarmSettings alarmSettings)
        {
            this.alarmSettings = alarmSettings;
        }

        /// <summary>
        /// Converts datagram element 7 to a double and logs alarm AKE07 when it lies strictly
        /// outside the high and low limits at sensorValueIndex. Equal limits, for example both 0,
        /// disable the check. Only quality code 22 in element 9 is evaluated; any other quality
        /// raises nothing.
        /// </summary>
        private void AlarmProcess(object[] sensorDatagram)
        {
            double maxLimit = alarmSettings.AlarmLimitHi[sensorValueIndex];
            double minLimit = alarmSettings.AlarmLimitLo[sensorValueIndex];

            if (maxLimit != minLimit)
            {
                double sensorValueAnalog = Convert.ToDouble(sensorDatagram[7]);
                int quality = Convert.ToInt32(sensorDatagram[9]);
                
                switch(quality)
	            {
                    case 22:
                        if ((maxLimit < sensorValueAnalog) || (minLimit > sensorValueAnalog))
                        {
                            // A flag counts as on only when its value is exactly 1.
                            bool audio = (alarmSettings.AlarmAudio[sensorValueIndex] == 1) ? true : false;
                            bool message = (alarmSettings.AlarmMessage[sensorValueIndex] == 1) ? true : false;
                            // The value is shown to one decimal place: 12.34 appears as "12.3".
                            MsgLog.LogOperationalAlarmMessageById("AKE07", "", sensorValueName.Value + "( " + name + " ) = " + sensorValueAnalog.ToString("F1"),message, audio);
                        }
                        break;
                }
            }
        }
    }
}

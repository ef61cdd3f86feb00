/*
 * Models one digital, two-state sensor input channel as framework parameters. Construction mirrors
 * the analog channel: stored settings, library data handed to the base, common parameters, then a
 * state-time parameter and an empty unit. A datagram is ignored outright when the sensor type
 * begins with "N". Otherwise it is checked for state-change alarms against the stored previous
 * value, handed to the base, and its element 8 becomes the state time.
 */
using System;
using Lornevia.Framework.Parameter.Interfaces;

using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Parameter.Provider;
using Lornevia.Framework.Base;
using Lornevia.Framework.Parameter.Interop;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;

namespace Lornevia.EquipmentManagement
{
    public class DigitalSensorValue : SensorValueBase
    {

        #region private member variables

        private ILibraryData iLibraryData = null;
        /// <summary>
        /// Index into the library arrays and the AlarmSettings arrays.
        /// </summary>
        private int sensorValueIndex;
        private string sensorTypesKey;
        /// <summary>
        /// Supplies the fishing gear type that gates alarms AKE01 and AKE05.
        /// </summary>
        private IFishingGearMgr iFishingGearMgr;
        /// <summary>
        /// Null turns alarm checking off.
        /// </summary>
        private AlarmSettings alarmSettings;
        private string name;

        #endregion private member variables


        #region public member variables


        /// <summary>
        ///  Time state correpsond to the value-status ( eg 0 / 1 ) 
        /// </summary>
        private IntParameter stateTime = new IntParameter();

        public StringParameter unit = new StringParameter();

        #endregion public member variables


        #region constructor
       
        /// <summary>
        /// Class constructor
        /// </summary>
        public DigitalSensorValue(IValueSimulator iValueSimulator,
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
            this.sensorTypesKey      = sensorTypesKey;
            this.sensorValueIndex    = index;
            this.alarmSettings       = alarmSettings;
            this.name                = name;

            setLibraryData(iLibraryData, index);

            Initialize(iValueSimulator,
                       name,
                       index,
                       iLibraryData.librarySensorDictionary[sensorTypesKey],                       
                       channel,
                       offset,
                       installationSide);
        }
                         
        #endregion constructor

        #region Destructor
        private void Initialize(IValueSimulator iValueSimulator,
                                string name,
                                int index,
                                ISensorLibraryData iSensorLibraryData,
                                int channel,
                                double offset,
                                string installationSide)
        {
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
        ~DigitalSensorValue()
        {
        }

        #endregion Destructor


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



        private void IntializeParameters(string name, string sensorTypesKey, int index, ILibraryData iLibraryData)
        {

            string sensorName = iLibraryData.librarySensorDictionary[sensorTypesKey].SensorValueName[index];
                     
            // State-time limits come from the library's shared stateTimeMinutes settings.
            Add(stateTime.Initialize(EKText.StateTimeString,
                                         sensorName + " State Time in minutes",
                                         iLibraryData.stateTimeMinutes.initialValue,
                                         iLibraryData.stateTimeMinutes.minimumValue,
                                         iLibraryData.stateTimeMinutes.maximumValue,
                                         iLibraryData.stateTimeMinutes.defaultValue));
                        
            // The unit starts empty for digital values.
            Add(unit.Initialize(EKText.UnitString,
                                    sensorName + " Unit",
                                    ""));
        }

        public override void SetSensorValueNew(object[] sensorDatagram) 
        {
            // Types beginning with "N" skip alarms, base processing and state time alike.
            if (this.sensorType.Value.StartsWith("N"))
            {
                return;
            }

            // AlarmProcess reads the stored sensorValue and quality as the previous sample, so it
            // runs before the datagram reaches SetSensorValueNewBase.
            if (alarmSettings != null)
            {
                AlarmProcess(sensorDatagram);
            }
            SetSensorValueNewBase(sensorDatagram);

            // No history queue is kept for the state time.
            base.SetValue(this.stateTime, sensorDatagram[8], null, this.sampleTime);
        }

        public override void SetAlarmNew(AlarmSettings alarmSettings)
        {
            this.alarmSettings = alarmSettings;
        }

        /// <summary>
        /// Compares the stored value with the new datagram's element 7 and logs one of three alarm
        /// ids, chosen by the direction of change, the sensor type prefix and the fishing gear
        /// type. A sample is marked unusable as -1 unless its quality is 22. Nothing is raised
        /// unless both samples cast to SensorDataBoolean.False or True, and an unchanged value
        /// raises nothing.
        /// </summary>
        private void AlarmProcess(object[] sensorDatagram)
        {
            //Previous Value
            int sensorValuePrevious = -1;
            int sensorValueCurrent = -1;        
        
            // The previous value is usable only if some history exists and the stored quality was
            // 22.
            if ((historyValues.Length > 0) && (22 == quality.Value))
            {
                sensorValuePrevious = (int)sensorValue.Value;
            }
            int qualityCurrent = Convert.ToInt32(sensorDatagram[9]);            
            if ((22 == qualityCurrent))
            {
                sensorValueCurrent = Convert.ToInt32(sensorDatagram[7]);
            }
            
            switch ((SensorDataBoolean)sensorValueCurrent)
	        {
                case SensorDataBoolean.False:
                case SensorDataBoolean.True:
                    switch ((SensorDataBoolean)sensorValuePrevious)
	                {
                        case SensorDataBoolean.False:
                        case SensorDataBoolean.True:

                            string fishingGearType = iFishingGearMgr.FishingGearType;
                            // A flag counts as on only when its value is exactly 1.
                            bool audio = (alarmSettings.AlarmAudio[sensorValueIndex] == 1) ? true : false;
                            bool message = (alarmSettings.AlarmMessage[sensorValueIndex] == 1) ? true : false;
                        
                            //AKE01 Light Bottom ( lb ) is unstable
                            if ((SensorDataBoolean.True == (SensorDataBoolean)sensorValuePrevious) && (SensorDataBoolean.False == (SensorDataBoolean)sensorValueCurrent))
                            {
                                // On a change from True to False, only type "B" on "Pelagic" gear
                                // raises AKE01; every other case stays silent.
                                if (sensorType.Value.StartsWith("B") && (fishingGearType == "Pelagic"))
                                {
                                    MsgLog.LogOperationalAlarmMessageById("AKE01", "", sensorValueName.Value + "( " + name + " )", message, audio);
                                }
                            }
                            //AKE05 Bottom Contact ( bc ) is unstable
                            else if ((SensorDataBoolean.False == (SensorDataBoolean)sensorValuePrevious) && (SensorDataBoolean.True == (SensorDataBoolean)sensorValueCurrent))
                            {
                                // On a change from False to True, type "B" raises AKE05 only on
                                // "Bottom" gear and type "C" always raises AKE03. Any other type
                                // is only logged as unknown.
                                if (sensorType.Value.StartsWith("B"))
                                {
                                    if (fishingGearType == "Bottom")
                                    {
                                        MsgLog.LogOperationalAlarmMessageById("AKE05", "", sensorValueName.Value + "( " + name + " )", message, audio);
                                    }
                                }
                                //AKE03 Cluster( clu ) is unstable
                                else if (sensorType.Value.StartsWith("C"))
                                {
                                    MsgLog.LogOperationalAlarmMessageById("AKE03", "", sensorValueName.Value + "( " + name + " )", message, audio);
                                }
                                else
                                {
                                    MsgLog.LogDebugMessage("Unknown Digital Sensor");
                                }
                            }
                            break;
                    }
                    break;
            }
        }
        
        
    }
}

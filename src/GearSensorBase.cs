/*
 * Ties a named gear sensor to its entry in the library data and feeds sample arrays into the
 * matching sensor held by the fishing gear manager. The constructor copies the entry's types and
 * subscription text, MakeGearSensors hands the manager a new sensor record, and ReceiveGearValues
 * writes incoming doubles into that sensor's values. MakeGearSensors must run first, because it
 * sets the SensorNo from which the lookup key in ReceiveGearValues is built. Exceptions in both
 * public entry points are logged, not rethrown.
 */
using System;
using System.Text;
using Lornevia.Framework.Base;
using Lornevia.Framework.Parameter.User;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.Framework.Base.Interfaces;
using MessageLog = Lornevia.Framework.Base.MessageLog;

namespace Lornevia.EquipmentManagement
{
    public class GearSensorBase
    {
        private int sensorNo;
        private string gearSensorName;
        private int id;
        private string subscribeText;
        private IFishingGearMgr ifishingGearMgr;

        private string[] sensorTypes;
        private ILibraryData iLibraryData;

        /// <summary>
        /// Copies from the first library entry whose SensorName equals the given name. When none
        /// matches, only a debug message is logged and GearSensorName, SensorTypes and
        /// SubscribeText stay null, so later key or record building on SensorTypes fails inside the
        /// public methods' catch blocks.
        /// </summary>
        public GearSensorBase(IFishingGearMgr ifishingGearMgr, string gearSensorName)
        {
            this.iFishingGearMgr = ifishingGearMgr;
            this.iLibraryData = iFishingGearMgr.getLibraryDataInterface();

            bool isfound = false;
            foreach(string key in iLibraryData.librarySensorDictionary.Keys)
            {
                if(gearSensorName == iLibraryData.librarySensorDictionary[key].SensorName)
                {
                    isfound = true;
                    this.GearSensorName = gearSensorName;
                    this.SensorTypes = iLibraryData.librarySensorDictionary[key].SensorTypes;
					this.SubscribeText = iLibraryData.librarySensorDictionary[key].Subscription;
                    break;
                }
            }
            if(!isfound)
            {
				MessageLog.MsgLog.LogDebugMessage(gearSensorName + " not fond in Library ");
            }
        }

        /// <summary>
        /// Payloads that are not a double[], null included, are skipped without any log entry.
        /// </summary>
        public void ReceiveGearValues(object vSensorData)
        {
            try
            {
                double[] Data = vSensorData as double[];
                if(Data != null)
                {
                    string SensorKey = getSensorKey(SensorTypes);
                    UpdateGearValues(SensorKey, Data);
                }
            }
            catch(Exception ex)
            {
                MessageLog.MsgLog.LogExMessage("Unexpected exception", ex, MessageType.Error, true);
            }
        }

        public void MakeGearSensors(int sensorNo)
        {
            try
            {
                this.iFishingGearMgr.makeGearSensor(BuildNewGearSensor(sensorNo, SensorTypes));
            }
            catch(Exception ex)
            {
                MessageLog.MsgLog.LogExMessage("Unexpected exception", ex, MessageType.Error, true);
            }
        }

        protected void UpdateGearValues(string sensorKey, double[] value)
        {
            Sensor sensorData;

            // A key missing from the manager's sorted dictionary leaves every value untouched.
            if(this.iFishingGearMgr.SensorDictionarySorted.ContainsKey(sensorKey) == true && this.iFishingGearMgr.SensorDictionarySorted.TryGetValue(sensorKey, out sensorData))
            {
                int i = 0;
                var valueDictionarySensor = sensorData.sensorValueDictionarySorted;
                // One input is consumed per entry in the sorted dictionary's order, so value[0]
                // goes to the first sorted entry. The array needs at least as many doubles as
                // there are entries.
                foreach(SensorValueBase sensorValueBase in valueDictionarySensor.Values)
                {
                    const int quality = 22; // Set quality to 22 = Good Indication .
                    sensorValueBase.sampleTime = ((UInt64) DateTime.Now.ToFileTime()); // Sample time is always current time
                    sensorValueBase.SetFileTime(sensorValueBase.sampleTime);
                    // Quality is stored before the value, both with the same sample time, and the
                    // change event fires only after both are stored.
                    sensorValueBase.SetValue(sensorValueBase.quality, quality, sensorValueBase.historyQualities, sensorValueBase.sampleTime);
                    double dvalue = value[i++];
                    sensorValueBase.SetValue(sensorValueBase.sensorValue, dvalue, sensorValueBase.historyValues, sensorValueBase.sampleTime);
                    sensorValueBase.OnSensorValuesChanged(dvalue, quality); // Fire Event when new value
                }
            }
        }



		protected string getSensorKey(string[] sensorTypes)
        {
            StringBuilder returnValue = new StringBuilder();
            // Stops at the first null type. For example, SensorNo 3 with types
            // {"Temp","Depth",null} gives "031_Temp," then "032_Depth,", and the trimmed key is
            // "031_Temp,032_Depth".
            for(int i = 0; i < sensorTypes.Length && sensorTypes[i] != null; i++)
            {
                string ikey = SensorNo.ToString("D2") + (i+1).ToString() + "_" + sensorTypes[i] + ",";
                returnValue.Append(ikey);
            }
            // Drops the trailing comma, so at least one non-null first type is needed for there to
            // be a comma to remove.
            returnValue.Remove(returnValue.Length-1, 1);
            return returnValue.ToString();
        }

        protected object[] BuildNewGearSensor(int sensorNo, string[] sensorTypes)
        {
            // This side effect is what later key building in ReceiveGearValues reads.
            SensorNo = sensorNo; // set the sensor No
            object[] data = new object[33];
            data[0] = sensorNo; // sensorNo
            data[1] = "N"; // Mode

            // Slots 2 to 7 take the first six types, so sensorTypes needs at least six entries.
            // Slots 8 to 11, 18 to 21 and 28 to 31 stay null.
            for(int i = 2; i <= 7; i++)
            {
                data[i] = sensorTypes[i-2];
            }

            for(int i = 12; i <= 17; i++)
            {
                data[i] = 0;
            }

            for(int i = 22; i <= 27; i++)
            {
                data[i] = 0;
            }

            data[32] = null;
            return data;
        }

        public string[] SensorTypes
        {
            get { return this.sensorTypes; }
            set{ this.sensorTypes = value; }
        }

        public int SensorNo 
        {
            get{ return sensorNo; }
            set { this.sensorNo = value; } 
        }

        public string GearSensorName 
        {
            get { return this.gearSensorName; }
            set { this.gearSensorName = value; }
        }

        public int SubscribeId 
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string SubscribeText 
        {
            get { return subscribeText; }
            set { this.subscribeText = value; }
        }

        public IFishingGearMgr iFishingGearMgr 
        {
            get { return this.ifishingGearMgr; }
            set { this.ifishingGearMgr = value; }
        }
    }
}

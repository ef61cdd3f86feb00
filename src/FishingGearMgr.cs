/*
 * The component the host creates. It reads the sensor library when it loads its configuration,
 * turns the PI receiver's telegrams into sensors and sensor values, and re-raises their
 * SensorValuesChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear;
using Lornevia.Framework.Base.Interfaces;
using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Parameter.Provider;

namespace Lornevia.EquipmentManagement
{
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

        private StringParameter fishingGearType = new StringParameter();

        private ILibraryData iLibraryData;

        public FishingGearMgr()
        {
            ComponentName = EKText.FishingGearManagerString;
            ComponentDescription = "Fishing Gear Manager";
            ComponentId = 0;

            Add(fishingGearType.Initialize(EKText.FishingGearTypeString, "Fishing Gear Type", "Bottom"));   // Bottom or Pelagic
        }

        public event EventHandler<SensorValuesChangedArgs> SensorValuesChanged;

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
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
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

        protected override IEnumerable GetChildren()
        {
            return sensorDictionarySorted.Values;
        }

        #endregion

        public ILibraryData getLibraryDataInterface()
        {
            return iLibraryData;
        }

        public void DataReceived(ref object vData, int sourceId)
        {
            object[] datagram = vData as object[];
            if (datagram == null)
            {
                return;
            }

            lock (sensorDictionarySorted.Values)
            {
                if (datagram.Length == 17)
                {
                    string sensorValueKey = Convert.ToInt32(datagram[4]).ToString("D2") + Convert.ToString(datagram[5]) + "_" + Convert.ToString(datagram[2]);
                    Sensor sensor = getConnectionSensor(sensorValueKey);
                    if (sensor != null)
                    {
                        sensor.UpdateSensor(sensorValueKey, datagram);
                    }
                    else
                    {
                        MsgLog.LogDebugMessage("FishingGearManager: no sensor holds " + sensorValueKey);
                    }
                }
                else if (datagram.Length == 33 || datagram.Length == 21)
                {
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
            int sensorNo = Convert.ToInt32(sensorDatagram[0]);
            int channelSlot = sensorDatagram.Length == 21 ? 8 : 12;
            StringBuilder librarySensorTypesKey = new StringBuilder();
            StringBuilder definition = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                string sensorType = Convert.ToString(sensorDatagram[2 + i]);
                if (string.IsNullOrEmpty(sensorType) || sensorType.StartsWith("N"))
                {
                    continue;
                }

                librarySensorTypesKey.Append(sensorType);
                if (!sensorType.StartsWith("*"))
                {
                    definition.Append(sensorType + ":" + Convert.ToInt32(sensorDatagram[channelSlot + i]) + ",");
                }
            }

            lock (sensorDictionarySorted.Values)
            {
                Sensor oldSensor = null;
                foreach (Sensor sensor in sensorDictionarySorted.Values)
                {
                    if (sensor.sensorNumber.Value == sensorNo)
                    {
                        oldSensor = sensor;
                        break;
                    }
                }

                if (oldSensor != null && definition.Length > 0 && getDefinition(oldSensor) == definition.ToString())
                {
                    oldSensor.DefinitionCount++;
                    oldSensor.DefinitionRefreshDetected = true;
                    return;
                }

                string libraryKey = librarySensorTypesKey.ToString();
                if (libraryKey.Length > 0 && !iLibraryData.librarySensorDictionary.ContainsKey(libraryKey))
                {
                    MsgLog.LogDebugMessage("FishingGearManager: sensor " + libraryKey + " not found in library");
                    return;
                }

                ignoreNMEATlg = true;
                if (oldSensor != null)
                {
                    removeSensor(oldSensor);
                }

                if (libraryKey.Length > 0)
                {
                    addSensor(sensorNo, sensorDatagram, libraryKey, connectionSensorValueIDs);
                }

                ignoreNMEATlg = false;
            }
        }

        public void makeGearSensor(object[] sensorDatagram)
        {
            newMakeSensor(sensorDatagram, null, 0);
        }

        public Sensor getConnectionSensor(string connectionSensorValueID)
        {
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
                    sensorValueKeys.Add(sensorNo.ToString("D2") + sensorLibraryData.MeasurementNumber[i] + "_" + sensorLibraryData.SensorTypes[i]);
                }
            }

            string sensorKey = string.Join(",", sensorValueKeys);
            AlarmSettings alarmSettings = new AlarmSettings();
            Sensor sensor = new Sensor(this, sensorDatagram, sensorKey, iLibraryData, libraryKey, alarmSettings, true);
            sensor.connectionSensorValueIDs = connectionSensorValueIDs;
            sensor.AcquireServices(Integrator);
            sensor.CreateSensorValues(sensorDatagram, "");
            sensor.SensorValuesChanged += SensorOnSensorValuesChanged;
            sensorDictionarySorted.Add(sensorKey, sensor);
        }

        private void removeSensor(Sensor sensor)
        {
            sensor.SensorValuesChanged -= SensorOnSensorValuesChanged;
            sensor.ReleaseAllParameters();
            sensorDictionarySorted.Remove(sensor.SensorKey);
        }

        private void SensorOnSensorValuesChanged(object sender, SensorValuesChangedArgs args)
        {
            EventHandler<SensorValuesChangedArgs> handlers = SensorValuesChanged;
            if (handlers != null)
            {
                handlers(this, args);
            }
        }
    }
}

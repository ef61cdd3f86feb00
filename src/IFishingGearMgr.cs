using System.Collections.Generic;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// What sensors, gear sensors and the simulation ask of the fishing gear manager.
    /// </summary>
    public interface IFishingGearMgr
    {
        /// <summary>
        /// The sensors, keyed by sensor key (their values' keys joined with commas).
        /// </summary>
        SortedDictionary<string, Sensor> SensorDictionarySorted { get; }

        /// <summary>
        /// "Bottom" or "Pelagic"; the digital alarms depend on it.
        /// </summary>
        string FishingGearType { get; }

        /// <summary>
        /// Takes a receiver telegram: a 33- or 21-slot sensor definition or a 17-slot data telegram.
        /// </summary>
        void DataReceived(ref object vData, int sourceId);

        void newMakeSensor(object[] sensorDatagram, string connectionSensorValueIDs, int sourceId);

        void makeGearSensor(object[] sensorDatagram);

        ILibraryData getLibraryDataInterface();

        /// <summary>
        /// Returns the sensor that holds the value of this key, or null.
        /// </summary>
        Sensor getConnectionSensor(string connectionSensorValueID);
    }
}

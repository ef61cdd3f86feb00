using System.Collections.Generic;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// The sensor library read from SensorLib.xml (see LibraryData).
    /// </summary>
    public interface ILibraryData
    {
        Dictionary<string, ISensorLibraryData> librarySensorDictionary { get; }

        ISensorLibraryCommon iSensorLibraryCommon { get; }

        SensorValue sensorValue { get; set; }

        Quality quality { get; set; }

        Interference interference { get; set; }

        SignalLevel signalLevel { get; set; }

        NoiseLevel noiseLevel { get; set; }

        Gain gain { get; set; }

        Cable cable { get; set; }

        Error error { get; set; }

        Offset offset { get; set; }

        Channel channel { get; set; }

        RateValue rateValue { get; set; }

        StateTimeMinutes stateTimeMinutes { get; set; }
    }

    /// <summary>
    /// One library entry: a sensor and its values. Each array has one slot per value, in the
    /// order of the library's SensorValue elements; unused slots are null or 0.
    /// </summary>
    public interface ISensorLibraryData
    {
        string Subscription { get; }

        string SensorName { get; }

        string SensorNameUser { get; }

        string LabelId { get; }

        string SensorTypeDerived { get; }

        string[] SensorValueName { get; }

        string[] SensorValueNameUser { get; }

        string[] SensorTypes { get; }

        string[] SensorGroupType { get; }

        string[] MaxRange { get; }

        int[] MeasurementNumber { get; }

        string[] MeasurementUnit { get; }

        string[] MeasurementType { get; }

        string[] Formula { get; }

        int[] Calibration { get; }
    }

    /// <summary>
    /// The library's Common section.
    /// </summary>
    public interface ISensorLibraryCommon
    {
        int MaxSensors { get; }

        int MaxSensorValues { get; }

        int MaxQueueSize { get; }
    }
}

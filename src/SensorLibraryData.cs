/*
 * The parts of the sensor library that LibraryData builds: one SensorLibraryData per library
 * entry, and the SensorLibraryCommon read from the Common section.
 */
namespace Lornevia.EquipmentManagement
{
    using System;
    using System.Xml;

    /// <summary>
    /// Holds one library entry exactly as LibraryData passes it in; the arrays are kept by
    /// reference, so the caller and this object share them.
    /// </summary>
    public class SensorLibraryData : ISensorLibraryData
    {
        public SensorLibraryData(
            string subscription, 
            string sensorName, 
            string labelId, 
            string[] sensorValueName, 
            string[] sensorTypes, 
            string sensorTypeDerived, 
            string[] sensorGroupType, 
            string[] maxRange, 
            int[] measurementNumber, 
            string[] measurementUnit, 
            string[] measurementType, 
            string[] formula, 
            int[] calibration)
        {
            this.Subscription = subscription;
            this.SensorName = sensorName;
            // The sensor-level user name always starts empty, and no setter outside this class can
            // change it.
            this.SensorNameUser = "";
            this.LabelId = labelId;
            this.SensorValueName = sensorValueName;
            // Gives one empty user name per value name, so both arrays have the same length. A
            // null sensorValueName makes Array.ConvertAll throw.
            this.SensorValueNameUser = Array.ConvertAll(sensorValueName, name => "");
            this.SensorTypes = sensorTypes;
            this.SensorTypeDerived = sensorTypeDerived;
            this.SensorGroupType = sensorGroupType;
            this.MaxRange = maxRange;
            this.MeasurementNumber = measurementNumber;
            this.MeasurementUnit = measurementUnit;
            this.MeasurementType = measurementType;
            this.Formula = formula;
            this.Calibration = calibration;
        }

        public string Subscription { get; private set; }

        public string SensorName { get; private set; }

        public string SensorNameUser { get; private set; }

        public string LabelId { get; private set; }

        public string SensorTypeDerived { get; private set; }

        public string[] SensorValueName { get; private set; }

        public string[] SensorValueNameUser { get; private set; }

        public string[] SensorTypes { get; private set; }

        public string[] SensorGroupType { get; private set; }

        public string[] MaxRange { get; private set; }

        /// <summary>
        /// FishingGearMgr.addSensor builds each value key from these numbers. Each number must lie
        /// between 1 and 6, because the manager uses number minus one as an AlarmSettings slot.
        /// </summary>
        public int[] MeasurementNumber { get; private set; }

        public string[] MeasurementUnit { get; private set; }

        public string[] MeasurementType { get; private set; }

        public string[] Formula { get; private set; }

        /// <summary>
        /// A nonzero entry marks a value as calibratable. FishingGearMgr.calibrate reads it at slot
        /// measurementNo - 1.
        /// </summary>
        public int[] Calibration { get; private set; }
    }

    /// <summary>
    /// Holds the library-wide limits from the Common section. Nothing in this class checks them
    /// against the sensors that are actually built.
    /// </summary>
    public class SensorLibraryCommon : ISensorLibraryCommon
    {
        /// <summary>
        /// Reads the MaxSensors, MaxSensorValues and MaxQueueSize attributes of the Common element.
        /// </summary>
        public SensorLibraryCommon(XmlNode commonNode)
        {
            // A missing attribute throws NullReferenceException and a non-numeric one throws
            // FormatException, so LibraryData gets no Common object for a malformed section.
            this.MaxSensors = Convert.ToInt32(commonNode.Attributes["MaxSensors"].InnerText);
            this.MaxSensorValues = Convert.ToInt32(commonNode.Attributes["MaxSensorValues"].InnerText);
            this.MaxQueueSize = Convert.ToInt32(commonNode.Attributes["MaxQueueSize"].InnerText);
        }

        public int MaxSensors { get; private set; }

        public int MaxSensorValues { get; private set; }

        public int MaxQueueSize { get; private set; }
    }
}

/*
 * Stand-in for the host framework's EKText: the names of parameters, XML elements and attributes
 * shared by the host and its plug-ins. Each value is the plain name.
 */
namespace Lornevia.CommonAndInterfaces.Interop.EKDefinitions
{
    public static class EKText
    {
        public const string AGCString = "AGC";
        public const string AlarmAudioString = "AlarmAudio";
        public const string AlarmLimitHiString = "AlarmLimitHi";
        public const string AlarmLimitLoString = "AlarmLimitLo";
        public const string AlarmMessageString = "AlarmMessage";
        public const string AlarmModificationString = "AlarmModification";
        public const string AnalogFilterString = "AnalogFilter";
        public const string AnalogString = "Analog";
        public const string CableString = "Cable";
        public const string CalibrationInitiateString = "CalibrationInitiate";
        public const string CalibrationString = "Calibration";
        public const string ChannelString = "Channel";
        public const string ConnectionSensorIDsString = "ConnectionSensorIDs";
        public const string DataUpdateRateString = "DataUpdateRate";
        public const string DerivedSensorValueTypeString = "DerivedSensorValueType";
        public const string DerivedString = "Derived";
        public const string DigitalFilterString = "DigitalFilter";
        public const string DigitalString = "Digital";
        public const string ErrorString = "Error";
        public const string FishingGearManagerString = "FishingGearManager";
        public const string FishingGearTypeString = "FishingGearType";
        public const string FormulaString = "Formula";
        public const string GainValueString = "GainValue";
        public const string HistoryFileTimeString = "HistoryFileTime";
        public const string HistoryQualitiesString = "HistoryQualities";
        public const string HistoryRateValuesString = "HistoryRateValues";
        public const string HistoryValuesString = "HistoryValues";
        public const string InstallationSideString = "InstallationSide";
        public const string IntSensorValString = "IntSensorVal";
        public const string InterferenceFilterLevelString = "InterferenceFilterLevel";
        public const string InterferenceFilterString = "InterferenceFilter";
        public const string InterferenceString = "Interference";
        public const string LabelIDString = "LabelID";
        public const string ManualGainString = "ManualGain";
        public const string MaxRangeString = "MaxRange";
        public const string MaxVesselSpeedString = "MaxVesselSpeed";
        public const string MaximumRangeString = "MaximumRange";
        public const string MeasurementNoString = "MeasurementNo";
        public const string MeasurementTypeString = "MeasurementType";
        public const string MeasurementUnitString = "MeasurementUnit";
        public const string MultiPathFilterString = "MultiPathFilter";
        public const string NMEAFilterOutputString = "NMEAFilterOutput";
        public const string NoiseLevelString = "NoiseLevel";
        public const string OffsetString = "Offset";
        public const string QualityString = "Quality";
        public const string RateValueString = "RateValue";
        public const string ReceiverDetectionThresholdString = "ReceiverDetectionThreshold";
        public const string SensorAliveString = "SensorAlive";
        public const string SensorDefinitionString = "SensorDefinition";
        public const string SensorGroupTypeString = "SensorGroupType";
        public const string SensorNameString = "SensorName";
        public const string SensorNameUserString = "SensorNameUser";
        public const string SensorNoString = "SensorNo";
        public const string SensorNumber4TimeResetString = "SensorNumber4TimeReset";
        public const string SensorStateModificationString = "SensorStateModification";
        public const string SensorStateXMLString = "SensorStateXML";
        public const string SensorTypeString = "SensorType";
        public const string SensorValueListString = "SensorValueList";
        public const string SensorValueNameString = "SensorValueName";
        public const string SensorValueNameUserString = "SensorValueNameUser";
        public const string SensorValueString = "SensorValue";
        public const string SensorViewVisibleString = "SensorViewVisible";
        public const string SignalLevelString = "SignalLevel";
        public const string StateTimeString = "StateTime";
        public const string UnitString = "Unit";
        public const string WaterTypeString = "WaterType";
    }
}

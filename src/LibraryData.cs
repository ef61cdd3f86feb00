/*
 * Turns the sensor library XML into lookup structures. The constructor reads four sections under
 * the sensor definition root. Each Sensor element becomes one or two SensorLibraryData entries in
 * a dictionary. Each entry is keyed by the concatenated sensor types of its values. The Common
 * section becomes an ISensorLibraryCommon, and the Data and Definition sections become one object
 * per parameter kind. SensorLibraryDataBuild walks the sensors and calls
 * ParseSensorValueParameters for each accepted value, which fills slot k of a set of parallel
 * arrays. A missing section is only logged, so callers read the results through ILibraryData and
 * can ask checkLibraryDataOK whether every part was built.
 */
namespace Lornevia.EquipmentManagement
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
    using Lornevia.Framework.Base.MessageLog;

    /// <summary>
    /// The object of this class contains the library data for all sensor types read from SensorLib.xml
    /// It builds all necessary structures to use the library data in a generalized manner
    /// independent of the sensor type.
    /// <remarks>
    /// All sensors that uses the netSocket protocol for communication will have to be added here to the build methods
    /// to make the library data available for the sensor. Sensors that uses other protocols may also have to be added
    /// here to use this general approach.
    /// </remarks>
    /// </summary>
    public class LibraryData : ILibraryData
    {
        // Private storage of Common parameters:
        private Dictionary<string, ISensorLibraryData> librarySensorDictionary;
        /// <summary>
        /// Stays null when the library has no Common section; checkLibraryDataOK then reports
        /// false.
        /// </summary>
        private ISensorLibraryCommon iSensorLibraryCommon;

        // Private storage of Data parameters:
        private SensorValue sensorValue;
        private Quality quality;
        private Interference interference;
        private SignalLevel signalLevel;
        private NoiseLevel noiseLevel;
        private Gain gain;
        private Cable cable;
        private Error error;
        private Offset offset;

        // Private storage of Definition parameters:
        private Channel channel;
        private RateValue rateValue;
        private StateTimeMinutes stateTimeMinutes;
        /// <summary>
        /// Filled from the comma-separated names attribute of the DataUpdateRate element in the
        /// Definition section.
        /// </summary>
        private string[] dataUpdateRateAlternatives;

        /// <summary>
        /// Constructor builds Dictionary for SensorType with content of each sensor specific parameters
        /// </summary>
        /// <param name='xmlDoc'>XmlDocument with reference to complete XmlDocument.</param>
        public LibraryData(XmlDocument xmlDoc)
        {
            // Stays null, not empty, when the library has no Sensor elements, so the dictionary
            // property then returns null.
            Dictionary<string, ISensorLibraryData> tempSensorDictionary = null;
            XmlNodeList nodesSensorDefinitionLib = xmlDoc.SelectNodes(EKText.SensorDefinitionString + "/Sensor");
            if (nodesSensorDefinitionLib.Count > 0)
            {
                tempSensorDictionary = new Dictionary<string, ISensorLibraryData>();
                // SensorLibraryDataBuild catches its own exceptions and returns, so if it stops
                // part way the entries added so far are still published on the next line.
                this.SensorLibraryDataBuild(nodesSensorDefinitionLib, tempSensorDictionary);
                this.librarySensorDictionary = tempSensorDictionary;
            }
            else
            {
                MsgLog.LogDebugMessage("Library Sensor data not found");
            }

            // Each section is looked up on its own, so one missing section does not stop the
            // others from being built.
            XmlNode nodeCommonLib = xmlDoc.SelectSingleNode(EKText.SensorDefinitionString + "/Common");
            if (nodeCommonLib != null)
            {
                this.iSensorLibraryCommon = new SensorLibraryCommon(nodeCommonLib);
            }
            else
            {
                MsgLog.LogDebugMessage("Library Common data not found");
            }

            XmlNode nodeDataLib = xmlDoc.SelectSingleNode(EKText.SensorDefinitionString + "/Data");
            if (nodeDataLib != null)
            {
                // Every parameter object gets its own child of the Data element; SelectSingleNode
                // returns null for a missing child, and that null is passed on to the constructor.
                this.sensorValue = new SensorValue(nodeDataLib.SelectSingleNode(EKText.SensorValueString));
                this.quality = new Quality(nodeDataLib.SelectSingleNode(EKText.QualityString));
                this.interference = new Interference(nodeDataLib.SelectSingleNode(EKText.InterferenceString));
                this.signalLevel = new SignalLevel(nodeDataLib.SelectSingleNode(EKText.SignalLevelString));
                this.noiseLevel = new NoiseLevel(nodeDataLib.SelectSingleNode(EKText.NoiseLevelString));
                // Gain and StateTimeMinutes are looked up by literal element names instead of
                // EKText constants, so renaming them in the XML means changing these strings.
                this.gain = new Gain(nodeDataLib.SelectSingleNode("Gain"));
                this.cable = new Cable(nodeDataLib.SelectSingleNode(EKText.CableString));
                this.error = new Error(nodeDataLib.SelectSingleNode(EKText.ErrorString));
                this.offset = new Offset(nodeDataLib.SelectSingleNode(EKText.OffsetString));
            }
            else
            {
                MsgLog.LogDebugMessage("Library Data not found");
            }

            XmlNode nodeDefinitionLib = xmlDoc.SelectSingleNode(EKText.SensorDefinitionString + "/Definition");
            if (nodeDefinitionLib != null)
            {
                this.channel = new Channel(nodeDefinitionLib.SelectSingleNode(EKText.ChannelString));
                this.rateValue = new RateValue(nodeDefinitionLib.SelectSingleNode(EKText.RateValueString));
                this.stateTimeMinutes = new StateTimeMinutes(nodeDefinitionLib.SelectSingleNode("StateTimeMinutes"));
                XmlNode nodedataUpdateRate = nodeDefinitionLib.SelectSingleNode(EKText.DataUpdateRateString);
                // The DataUpdateRate element and its names attribute must both exist here. The
                // text is split on commas with no trimming, so "1, 2" yields "1" and " 2".
                this.dataUpdateRateAlternatives = nodedataUpdateRate.Attributes["names"].InnerText.Split(',');
            }
            else
            {
                MsgLog.LogDebugMessage("Library Definition not found");
            }

            // Failure is only logged; the object is still created, with null in each part that
            // could not be read.
            if (!this.checkLibraryDataOK())
            {
                MsgLog.LogDebugMessage("Error in Library Build");
            }
        }

        /// <summary>
        /// For each Sensor element, makes one or two passes over its SensorValue children and adds
        /// one dictionary entry per pass. The first pass always runs when there are values. It keys
        /// the entry by the Int types only and records an accepted Derived type separately. The
        /// second pass runs only when some value is not of the Int type, and it also appends
        /// Derived types to the key. Values of any other type are skipped in both passes.
        /// </summary>
        private void SensorLibraryDataBuild(XmlNodeList nodesSensorDefine, Dictionary<string, ISensorLibraryData> librarySensorDictionary)
        {
            try
            {
                foreach (XmlNode nodeSensorDefine in nodesSensorDefine)
                {
                    // Subscription is optional and stays null when absent. The sensor name
                    // attribute is required: without it, InnerText on a null attribute throws, and
                    // the outer catch ends the build for this and all later sensors.
                    XmlAttribute attributeSubscription = nodeSensorDefine.Attributes["Subscription"];
                    string subscription = null;
                    if (attributeSubscription != null)
                    {
                        subscription = nodeSensorDefine.Attributes["Subscription"].InnerText;
                    }

                    string sensorName = nodeSensorDefine.Attributes[EKText.SensorNameString].InnerText;
                    // Six slots per array, so at most six values can be accepted per sensor. A
                    // seventh index throws, and the outer catch ends the build for all remaining
                    // sensors. Both passes write into these same arrays.
                    string[] sensorGroupType = new string[6];
                    string[] sensorTypes = new string[6];
                    string[] sensorValueName = new string[6];
                    string[] maxRange = new string[6];
                    string[] measurementUnit = new string[6];
                    int[] measurementNumber = new int[6];
                    string[] measurementType = new string[6];
                    string[] formula = new string[6];
                    int[] calibration = new int[6];
                    double[] alarmLimitHi = new double[6];
                    double[] alarmLimitLo = new double[6];
                    int[] alarmAudio = new int[6];

                    // Keeps "None" unless a Derived value is accepted; it is not reset between the
                    // two passes.
                    string measValTypeDerived = "None";
                    // Turns false as soon as any value has a type other than IntSensorValString,
                    // and that is what triggers the second pass.
                    bool valuesNormal = true;

                    XmlNodeList nodesSensorValue = nodeSensorDefine.SelectNodes(EKText.SensorValueString);
                    if (nodesSensorValue.Count > 0)
                    {
                        StringBuilder sensorTypeCombination = new StringBuilder();
                        // k counts accepted values only, so a skipped value's type written to
                        // measurementType[k] is overwritten by the next value read.
                        int k = 0;
                        foreach (XmlNode nodesensorvalue in nodesSensorValue)
                        {
                            measurementType[k] = nodesensorvalue.Attributes[EKText.MeasurementTypeString].InnerText;
                            if (measurementType[k] != EKText.IntSensorValString)
                            {
                                valuesNormal = false;
                            }

                            // A Derived value is accepted only after at least two values have been
                            // accepted before it (k > 1). Example: Int A, Int B, Derived C gives
                            // key "AB" with derived type C. Int A, Derived C rejects C and gives
                            // key "A" with derived type "None".
                            if (measurementType[k] == EKText.IntSensorValString || (k > 1 && measurementType[k] == EKText.DerivedString))
                            {
                                string sensorType = this.ParseSensorValueParameters(
                                    sensorGroupType, 
                                    sensorTypes, 
                                    sensorValueName, 
                                    maxRange, 
                                    measurementUnit, 
                                    measurementNumber, 
                                    formula, 
                                    calibration, 
                                    alarmLimitHi, 
                                    alarmLimitLo, 
                                    alarmAudio, 
                                    k, 
                                    nodesensorvalue);

                                // On Derived values dont store sensortypecombination:
                                if (measurementType[k] != EKText.DerivedString)
                                {
                                    sensorTypeCombination.Append(sensorType);
                                }
                                else
                                {
                                    measValTypeDerived = sensorType;
                                }

                                k++;
                            }
                        }

                        // Dictionary.Add throws on a duplicate key. Here that exception reaches
                        // the outer catch, which logs it and skips every sensor after this one.
                        librarySensorDictionary.Add(
                            sensorTypeCombination.ToString(), 
                            new SensorLibraryData(
                                subscription, 
                                sensorName, 
                                EKText.LabelIDString, 
                                sensorValueName, 
                                sensorTypes, 
                                measValTypeDerived, 
                                sensorGroupType, 
                                maxRange, 
                                measurementNumber, 
                                measurementUnit, 
                                measurementType, 
                                formula, 
                                calibration));
                    }

                    // Check for dual sensors with some sensorValues of type "Data" and minimum one sensorValue of type "Int":
                    if (nodesSensorValue.Count > 0 && valuesNormal == false)
                    {
                        // The second pass refills the arrays from slot 0, accepts Derived at any
                        // position and appends its type to the key. For Int A, Int B, Derived C
                        // the key becomes "ABC". For Int A, Derived C it is "AC" with derived type
                        // C.
                        StringBuilder sensorTypeCombination = new StringBuilder();
                        int k = 0;
                        foreach (XmlNode nodesensorvalue in nodesSensorValue)
                        {
                            measurementType[k] = nodesensorvalue.Attributes[EKText.MeasurementTypeString].InnerText;
                            if (measurementType[k] == EKText.IntSensorValString || measurementType[k] == EKText.DerivedString)
                            {
                                string sensorType = this.ParseSensorValueParameters(
                                    sensorGroupType, 
                                    sensorTypes, 
                                    sensorValueName, 
                                    maxRange, 
                                    measurementUnit, 
                                    measurementNumber, 
                                    formula, 
                                    calibration, 
                                    alarmLimitHi, 
                                    alarmLimitLo, 
                                    alarmAudio, 
                                    k, 
                                    nodesensorvalue);
                                sensorTypeCombination.Append(sensorType);

                                if (measurementType[k] == EKText.DerivedString)
                                {
                                    measValTypeDerived = sensorType;
                                }

                                k++;
                            }
                        }

                        // Here a duplicate key is swallowed silently. When a sensor has non-Int
                        // values but no Derived one, the second key equals the first, so this
                        // second entry is dropped.
                        try
                        {
                            librarySensorDictionary.Add(
                                sensorTypeCombination.ToString(), 
                                new SensorLibraryData(
                                    subscription, 
                                    sensorName, 
                                    EKText.LabelIDString, 
                                    sensorValueName, 
                                    sensorTypes, 
                                    measValTypeDerived, 
                                    sensorGroupType, 
                                    maxRange, 
                                    measurementNumber, 
                                    measurementUnit, 
                                    measurementType, 
                                    formula, 
                                    calibration));
                        }
                        catch
                        {
                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached on any unhandled failure while reading a sensor; the loop is not
                // resumed, so later sensors get no entries.
                MsgLog.LogExMessage("Unexpected exception in SensorLibraryDataBuildNew", e, Lornevia.Framework.Base.Interfaces.MessageType.Error, true);
            }
        }

        /// <summary>
        /// Writes slot i of each array from one SensorValue element and returns its sensor type.
        /// Sensor type, group type, value name, max range and unit are required: a missing one
        /// throws NullReferenceException, which ends the caller's build. Formula, calibration and
        /// alarm attributes are optional. An optional value that fails to parse is ignored, leaving
        /// its slot at the default (null or 0).
        /// </summary>
        private string ParseSensorValueParameters(
            string[] sensorGroupType, 
            string[] sensorTypes, 
            string[] sensorValueName, 
            string[] maxRange, 
            string[] measurementUnit, 
            int[] measurementNumber, 
            string[] formula, 
            int[] calibration, 
            double[] alarmLimitHi, 
            double[] alarmLimitLo, 
            int[] alarmAudio, 
            int i, 
            XmlNode sensorValueElement)
        {
            string sensorType = sensorValueElement.Attributes[EKText.SensorTypeString].InnerText;

            if (this.AttributeExist(sensorValueElement.Attributes, EKText.FormulaString))
            {
                try
                {
                    formula[i] = sensorValueElement.Attributes[EKText.FormulaString].InnerText;
                }
                catch
                {
                }
            }

            sensorGroupType[i] = sensorValueElement.Attributes[EKText.SensorGroupTypeString].InnerText;
            sensorTypes[i] = sensorType;
            sensorValueName[i] = sensorValueElement.Attributes[EKText.SensorValueNameString].InnerText;
            maxRange[i] = sensorValueElement.Attributes[EKText.MaxRangeString].InnerText;
            measurementUnit[i] = sensorValueElement.Attributes[EKText.MeasurementUnitString].InnerText;
            // Measurement numbers are one-based: slot 0 gets 1, slot 1 gets 2.
            measurementNumber[i] = i + 1;

            if (this.AttributeExist(sensorValueElement.Attributes, EKText.CalibrationString))
            {
                try
                {
                    calibration[i] = System.Convert.ToInt32(sensorValueElement.Attributes[EKText.CalibrationString].InnerText);
                }
                catch
                {
                }
            }

            if (this.AttributeExist(sensorValueElement.Attributes, EKText.AlarmLimitHiString))
            {
                try
                {
                    alarmLimitHi[i] = System.Convert.ToDouble(sensorValueElement.Attributes[EKText.AlarmLimitHiString].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }

            if (this.AttributeExist(sensorValueElement.Attributes, EKText.AlarmLimitLoString))
            {
                try
                {
                    alarmLimitLo[i] = System.Convert.ToDouble(sensorValueElement.Attributes[EKText.AlarmLimitLoString].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }

            if (this.AttributeExist(sensorValueElement.Attributes, EKText.AlarmAudioString))
            {
                try
                {
                    alarmAudio[i] = System.Convert.ToInt32(sensorValueElement.Attributes[EKText.AlarmAudioString].InnerText);
                }
                catch
                {
                }
            }

            return sensorType;
        }

        /// <summary>
        /// The properties below are explicit ILibraryData implementations, reachable only through
        /// an ILibraryData reference. Their setters replace a part without re-running
        /// checkLibraryDataOK.
        /// </summary>
        Dictionary<string, ISensorLibraryData> ILibraryData.librarySensorDictionary
        {
            get
            {
                return this.librarySensorDictionary;
            }
        }

        ISensorLibraryCommon ILibraryData.iSensorLibraryCommon
        {
            get
            {
                return this.iSensorLibraryCommon;
            }
        }

        SensorValue ILibraryData.sensorValue
        {
            get
            {
                return this.sensorValue;
            }

            set
            {
                this.sensorValue = value;
            }
        }

        Quality ILibraryData.quality
        {
            get
            {
                return this.quality;
            }

            set
            {
                this.quality = value;
            }
        }

        Interference ILibraryData.interference
        {
            get
            {
                return this.interference;
            }

            set
            {
                this.interference = value;
            }
        }

        SignalLevel ILibraryData.signalLevel
        {
            get
            {
                return this.signalLevel;
            }

            set
            {
                this.signalLevel = value;
            }
        }

        NoiseLevel ILibraryData.noiseLevel
        {
            get
            {
                return this.noiseLevel;
            }

            set
            {
                this.noiseLevel = value;
            }
        }

        Gain ILibraryData.gain
        {
            get
            {
                return this.gain;
            }

            set
            {
                this.gain = value;
            }
        }

        Cable ILibraryData.cable
        {
            get
            {
                return this.cable;
            }

            set
            {
                this.cable = value;
            }
        }

        Error ILibraryData.error
        {
            get
            {
                return this.error;
            }

            set
            {
                this.error = value;
            }
        }

        Offset ILibraryData.offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
            }
        }

        Channel ILibraryData.channel
        {
            get
            {
                return this.channel;
            }

            set
            {
                this.channel = value;
            }
        }

        RateValue ILibraryData.rateValue
        {
            get
            {
                return this.rateValue;
            }

            set
            {
                this.rateValue = value;
            }
        }

        StateTimeMinutes ILibraryData.stateTimeMinutes
        {
            get
            {
                return this.stateTimeMinutes;
            }

            set
            {
                this.stateTimeMinutes = value;
            }
        }

        /// <summary>
        /// Linear scan comparing names with case-sensitive ordinal equality, stopping at the first
        /// match.
        /// </summary>
        private bool AttributeExist(XmlAttributeCollection Attributes, string AttributeName)
        {
            int numberOfAttributes = Attributes.Count;
            int i = 0;
            bool exist = false;

            while (i < numberOfAttributes && !exist)
            {
                string attributeName = Attributes[i].Name;
                if (attributeName == AttributeName)
                {
                    exist = true;
                }

                i++;
            }

            return exist;
        }

        /// <summary>
        /// check to see that all necessary parts of the library is read from SensorLib.xml
        /// </summary>
        /// <returns>Boolean true if all parts are read false if some part is missing</returns>
        public bool checkLibraryDataOK()
        {
            // All fourteen parts must be non-null; a sensor dictionary that exists but holds no
            // entries still passes.
            if (this.librarySensorDictionary != null && this.iSensorLibraryCommon != null && this.sensorValue != null 
                && this.quality != null && this.interference != null && this.signalLevel != null && this.noiseLevel != null 
                && this.gain != null && this.cable != null && this.error != null && this.offset != null && this.channel != null 
                && this.rateValue != null && this.stateTimeMinutes != null)
            {
                return true;
            }

            return false;
        }
    }
}

/*
 * Presents a WPF form for editing per-sensor alarm limits held in one XML document published on
 * the parameter server. Acquiring services subscribes to that XML parameter. Each value
 * notification stores the text and rebuilds the bound list of SensorValueAlarmControl items from
 * its Sensor and SensorValue nodes. On accept, the stored XML is parsed again and the limit,
 * message and audio attributes of matching nodes are overwritten from the controls. The result is
 * written back to the server together with a modification marker, so saving always edits whichever
 * document was last received.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Lornevia.Framework.Base;
using Lornevia.Framework.Base.Storage;
using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Parameter.Interop;
using System.Windows.Threading;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
using Lornevia.CommonAndInterfaces.Interop;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using System.Xml;

namespace Lornevia.EquipmentManagement 
{
    /// <summary>
    /// Interaction logic for AlarmLimitForm.xaml
    /// </summary>
    public partial class AlarmLimitForm : FormBase, IParameterSubscriber2 
    {
        /// <summary>
        /// Bound from XAML through formGrid.DataContext. The loader fills the backing collection in
        /// place, so this setter does not run on reload; NotifyValueChanged raises the property
        /// notification itself.
        /// </summary>
        public ObservableCollection<SensorValueAlarmControl> SensorValueList
        {
            get
            {
                return sensorValueList;
            }
            set
            {
                sensorValueList = value;
                Notify("SensorValueList");
            }
        }
        /// <summary>
        /// Leading part of every parameter path used here; paths are built as prefix + "/" +
        /// FishingGearManagerPath + parameter name.
        /// </summary>
        private string serverApplicationPrefix = "Local";
        /// <summary>
        /// Ends with a slash so parameter names can be appended directly.
        /// </summary>
        private string FishingGearManagerPath = EKText.FishingGearManagerString + "/";
        /// <summary>
        /// Filled by GetParameter_r; NotifyValueChanged compares incoming cookies with it to
        /// recognise the sensor-state XML.
        /// </summary>
        private int sensorStateStringCookie;
        /// <summary>
        /// Full path of the subscribed XML parameter, kept after the subscription is made.
        /// </summary>
        private string sensorStateStringParameter;
        /// <summary>
        /// Last XML text received from the server, replaced by the edited document in
        /// AcceptChanges. It is both the loader's input and the template that saving edits.
        /// </summary>
        private string sensorStateXmlString;
        /// <summary>
        /// Backing list for SensorValueList; LoadAlarmValuesFromXmlString clears and refills it but
        /// never replaces it.
        /// </summary>
        private ObservableCollection<SensorValueAlarmControl> sensorValueList = new ObservableCollection<SensorValueAlarmControl>();
        public AlarmLimitForm() 
        {            
            InitializeComponent();
            // Makes the form itself the binding source so the XAML can reach SensorValueList.
            formGrid.DataContext = this;
            helpID = "pi5_alarm_limits.html";
        }

        /// <summary>
        /// Rebuilds sensorValueList with one control for each SensorValue child of each Sensor node
        /// whose measurement type equals EKText.IntSensorValString. Missing or unparseable
        /// attributes keep their defaults instead of skipping the node. A null input leaves the
        /// list untouched. An exception that escapes the inner catches stops the walk, keeps the
        /// controls already added, and is only logged.
        /// </summary>
        private void LoadAlarmValuesFromXmlString(string xmlStringInput) 
        {

            try 
            {
                if (xmlStringInput != null)
                {
                    XmlStructuredStorage xmlStorage = XmlStructuredStorage.CreateFromString(xmlStringInput);

                    // Cleared only after the XML has been parsed, so a parse that throws leaves
                    // the previous list in place.
                    sensorValueList.Clear();

                    // Selection is relative to the storage's current node, so only Sensor elements
                    // directly beneath it are found.
                    XmlNode currNode = xmlStorage.CurrentNode;
                    //Find all "Sensor" nodes that are children of root "Object":
                    XmlNodeList nodeList = currNode.SelectNodes("Sensor");
                    //For each Sensor-node, read the stored lableId attribute and cast it to Int32:
                    foreach (XmlNode sensNode in nodeList)
                    {
                        // Defaults stay when the attribute is missing or not an integer, so
                        // several such sensors can all end up with LabelId 0.
                        int labelId = 0;
                        string sensorName = "undefined";
                        //Set labelId               
                        if (AttributeExcist(sensNode.Attributes, "LabelId"))
                        {
                            try
                            {
                                labelId = Convert.ToInt32(sensNode.Attributes["LabelId"].InnerText);
                            }
                            catch
                            {
                            }
                        }
                        //Set sensor name
                        if (AttributeExcist(sensNode.Attributes, "SensorName"))
                        {
                            try
                            {
                                sensorName = Convert.ToString(sensNode.Attributes["SensorName"].InnerText);
                            }
                            catch
                            {
                            }
                        }

                        //Find all "SensorValue" nodes that are children of this stored sensor information collection:
                        XmlNodeList sensValNodeList = sensNode.SelectNodes(EKText.SensorValueString);
                        if (sensValNodeList.Count > 0)
                        {
                            // Counts every SensorValue child, including ones later skipped for
                            // their measurement type. MeasurementNo is therefore the 1-based
                            // position among all children: with three children where only the
                            // second is not an integer type, the controls get 1 and 3.
                            int number = 0;
                            foreach (XmlNode currentSensValNode in sensValNodeList)
                            {
                                number++;

                                //Set default values
                                string sensVal = "";
                                string sensValUser = "";
                                // Defaults for one sensor value; the range bounds below are then
                                // tightened from whichever limits are read.
                                double alarmLimitHi = 10;
                                double alarmLimitLo = 0;
                                double maxLimitHi = 100;
                                double maxLimitLo = 100;
                                double minLimitLo = 0;
                                double minLimitHi = 0;
                                int alarmAudio = 0;
                                int alarmMessage = 0;
                                string measurementType = "IntSensorVal";
                                string sensorGroupType = "";
                                string measurementUnit = "";

                                //Set sensor value name
                                try
                                {
                                    sensVal = currentSensValNode.Attributes[EKText.SensorValueNameString].InnerText;
                                }
                                catch
                                {
                                }

                                try
                                {
                                    sensValUser = currentSensValNode.Attributes[EKText.SensorValueNameUserString].InnerText;
                                }
                                catch
                                {
                                }

                                //Set Maximunm value of measurement                            
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.MaxRangeString))
                                {
                                    try
                                    {
                                        // MaxRange becomes the upper end of the high limit's
                                        // range. Invariant culture means "12.5" parses as 12.5
                                        // whatever the UI culture.
                                        maxLimitHi = Convert.ToDouble(currentSensValNode.Attributes[EKText.MaxRangeString].InnerText, CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                    }
                                }

                                //Set sensor value limit max Hi 
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmLimitHiString))
                                {
                                    try
                                    {
                                        alarmLimitHi = Convert.ToDouble(currentSensValNode.Attributes[EKText.AlarmLimitHiString].InnerText, CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                    }
                                    // The low limit may rise only to the current high limit. This
                                    // runs even when parsing failed, in which case the default
                                    // high limit of 10 is used.
                                    maxLimitLo = alarmLimitHi;
                                }

                                //Set sensor value limit Lo  
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmLimitLoString))
                                {
                                    try
                                    {
                                        alarmLimitLo = Convert.ToDouble(currentSensValNode.Attributes[EKText.AlarmLimitLoString].InnerText, CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                    }
                                    // The high limit may fall only to the current low limit.
                                    // Example: MaxRange 50, high 30 and low 5 give a low range of
                                    // 0 to 30 and a high range of 5 to 50.
                                    minLimitHi = alarmLimitLo;
                                }

                                //Set alarm message active
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmMessageString))
                                {
                                    try
                                    {
                                        // Read as integer flags; AcceptChanges writes them back
                                        // with ToString.
                                        alarmMessage = Convert.ToInt32(currentSensValNode.Attributes[EKText.AlarmMessageString].InnerText);
                                    }
                                    catch
                                    {
                                    }
                                }

                                //Set alarm audio active
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmAudioString))
                                {
                                    try
                                    {
                                        alarmAudio = Convert.ToInt32(currentSensValNode.Attributes[EKText.AlarmAudioString].InnerText);
                                    }
                                    catch
                                    {
                                    }
                                }

                                //Read measurement type
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.MeasurementTypeString))
                                {
                                    try
                                    {
                                        measurementType = currentSensValNode.Attributes[EKText.MeasurementTypeString].InnerText;
                                    }
                                    catch
                                    {
                                    }
                                }

                                //Read sensor group type
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.SensorGroupTypeString))
                                {
                                    try
                                    {
                                        sensorGroupType = currentSensValNode.Attributes[EKText.SensorGroupTypeString].InnerText;
                                    }
                                    catch
                                    {
                                    }
                                }

                                //Read measurement unit
                                if (AttributeExcist(currentSensValNode.Attributes, EKText.MeasurementUnitString))
                                {
                                    try
                                    {
                                        measurementUnit = currentSensValNode.Attributes[EKText.MeasurementUnitString].InnerText;
                                    }
                                    catch
                                    {
                                    }
                                }

                                //Format should be IntSensorValue
                                if (measurementType == EKText.IntSensorValString)
                                {
                                    // Only integer-type values become controls. When the type
                                    // attribute is absent, the literal default "IntSensorVal" is
                                    // what gets compared.
                                    SensorValueAlarmControl newSensorValueAlarmControl = new SensorValueAlarmControl();
                                    // Services acquired here for each control are released again
                                    // in ReleaseServices.
                                    newSensorValueAlarmControl.AcquireServices(serviceProvider);
                                    newSensorValueAlarmControl.SensorName = sensorName;
                                    newSensorValueAlarmControl.LabelId = labelId;
                                    newSensorValueAlarmControl.SensorValueNameUser = sensValUser;
                                    newSensorValueAlarmControl.SensorValueName = sensVal;
                                    newSensorValueAlarmControl.Unit = measurementUnit;

                                    newSensorValueAlarmControl.MeasurementNo = number;
                                    newSensorValueAlarmControl.AlarmLimitLoMinIntVal = minLimitLo;
                                    newSensorValueAlarmControl.AlarmLimitLoMaxIntVal = maxLimitLo;
                                    newSensorValueAlarmControl.AlarmLimitHiMinIntVal = minLimitHi;
                                    newSensorValueAlarmControl.AlarmLimitHiMaxIntVal = maxLimitHi;
                                    newSensorValueAlarmControl.AlarmLimitLoIntVal = alarmLimitLo;
                                    newSensorValueAlarmControl.AlarmLimitHiIntVal = alarmLimitHi;
                                    newSensorValueAlarmControl.AlarmAudio = alarmAudio;
                                    newSensorValueAlarmControl.AlarmMessage = alarmMessage;
                                    newSensorValueAlarmControl.MeasurementType = measurementType;
                                    newSensorValueAlarmControl.SensorGroupType = sensorGroupType;

                                    sensorValueList.Add(newSensorValueAlarmControl);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                MsgLog.LogDebugMessage("AlarmLimitForm: Exception in LoadAlarmValuesFromXmlString");
            }
        }

        /// <summary>
        /// Scans the collection linearly, comparing each attribute's Name with case-sensitive
        /// ordinal equality. It stops at the first match and returns false for an empty collection.
        /// Attributes must not be null, since its Count is read first.
        /// </summary>
        private bool AttributeExcist(XmlAttributeCollection Attributes, string AttributeName )
        {
            int count = Attributes.Count;
            int i = 0;
            bool found = false;
            while ((i < count) && (!found))
            {
                string attrName = Attributes[i].Name;                        
                if (attrName == AttributeName)
                {
                    found = true;
                }
                i++;
            }
            return found;
        }

        #region IFormBase
        /// <summary>
        /// Acquire needed services.
        /// </summary>
        /// <param name="serviceProvider">Pointer to interface for acquiring services.</param>
       protected override void AcquireServices(IServiceProvider serviceProvider, Object[] parameters)
        {
            // Subscribes to the sensor-state XML before the base class acquires its services. When
            // parameterServer is null nothing is subscribed, and no list is ever loaded.
            InitializeParameters(parameterServer);
            base.AcquireServices(serviceProvider, parameters);
        }

        /// <summary>
        /// Writes the edited limits into a freshly parsed copy of the last received XML and
        /// publishes it. Only attributes a node already has are overwritten; none are added. Any
        /// exception returns false without calling base.AcceptChanges.
        /// </summary>
        protected override bool AcceptChanges()
        {
            try
            {
                XmlStructuredStorage xmlStorage = XmlStructuredStorage.CreateFromString(sensorStateXmlString);

                // For each control the whole Sensor list is scanned again, so the work grows with
                // controls times nodes.
                foreach (SensorValueAlarmControl iter in sensorValueList)
                {
                    XmlNode currNode = xmlStorage.CurrentNode;

                    XmlNodeList nodeList = currNode.SelectNodes("Sensor");
                    foreach (XmlNode sensNode in nodeList)
                    {
                        if (AttributeExcist(sensNode.Attributes, "LabelId"))
                        {
                            string labelId = "empty";
                            try
                            {
                                labelId = Convert.ToString(sensNode.Attributes["LabelId"].InnerText);
                            }
                            catch
                            {

                            }
                            // Label ids are matched as text, so an attribute "07" never matches a
                            // control whose LabelId is 7, even though loading parsed it to 7.
                            if (labelId.Equals(iter.LabelId.ToString()))
                            {
                                XmlNodeList sensValNodeList = sensNode.SelectNodes(EKText.SensorValueString);

                                foreach (XmlNode currentSensValNode in sensValNodeList)
                                {
                                    //Set values
                                    if (AttributeExcist(currentSensValNode.Attributes, "SensorValueName"))
                                    {
                                        string sensorValueName = "empty";
                                        try
                                        {
                                            sensorValueName = Convert.ToString(currentSensValNode.Attributes["SensorValueName"].InnerText);
                                        }
                                        catch
                                        {

                                        }
                                        // The value name must match as well, because one Sensor
                                        // node holds several values.
                                        if (sensorValueName.Equals(iter.SensorValueName))
                                        {
                                            if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmLimitHiString))
                                            {
                                                // Invariant culture keeps the decimal separator a
                                                // dot, matching how the loader parses these
                                                // attributes.
                                                currentSensValNode.Attributes[EKText.AlarmLimitHiString].InnerText = iter.AlarmLimitHiIntVal.ToString(CultureInfo.InvariantCulture);
                                            }
                                            if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmLimitLoString))
                                            {
                                                currentSensValNode.Attributes[EKText.AlarmLimitLoString].InnerText = iter.AlarmLimitLoIntVal.ToString(CultureInfo.InvariantCulture);
                                            }
                                            if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmMessageString))
                                            {
                                                currentSensValNode.Attributes[EKText.AlarmMessageString].InnerText = iter.AlarmMessage.ToString();
                                            }
                                            if (AttributeExcist(currentSensValNode.Attributes, EKText.AlarmAudioString))
                                            {
                                                currentSensValNode.Attributes[EKText.AlarmAudioString].InnerText = iter.AlarmAudio.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The saved text replaces the stored XML, so a later accept starts from the edited
                // document.
                sensorStateXmlString = xmlStorage.Save();
            
                int lError, lCookie;
                // The modification marker is set before the XML itself; lError and lCookie are not
                // inspected.
                parameterServer.SetParameter_r(serverApplicationPrefix + "/" + FishingGearManagerPath + EKText.SensorStateModificationString, EKText.AlarmModificationString, this, out lError, out lCookie);
                parameterServer.SetParameter_r(serverApplicationPrefix + "/" + FishingGearManagerPath + EKText.SensorStateXMLString, sensorStateXmlString, this, out lError, out lCookie);
                return base.AcceptChanges();
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Release all savely held external interfaces.
        /// </summary>
        protected override void ReleaseServices()
        {
            // Releases the services each control acquired in the loader.
            foreach(SensorValueAlarmControl sensVal in sensorValueList)
            {
                sensVal.ReleaseServices();
            }
        }

        #region IFormBase methods

        /// <summary>
        /// Builds the XML parameter path and requests it with this form as subscriber. The server
        /// returns the cookie that NotifyValueChanged compares later.
        /// </summary>
        private void InitializeParameters(IParameterServerDN parameterServer)
        {
            if (parameterServer != null)
            {
                int lError = 0;
                sensorStateStringParameter = serverApplicationPrefix + "/" + FishingGearManagerPath + EKText.SensorStateXMLString;
                parameterServer.GetParameter_r(sensorStateStringParameter, this, ref sensorStateStringCookie, ref lError);
            }
        }

        /// <summary>
        /// Receives a notify that a subscribed parameter has changed its value.
        /// </summary>
        /// <remarks>
        /// WARNING - Make sure this method return at once - Any operations that can take an unknown amount of time must be done in seperate threads.
        /// </remarks>
        /// <param name="lCookie">The cookie used when subscribing the parameter.</param>
        /// <param name="vPar">A reference to the new parameter value.</param>
        /// <param name="dwlTime">Time for value change in 100 nanosecond precision.</param>
        /// <param name="pIUnkParam">Object reference given as argument when subscribing.</param>
        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            try
            {
                // Notifications carrying any other cookie are ignored.
                if (lCookie == sensorStateStringCookie)
                {
                    // The cast throws if the value is not a string; the catch then only logs, and
                    // the list stays as it was.
                    sensorStateXmlString = (string)vPar;
                    LoadAlarmValuesFromXmlString(sensorStateXmlString);

                    //Tell the GUI something has changed: It refreshes  
                    Notify("SensorValueList"); 
                }
            }
            catch
            {
                MsgLog.LogDebugMessage("AlarmLimitForm: Exception in NotifyValueChanged");
            }
        }

        /// <summary>
        /// Receives a notify that a subscribed parameter attribute has changed its value.
        /// This method exist for backaward compability.
        /// </summary>
        /// <param name="lCookie">The cookie used when subscribing the parameter.</param>
        /// <param name="bstrAttribName">Name of attribute.</param>
        /// <param name="vAttribValue">New value of attribute.</param>
        /// <param name="pIUnkParam">Object reference given as argument when subscribing.</param>
        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
        }

        #endregion

        #endregion IFormBase
    }
}

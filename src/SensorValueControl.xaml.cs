/*
 * Backs a one-row sensor value editor whose XAML controls are created only when AcquireServices
 * succeeds, so until then every setter only stores its value and skips the UI through null checks.
 * MeasurementType chooses which controls are visible, and MeasurementUnit chooses a display
 * conversion. The range and manual value properties use that conversion to keep their internal and
 * display values in step. External sensor choices are held as two parallel lists, internal codes
 * and readable texts, matched by index. Setters read other state only at the moment they run, so
 * the order in which properties are set decides what is shown.
 */
using Lornevia.CommonAndInterfaces.Interop.GlobalDisplay;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.Framework.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace Lornevia.EquipmentManagement
{
    public partial class SensorValueControl : UserControl, INotifyPropertyChanged, IComponentRunControl
    {
        /// <summary>
        /// Set by AcquireServices and cleared by ReleaseServices; MeasurementUnit builds engUnit
        /// only while it is non-null.
        /// </summary>
        private IServiceProvider              Integrator      = null;
        private ILocalizer                    languageManager = null;
        /// <summary>
        /// Display conversion for the ranges and the manual value; while it is null, display and
        /// internal values are equal.
        /// </summary>
        protected  IEngineeringUnit           engUnit         = null;

        private string measurementType = "IntSensorVal";
        private string sensorValueNameTranslated;
        private string sensorValueName;
        private string sensorValueNameUser = "";
        /// <summary>
        /// measurementUnit holds the raw unit code, while unit is the bracketed text appended to
        /// the sensor text for manual input; unit stays "[m]" unless an engUnit is built.
        /// </summary>
        private string measurementUnit = "[mm]";
        private string unit = "[m]";

        private int _channel;
        private int chMin;
        /// <summary>
        /// With the default chMin of 0, the channel list runs 0..30, which is 31 entries.
        /// </summary>
        private int chMax = 30;
        private List<int> channelAlternatives = new List<int>();

        /// <summary>
        /// A nonzero value allows offset editing; 0 disables and hides the offset box.
        /// </summary>
        private int calibration = 1;

        private List<string> installationSideAlternatives = new List<string> { "Port", "Starboard" };
        private string installationSide = "Port";

        private string sensorTextTranslated;
        private string sensorText;

        private string extSensorVal;
        private string readableExtSensorVal;

        /// <summary>
        /// The two lists are parallel: entry i of the readable list is the display text for code i,
        /// and every lookup below relies on that pairing.
        /// </summary>
        private ObservableCollection<string> extSensorValAlternatives = new ObservableCollection<string>();
        private ObservableCollection<string> readableExtSensorValAlternatives = new ObservableCollection<string>();

        /// <summary>
        /// Display and internal copies of each range limit start equal because no conversion exists
        /// yet.
        /// </summary>
        private double maxRangeDispVal = 50.0;
        private double maxRange = 50.0;
        private double minRangeDispVal;
        private double minRange;

        private double manualValueDispVal;
        private double manualValue;

        private double _screenCurtainOpacity;
        /// <summary>
        /// Only MeasurementType reads this, and only the value 1 lets the installation side box
        /// show for internal sensors.
        /// </summary>
        private int _selectInstallationSide;

        /// <summary>
        /// Returns default(T), which is null for interfaces, before AcquireServices or after
        /// ReleaseServices; otherwise the service found is cast to T.
        /// </summary>
        public T LocateService<T>()
        {
            if (Integrator != null)
                return (T)Integrator.GetService(typeof(T));
            else
                return default(T);
        }

        /// <summary>
        /// Runs before InitializeComponent and without a localizer, so "None" becomes the
        /// translated name unchanged and no control is touched.
        /// </summary>
        public SensorValueControl()
        {
            SensorType = "N1";
            Offset = 0;
            Channel = 0;
            SensorValueName = "None";
            // Fills the channel list from the default limits, since the field starts as an empty
            // list.
            this.UpdateChannelAlternatives();
        }

        public string SensorType { get; set; }
        public string MeasurementType
        {
            set
            {
                // Any exception from the visibility changes is swallowed, and the new type stays
                // stored.
                try
                {
                    measurementType = value;
                    // Channel, offset and side are hidden for every type except "IntSensorVal".
                    // Nothing below shows channel or offset again, so switching back to
                    // "IntSensorVal" leaves them hidden.
                    if (measurementType != "IntSensorVal")
                    {
                        if (ChannelBox != null)
                            ChannelBox.Visibility = System.Windows.Visibility.Hidden;
                        if (OffsetBox != null)
                            OffsetBox.Visibility = System.Windows.Visibility.Hidden;
                        if (InstallationSideBox != null)
                            InstallationSideBox.Visibility = System.Windows.Visibility.Hidden;
                    }

                    if (measurementType == "IntSensorVal")
                    {

                        if (SensorTextBox != null)
                            SensorTextBox.Visibility = System.Windows.Visibility.Hidden;

                        if (ManualValueBox != null)
                            ManualValueBox.Visibility = System.Windows.Visibility.Hidden;

                        if (ExtSensorValueBox != null)
                            ExtSensorValueBox.Visibility = System.Windows.Visibility.Hidden;

                        // Reads SelectInstallationSide as it is now, so it must be set before
                        // MeasurementType; setting it afterwards does not show the box.
                        if (InstallationSideBox != null && SelectInstallationSide == 1)
                            InstallationSideBox.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (measurementType == "ExtSensorVal")
                    {
                        if (SensorValueNameBox != null)
                            SensorValueNameBox.IsEnabled = false;

                        if (SensorTextBox != null)
                        {
                            SensorTextBox.Visibility = System.Windows.Visibility.Visible;
                            SensorTextBox.IsReadOnly = true;
                        }

                        if (ManualValueBox != null)
                            ManualValueBox.Visibility = System.Windows.Visibility.Hidden;

                        if (ExtSensorValueBox != null)
                            ExtSensorValueBox.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (measurementType == "ManInput")
                    {
                        if (SensorValueNameBox != null)
                            SensorValueNameBox.IsEnabled = false;

                        if (SensorTextBox != null)
                        {
                            SensorTextBox.Visibility = System.Windows.Visibility.Visible;
                            SensorTextBox.IsReadOnly = true;
                        }

                        if (ManualValueBox != null)
                            ManualValueBox.Visibility = System.Windows.Visibility.Visible;

                        if (ExtSensorValueBox != null)
                            ExtSensorValueBox.Visibility = System.Windows.Visibility.Hidden;
                    }
                    // "Derived" leaves SensorTextBox as it was and hides both value inputs;
                    // unknown types get only the hiding done above.
                    if (measurementType == "Derived")
                    {
                        if (SensorValueNameBox != null)
                            SensorValueNameBox.IsEnabled = false;

                        if (ManualValueBox != null)
                            ManualValueBox.Visibility = System.Windows.Visibility.Hidden;

                        if (ExtSensorValueBox != null)
                            ExtSensorValueBox.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                catch { }
            }
            get
            {
                return measurementType;
            }
        }

        /// <summary>
        /// The value must not be null, since its Length is read. A non-empty name is passed to
        /// SensorValueNameTranslated, whose setter decides whether the name is kept or cleared.
        /// </summary>
        public string SensorValueNameUser
        {
            set
            {
                sensorValueNameUser = value;
                if (sensorValueNameUser.Length > 0)
                    SensorValueNameTranslated = sensorValueNameUser;
            }
            get
            {
                return sensorValueNameUser;
            }
        }
        public string SensorValueNameTranslated
        {
            set
            {
                sensorValueNameTranslated = value;
                // Keeps a user name only if it differs from the localized default. Example: if the
                // localized text of sensorValueName is "Depth", entering "Depth 2" keeps "Depth
                // 2", while entering "Depth" clears the user name. Without a localizer the user
                // name is always cleared.
                if (languageManager != null && sensorValueNameTranslated != languageManager.GetString(sensorValueName))
                    sensorValueNameUser = sensorValueNameTranslated;
                else
                    sensorValueNameUser = "";
                Notify("SensorValueNameTranslated");
            }
            get
            {
                return sensorValueNameTranslated;
            }
        }
        /// <summary>
        /// Picks the shown name: the localized text when a localizer exists and there is no user
        /// name, otherwise the user name if present, otherwise the raw name.
        /// </summary>
        public string SensorValueName
        {
            set
            {
                sensorValueName = value;
                if (languageManager != null && SensorValueNameUser.Length == 0)
                    SensorValueNameTranslated = languageManager.GetString(sensorValueName);
                else if (SensorValueNameUser.Length != 0)
                    SensorValueNameTranslated = SensorValueNameUser;
                else
                    SensorValueNameTranslated = sensorValueName;
            }
            get
            {
                return sensorValueName;
            }
        }
        public string MeasurementUnit
        {

            get
            {
                return measurementUnit;
            }
            set
            {
                measurementUnit = value;
                // engUnit is built at most once and only after AcquireServices, so a later unit
                // code does not replace the first conversion. Setting the unit before
                // AcquireServices leaves values unconverted.
                if (engUnit == null && Integrator != null)
                {
                    IGlobalDisplayCtrl globalDisplayCtrl = LocateService<IGlobalDisplayCtrl>();
                    // Codes "C", "E" and "M" select the Temperature, EquipDim and Depth
                    // conversions with the "F1" argument. Any other code leaves engUnit null, so
                    // values pass through unconverted.
                    if (measurementUnit == "C")
                    {
                        engUnit = new EngineeringUnit("Temperature", globalDisplayCtrl, languageManager, "F1");
                        unit = "[" + engUnit.Unit + "]";
                    }
                    else if (measurementUnit == "E")
                    {
                        engUnit = new EngineeringUnit("EquipDim", globalDisplayCtrl, languageManager, "F1");
                        unit = "[" + engUnit.Unit + "]";
                    }
                    else if (measurementUnit == "M")
                    {
                        engUnit = new EngineeringUnit("Depth", globalDisplayCtrl, languageManager, "F1");
                        unit = "[" + engUnit.Unit + "]";
                    }
                }
            }
        }
        public string SensorGroupType { get; set; }

        public int Calibration
        {
            set
            {
                calibration = value;
                if (OffsetBox != null)
                {

                    // Has an effect only once OffsetBox exists, so Calibration must be set after
                    // AcquireServices to change the UI.
                    if (calibration == 0)
                    {
                        OffsetBox.IsEnabled = false;
                        OffsetBox.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        // Re-enables the box but does not make it visible again after a 0 has
                        // hidden it.
                        OffsetBox.IsEnabled = true;
                    }
                }
            }
            get
            {
                return calibration;
            }
        }

        public double Offset { get; set; }
        /// <summary>
        /// The value is not checked against ChannelAlternatives.
        /// </summary>
        public int Channel
        {
            set
            {
                _channel = value;
            }
            get
            {
                return _channel;
            }
        }
        public int ChannelMin
        {
            set
            {
                chMin = value;
                // Rebuilds the list at once; a ChannelMin above ChannelMax leaves the list empty
                // until ChannelMax is raised.
                UpdateChannelAlternatives();
            }
            get
            {
                return chMin;
            }
        }
        public int ChannelMax
        {
            set
            {
                chMax = value;
                UpdateChannelAlternatives();
            }
            get
            {
                return chMax;
            }
        }
        /// <summary>
        /// Assignments are ignored; the list changes only through ChannelMin and ChannelMax.
        /// </summary>
        public List<int> ChannelAlternatives
        {
            set
            {
            }
            get
            {
                return channelAlternatives;
            }
        }

        public List<string> InstallationSideAlternatives
        {
            get
            {
                return installationSideAlternatives;
            }
        }
        public string InstallationSide
        {
            set
            {
                installationSide = value;
            }
            get
            {
                return installationSide;
            }
        }

        public double AlarmLimitHi { get; set; }
        public double AlarmLimitLo { get; set; }
        public int AlarmMessage { get; set; }
        public int AlarmAudio { get; set; }

        public string SensorTextTranslated
        {
            set
            {
                sensorTextTranslated = value;
                // Notifies the view on every set; the text is stored without a unit.
                Notify("SensorTextTranslated");
            }
            get
            {
                // For "ManInput" the unit is appended when read. For example, the text "Level"
                // with the default unit reads as "Level [m]".
                if (measurementType == "ManInput")
                    return sensorTextTranslated + " " + unit;
                else
                    return sensorTextTranslated;
            }
        }
        public string SensorText
        {
            set
            {
                sensorText = value;
                // Without a localizer, SensorTextTranslated is not updated at all.
                if (languageManager != null)
                    SensorTextTranslated = languageManager.GetString(sensorText);
            }
            get
            {
                return sensorText;
            }
        }
        public string ExtSensorVal
        {
            set
            {
                // Passing the same code again still resolves it while the readable text is null,
                // which lets a later list assignment complete the pair.
                if (extSensorVal != value || readableExtSensorVal == null)
                {
                    extSensorVal = value;
                    // While either list is empty, only the code is kept, the readable text
                    // stays null, and the view is still notified.
                    if (readableExtSensorValAlternatives.Count > 0 && extSensorValAlternatives.Count > 0)
                    {
                        int index = extSensorValAlternatives.IndexOf(extSensorVal);
                        if (index >= 0)
                            readableExtSensorVal = readableExtSensorValAlternatives[index];
                        else
                        {
                            // An unknown code falls back to the first pair. For example, code "X"
                            // with codes ["A","B"] becomes "A" together with its text.
                            index = 0;
                            readableExtSensorVal = readableExtSensorValAlternatives[index];
                            extSensorVal = extSensorValAlternatives[0];
                        }
                    }
                    Notify("ReadableExtSensorVal");
                }
            }
            get
            {
                return extSensorVal;
            }
        }
        public string ReadableExtSensorVal
        {
            set
            {
                // A null or unchanged value changes nothing, but the notification below still
                // makes the view re-read the current text.
                if (readableExtSensorVal != value && value != null)
                {
                    if (extSensorValAlternatives.Count > 0)
                    {
                        int index = readableExtSensorValAlternatives.IndexOf(value);
                        if (index >= 0)
                        {
                            extSensorVal = extSensorValAlternatives[index];
                            readableExtSensorVal = value;
                        }
                        else
                        {
                            // Text not found in the readable list falls back to the first code and
                            // its text.
                            index = 0;
                            extSensorVal = extSensorValAlternatives[index];
                            readableExtSensorVal = readableExtSensorValAlternatives[0];
                        }
                    }
                }
                Notify("ReadableExtSensorVal");
            }
            get
            {
                return readableExtSensorVal;
            }
        }
        public ObservableCollection<string> ExtSensorValAlternatives
        {
            set
            {
                // Raises no notification for the list. Re-resolving through ExtSensorVal takes
                // effect only while the readable text is still null, because that setter skips an
                // unchanged code otherwise.
                extSensorValAlternatives = value;
                if (extSensorVal != null)
                    ExtSensorVal = extSensorVal;
            }
            get
            {
                return extSensorValAlternatives;
            }
        }

        public ObservableCollection<string> ReadableExtSensorValAlternatives
        {
            set
            {
                // If a readable text is already set, it is only re-announced and not checked
                // against the new list.
                readableExtSensorValAlternatives = value;
                Notify("ReadableExtSensorValAlternatives");
                if (readableExtSensorVal != null)
                    Notify("ReadableExtSensorVal");
                else if (extSensorVal != null)
                    ExtSensorVal = extSensorVal;
            }
            get
            {
                return readableExtSensorValAlternatives;
            }
        }


        public double MinRangeDispVal
        {
            set
            {
                // Converts the entered display value to internal units when a conversion exists.
                minRangeDispVal = value;
                if (engUnit != null)
                    minRange = engUnit.InternalValue(value);
                else
                    minRange = value;
                Notify("MinRangeDispVal");
            }
            get
            {
                return minRangeDispVal;
            }
        }
        public double MinRange
        {
            set
            {
                // Goes through MinRangeDispVal, which converts back and overwrites minRange, so
                // the stored value is the round-trip result; both names are notified. Without
                // engUnit, MinRange = 5 sets the display to 5 and then minRange to 5.
                minRange = value;
                if (engUnit != null)
                    MinRangeDispVal = engUnit.DisplayValue(value);
                else
                    MinRangeDispVal = value;
                Notify("MinRange");
            }
            get
            {
                return minRange;
            }
        }

        public double MaxRangeDispVal
        {
            set
            {
                maxRangeDispVal = value;
                if (engUnit != null)
                    maxRange = engUnit.InternalValue(value);
                else
                    maxRange = value;
                Notify("MaxRangeDispVal");
            }
            get
            {
                return maxRangeDispVal;
            }
        }
        public double MaxRange
        {
            set
            {
                maxRange = value;
                // Same round trip as MinRange: maxRange ends up as the value converted to display
                // and back.
                if (engUnit != null)
                    MaxRangeDispVal = engUnit.DisplayValue(value);
                else
                    MaxRangeDispVal = value;
                Notify("MaxRange");
            }
            get
            {
                return maxRange;
            }
        }

        /// <summary>
        /// Stored only; no conversion or notification.
        /// </summary>
        public double RangeStep { get; set; }

        public double ManualValueDispVal
        {
            set
            {
                manualValueDispVal = value;
                // Converts the displayed manual value to internal units for ManualValue.
                if (engUnit != null)
                    manualValue = engUnit.InternalValue(value);
                else
                    manualValue = value;
                Notify("ManualValueDispVal");
            }
            get
            {
                return manualValueDispVal;
            }
        }

        public double ManualValue
        {
            set
            {
                manualValue = value;
                if (engUnit != null)
                    ManualValueDispVal = engUnit.DisplayValue(value);
                else
                    ManualValueDispVal = value;
                // Raises the ManualValueDispVal notice a second time; no notice is raised under
                // the name ManualValue.
                Notify("ManualValueDispVal");
            }
            get
            {
                return manualValue;
            }
        }
        public double ScreenCurtainOpacity
        {
            set
            {
                _screenCurtainOpacity = value;
                // Stored and notified only.
                Notify("ScreenCurtainOpacity");
            }
            get
            {
                return _screenCurtainOpacity;
            }
        }

        public int SelectInstallationSide
        {
            set
            {
                _selectInstallationSide = value;
            }
            get
            {
                return _selectInstallationSide;
            }
        }

        /// <summary>
        /// Finds and sets ExtSensorVal from ReadableExtSensorVal
        /// </summary>
        public void SetExtSensorValFromReadableExtSensorVal()
        {
            // Writes the field directly without a notification, and keeps the old code when the
            // text is not found or its index is beyond the code list.
            if (readableExtSensorVal != null && readableExtSensorValAlternatives.Count > 0)
            {
                int index = readableExtSensorValAlternatives.IndexOf(readableExtSensorVal);
                if (index >= 0 && index < extSensorValAlternatives.Count)
                    extSensorVal = extSensorValAlternatives[index];
            }
        }
        /// <summary>
        /// Finds and sets ReadableExtSensorVal from ExtSensorVal
        /// </summary>
        public void SetReadableExtSensorValFromExtSensorVal()
        {
            if (extSensorVal != null && extSensorValAlternatives.Count > 0)
            {
                int index = extSensorValAlternatives.IndexOf(extSensorVal);
                // Goes through the ReadableExtSensorVal setter, so the view is notified.
                if (index >= 0 && index < readableExtSensorValAlternatives.Count)
                    ReadableExtSensorVal = readableExtSensorValAlternatives[index];
            }
        }

        override public string ToString()
        {
            // Gives the shown name wherever the control is rendered as text.
            return SensorValueNameTranslated;
        }

        private void UpdateChannelAlternatives()
        {
            // Clears and refills the same list instance with the inclusive range and raises no
            // change notice, so a bound view only sees it on a rebind.
            channelAlternatives.Clear();
            for (int i = chMin; i <= chMax; i++)
                channelAlternatives.Add(i);
        }

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public event PropertyChangedEventHandler PropertyChanged;


        //IComponentRunControl members:
        public bool LoadConfiguration(IHierarchicalParameterStg stg)
        {
            // Ignores stg and reports that no configuration was loaded.
            return false;
        }
        //Aquire services and configure plugin during creation.
        public bool AcquireServices(IServiceProvider integrator)
        {
            // InitializeComponent runs only here, so all named controls stay null if this fails or
            // is never called.
            if (integrator != null)
            {
                Integrator = integrator;
                // The localizer must exist before names and texts are set for them to be
                // translated.
                languageManager = LocateService<ILocalizer>();

                InitializeComponent();

                return true;
            }
            else
            {
                Integrator = null;
                languageManager = null;
                return false;
            }
        }

        /// <summary>
        /// Does nothing and reports false.
        /// </summary>
        public bool Start()
        {
            return false;
        }

        /// <summary>
        /// Does nothing and reports false.
        /// </summary>
        public bool Stop()
        {
            return false;
        }

        public bool ReleaseServices()
        {
            // engUnit and the created controls are kept, so conversions go on working after
            // release.
            Integrator = null;
            languageManager = null;
            return true;
        }
    }
}

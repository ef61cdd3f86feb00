/*
 * Backs one row of the sensor alarm panel: the translated value name, its unit, lower and upper
 * alarm limit spinners, and message and audio check boxes. Each limit and each spinner bound is
 * held twice: as an internal value in the *IntVal properties, and as a display value in the
 * operator's unit. Every setter converts to the other form through engUnit. Setup order matters:
 * AcquireServices must run first because it finds the localizer and calls InitializeComponent.
 * Unit must be set before any limit, since its setter creates engUnit. Changed bounds are
 * announced through PropertyChanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;

namespace Lornevia.EquipmentManagement
{
    using System.ComponentModel;

    using Lornevia.CommonAndInterfaces.ManagedInterfaces;
    using Lornevia.CommonAndInterfaces.Interop.GlobalDisplay;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.FormsAndControls.CommonWpfControls;
    using Lornevia.Framework.Base.Interfaces;

    public partial class SensorValueAlarmControl : UserControl, INotifyPropertyChanged, IComponentRunControl
    {
        /// <summary>
        /// The Integrator links up all modules in the component framework
        /// </summary>
        private IServiceProvider Integrator;

        /// <summary>
        /// LanguageManager Handles translations for all strings in the component framework
        /// </summary>
        private ILocalizer languageManager;

        //// sensorValueNameUser contains userDefine sensorValueName, if ="" use translated sensor value name 
        private string sensorValueNameUser = "";

        //// sensorValueNameTranslated (Dynamic) used in GUI contains translated sensor value name and/or user define name 
        private string sensorValueNameTranslated;

        //// sensorValueName contains original sensor value name for translation of value name
        private string sensorValueName;

        /// <summary>
        /// sensor name from DSM 
        /// </summary>
        public string SensorName { get; set; }

        /// <summary>
        /// custom sensorValueName definded by user
        /// </summary>
        public string SensorValueNameUser
        {
            get
            {
                return this.sensorValueNameUser;
            }

            set
            {
                this.sensorValueNameUser = value;
                // Only a non-empty name is passed on, so setting an empty name keeps the current
                // translated text; a null value throws here.
                if (this.sensorValueNameUser.Length > 0)
                {
                    this.SensorValueNameTranslated = this.sensorValueNameUser;
                }
            }
        }

        /// <summary>
        /// translated sensor value name, original or userDefine
        /// </summary>
        public string SensorValueNameTranslated
        {
            get
            {
                return this.sensorValueNameTranslated;
            }

            set
            {
                this.sensorValueNameTranslated = value;
                // A name equal to the localized text of the key counts as no custom name, so
                // sensorValueNameUser is cleared. This needs languageManager to be set, that is,
                // AcquireServices must have found an ILocalizer.
                if (this.sensorValueNameTranslated != this.languageManager.GetString(this.sensorValueName))
                {
                    this.sensorValueNameUser = this.sensorValueNameTranslated;
                }
                else
                {
                    this.sensorValueNameUser = "";
                }
            }
        }

        /// <summary>
        /// original sensor value name KEY to be converted to selected language (text translation file)
        /// </summary>
        public string SensorValueName
        {
            get
            {
                return this.sensorValueName;
            }

            set
            {
                this.sensorValueName = value;
                // A custom name takes precedence: the localized text of the key replaces the shown
                // name only when no user name is set.
                if (this.languageManager != null && this.SensorValueNameUser.Length == 0)
                {
                    this.SensorValueNameTranslated = this.languageManager.GetString(this.sensorValueName);
                }

                if (this.languageManager == null)
                {
                    // Without a localizer the raw key is shown. It is written to the field
                    // directly because the SensorValueNameTranslated setter would call the
                    // localizer.
                    this.sensorValueNameTranslated = value;
                }
            }
        }

        /// <summary>
        /// label Id from DSM
        /// </summary>
        public int LabelId { get; set; }

        /// <summary>
        /// Get MeasurementNo from DSM
        /// </summary>
        public int MeasurementNo { get; set; }

        /// <summary>
        /// Define type of sensor value
        /// </summary>
        public string MeasurementType { get; set; }

        //// measurement unit name internalized, can be adjusted to Imperial/English units if measurement category/type is implemented in future releas
        private string unit = "[m]";

        /// <summary>
        /// internalized unit for display and limit alarms
        /// </summary>
        public string Unit
        {
            get
            {
                return this.unit;
            }

            set
            {
                this.unit = value;
                // The unit code is mapped only on the first assignment. Once engUnit exists, later
                // values are stored as given, without brackets or a new converter.
                if (this.engUnit == null)
                {
                    // gd is null when no Integrator has been set, since LocateService then returns
                    // default.
                    IGlobalDisplayCtrl gd = this.LocateService<IGlobalDisplayCtrl>();
                    // Codes: C means temperature, E equipment dimension and D angle; any other
                    // value falls back to depth. The stored text is then replaced by the
                    // converter's unit in brackets.
                    if (this.unit == "C")
                    {
                        this.engUnit = new EngineeringUnit("Temperature", gd, this.languageManager, "F1"); /*temp*/
                        this.unit = "[" + this.engUnit.Unit + "]";
                    }
                    else if (this.unit == "E")
                    {
                        this.engUnit = new EngineeringUnit("EquipDim", gd, this.languageManager, "F1");
                        this.unit = "[" + this.engUnit.Unit + "]";
                    }
                    else if (this.unit == "D")
                    {
                        this.engUnit = new EngineeringUnit("Angle", gd, this.languageManager, "F1");        /*degree */
                        this.unit = "[" + this.engUnit.Unit + "]";
                    }
                    else
                    {
                        this.engUnit = new EngineeringUnit("Depth", gd, this.languageManager, "F1");    /*meter*/
                        this.unit = "[" + this.engUnit.Unit + "]";
                    }
                }
            }
        }

        /// <summary>
        /// System Unit Converter routine 
        /// </summary>
        protected IEngineeringUnit engUnit;
        
        /// <summary>
        /// measurement sensor group type 
        /// </summary>
        private string sensorGroupType = "";

        /// <summary>
        /// measurement sensor group type, Digital or Analog
        /// </summary>
        public string SensorGroupType
        {
            get
            {
                return this.sensorGroupType;
            }

            set
            {
                this.sensorGroupType = value;
                //// PIR Fix Need for Status sensor with out Unit Control
                if (this.sensorGroupType == "Digital")
                {
                    this.AlarmLimHi.Visibility = Visibility.Collapsed;
                    this.AlarmLimLo.Visibility = Visibility.Collapsed;
                    this.UnitName.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// AlarmLimitHi internal value
        /// </summary>
        private double alarmLimitHiIntVal;

        /// <summary>
        /// AlarmLimitHi converted to udpate AlarmLimHi local unit display value
        /// </summary>
        public double AlarmLimitHiIntVal
        {
            get
            {
                return this.alarmLimitHiIntVal;
            }

            set
            {
                this.alarmLimitHiIntVal = value;
                // Writes the display field directly, so unlike AlarmLimitHi this neither updates
                // AlarmLimitLoMax nor notifies.
                this.alarmLimitHi = this.engUnit.DisplayValue(value);
            }
        }

        /// <summary>
        /// AlarmLimitHi display value
        /// </summary>
        private double alarmLimitHi;

        /// <summary>
        /// AlarmLimitHi display value convert to internal to update leve
        /// </summary>
        public double AlarmLimitHi
        {
            get
            {
                return this.alarmLimitHi;
            }

            set
            {
                this.alarmLimitHi = value;
                // Both forms are kept in step. The new upper limit also becomes the ceiling for
                // the lower limit: setting 40 makes AlarmLimitLoMax 40, and its internal value
                // InternalValue(40).
                this.alarmLimitHiIntVal = this.engUnit.InternalValue(value);
                this.AlarmLimitLoMax = value;
            }
        }

        /// <summary>
        /// AlarmLimitHiMin internal value
        /// </summary>
        private double alarmLimitHiMinIntVal;

        /// <summary>
        /// AlarmLimitHiMin convert to display to update AlarmLimitHiMin
        /// </summary>
        public double AlarmLimitHiMinIntVal
        {
            get
            {
                return this.alarmLimitHiMinIntVal;
            }

            set
            {
                this.alarmLimitHiMinIntVal = value;
                // Goes through the AlarmLimitHiMin setter, so the internal value is recomputed
                // from the converted display value and listeners are notified.
                this.AlarmLimitHiMin = this.engUnit.DisplayValue(value);
            }
        }

        /// <summary>
        /// AlarmLimitHiMin display value
        /// </summary>
        private double alarmLimitHiMin;

        /// <summary>
        /// AlarmLimitHiMin
        /// </summary>
        public double AlarmLimitHiMin
        {
            get
            {
                return this.alarmLimitHiMin;
            }

            set
            {
                this.alarmLimitHiMin = value;
                this.alarmLimitHiMinIntVal = this.engUnit.InternalValue(value);
                this.Notify("AlarmLimitHiMin");
            }
        }

        /// <summary>
        /// Set value for AlarmLimitHiMax internal value
        /// </summary>
        private double alarmLimitHiMaxIntVal = 100;

        /// <summary>
        /// convert to display AlarmLimitHiMax 
        /// </summary>
        public double AlarmLimitHiMaxIntVal
        {
            get
            {
                return this.alarmLimitHiMaxIntVal;
            }

            set
            {
                this.alarmLimitHiMaxIntVal = value;
                this.AlarmLimitHiMax = this.engUnit.DisplayValue(value);
            }
        }

        /// <summary>
        /// Set value for AlarmLimitHiMax display
        /// </summary>
        private double alarmLimitHiMax = 100;

        /// <summary>
        /// AlarmLimitHiMax local unit
        /// </summary>
        public double AlarmLimitHiMax
        {
            get
            {
                return this.alarmLimitHiMax;
            }

            set
            {
                this.alarmLimitHiMax = value;
                this.alarmLimitHiMaxIntVal = this.engUnit.InternalValue(value);
                this.Notify("AlarmLimitHiMax");
            }
        }

        /// <summary>
        /// AlarmLimitLo internal value
        /// </summary>
        private double alarmLimitLoIntVal;

        /// <summary>
        /// Set AlarmLimitLo used when other value than internal, update display 
        /// </summary>
        public double AlarmLimitLoIntVal
        {
            get
            {
                return this.alarmLimitLoIntVal;
            }

            set
            {
                this.alarmLimitLoIntVal = value;
                // As with the high limit, this bypasses the AlarmLimitLo setter, so the upper
                // spinner's floor (AlarmLimitHiMin) keeps its old value.
                this.alarmLimitLo = this.engUnit.DisplayValue(value);
            }
        }

        /// <summary>
        /// AlarmLimitLo display value
        /// </summary>
        private double alarmLimitLo;

        /// <summary>
        /// Set AlarmLimitLo used when other value than internal, update display 
        /// </summary>
        public double AlarmLimitLo
        {
            get
            {
                return this.alarmLimitLo;
            }

            set
            {
                this.alarmLimitLo = value;
                this.alarmLimitLoIntVal = this.engUnit.InternalValue(value);
                // Mirror of AlarmLimitHi: the new lower limit becomes the floor of the upper limit
                // via AlarmLimitHiMin, which notifies.
                this.AlarmLimitHiMin = value;
            }
        }

        /// <summary>
        /// AlarmLimitLoMin internal value
        /// </summary>
        private double alarmLimitLoMinIntVal;

        /// <summary>
        /// convert to display value and udpate 
        /// </summary>
        public double AlarmLimitLoMinIntVal
        {
            get
            {
                return this.alarmLimitLoMinIntVal;
            }

            set
            {
                this.alarmLimitLoMinIntVal = value;
                this.AlarmLimitLoMin = this.engUnit.DisplayValue(value);
            }
        }

        /// <summary>
        /// AlarmLimitLoMin display value
        /// </summary>
        private double alarmLimitLoMin;

        /// <summary>
        /// Alarm limit Lo Min
        /// </summary>
        public double AlarmLimitLoMin
        {
            get
            {
                return this.alarmLimitLoMin;
            }

            set
            {
                this.alarmLimitLoMin = value;
                this.alarmLimitLoMinIntVal = this.engUnit.InternalValue(value);
                this.Notify("AlarmLimitLoMin");
            }
        }

        /// <summary>
        /// Alarm limit Lo Max Intenal value
        /// </summary>
        private double alarmLimitLoMaxIntVal = 100;

        /// <summary>
        /// Alarm limit Lo Max Intenal value convert to displ6ay value to update
        /// </summary>
        public double AlarmLimitLoMaxIntVal
        {
            get
            {
                return this.alarmLimitLoMaxIntVal;
            }

            set
            {
                this.alarmLimitLoMaxIntVal = value;
                this.AlarmLimitLoMax = this.engUnit.DisplayValue(value);
            }
        }

        /// <summary>
        /// Set AlarmLimitLo local unit value as internal and update  
        /// </summary>
        private double alarmLimitLoMax = 100;

        /// <summary>
        /// Alarm limit Lo Max
        /// </summary>
        public double AlarmLimitLoMax
        {
            get
            {
                return this.alarmLimitLoMax;
            }

            set
            {
                this.alarmLimitLoMax = value;
                this.alarmLimitLoMaxIntVal = this.engUnit.InternalValue(value);
                this.Notify("AlarmLimitLoMax");
            }
        }

        /// <summary>
        /// Alarm Message enabled/disabled
        /// </summary>
        public int AlarmMessage { get; set; }

        /// <summary>
        /// Alarm Audio enabled/disabled
        /// </summary>
        public int AlarmAudio { get; set; }

        private double screenCurtainOpacity;

        /// <summary>
        /// Used to make parts of the dialog disappear eg. When setting CZ
        /// </summary>
        public double ScreenCurtainOpacity
        {
            get
            {
                return this.screenCurtainOpacity;
            }

            set
            {
                this.screenCurtainOpacity = value;
                this.Notify("ScreenCurtainOpacity");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SensorValueAlarmControl()
        {
        }
        #region Helpers

        /// <summary>
        /// Helper method locates a service in the framework
        /// </summary>
        /// <typeparam name="T">The type of the desired service</typeparam>
        /// <returns>A reference of type T, returns null if service not found</returns>
        public T LocateService<T>()
        {
            // Without an Integrator, default(T) is returned, which is null for the interface
            // services requested here.
            if (this.Integrator != null)
            {
                return (T)this.Integrator.GetService(typeof(T));
            }

            return default(T);
        }

        /// <summary>
        /// Notify method informs about which parameter is changed
        /// </summary>
        /// <param name="propName"></param>
        protected void Notify(string propName)
        {
            // If somebody is listening, update
            if (this.PropertyChanged != null)
            {
                // Raised only when there are subscribers. Only AlarmLimitHiMin, AlarmLimitLoMin,
                // AlarmLimitLoMax and ScreenCurtainOpacity call this.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Event used for notifying changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged; 
        #endregion
        #region IComponentRunControl Members

        public bool LoadConfiguration(IHierarchicalParameterStg stg)
        {
            // Only AcquireServices and ReleaseServices are supported; LoadConfiguration, Start and
            // Stop always throw.
            throw new NotSupportedException();
        }

        public bool AcquireServices(IServiceProvider integrator)
        {
            this.Integrator = integrator;
            // languageManager stays null when no ILocalizer is registered; among the name setters,
            // only SensorValueName handles that case.
            this.languageManager = this.LocateService<ILocalizer>();

            // InitializeComponent runs here rather than in the constructor, so the XAML elements
            // are null until services are acquired.
            this.InitializeComponent();
            return true;
        }

        public bool Start()
        {
            throw new NotSupportedException();
        }

        public bool Stop()
        {
            throw new NotSupportedException();
        }

        public bool ReleaseServices()
        {
            // Clears the service references but keeps engUnit. A later SensorValueName assignment
            // then shows the raw key.
            this.Integrator = null;
            this.languageManager = null;
            return true;
        }
        #endregion

    }
}

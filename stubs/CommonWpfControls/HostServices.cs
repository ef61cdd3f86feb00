/*
 * Stand-ins for the host application's services and data types that the plug-in uses: the
 * localizer, the window manager's top bar, display units, the sensor value event data, and the
 * fishing gear settings service that reads and writes the trawl parameters through the parameter
 * server.
 */
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.Interop.GlobalDisplay;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear;
using Lornevia.Framework.Parameter.Interop;
using Lornevia.MenuManagement;

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    public interface ILocalizer
    {
        string GetString(string key);
    }

    public interface IWindowManager
    {
        ITopBar TopBar { get; }
    }

    public interface ITopBar
    {
        ITopBarValues TopBarValues { get; }
    }

    public interface ITopBarValues
    {
        void RegisterItem(IMenuItemNode item);

        void UnRegisterItem(IMenuItemNode item);
    }
}

namespace Lornevia.MenuManagement
{
    public interface IMenuItemNode
    {
        string ItemName { get; }
    }

    /// <summary>A value shown in the host's top bar.</summary>
    public class TopValueItem : IMenuItemNode
    {
        public enum ValueType
        {
            Number
        }

        public enum UnitType
        {
            Degree
        }

        public TopValueItem(string itemName, string itemPath, ValueType valueType, UnitType unitType, bool isVisible)
        {
            ItemName = itemName;
            IsVisible = isVisible;
        }

        public string ItemName { get; private set; }

        public bool IsVisible { get; set; }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.GlobalDisplay
{
    /// <summary>The host's display settings; the stand-in displays metric units.</summary>
    public interface IGlobalDisplayCtrl
    {
    }
}

namespace Lornevia.CommonAndInterfaces.Utility
{
    public interface IEngineeringUnit
    {
        string Unit { get; }

        double DisplayValue(double internalValue);

        double InternalValue(double displayValue);
    }

    /// <summary>Converts a quantity between internal (metric) and display units; metric display here.</summary>
    public class EngineeringUnit : IEngineeringUnit
    {
        private static readonly Dictionary<string, string> MetricUnits = new Dictionary<string, string>
        {
            { "Depth", "m" },
            { "EquipDim", "m" },
            { "Temperature", "°C" },
            { "Angle", "°" }
        };

        public EngineeringUnit(string quantity, IGlobalDisplayCtrl globalDisplayCtrl, ILocalizer localizer, string format)
        {
            Unit = MetricUnits[quantity];
        }

        public string Unit { get; private set; }

        public double DisplayValue(double internalValue)
        {
            return internalValue;
        }

        public double InternalValue(double displayValue)
        {
            return displayValue;
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop
{
    public enum SensorDataBoolean
    {
        False = 0,
        True = 1
    }
}

namespace Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear
{
    public class SensorValuesChangedArgs : EventArgs
    {
        public SensorValuesChangedArgs(string sensorName, string sensorValueName, double sensorValue, int quality)
        {
            SensorName = sensorName;
            SensorValueName = sensorValueName;
            SensorValue = sensorValue;
            Quality = quality;
        }

        public string SensorName { get; set; }

        public string SensorValueName { get; private set; }

        public double SensorValue { get; private set; }

        public int Quality { get; private set; }
    }

    public class RangeValue
    {
        public double Value { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }

    public class TrawlSettings
    {
        public RangeValue ManualTrawlOpening { get; set; }

        public bool TrawlOpeningManual { get; set; }

        public RangeValue ManualDistance2Trawl { get; set; }

        public bool Distance2TrawlManual { get; set; }
    }
}

namespace Lornevia.CommonAndInterfaces.TopsideApiInterfaces
{
    public interface IFishingGearSettings
    {
        event Action<TrawlSettings> TrawlInfoDataChanged;

        TrawlSettings TrawlSettings { get; set; }
    }

    /// <summary>
    /// The host's fishing gear settings service: the four trawl parameters of the fishing gear
    /// manager, read and written through the parameter server.
    /// </summary>
    public class FishingGearSettings : IFishingGearSettings
    {
        private const string ManualTrawlOpening = "ManualTrawlOpening";
        private const string TrawlOpeningManual = "TrawlOpeningManual";
        private const string ManualDistance2Trawl = "ManualDistance2Trawl";
        private const string Distance2TrawlManual = "Distance2TrawlManual";
        private static readonly string Prefix = "Local/" + EKText.FishingGearManagerString + "/";

        private readonly IParameterServerDN parameterServer;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private bool subscribed;

        public FishingGearSettings(IParameterServerDN parameterServer)
        {
            this.parameterServer = parameterServer;
        }

        public event Action<TrawlSettings> TrawlInfoDataChanged;

        public TrawlSettings TrawlSettings
        {
            get
            {
                Subscribe();
                lock (values)
                {
                    return new TrawlSettings
                    {
                        ManualTrawlOpening = Range(ManualTrawlOpening),
                        TrawlOpeningManual = (bool)values[TrawlOpeningManual],
                        ManualDistance2Trawl = Range(ManualDistance2Trawl),
                        Distance2TrawlManual = (bool)values[Distance2TrawlManual]
                    };
                }
            }

            set
            {
                int returnValue;
                parameterServer.SetParameterNC_r(Prefix + ManualTrawlOpening, value.ManualTrawlOpening.Value, out returnValue);
                parameterServer.SetParameterNC_r(Prefix + TrawlOpeningManual, value.TrawlOpeningManual, out returnValue);
                parameterServer.SetParameterNC_r(Prefix + ManualDistance2Trawl, value.ManualDistance2Trawl.Value, out returnValue);
                parameterServer.SetParameterNC_r(Prefix + Distance2TrawlManual, value.Distance2TrawlManual, out returnValue);
            }
        }

        private void Subscribe()
        {
            if (subscribed)
            {
                return;
            }

            subscribed = true;
            foreach (string name in new[] { ManualTrawlOpening, TrawlOpeningManual, ManualDistance2Trawl, Distance2TrawlManual })
            {
                int cookie = 0;
                int error = 0;
                parameterServer.GetParameter_r(Prefix + name, new TrawlParameterSubscriber(this, name), ref cookie, ref error);
            }
        }

        private void Store(string name, object value, bool fromServer)
        {
            lock (values)
            {
                values[name] = value;
            }

            Action<TrawlSettings> handlers = TrawlInfoDataChanged;
            if (fromServer && handlers != null)
            {
                handlers(TrawlSettings);
            }
        }

        private RangeValue Range(string name)
        {
            return new RangeValue
            {
                Value = (double)values[name],
                Minimum = (double)values[name + "/Minimum"],
                Maximum = (double)values[name + "/Maximum"]
            };
        }

        /// <summary>Receives one trawl parameter's attributes and values.</summary>
        private class TrawlParameterSubscriber : IParameterSubscriber2
        {
            private readonly FishingGearSettings settings;
            private readonly string name;
            private bool initialized;

            public TrawlParameterSubscriber(FishingGearSettings settings, string name)
            {
                this.settings = settings;
                this.name = name;
            }

            public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
            {
                settings.Store(name, vPar, initialized);
                initialized = true;
            }

            public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
            {
                settings.Store(name + "/" + bstrAttribName, vAttribValue, false);
            }
        }
    }
}

/*
 * Holds the initial, minimum, maximum and default values of a parameter as int or as double.
 * Subclasses fill them by passing their XML node to the protected SetParmeterValues.
 */
namespace Lornevia.EquipmentManagement
{
    using System;
    using System.Globalization;
    using System.Xml;

    using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;

    //In Sonar instrument param translation from Integer to Display and TextField

    public class ParmeterValueIntBase
    {
        public int initialValue
        {
            get;
            set;
        }

        public int minimumValue
        {
            get;
            set;
        }

        public int maximumValue
        {
            get;
            set;
        }

        public int defaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// All four attributes are required. A missing one throws NullReferenceException and a
        /// non-numeric one throws FormatException, leaving the properties assigned before it
        /// already set. Nothing checks that minimum ≤ initial ≤ maximum.
        /// </summary>
        protected void SetParmeterValues(XmlNode ParameterNode)
        {
            this.initialValue = Convert.ToInt32(ParameterNode.Attributes["initialValue"].InnerText);
            this.minimumValue = Convert.ToInt32(ParameterNode.Attributes["minimumValue"].InnerText);
            this.maximumValue = Convert.ToInt32(ParameterNode.Attributes["maximumValue"].InnerText);
            this.defaultValue = Convert.ToInt32(ParameterNode.Attributes["defaultValue"].InnerText);
        }
    }

    public class ParmeterValueDoubleBase
    {
        public double initialValue
        {
            get;
            set;
        }

        public double minimumValue
        {
            get;
            set;
        }

        public double maximumValue
        {
            get;
            set;
        }

        public double defaultValue
        {
            get;
            set;
        }

        protected void SetParmeterValues(XmlNode ParameterNode)
        {
            this.initialValue = Convert.ToDouble(ParameterNode.Attributes["initialValue"].InnerText, CultureInfo.InvariantCulture);
            this.minimumValue = Convert.ToDouble(ParameterNode.Attributes["minimumValue"].InnerText, CultureInfo.InvariantCulture);
            this.maximumValue = Convert.ToDouble(ParameterNode.Attributes["maximumValue"].InnerText, CultureInfo.InvariantCulture);
            this.defaultValue = Convert.ToDouble(ParameterNode.Attributes["defaultValue"].InnerText, CultureInfo.InvariantCulture);
        }
    }

    public class SensorValue : ParmeterValueDoubleBase
    {
        public SensorValue(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class Quality : ParmeterValueIntBase
    {
        public Quality(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class Interference : ParmeterValueIntBase
    {
        public Interference(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class SignalLevel : ParmeterValueDoubleBase
    {
        public SignalLevel(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class NoiseLevel : ParmeterValueDoubleBase
    {
        public NoiseLevel(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class Gain : ParmeterValueIntBase
    {
        public Gain(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class Cable : ParmeterValueIntBase
    {
        public Cable(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class Error : ParmeterValueIntBase
    {
        public Error(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class Offset : ParmeterValueDoubleBase
    {
        public Offset(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class Channel : ParmeterValueIntBase
    {
        public Channel(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class RateValue : ParmeterValueDoubleBase
    {
        public RateValue(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }

    public class StateTimeMinutes : ParmeterValueIntBase
    {
        public StateTimeMinutes(XmlNode ParameterNode)
        {
            SetParmeterValues(ParameterNode);
        }
    }
}

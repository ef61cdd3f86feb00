/*
 * Holds the initial, minimum, maximum and default values of a parameter as int or as double.
 * Subclasses fill them by passing their XML node to the protected SetParmeterValues.
 */
namespace Lornevia.EquipmentManagement
{
    using System;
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
            this.initialValue = Convert.ToDouble(ParameterNode.Attributes["initialValue"].InnerText);
            this.minimumValue = Convert.ToDouble(ParameterNode.Attributes["minimumValue"].InnerText);
            this.maximumValue = Convert.ToDouble(ParameterNode.Attributes["maximumValue"].InnerText);
            this.defaultValue = Convert.ToDouble(ParameterNode.Attributes["defaultValue"].InnerText);
        }
    }
}

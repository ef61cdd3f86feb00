/*
 * Stand-ins for the host framework's base services: the message log, the component life cycle,
 * the service provider (Integrator) that hands services to components and forms, and the XML
 * storage that forms read and write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;

namespace Lornevia.Framework.Base.Interfaces
{
    public enum MessageType
    {
        Error
    }

    /// <summary>Configuration storage handed to a component; the stand-in keeps none.</summary>
    public interface IHierarchicalParameterStg
    {
    }

    public interface IComponentRunControl
    {
        bool LoadConfiguration(IHierarchicalParameterStg stg);
        bool AcquireServices(IServiceProvider integrator);
        bool Start();
        bool Stop();
        bool ReleaseServices();
    }
}

namespace Lornevia.Framework.Base.MessageLog
{
    using Lornevia.Framework.Base.Interfaces;

    /// <summary>Writes each message as one line to Output (the console unless set).</summary>
    public static class MsgLog
    {
        private static readonly object writeLock = new object();

        public static TextWriter Output { get; set; } = Console.Out;

        public static void LogDebugMessage(string message)
        {
            Write("Debug: " + message);
        }

        public static void LogExMessage(string message, Exception exception, MessageType messageType, bool log)
        {
            Write(messageType + ": " + message + ": " + exception.Message);
        }

        public static void LogOperationalAlarmMessageById(string alarmId, string source, string text, bool message, bool audio)
        {
            Write("Alarm " + alarmId + ": " + text + (message ? " (message)" : "") + (audio ? " (audio)" : ""));
        }

        private static void Write(string line)
        {
            lock (writeLock)
            {
                Output.WriteLine(line);
            }
        }
    }
}

namespace Lornevia.Framework.Base
{
    /// <summary>The service provider that links components and forms to the host's services.</summary>
    public class Integrator : IServiceProvider, IFormService
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type serviceType, object service)
        {
            services[serviceType] = service;
        }

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
    }
}

namespace Lornevia.Framework.Base.Storage
{
    public class XmlStructuredStorage
    {
        private readonly XmlDocument document;

        private XmlStructuredStorage(XmlDocument document)
        {
            this.document = document;
        }

        public static XmlStructuredStorage CreateFromString(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return new XmlStructuredStorage(document);
        }

        /// <summary>The root element.</summary>
        public XmlNode CurrentNode
        {
            get { return document.DocumentElement; }
        }

        public string Save()
        {
            return document.OuterXml;
        }
    }
}

/*
 * Stand-ins for the host framework's client side of the parameter system: proxies that a form
 * subscribes through a proxy set. A proxy reports the parameter's attributes and first value,
 * each later value from the server, a value the user asks for (SetValue) and its confirmation
 * once accepted and written to the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.Framework.Parameter.Interfaces;
using Lornevia.Framework.Parameter.Interop;

namespace Lornevia.Framework.Parameter.Interfaces
{
    public enum ChangeType
    {
        Attributes,
        InitialValueChange,
        ChangedByServer,
        AcceptValueRequeste_FromUi,
        FinalValueConfirmed
    }

    public class ParameterAttribute
    {
        public ParameterAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class ValueChangeEventArgs : EventArgs
    {
        public ChangeType changeType;
        public object parameterValue;
        public IDictionary<string, ParameterAttribute> Attributes;
    }

    public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);

    public static class ParameterText
    {
        public static class ParamAttributes
        {
            public const string Minimum = "Minimum";
            public const string Maximum = "Maximum";
        }
    }
}

namespace Lornevia.Framework.Parameter.User
{
    public abstract class ParameterProxy : IParameterSubscriber2
    {
        private readonly Dictionary<string, ParameterAttribute> attributes = new Dictionary<string, ParameterAttribute>();
        private IParameterServerDN parameterServer;
        private string path;
        private int cookie;
        private bool initialized;

        public event ValueChangeEventHandler ValueChangeEvent;

        public string Name { get; private set; }

        protected object ServerValue { get; private set; }

        protected object RequestedValue { get; set; }

        public ParameterProxy Initialize(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>Writes the requested value to the server and confirms it.</summary>
        public void AcceptChanges()
        {
            if (RequestedValue != null && parameterServer != null)
            {
                object value = RequestedValue;
                RequestedValue = null;
                int returnValue;
                parameterServer.SetParameterNC_r(path, value, out returnValue);
            }

            Raise(ChangeType.FinalValueConfirmed, ServerValue);
        }

        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            ServerValue = vPar;
            if (!initialized)
            {
                initialized = true;
                Raise(ChangeType.Attributes, vPar);
                Raise(ChangeType.InitialValueChange, vPar);
            }
            else
            {
                Raise(ChangeType.ChangedByServer, vPar);
            }
        }

        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
            attributes[bstrAttribName] = new ParameterAttribute(vAttribValue);
        }

        internal void Subscribe(IParameterServerDN parameterServer, string prefix)
        {
            this.parameterServer = parameterServer;
            path = prefix + "/" + Name;
            int error = 0;
            parameterServer.GetParameter_r(path, this, ref cookie, ref error);
        }

        internal void Unsubscribe()
        {
            if (parameterServer != null)
            {
                parameterServer.Unsubscribe(cookie);
                parameterServer = null;
            }
        }

        protected void Raise(ChangeType changeType, object value)
        {
            ValueChangeEventHandler handlers = ValueChangeEvent;
            if (handlers != null)
            {
                handlers(this, new ValueChangeEventArgs { changeType = changeType, parameterValue = value, Attributes = attributes });
            }
        }
    }

    public class ParameterProxy<T> : ParameterProxy
    {
        public T GetValue()
        {
            object value = RequestedValue ?? ServerValue;
            return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SetValue(T value)
        {
            RequestedValue = value;
            Raise(ChangeType.AcceptValueRequeste_FromUi, value);
        }
    }

    public class IntParameterProxy : ParameterProxy<int>
    {
    }

    public class DoubleParameterProxy : ParameterProxy<double>
    {
    }

    public class BoolParameterProxy : ParameterProxy<bool>
    {
    }

    public class ParameterProxySet
    {
        private readonly IParameterServerDN parameterServer;
        private readonly List<ParameterProxy> proxies = new List<ParameterProxy>();

        public ParameterProxySet(IParameterServerDN parameterServer)
        {
            this.parameterServer = parameterServer;
        }

        public void Add(ParameterProxy proxy)
        {
            proxies.Add(proxy);
        }

        /// <summary>Subscribes each proxy under prefix/name.</summary>
        public void Subscribe(string prefix)
        {
            foreach (ParameterProxy proxy in proxies)
            {
                proxy.Subscribe(parameterServer, prefix);
            }
        }

        public void Unsubscribe()
        {
            foreach (ParameterProxy proxy in proxies)
            {
                proxy.Unsubscribe();
            }
        }

        public void Terminate()
        {
            proxies.Clear();
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using Lornevia.Framework.Parameter.User;

    /// <summary>A string proxy whose texts a form shows through the localizer.</summary>
    public class WpfStringParameter : ParameterProxy<string>
    {
        private ILocalizer localizer;

        public WpfStringParameter(ILocalizer localizer)
        {
            this.localizer = localizer;
        }

        public void InitializeLocalizer(ILocalizer localizer)
        {
            this.localizer = localizer;
        }
    }
}

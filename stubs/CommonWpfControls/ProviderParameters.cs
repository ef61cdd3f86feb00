/*
 * Stand-ins for the host framework's provider side of the parameter system: the typed parameters
 * a component owns and the component base that registers them with the parameter server under
 * Local/<ComponentName>/<ParameterName> when it acquires its services.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Lornevia.Framework.Base.Interfaces;
using Lornevia.Framework.Interop.Parameter;
using Lornevia.Framework.Parameter.Interop;

namespace Lornevia.Framework.Interop.Parameter
{
    public class ParameterChangedEventArgs : EventArgs
    {
        public ParameterChangedEventArgs(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}

namespace Lornevia.Framework.Parameter.Provider
{
    public abstract class ParameterBase
    {
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        public string Name { get; private set; }

        public ulong Time { get; protected set; }

        public abstract object ObjectValue { get; }

        public IDictionary<string, object> Attributes
        {
            get { return attributes; }
        }

        internal ParameterProviderComponentBase Owner { get; set; }

        /// <summary>Set by the parameter server while the parameter is registered.</summary>
        internal Action<ParameterBase> Published { get; set; }

        public void SetAttribute(string name, object value)
        {
            attributes[name] = value;
        }

        /// <summary>A client's write: sets the value, then raises the owner's ParameterChanged.</summary>
        internal void SetFromClient(object value)
        {
            SetObjectValue(value);
            if (Owner != null)
            {
                Owner.RaiseParameterChanged(this);
            }
        }

        protected abstract void SetObjectValue(object value);

        protected void Init(string name)
        {
            Name = name;
        }

        protected void Publish(ulong time)
        {
            Time = time;
            Action<ParameterBase> published = Published;
            if (published != null)
            {
                published(this);
            }
        }

        public override string ToString()
        {
            return Convert.ToString(ObjectValue, CultureInfo.InvariantCulture);
        }
    }

    public class Parameter<T> : ParameterBase
    {
        private T value;

        public T Value
        {
            get { return value; }
            set { TimedUpdate(value, (ulong)DateTime.Now.ToFileTime()); }
        }

        public override object ObjectValue
        {
            get { return value; }
        }

        public void TimedUpdate(T value, ulong time)
        {
            this.value = value;
            Publish(time);
        }

        protected override void SetObjectValue(object value)
        {
            Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected Parameter<T> Init(string name, string description, T value)
        {
            Init(name);
            this.value = value;
            return this;
        }
    }

    /// <summary>A parameter whose value may be given a range; without one it spans its type.</summary>
    public class RangeParameter<T> : Parameter<T>
    {
        protected RangeParameter(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; private set; }

        public T MaxValue { get; private set; }

        public ParameterBase Initialize(string name, string description, T value)
        {
            return Init(name, description, value);
        }

        public ParameterBase Initialize(string name, string description, T initialValue, T minimumValue, T maximumValue, T defaultValue)
        {
            MinValue = minimumValue;
            MaxValue = maximumValue;
            SetAttribute("Minimum", minimumValue);
            SetAttribute("Maximum", maximumValue);
            SetAttribute("Default", defaultValue);
            return Init(name, description, initialValue);
        }
    }

    public class IntParameter : RangeParameter<int>
    {
        public IntParameter()
            : base(int.MinValue, int.MaxValue)
        {
        }

        public static implicit operator int(IntParameter parameter)
        {
            return parameter.Value;
        }
    }

    public class DoubleParameter : RangeParameter<double>
    {
        public DoubleParameter()
            : base(double.MinValue, double.MaxValue)
        {
        }

        public static implicit operator double(DoubleParameter parameter)
        {
            return parameter.Value;
        }
    }

    public class StringParameter : Parameter<string>
    {
        public ParameterBase Initialize(string name, string description, string value)
        {
            return Init(name, description, value);
        }

        public static implicit operator string(StringParameter parameter)
        {
            return parameter.Value;
        }
    }

    public class BoolParameter : Parameter<bool>
    {
        public ParameterBase Initialize(string name, string description, bool value)
        {
            return Init(name, description, value);
        }
    }

    /// <summary>A list or history parameter; its value is the array of its elements.</summary>
    public class CollectionParameter<T> : ParameterBase
    {
        private readonly Queue<T> elements = new Queue<T>();

        public int Count
        {
            get { return elements.Count; }
        }

        public int Length
        {
            get { return elements.Count; }
        }

        public override object ObjectValue
        {
            get { return elements.ToArray(); }
        }

        public ParameterBase Initialize(string name, string description, T[] values)
        {
            Init(name);
            foreach (T value in values)
            {
                elements.Enqueue(value);
            }

            return this;
        }

        public void Enqueue(T value)
        {
            elements.Enqueue(value);
        }

        public T Dequeue()
        {
            return elements.Dequeue();
        }

        protected override void SetObjectValue(object value)
        {
            throw new NotSupportedException("A list parameter is written by its provider only");
        }
    }

    public class IntQueueParameter : CollectionParameter<int>
    {
    }

    public class DoubleQueueParameter : CollectionParameter<double>
    {
    }

    public class LongLongQueueParameter : CollectionParameter<ulong>
    {
    }

    public class StringListParameter : CollectionParameter<string>
    {
        public void Add(string value)
        {
            Enqueue(value);
        }
    }

    public abstract class ParameterProviderComponentBase : IComponentRunControl
    {
        private readonly List<ParameterBase> parameters = new List<ParameterBase>();
        private IParameterServerDN parameterServer;

        public string ComponentName { get; set; }

        public string ComponentDescription { get; set; }

        public int ComponentId { get; set; }

        public IServiceProvider Integrator { get; private set; }

        /// <summary>Raised when a client writes one of this component's parameters.</summary>
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged;

        public bool LoadConfiguration(IHierarchicalParameterStg stg)
        {
            return OnLoadConfiguration();
        }

        public bool AcquireServices(IServiceProvider integrator)
        {
            Integrator = integrator;
            parameterServer = integrator == null ? null : integrator.GetService(typeof(IParameterServerDN)) as IParameterServerDN;
            foreach (ParameterBase parameter in parameters)
            {
                Register(parameter);
            }

            return OnAcquireServices();
        }

        public bool Start()
        {
            return OnStart();
        }

        public bool Stop()
        {
            return OnStop();
        }

        /// <summary>Releases this component, its children, and its parameters' registrations.</summary>
        public bool ReleaseServices()
        {
            bool released = OnReleaseServices();
            foreach (object child in GetChildren())
            {
                ParameterProviderComponentBase component = child as ParameterProviderComponentBase;
                if (component != null)
                {
                    component.ReleaseServices();
                }
            }

            Unregister();
            parameterServer = null;
            return released;
        }

        public void CleanupParameters()
        {
            Unregister();
            parameters.Clear();
        }

        protected void Add(ParameterBase parameter)
        {
            parameter.Owner = this;
            parameters.Add(parameter);
            Register(parameter);
        }

        protected virtual bool OnLoadConfiguration()
        {
            return true;
        }

        protected virtual bool OnAcquireServices()
        {
            return true;
        }

        protected virtual bool OnReleaseServices()
        {
            return true;
        }

        protected virtual bool OnStart()
        {
            return true;
        }

        protected virtual bool OnStop()
        {
            return true;
        }

        protected virtual IEnumerable GetChildren()
        {
            return new object[0];
        }

        internal void RaiseParameterChanged(ParameterBase parameter)
        {
            EventHandler<ParameterChangedEventArgs> handlers = ParameterChanged;
            if (handlers != null)
            {
                handlers(this, new ParameterChangedEventArgs(parameter.Name, parameter.ObjectValue));
            }
        }

        private void Register(ParameterBase parameter)
        {
            if (parameterServer != null)
            {
                parameterServer.Register("Local/" + ComponentName + "/" + parameter.Name, parameter);
            }
        }

        private void Unregister()
        {
            if (parameterServer != null)
            {
                foreach (ParameterBase parameter in parameters)
                {
                    parameterServer.Unregister("Local/" + ComponentName + "/" + parameter.Name, parameter);
                }
            }
        }
    }
}

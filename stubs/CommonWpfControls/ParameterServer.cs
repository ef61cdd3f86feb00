/*
 * Stand-in for the host's parameter server: providers register their parameters by path, clients
 * subscribe to a path with a cookie and are told of each new value, and a client's write reaches
 * the provider's parameter and raises the providing component's ParameterChanged.
 */
using System;
using System.Collections.Generic;
using Lornevia.Framework.Parameter.Provider;

namespace Lornevia.Framework.Parameter.Interop
{
    public interface IParameterSubscriber2
    {
        void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam);

        void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam);
    }

    public interface IParameterServerDN
    {
        /// <summary>Subscribes: the subscriber is given the attributes and the value at once, then each new value.</summary>
        void GetParameter_r(string name, IParameterSubscriber2 subscriber, ref int cookie, ref int error);

        void SetParameter_r(string name, object value, IParameterSubscriber2 subscriber, out int error, out int cookie);

        void SetParameterNC_r(string name, object value, out int returnValue);

        void Unsubscribe(int cookie);

        void Register(string name, ParameterBase parameter);

        void Unregister(string name, ParameterBase parameter);
    }

    public class ParameterServer : IParameterServerDN
    {
        public const int NoError = 0;
        public const int UnknownParameter = 1;
        public const int InvalidValue = 2;

        private readonly object serverLock = new object();
        private readonly Dictionary<string, ParameterBase> parameters = new Dictionary<string, ParameterBase>();
        private readonly Dictionary<int, KeyValuePair<string, IParameterSubscriber2>> subscriptions = new Dictionary<int, KeyValuePair<string, IParameterSubscriber2>>();
        private int lastCookie;

        public void Register(string name, ParameterBase parameter)
        {
            lock (serverLock)
            {
                parameters[name] = parameter;
            }

            parameter.Published = published => Notify(name, published);
        }

        public void Unregister(string name, ParameterBase parameter)
        {
            lock (serverLock)
            {
                ParameterBase registered;
                if (parameters.TryGetValue(name, out registered) && registered == parameter)
                {
                    parameters.Remove(name);
                    parameter.Published = null;
                }
            }
        }

        public void GetParameter_r(string name, IParameterSubscriber2 subscriber, ref int cookie, ref int error)
        {
            ParameterBase parameter = Find(name);
            if (parameter == null)
            {
                error = UnknownParameter;
                return;
            }

            lock (serverLock)
            {
                cookie = ++lastCookie;
                subscriptions[cookie] = new KeyValuePair<string, IParameterSubscriber2>(name, subscriber);
            }

            error = NoError;
            foreach (KeyValuePair<string, object> attribute in new List<KeyValuePair<string, object>>(parameter.Attributes))
            {
                subscriber.NotifyAttributeChanged(cookie, attribute.Key, attribute.Value, null);
            }

            subscriber.NotifyValueChanged(cookie, parameter.ObjectValue, parameter.Time, null);
        }

        public void SetParameter_r(string name, object value, IParameterSubscriber2 subscriber, out int error, out int cookie)
        {
            cookie = 0;
            SetParameterNC_r(name, value, out error);
        }

        public void SetParameterNC_r(string name, object value, out int returnValue)
        {
            ParameterBase parameter = Find(name);
            if (parameter == null)
            {
                returnValue = UnknownParameter;
                return;
            }

            try
            {
                parameter.SetFromClient(value);
                returnValue = NoError;
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException || exception is NotSupportedException)
            {
                returnValue = InvalidValue;
            }
        }

        public void Unsubscribe(int cookie)
        {
            lock (serverLock)
            {
                subscriptions.Remove(cookie);
            }
        }

        private ParameterBase Find(string name)
        {
            lock (serverLock)
            {
                ParameterBase parameter;
                parameters.TryGetValue(name, out parameter);
                return parameter;
            }
        }

        private void Notify(string name, ParameterBase parameter)
        {
            List<KeyValuePair<int, IParameterSubscriber2>> subscribers = new List<KeyValuePair<int, IParameterSubscriber2>>();
            lock (serverLock)
            {
                foreach (KeyValuePair<int, KeyValuePair<string, IParameterSubscriber2>> subscription in subscriptions)
                {
                    if (subscription.Value.Key == name)
                    {
                        subscribers.Add(new KeyValuePair<int, IParameterSubscriber2>(subscription.Key, subscription.Value.Value));
                    }
                }
            }

            foreach (KeyValuePair<int, IParameterSubscriber2> subscriber in subscribers)
            {
                subscriber.Value.NotifyValueChanged(subscriber.Key, parameter.ObjectValue, parameter.Time, null);
            }
        }
    }
}

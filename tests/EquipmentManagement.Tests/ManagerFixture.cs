/*
 * Gives each test a freshly started FishingGearMgr: the constructor redirects the message log,
 * registers the parameter server with the integrator and takes the manager through configuration,
 * service acquisition and start, and Dispose stops it and releases its services. The builders
 * produce object arrays in the slot layouts that DataReceived takes, each holding its raw sentence
 * text in the last slot. Read and Write reach parameters under the Local root as a client does.
 * Tests in the assembly run one at a time, since each fixture reassigns the static MsgLog.Output.
 */
using System;
using System.IO;
using Lornevia.EquipmentManagement;
using Lornevia.Framework.Base;
using Lornevia.Framework.Base.MessageLog;
using Lornevia.Framework.Parameter.Interop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lornevia.EquipmentManagement.Tests
{
    /// <summary>
    /// A started FishingGearMgr on a parameter server, as the host runs it, with the message log
    /// captured and telegram builders in the receiver's layouts.
    /// </summary>
    public abstract class ManagerFixture : IDisposable
    {
        protected readonly ParameterServer Server = new ParameterServer();
        protected readonly Integrator Integrator = new Integrator();
        protected readonly FishingGearMgr Manager = new FishingGearMgr();
        protected readonly StringWriter Log = new StringWriter();

        protected ManagerFixture()
        {
            // MsgLog.Output is static, so log lines from any component land in this test's writer.
            MsgLog.Output = Log;
            Integrator.AddService(typeof(IParameterServerDN), Server);
            Assert.True(Manager.LoadConfiguration(null));
            Manager.AcquireServices(Integrator);
            Manager.Start();
        }

        public void Dispose()
        {
            // Shutdown runs in the reverse order of start-up.
            Manager.Stop();
            Manager.ReleaseServices();
        }

        /// <summary>A 33-slot definition: types at [2..], channels at [12..], offsets at [22..].</summary>
        protected static object[] Definition(int sensorNo, string[] types, int[] channels, double[] offsets = null)
        {
            // Slot 0 is the sensor number, slot 1 is "N", slots 2 to 7 hold the types padded with
            // "N1", slots 12 to 17 the channels padded with 0, slots 22 to 27 the offsets padded
            // with 0.0, and slot 32 the raw sentence; the other slots stay null. For example,
            // Definition(1, {"D1"}, {3}) gives D1 followed by five N1 entries, channel 3 followed
            // by zeros, and "$PSIMP,F1,1,N,D1*".
            object[] datagram = new object[33];
            datagram[0] = sensorNo;
            datagram[1] = "N";
            // Only the first six types fill slots, but the raw sentence joins every type given.
            for (int i = 0; i < 6; i++)
            {
                datagram[2 + i] = i < types.Length ? types[i] : "N1";
                datagram[12 + i] = i < channels.Length ? channels[i] : 0;
                datagram[22 + i] = offsets != null && i < offsets.Length ? offsets[i] : 0.0;
            }

            datagram[32] = "$PSIMP,F1," + sensorNo + ",N," + string.Join(",", types) + "*";
            return datagram;
        }

        /// <summary>A 17-slot data telegram.</summary>
        protected static object[] Data(int sensorNo, int measurementNo, string type, int channel, double value, int quality = 22, double rate = 0)
        {
            // Slots hold time, date, type, "M", sensor number, measurement number, channel, value,
            // rate, quality, then fixed fields, with the raw sentence at slot 16 carrying checksum
            // 00.
            return new object[]
            {
                "120000", "181226", type, "M", sensorNo, measurementNo, channel, value, rate, quality, 0, 160, 100, 20, 1, 0,
                "$PSIMP,D1,120000,181226," + type + ",M," + sensorNo + "," + measurementNo + "," + channel + "," + value + "," + rate + "," + quality + ",0,160,100,20,1,0*00"
            };
        }

        protected void Receive(object[] datagram)
        {
            // DataReceived takes the telegram by ref as an object, so the array is passed through
            // a local.
            object data = datagram;
            Manager.DataReceived(ref data, 0);
        }

        protected Sensor SensorOf(string sensorValueKey)
        {
            // Keys join sensor number, position and type, so sensor 3's second value T1 is
            // "032_T1".
            return Manager.getConnectionSensor(sensorValueKey);
        }

        protected SensorValueBase ValueOf(string sensorValueKey)
        {
            return SensorOf(sensorValueKey).sensorValueDictionarySorted[sensorValueKey];
        }

        /// <summary>Reads a parameter the way a client does.</summary>
        protected object Read(string path)
        {
            // The value is delivered to the reader during GetParameter_r, so it is available as
            // soon as the call returns.
            ValueReader reader = new ValueReader();
            int cookie = 0;
            int error = 0;
            Server.GetParameter_r("Local/" + path, reader, ref cookie, ref error);
            // Drops the subscription that the read created.
            Server.Unsubscribe(cookie);
            // A nonzero error, such as one for a missing path, fails the test here.
            Assert.Equal(0, error);
            return reader.Value;
        }

        protected int Write(string path, object value)
        {
            int returnValue;
            // Returns the server's code, which the tests expect to be 0 on success.
            Server.SetParameterNC_r("Local/" + path, value, out returnValue);
            return returnValue;
        }

        private class ValueReader : IParameterSubscriber2
        {
            public object Value;

            public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
            {
                Value = vPar;
            }

            public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
            {
            }
        }
    }
}

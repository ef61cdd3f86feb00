/*
 * Tests the path from library and telegrams to sensors: loading SensorLib.xml from beside the
 * manager assembly, definitions creating sensors whose values are keyed by sensor number, position
 * and type, data telegrams matched by channel, derived values, refresh, replacement and removal by
 * repeated definitions, gear sensors made without telegrams, and alarm logging. A sensor's own key
 * joins its value keys with commas; for sensor 1 with H1, D1 and *HD1 it is
 * "011_H1,012_D1,013_*HD1". Assertions read state through the manager's dictionaries, the
 * parameter server and the captured log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear;
using Xunit;

namespace Lornevia.EquipmentManagement.Tests
{
    public class SensorPipelineTests : ManagerFixture
    {
        [Fact]
        public void ShippedLibraryLoadsEveryPartAndEntry()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The library file is expected to be shipped next to the manager assembly.
            xmlDoc.Load(Path.Combine(Path.GetDirectoryName(typeof(FishingGearMgr).Assembly.Location), "SensorLib.xml"));
            LibraryData libraryData = new LibraryData(xmlDoc);

            Assert.True(libraryData.checkLibraryDataOK());
            ILibraryData iLibraryData = libraryData;
            // An ordinal SortedSet makes the order independent of culture; a prefix such as "H1D1"
            // sorts before "H1D1*HD1".
            Assert.Equal(
                new[] { "B1", "C1", "D1", "D1T1", "H1D1", "H1D1*HD1", "L1", "S1D1", "S1D1*V1", "T1" },
                new SortedSet<string>(iLibraryData.librarySensorDictionary.Keys, System.StringComparer.Ordinal));
            // A quality maximum of 22 matches the default quality used by the Data builder.
            Assert.Equal(22, iLibraryData.quality.maximumValue);
        }

        [Fact]
        public void LibraryNumbersWithADecimalPointReadTheSameInACommaCulture()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Path.Combine(Path.GetDirectoryName(typeof(FishingGearMgr).Assembly.Location), "SensorLib.xml"));
            // Both the document and an already loaded library entry are given decimal-point values
            // before the culture changes.
            xmlDoc.SelectSingleNode("SensorDefinition/Data/Offset").Attributes["maximumValue"].Value = "2.5";
            Manager.getLibraryDataInterface().librarySensorDictionary["D1"].MaxRange[0] = "1000.5";
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator, so any culture-dependent parse of "2.5" or
            // "1000.5" would fail the assertions.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ILibraryData iLibraryData = new LibraryData(xmlDoc);
                Receive(Definition(1, new[] { "D1" }, new[] { 3 }));

                Assert.Equal(2.5, iLibraryData.offset.maximumValue);
                // The new sensor's maximum range comes from the edited library entry.
                Assert.Equal(1000.5, Read("011_D1/MaximumRange"));
            }
            finally
            {
                // CurrentCulture is per thread, so it is restored even if an assertion throws.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DefinitionMakesSensorWithAnalogDigitalAndDerivedValues()
        {
            // The third value, *HD1 on channel 0, is a derived value; sensor 2 has a single C1
            // value.
            Receive(Definition(1, new[] { "H1", "D1", "*HD1" }, new[] { 4, 5, 0 }));
            Receive(Definition(2, new[] { "C1" }, new[] { 6 }));

            Assert.Equal(new[] { "011_H1,012_D1,013_*HD1", "021_C1" }, Manager.sensorDictionarySorted.Keys);
            Sensor sensor = Manager.sensorDictionarySorted["011_H1,012_D1,013_*HD1"];
            // The name comes from the library entry for the combined types.
            Assert.Equal("Height/Depth", sensor.sensorName.Value);
            Assert.IsType<AnalogSensorValue>(sensor.sensorValueDictionarySorted["011_H1"]);
            Assert.Equal(5, sensor.sensorValueDictionarySorted["012_D1"].channel.Value);
            Assert.Equal("Derived", sensor.sensorValueDictionarySorted["013_*HD1"].measurementType.Value);
            Assert.IsType<DigitalSensorValue>(ValueOf("021_C1"));
        }

        [Fact]
        public void DataTelegramSetsValueQualityRateAndHistoryAndRaisesSensorValuesChanged()
        {
            List<SensorValuesChangedArgs> changes = new List<SensorValuesChangedArgs>();
            Manager.SensorValuesChanged += (sender, args) => changes.Add(args);
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));

            // The reading is 12.5 with quality 22 and rate 0.4.
            Receive(Data(1, 1, "D1", 3, 12.5, 22, 0.4));

            SensorValueBase depth = ValueOf("011_D1");
            Assert.Equal(12.5, depth.sensorValue.Value);
            Assert.Equal(22, depth.quality.Value);
            Assert.Equal(0.4, Read("011_D1/RateValue"));
            Assert.Equal(new[] { 12.5 }, (double[])Read("011_D1/HistoryValues"));
            SensorValuesChangedArgs change = Assert.Single(changes);
            // The event names the sensor after its number, not after the library name.
            Assert.Equal("Sensor_01", change.SensorName);
            Assert.Equal("011_D1", change.SensorValueName);
            Assert.Equal(12.5, change.SensorValue);
            Assert.Equal(22, change.Quality);
        }

        [Fact]
        public void DataTelegramOnAnotherChannelIsIgnored()
        {
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));

            // Channel 4 does not match the defined channel 3, so the value stays at its initial 0.
            Receive(Data(1, 1, "D1", 4, 12.5));

            Assert.Equal(0, ValueOf("011_D1").sensorValue.Value);
        }

        [Fact]
        public void DerivedValueIsComputedFromItsOwnSensorsTwoValues()
        {
            Receive(Definition(1, new[] { "H1", "D1", "*HD1" }, new[] { 4, 5, 0 }));

            Receive(Data(1, 1, "H1", 4, 10));
            Receive(Data(1, 2, "D1", 5, 100));

            // The derived value is 10 + 100 = 110, and it carries quality 22 from its inputs.
            Assert.Equal(110, ValueOf("013_*HD1").sensorValue.Value);
            Assert.Equal(22, ValueOf("013_*HD1").quality.Value);
        }

        [Fact]
        public void DerivedValueOfPoorQualityIsZero()
        {
            Receive(Definition(1, new[] { "H1", "D1", "*HD1" }, new[] { 4, 5, 0 }));

            // A height quality of 5 gives a derived value of 0 that carries quality 5.
            Receive(Data(1, 1, "H1", 4, 10, 5));
            Receive(Data(1, 2, "D1", 5, 100));

            Assert.Equal(0, ValueOf("013_*HD1").sensorValue.Value);
            Assert.Equal(5, ValueOf("013_*HD1").quality.Value);
        }

        [Fact]
        public void DerivedValueTakesItsSecondOperandThroughTheConnectionId()
        {
            Receive(Definition(2, new[] { "D1" }, new[] { 3 }));
            // The sensor is made directly with connection id "021_D1", linking it to sensor 2's
            // depth value.
            Manager.newMakeSensor(Definition(1, new[] { "S1", "D1", "*V1" }, new[] { 1, 2, 0 }), "021_D1", 0);

            Receive(Data(2, 1, "D1", 3, 40));
            Receive(Data(1, 1, "S1", 1, 80));
            Receive(Data(1, 2, "D1", 2, 100));

            // The expected 60 follows from the readings 40, 80 and 100, with sensor 2's 40
            // reaching the derived value through the connection.
            Assert.Equal(60, ValueOf("013_*V1").sensorValue.Value);
        }

        [Fact]
        public void RepeatedDefinitionRefreshesChangedOneReplacesAndNoneRemoves()
        {
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            Sensor first = SensorOf("011_D1");

            // An identical definition keeps the same object, does not raise DefinitionCount, and
            // marks a refresh.
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            Assert.Same(first, SensorOf("011_D1"));
            Assert.Equal(1, first.DefinitionCount);
            Assert.True(first.DefinitionRefreshDetected);

            // A changed channel makes a new sensor in place of the old one, and only one sensor
            // remains.
            Receive(Definition(1, new[] { "D1" }, new[] { 7 }));
            Sensor replaced = SensorOf("011_D1");
            Assert.NotSame(first, replaced);
            Assert.Equal(7, replaced.sensorValueDictionarySorted["011_D1"].channel.Value);
            Assert.Single(Manager.sensorDictionarySorted);

            // A definition with only N1 types and no channels removes the sensor.
            Receive(Definition(1, new[] { "N1" }, new int[0]));
            Assert.Empty(Manager.sensorDictionarySorted);
        }

        [Fact]
        public void DefinitionTheLibraryLacksMakesNoSensorAndIsLogged()
        {
            // The library lookup key concatenates the types, here "X1X1".
            Receive(Definition(1, new[] { "X1", "X1" }, new[] { 5, 6 }));

            Assert.Empty(Manager.sensorDictionarySorted);
            Assert.Contains("X1X1 not found in library", Log.ToString());
        }

        [Fact]
        public void GearSensorIsMadeAndTakesValues()
        {
            GearSensorBase gearSensor = new GearSensorBase(Manager, "Depth/Temperature");

            // Sensor number 4 gives keys 041_D1 and 042_T1, and the values apply in slot order.
            gearSensor.MakeGearSensors(4);
            gearSensor.ReceiveGearValues(new double[] { 50, 7 });

            Assert.Equal(50, ValueOf("041_D1").sensorValue.Value);
            Assert.Equal(7, ValueOf("042_T1").sensorValue.Value);
            Assert.Equal(22, ValueOf("042_T1").quality.Value);
        }

        [Fact]
        public void GearSensorWithEveryLibrarySlotFilledTakesItsValues()
        {
            string[] types = { "D1", "T1", "L1", "H1", "S1", "C1" };
            // The entry is keyed by the concatenated types and uses all six slots.
            Manager.getLibraryDataInterface().librarySensorDictionary["D1T1L1H1S1C1"] = new SensorLibraryData(
                null, "Six Values", "LabelID", types, types, "None", Array.ConvertAll(types, type => "Analog"), Array.ConvertAll(types, type => "100"),
                new[] { 1, 2, 3, 4, 5, 6 }, Array.ConvertAll(types, type => "M"), Array.ConvertAll(types, type => "IntSensorVal"), new string[6], new int[6]);
            GearSensorBase gearSensor = new GearSensorBase(Manager, "Six Values");

            gearSensor.MakeGearSensors(5);
            gearSensor.ReceiveGearValues(new double[] { 1, 2, 3, 4, 5, 6 });

            // The sixth slot takes key 056_C1 and receives the sixth value, 6.
            Assert.Equal(6, ValueOf("056_C1").sensorValue.Value);
        }

        [Fact]
        public void MadeSensorWritesItsDefinitionAsNmea()
        {
            Receive(Definition(3, new[] { "D1", "T1" }, new[] { 4, 5 }, new[] { 1.5, 0 }));

            // Offsets 1.5 and 0 are written as 1.5 and 0.0, and unused slots stay empty.
            Assert.Equal("$PSIMP,F1,3,N,D1,T1,,,,,4,5,,,,,1.5,0.0,,,,*", SensorOf("031_D1").CalculateNewDefinitionNMEA());
        }

        [Fact]
        public void AnalogReadingPastItsLimitsLogsAke07()
        {
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            AlarmSettings alarmSettings = new AlarmSettings();
            alarmSettings.AlarmLimitHi[0] = 50;
            alarmSettings.AlarmLimitLo[0] = 10;
            ValueOf("011_D1").SetAlarmNew(alarmSettings);

            // 30 lies between the limits 10 and 50, so nothing is logged; 60 is above the high
            // limit and 5 is below the low one.
            Receive(Data(1, 1, "D1", 3, 30));
            Assert.DoesNotContain("AKE07", Log.ToString());
            Receive(Data(1, 1, "D1", 3, 60));
            Assert.Contains("Alarm AKE07: Depth( 011_D1 ) = 60.0", Log.ToString());
            Receive(Data(1, 1, "D1", 3, 5));
            Assert.Contains("Depth( 011_D1 ) = 5.0", Log.ToString());
        }

        [Fact]
        public void BottomContactAlarmsFollowTheGearTypeAndCatchAlarmsOnContact()
        {
            Receive(Definition(1, new[] { "B1" }, new[] { 2 }));
            Receive(Definition(2, new[] { "C1" }, new[] { 3 }));

            // Going from 0 to 1 under the default gear type logs AKE05.
            Receive(Data(1, 1, "B1", 2, 0));
            Receive(Data(1, 1, "B1", 2, 1));
            Assert.Contains("Alarm AKE05", Log.ToString());

            // After switching to Pelagic, a value of 0 logs AKE01.
            Assert.Equal(0, Write("FishingGearManager/FishingGearType", "Pelagic"));
            Receive(Data(1, 1, "B1", 2, 0));
            Assert.Contains("Alarm AKE01", Log.ToString());
            Receive(Data(1, 1, "B1", 2, 1));
            // Two parts from the split mean AKE05 occurs exactly once, so contact under Pelagic
            // does not log it again.
            Assert.Equal(2, Log.ToString().Split("AKE05").Length);

            // With the catch sensor going from 0 to 1, AKE03 is logged.
            Receive(Data(2, 1, "C1", 3, 0));
            Receive(Data(2, 1, "C1", 3, 1));
            Assert.Contains("Alarm AKE03", Log.ToString());
        }
    }
}

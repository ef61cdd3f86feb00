/*
 * Drives the started manager through its parameters the way client forms do: editing and writing
 * back the sensor state XML, raising the calibration flag through a proxy set, writing filter bits
 * and receiver settings, and binding a view model to the fishing gear settings. Telegrams enter
 * through the fixture's Receive with its Definition and Data builders. Results are read back
 * through Read, the captured message log, the manager's sensor lookup or the NMEA text this class
 * collects. The simulation tests run on the manager's background thread, and they wait on events
 * with timeouts rather than polling.
 */
using System.IO;
using System.Threading;
using System.Xml;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.TopsideApiInterfaces;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.Framework.Base.Storage;
using Lornevia.Framework.Parameter.Interfaces;
using Lornevia.Framework.Parameter.Interop;
using Lornevia.Framework.Parameter.User;
using Xunit;

namespace Lornevia.EquipmentManagement.Tests
{
    /// <summary>
    /// The manager's parameters, used through the parameter server the way the forms use them.
    /// </summary>
    public class FormJobsTests : ManagerFixture
    {
        /// <summary>
        /// Collects the manager's NMEA sentences so tests can compare them exactly; xUnit builds a
        /// new instance per test, so each test sees only its own output.
        /// </summary>
        private readonly StringWriter nmea = new StringWriter();

        public FormJobsTests()
        {
            // Assigned after the base constructor has already started the manager.
            Manager.NmeaOutput = nmea;
        }

        [Fact]
        public void AlarmLimitsWrittenBackThroughSensorStateXmlDecideWhetherAReadingAlarms()
        {
            // Before any limits are set, a depth reading of 60 on the defined channel 3 raises no
            // AKE07.
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            Receive(Data(1, 1, "D1", 3, 60));
            Assert.DoesNotContain("AKE07", Log.ToString());

            // The whole sensor state document is read, edited in place and written back as one
            // string.
            XmlStructuredStorage xmlStorage = XmlStructuredStorage.CreateFromString((string)Read("FishingGearManager/SensorStateXML"));
            // The D1 definition for sensor 1 produced a sensor with label 1 named Depth, whose
            // depth value has range 1000 and unit M; the XPath matches on exactly those
            // attributes.
            XmlNode sensorNode = xmlStorage.CurrentNode.SelectSingleNode("Sensor[@LabelId='1'][@SensorName='Depth']");
            XmlNode valueNode = sensorNode.SelectSingleNode("SensorValue[@SensorValueName='Depth'][@MaxRange='1000'][@MeasurementUnit='M']");
            valueNode.Attributes[EKText.AlarmLimitHiString].InnerText = "50";
            valueNode.Attributes[EKText.AlarmLimitLoString].InnerText = "10";
            int error;
            int cookie;
            // The modification kind is written ahead of the XML that carries the new limits, and
            // the test keeps that order.
            Server.SetParameter_r("Local/FishingGearManager/SensorStateModification", EKText.AlarmModificationString, null, out error, out cookie);
            Server.SetParameter_r("Local/FishingGearManager/SensorStateXML", xmlStorage.Save(), null, out error, out cookie);

            // With limits 10 to 50, the same reading of 60 now lies above the high limit and is
            // logged.
            Receive(Data(1, 1, "D1", 3, 60));
            Assert.Contains("Alarm AKE07: Depth( 011_D1 ) = 60.0", Log.ToString());
            // Defining another sensor changes the sensor state, and the written high limit of 50
            // is expected to still be in the regenerated XML.
            Receive(Definition(2, new[] { "T1" }, new[] { 4 }));
            Assert.Contains("AlarmLimitHi=\"50\"", (string)Read("FishingGearManager/SensorStateXML"));
        }

        [Fact]
        public void CalibrationZeroesCalibratableReadingsWritesTheDefinitionAndReturnsToZero()
        {
            // Sensor 3 has depth on channel 4 and temperature on channel 5; its readings are 12.5
            // and 7.
            Receive(Definition(3, new[] { "D1", "T1" }, new[] { 4, 5 }));
            Receive(Data(3, 1, "D1", 4, 12.5));
            Receive(Data(3, 2, "T1", 5, 7));
            // Set once the server reports CalibrationInitiate back at 0, which the test treats as
            // the end of calibration.
            ManualResetEventSlim finished = new ManualResetEventSlim();
            IntParameterProxy calibrationInitiate = new IntParameterProxy();
            ParameterProxySet parameterSet = new ParameterProxySet(Server);
            parameterSet.Add(calibrationInitiate.Initialize("FishingGearManager/CalibrationInitiate"));
            calibrationInitiate.ValueChangeEvent += (sender, args) =>
            {
                // Only a value of 0 coming from the server counts as finished; changes made by the
                // test itself are ignored.
                if (args.changeType == ChangeType.ChangedByServer && (int)args.parameterValue == 0)
                {
                    finished.Set();
                }
            };
            parameterSet.Subscribe("Local");

            // SetValue only stages the 1, and AcceptChanges sends it to the server, which starts
            // calibration.
            calibrationInitiate.SetValue(1);
            calibrationInitiate.AcceptChanges();

            Assert.True(finished.Wait(5000));
            // The depth offset is the negated reading, 12.5 giving -12.5, while temperature keeps
            // offset 0 even though it read 7.
            Assert.Equal(-12.5, ValueOf("031_D1").offset.Value);
            Assert.Equal(0, ValueOf("032_T1").offset.Value);
            // The rewritten definition carries -12.5 and 0.0 in the offset fields and ends at the
            // asterisk.
            Assert.Contains("$PSIMP,F1,3,N,D1,T1,,,,,4,5,,,,,-12.5,0.0,,,,*", nmea.ToString());
        }

        [Fact]
        public void NmeaFilterPassesTheKindsOfTelegramItsBitsSelect()
        {
            // A return of 0 means the server accepted the write; bit 1 is expected to pass data
            // sentences only.
            Assert.Equal(0, Write("FishingGearManager/NMEAFilterOutput", 1));
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            Receive(Data(1, 1, "D1", 3, 60));
            // Splitting on NewLine yields the sentence plus an empty tail, which proves exactly
            // one sentence was written: the raw D1 text from the Data builder.
            Assert.Equal(new[] { "$PSIMP,D1,120000,181226,D1,M,1,1,3,60,0,22,0,160,100,20,1,0*00", "" }, nmea.ToString().Split(nmea.NewLine));

            // Clears the captured text so the second filter value is checked on its own.
            nmea.GetStringBuilder().Clear();
            Assert.Equal(0, Write("FishingGearManager/NMEAFilterOutput", 2));
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            Receive(Data(1, 1, "D1", 3, 60));
            // With bit 2, only the definition's raw F1 sentence passes, and the data sentence is
            // dropped.
            Assert.Equal(new[] { "$PSIMP,F1,1,N,D1*", "" }, nmea.ToString().Split(nmea.NewLine));
        }

        [Fact]
        public void ReceiverSettingsWrittenByAClientReadBackWithTheirRange()
        {
            IntParameterProxy detectionThreshold = new IntParameterProxy();
            WpfStringParameter waterType = new WpfStringParameter(null);
            ParameterProxySet parameterSet = new ParameterProxySet(Server);
            parameterSet.Add(detectionThreshold.Initialize("FishingGearManager/ReceiverDetectionThreshold"));
            parameterSet.Add(waterType.Initialize("FishingGearManager/WaterType"));
            ValueChangeEventArgs attributes = null;
            // Keeps the attribute notification, which carries the parameter's range.
            detectionThreshold.ValueChangeEvent += (sender, args) =>
            {
                if (args.changeType == ChangeType.Attributes)
                {
                    attributes = args;
                }
            };
            parameterSet.Subscribe("Local");

            detectionThreshold.SetValue(8);
            detectionThreshold.AcceptChanges();
            waterType.SetValue("Fresh");
            waterType.AcceptChanges();

            // The detection threshold is expected to report a range of 1 to 10, into which the
            // written 8 fits.
            Assert.Equal(1, (int)attributes.Attributes[ParameterText.ParamAttributes.Minimum].Value);
            Assert.Equal(10, (int)attributes.Attributes[ParameterText.ParamAttributes.Maximum].Value);
            // Both values are read straight from the server, showing that AcceptChanges reached
            // it.
            Assert.Equal(8, Read("FishingGearManager/ReceiverDetectionThreshold"));
            Assert.Equal("Fresh", Read("FishingGearManager/WaterType"));
        }

        [Fact]
        public void TrawlParametersGoThroughTheFishingGearSettingsBothWays()
        {
            // The settings service must be in the integrator before the view model acquires its
            // services.
            Integrator.AddService(typeof(IFishingGearSettings), new FishingGearSettings(Server));
            TrawlParametersFormControlViewModel viewModel = new TrawlParametersFormControlViewModel(Integrator);
            viewModel.OnAcquireServices(null);
            // After acquisition the view model holds the opening maximum of 100 read from the
            // settings.
            Assert.Equal(100, viewModel.OpeningMaximum);

            viewModel.TrawlOpening = 35;
            viewModel.OpeningManual = true;
            // AcceptChanges pushes the opening, as the double 35.0, and the manual flag to their
            // parameters.
            viewModel.OnAcceptChanges();
            Assert.Equal(35.0, Read("FishingGearManager/ManualTrawlOpening"));
            Assert.Equal(true, Read("FishingGearManager/TrawlOpeningManual"));

            // A value written directly on the server flows back into the view model, and the
            // opening it already held stays at 35.
            Assert.Equal(0, Write("FishingGearManager/ManualDistance2Trawl", 800.0));
            Assert.Equal(800, viewModel.Distance2Trawl);
            Assert.Equal(35, viewModel.TrawlOpening);
        }

        [Fact]
        public void SimulationChangesTheValuesOfADefinedSensor()
        {
            // The simulation needs a defined sensor to drive.
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            ManualResetEventSlim changed = new ManualResetEventSlim();
            Manager.SensorValuesChanged += (sender, args) => changed.Set();

            // Setting a level other than off starts the simulation thread; the first change is
            // expected within 6 seconds.
            Manager.SimulationLevel = PISimulationType.Vertical_Geometry1;

            Assert.True(changed.Wait(6000));
            Assert.NotEqual(0, ValueOf("011_D1").sensorValue.Value);
        }

        [Fact]
        public void SimulationTerminatedWhileBusyEndsAndStartsAgain()
        {
            Receive(Definition(1, new[] { "D1" }, new[] { 3 }));
            // A separate simulation object on the same manager, so its thread can be controlled
            // directly.
            PISimulation simulation = new PISimulation(Manager);
            ManualResetEventSlim busy = new ManualResetEventSlim();
            ManualResetEventSlim release = new ManualResetEventSlim();
            // The handler blocks the simulation thread inside the change event until released, so
            // termination is requested while the thread is busy.
            Manager.SensorValuesChanged += (sender, args) =>
            {
                busy.Set();
                release.Wait();
            };
            simulation.SimulationLevel = PISimulationType.Vertical_Geometry1;
            Assert.True(busy.Wait(6000));

            // Terminating twice while the thread is blocked must neither throw nor hang.
            simulation.TerminateSimulationThread();
            simulation.TerminateSimulationThread();
            // Releasing lets the blocked thread finish before Dispose.
            release.Set();
            simulation.Dispose();
            busy.Reset();
            // Setting a level again after Dispose must start a fresh run, which shows up as busy
            // being set again.
            simulation.SimulationLevel = PISimulationType.Vertical_Geometry1;

            Assert.True(busy.Wait(6000));
            // The release event is still set, so the second run's handler no longer blocks and
            // disposal can end it.
            simulation.Dispose();
        }
    }
}

namespace Lornevia.EquipmentManagement
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Lornevia.CommonAndInterfaces.Interop;
    using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
    using Lornevia.CommonAndInterfaces.ManagedInterfaces;
    using Lornevia.CommonAndInterfaces.TopsideApiInterfaces;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
    using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
    using Lornevia.Framework.Parameter.Interfaces;
    using Lornevia.Framework.Parameter.User;

    /// <summary>
    /// Functionality for setup of FishingGearManager, Receiver
    /// </summary>
    public class ReceiverSetupFormViewModel : FormViewModel
    {
        /// <summary>
        /// Alternatives for filter level, detection threshold and shooting speed
        /// </summary>
        private List<String> interferenceFilterLevelAlternatives = new List<string>();
        private List<String> detectionThresholdAlternatives = new List<string>();
        private List<String> shootingSpeedAlternatives = new List<string>();

        /// <summary>
        /// English names are to the actual wpf names of the corresponding controls on the form
        /// </summary>
        private WpfStringParameter interferenceFilterProxy = new WpfStringParameter(null);
        private IntParameterProxy interferenceFilterLevelProxy = new IntParameterProxy();
        private WpfStringParameter sensorFilterProxy = new WpfStringParameter(null);
        private WpfStringParameter catchFilterProxy = new WpfStringParameter(null);
        private WpfStringParameter agcProxy = new WpfStringParameter(null);
        private WpfStringParameter manualGainProxy = new WpfStringParameter(null);
        private WpfStringParameter multipathFilterProxy = new WpfStringParameter(null);
        private WpfStringParameter waterProfileProxy = new WpfStringParameter(null);
        private IntParameterProxy detectionThresholdProxy = new IntParameterProxy();
        private IntParameterProxy shootingSpeedProxy = new IntParameterProxy();

        /// <summary>
        /// Initializes a new instance of Class <see cref="ReceiverSetupFormViewModel"/>
        /// </summary>
        public ReceiverSetupFormViewModel() : base()
        {
            HelpId = "ReceiverSetup";
        }

        /// <summary>
        /// Provides access to services. Must be called first, because initialization of localized wpf-parameters require <see cref="Localizer"/> 
        /// which is provided as a service
        /// <para>
        /// The default localizer is initialized by DataGenericViewModel, but this technique probably will cause difficulties with synchronization. 
        /// If a form is open first on one channel and then on another one will have to manage very special cases. The only sure solution is to
        /// initialize a separate instance for each ForeBase-derived. The wanted side effect is that each forms' logic and appearence can be coded 
        /// and changed independently.
        /// </para>
        /// </summary>
        /// <param name="serviceProvider"><see cref="System.IServiceProvider"/> functionality provided to this Form</param>
        /// <param name="parameters"><see cref="System.Object"/>[]</param>
        protected override void AcquireServices(System.IServiceProvider serviceProvider, object[] parameters)
        {
            ILocalizer localizer = serviceProvider.GetService(typeof(ILocalizer)) as ILocalizer;
            interferenceFilterProxy.InitializeLocalizer(localizer);
            sensorFilterProxy.InitializeLocalizer(localizer);
            catchFilterProxy.InitializeLocalizer(localizer);
            agcProxy.InitializeLocalizer(localizer);
            manualGainProxy.InitializeLocalizer(localizer);
            multipathFilterProxy.InitializeLocalizer(localizer);
            waterProfileProxy.InitializeLocalizer(localizer);
            
            base.AcquireServices(serviceProvider, parameters);
        }

        /// <summary>
        /// Populates ParameterSet, the instrument of this <see cref="FormViewModel"/> for co-ordinating 
        /// interaction between the user interface controls defined in the xaml, and the server.
        /// In addition to the adding the server parameters to the <see cref="ParameterSet"/>
        /// it is also necessary to call the proxy initializers with the corresponding server-application
        /// parameter name, and to subscribe with <see cref="ServerApplicationPrefix"/> to obtain the proper parameters from the ParameterServer.
        /// This method is called from the base class method <see cref="FormViewModel.AcquireServices"/>, and will be called
        /// early at that time, and therefor cannot expect an active dialog and similar.
        /// Additional housekeeping will have to be handled in <see cref="FormViewModel.AddWhenVisible"/>, <see cref="FormViewModel.RemoveWhenNotVisible"/>,
        /// <see cref="FormViewModel.DialogWillAppear"/> and <see cref="FormViewModel.DialogWillDisappear"/>.
        /// </summary>
        protected override void InitializeParameters()
        {
            ParameterSet = new ParameterProxySet(ParameterServer);

            String prefix = EKText.FishingGearManagerString + "/";
            ParameterSet.Add(interferenceFilterProxy.Initialize(prefix + EKText.InterferenceFilterString));
            ParameterSet.Add(interferenceFilterLevelProxy.Initialize(prefix + EKText.InterferenceFilterLevelString));
            ParameterSet.Add(sensorFilterProxy.Initialize(prefix + EKText.AnalogFilterString));
            ParameterSet.Add(catchFilterProxy.Initialize(prefix + EKText.DigitalFilterString));
            ParameterSet.Add(agcProxy.Initialize(prefix + EKText.AGCString));
            ParameterSet.Add(manualGainProxy.Initialize(prefix + EKText.ManualGainString));
            ParameterSet.Add(multipathFilterProxy.Initialize(prefix + EKText.MultiPathFilterString));
            ParameterSet.Add(waterProfileProxy.Initialize(prefix + EKText.WaterTypeString));
            ParameterSet.Add(detectionThresholdProxy.Initialize(prefix + EKText.ReceiverDetectionThresholdString));
            ParameterSet.Add(shootingSpeedProxy.Initialize(prefix + EKText.MaxVesselSpeedString));

            interferenceFilterProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(parameter_ValueChangeEvent);
            interferenceFilterLevelProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(interferenceFilterLevelProxy_ValueChangeEvent);
            sensorFilterProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(parameter_ValueChangeEvent);
            catchFilterProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(parameter_ValueChangeEvent);
            agcProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(parameter_ValueChangeEvent);
            manualGainProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(parameter_ValueChangeEvent);
            multipathFilterProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(parameter_ValueChangeEvent);
            waterProfileProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(parameter_ValueChangeEvent);
            detectionThresholdProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(detectionThresholdProxy_ValueChangeEvent);
            shootingSpeedProxy.ValueChangeEvent += new Lornevia.Framework.Parameter.Interfaces.ValueChangeEventHandler(shootingSpeedProxy_ValueChangeEvent);

            ParameterSet.Subscribe(ServerApplicationPrefix);
        }

        /// <summary>
        /// parameter_ValueChangeEvent event handler, called when the <see cref="Lornevia.CommonAndInterfaces.Utility.Parameter.User.WpfStringParameter" />
        /// of the wpf native parameters are updated.
        /// </summary>
        /// <param name="sender">WpfStringParameter object</param>
        /// <param name="args">ValueChangeEventArg</param>
        private void parameter_ValueChangeEvent(object sender, ValueChangeEventArgs args)
        {
            if (args.changeType == ChangeType.AcceptValueRequeste_FromUi)
            {
                ApplyIsEnabled = true;
                return;
            }

            if (args.changeType == ChangeType.FinalValueConfirmed)
            {
                Notify("InterferenceFilter");
                Notify("SensorFilter");
                Notify("CatchFilter");
                Notify("SelectedAGC");
                Notify("ManualGain");
                Notify("WaterProfile");
                Notify("DetectionThresholdAlternatives");
            }
        }

        /// <summary>
        /// Range is set accoording to parameter configuration
        /// </summary>
        /// <param name="sender"><see cref="Lornevia.Framework.Parameter.User.IntParameterProxy"/></param>
        /// <param name="args"><see cref="Lornevia.Framework.Parameter.Interfaces.ValueChangeEventArgs"/></param>
        private void interferenceFilterLevelProxy_ValueChangeEvent(object sender, ValueChangeEventArgs args)
        {
            if (args.changeType == ChangeType.AcceptValueRequeste_FromUi)
            {
                ApplyIsEnabled = true;
                return;
            }
            
            if (interferenceFilterLevelAlternatives.Count == 0)
            {
                for (int i = (int)args.Attributes[ParameterText.ParamAttributes.Minimum].Value; 
                    i <= (int)args.Attributes[ParameterText.ParamAttributes.Maximum].Value; 
                    i++)
                {
                    interferenceFilterLevelAlternatives.Add(i.ToString());
                }
                this.Notify("InterferenceFilterLevelAlternatives");
            }

            InterferenceFilterLevel = args.parameterValue.ToString();
        }

        /// <summary>
        /// Range is set accoording to parameter configuration
        /// </summary>
        /// <param name="sender"><see cref="Lornevia.Framework.Parameter.User.IntParameterProxy"/></param>
        /// <param name="args"><see cref="Lornevia.Framework.Parameter.Interfaces.ValueChangeEventArgs"/></param>
        private void detectionThresholdProxy_ValueChangeEvent(object sender, ValueChangeEventArgs args)
        {
            if (args.changeType == ChangeType.AcceptValueRequeste_FromUi)
            {
                ApplyIsEnabled = true;
                return;
            }

            if (detectionThresholdAlternatives.Count == 0)
            {
                for (int i = (int)args.Attributes[ParameterText.ParamAttributes.Minimum].Value;
                    i <= (int)args.Attributes[ParameterText.ParamAttributes.Maximum].Value;
                    i++)
                {
                    detectionThresholdAlternatives.Add(i.ToString());
                }
                this.Notify("DetectionThresholdAlternatives");
            }

            DetectionThreshold = args.parameterValue.ToString();
        }

        /// <summary>
        /// Range is set accoording to parameter configuration
        /// </summary>
        /// <param name="sender"><see cref="Lornevia.Framework.Parameter.User.IntParameterProxy"/></param>
        /// <param name="args"><see cref="Lornevia.Framework.Parameter.Interfaces.ValueChangeEventArgs"/></param>
        private void shootingSpeedProxy_ValueChangeEvent(object sender, ValueChangeEventArgs args)
        {
            if (args.changeType == ChangeType.AcceptValueRequeste_FromUi)
            {
                ApplyIsEnabled = true;
                return;
            }

            if (shootingSpeedAlternatives.Count == 0)
            {
                for (int i = (int)args.Attributes[ParameterText.ParamAttributes.Minimum].Value;
                    i <= (int)args.Attributes[ParameterText.ParamAttributes.Maximum].Value;
                    i++)
                {
                    shootingSpeedAlternatives.Add(i.ToString());
                }
                this.Notify("ShootingSpeedAlternatives");
            }

            ShootingSpeed = args.parameterValue.ToString();
        }

        /// <summary>
        /// Reset sensor 4 time
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e"><see cref="System.Windows.RoutedEventArgs"/></param>
        internal void reset_Click(object sender, RoutedEventArgs e)
        {
            int returnValue;
            ParameterServer.SetParameterNC_r(ServerApplicationPrefix + "/" +
                EKText.FishingGearManagerString + "/" +
                EKText.SensorNumber4TimeResetString, true, out returnValue);
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.InterferenceFilter.
        /// </summary>
        public WpfStringParameter InterferenceFilter
        {
            get
            {
                return interferenceFilterProxy;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.InterferenceFilterLevel
        /// </summary>
        public String InterferenceFilterLevel
        {
            get
            {
                return interferenceFilterLevelProxy.GetValue().ToString();
            }

            set
            {
                interferenceFilterLevelProxy.SetValue(Convert.ToInt32(value));
                Notify("InterferenceFilterLevel");
            }
        }

        /// <summary>
        /// List of alternatives for InterferenceFilterLevel
        /// </summary>
        public List<String> InterferenceFilterLevelAlternatives
        {
            get
            {
                return interferenceFilterLevelAlternatives;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.AnalogFilter
        /// </summary>
        public WpfStringParameter SensorFilter
        {
            get
            {
                return sensorFilterProxy;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.DigitalFilter
        /// </summary>
        public WpfStringParameter CatchFilter
        {
            get
            {
                return catchFilterProxy;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.SelectedAGC
        /// </summary>
        public WpfStringParameter SelectedAGC
        {
            get
            {
                return agcProxy;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.ManualGain.
        /// </summary>
        public WpfStringParameter ManualGain
        {
            get
            {
                return manualGainProxy;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.MultipathFilter.
        /// </summary>
        public WpfStringParameter MultipathFilter
        {
            get
            {
                return multipathFilterProxy;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.WaterProfile
        /// </summary>
        public WpfStringParameter WaterProfile
        {
            get
            {
                return waterProfileProxy;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.DetectionThreshold
        /// </summary>
        public String DetectionThreshold
        {
            get
            {
                return detectionThresholdProxy.GetValue().ToString();
            }

            set
            {
                detectionThresholdProxy.SetValue(Convert.ToInt32(value));
                Notify("DetectionThreshold");
            }
        }

        /// <summary>
        /// List of alternatives for DetectionThreshold
        /// </summary>
        public List<String> DetectionThresholdAlternatives
        {
            get
            {
                return detectionThresholdAlternatives;
            }
        }

        /// <summary>
        /// User interface interaction. Getter returns setup.ShootingSpeed
        /// </summary>
        public String ShootingSpeed
        {
            get
            {
                return shootingSpeedProxy.GetValue().ToString();
            }

            set
            {
                shootingSpeedProxy.SetValue(Convert.ToInt32(value));
                Notify("ShootingSpeed");
            }
        }

        /// <summary>
        /// List of alternatives for ShootingSpeed
        /// </summary>
        public List<String> ShootingSpeedAlternatives
        {
            get
            {
                return shootingSpeedAlternatives;
            }
        }
    }
}

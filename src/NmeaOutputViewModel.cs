using System;
using Lornevia.Framework.Parameter.User;
using Lornevia.Framework.Parameter.Interfaces;
using Lornevia.Framework.Base;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.Framework.Base.Interfaces;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// NMEA Output ViewModel for model/view. 
    /// </summary>
    public class NmeaOutputViewModel : FormViewModel
    {        
        private const int NmeaFilterData = 1;
        private const int NmeaFilterDefinition = 2;
        private const int NmeaFilterConfig = 4;
        private const int NmeaFilterSpectrum = 8;

        IntParameterProxy filterFlag = new IntParameterProxy();

        /// <summary>
        /// Constructor, does nothing since no parameters are available until the parameter set is initilized, see <see cref="InitializeParameters"/>.
        /// </summary>
        public NmeaOutputViewModel()
        {
        }

        /// <summary>
        /// Initilizaet the parameterset to use and subscribe for the needed parameters
        /// </summary>
        protected override void InitializeParameters()
        {
            string fgmPath = EKText.FishingGearManagerString + "/";
            this.ParameterSet.Add(filterFlag.Initialize(fgmPath + EKText.NMEAFilterOutputString));
            filterFlag.ValueChangeEvent += new ValueChangeEventHandler(filterFlag_ValueChangeEvent); 
            
			this.ParameterSet.Subscribe(this.ServerApplicationPrefix);
            base.InitializeParameters();
        }

        /// <summary>
        /// handles the valuechangeevent for the FilterFlag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void filterFlag_ValueChangeEvent(object sender, ValueChangeEventArgs args)
        {
            if (args.changeType == ChangeType.InitialValueChange)
            {
                Notify("DataOutput");
                Notify("ConfigurationOutput");
                Notify("DefinitionOutput");
                Notify("SpectrumOutput");
            }
            else
            {
                this.ApplyIsEnabled = true;
            }
        }

        /// <summary>
        /// Gets/Sets the DataOutput status value and updates the FilterFlag parameter.
        /// </summary>
        public bool DataOutput
        {
            get { return ((this.filterFlag.GetValue() & NmeaFilterData) == NmeaFilterData); }
            set 
            {
                if (value)
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() | NmeaFilterData);
                }
                else
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() & ~NmeaFilterData);
                }
                Notify("DataOutput");   //Notifies that DataOutput has changed, used from the view model to update the view
            }
        }

        /// <summary>
        /// Gets/Sets the ConfigurationOutput status value and updates the FilterFlag parameter.
        /// </summary>
        public bool ConfigurationOutput
        {
            get { return ((this.filterFlag.GetValue() & NmeaFilterConfig) == NmeaFilterConfig); }
            set 
            {
                if (value)
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() | NmeaFilterConfig);
                }
                else
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() & ~NmeaFilterConfig);
                }
                Notify("ConfigurationOutput");   //Notifies that ConfigurationOutput has changed, used from the view model to update the view
            }
        }

        /// <summary>
        /// Gets/Sets the DefinitionOutput status value and updates the FilterFlag parameter.
        /// </summary>
        public bool DefinitionOutput
        {
            get { return ((this.filterFlag.GetValue() & NmeaFilterDefinition) == NmeaFilterDefinition); }
            set 
            {
                if (value)
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() | NmeaFilterDefinition);
                }
                else
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() & ~NmeaFilterDefinition);
                }
                Notify("DefinitionOutput");   //Notifies that DefinitionOutput has changed, used from the view model to update the view
            }
        }

        /// <summary>
        /// Gets/Sets the SpectrumOutput status value and updates the FilterFlag parameter.
        /// </summary>
        public bool SpectrumOutput
        {
            get { return ((this.filterFlag.GetValue() & NmeaFilterSpectrum) == NmeaFilterSpectrum); }
            set 
            {
                if (value)
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() | NmeaFilterSpectrum);
                }
                else
                {
                    this.filterFlag.SetValue(this.filterFlag.GetValue() & ~NmeaFilterSpectrum);
                }
                Notify("SpectrumOutput");   //Notifies that SpectrumOutput has changed, used from the view model to update the view
            }
        }
    }
}

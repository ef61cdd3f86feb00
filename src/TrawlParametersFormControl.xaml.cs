/*
 * Edits the manual trawl opening and distance-to-trawl settings kept by the IFishingGearSettings
 * service. OnAcquireServices locates the service, copies the four editable values and their ranges
 * into local fields, and subscribes to TrawlInfoDataChanged. The bound properties change only the
 * local copies and set HasChanges. OnAcceptChanges writes the copies back to the service, and
 * OnReleaseServices unsubscribes and drops the service reference.
 */
using System.Windows;
using System.Windows.Controls;
using Lornevia.FormsAndControls.CommonWpfControls;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.TopsideApiInterfaces;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Interaction logic for TrawlParametersFormControl.xaml
    /// </summary>
    public partial class TrawlParametersFormControl : UserControl
    {
        #region DECLARATIONS

        #endregion DECLARATIONS

        #region CONSTRUCTORS AND DESTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="TrawlParametersFormControl"/> class.
        /// </summary>
        public TrawlParametersFormControl()
        {
            InitializeComponent();
        }
        #endregion CONSTRUCTORS AND DESTRUCTORS
    }

    /// <summary>
    /// View model for the trawl parameters form control.
    /// </summary>
    public class TrawlParametersFormControlViewModel : FormControlViewModel
    {
        #region DECLARATIONS

        /// <summary>
        /// Local copies of the editable settings; the service sees them only when OnAcceptChanges
        /// runs.
        /// </summary>
        private double _trawlOpening;
        private double _distance2Trawl;

        private bool _openingManual;
        private bool _distanceManual;

        // this is for ratio slider.
        private double openingMinimum = 0;
        /// <summary>
        /// Slider ranges copied from the service's Minimum and Maximum. OnAcceptChanges never
        /// writes these back.
        /// </summary>
        private double openingMaximum = 0;

        private double distanceMinimum = 0;
        private double distanceMaximum = 0;

        /// <summary>
        /// Set in OnAcquireServices and cleared in OnReleaseServices. While it is null, accepting
        /// changes writes nothing.
        /// </summary>
        IFishingGearSettings _fishingGearSettings = null;
        #endregion DECLARATIONS

        #region CONSTRUCTORS AND DESTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="TrawlParametersFormControlViewModel"/> class.
        /// </summary>
        /// <param name="formService"></param>
        public TrawlParametersFormControlViewModel(IFormService formService)
            : base(formService)
        {
            HelpId = "TrawlParameters";

            Name = "TrawlParametersFormControlViewModel";
        }

        #endregion

        #region Properties

        /// <summary>
        /// This is trawl opening
        /// </summary>
        public double TrawlOpening
        {
            get
            {
                return _trawlOpening;
            }
            set
            {
                _trawlOpening = value;
                // Any assignment, even of an unchanged value, marks the form as changed, so
                // OnAcceptChanges will write all four values.
                HasChanges = true;
                OnPropertyChanged("TrawlOpening");
            }
        }

        public bool OpeningManual
        {
            get
            {
                return _openingManual;
            }
            set
            {
                _openingManual = value;
                HasChanges = true;
                OnPropertyChanged("OpeningManual");
            }
        }

        /// <summary>
        /// This is the distance of Trawl.
        /// </summary>
        public double Distance2Trawl
        {
            get
            {
                return _distance2Trawl;
            }
            set
            {
                _distance2Trawl = value;
                HasChanges = true;
                OnPropertyChanged("Distance2Trawl");
            }
        }

        public bool DistanceManual
        {
            get
            {
                return _distanceManual;
            }
            set
            {
                _distanceManual = value;
                HasChanges = true;
                OnPropertyChanged("DistanceManual");
            }
        }

        public double OpeningMinimum
        {
            get
            {
                return this.openingMinimum;
            }
            set
            {
                this.openingMinimum = value;
                // Range setters only notify the view; they leave HasChanges alone because ranges
                // are never saved.
                OnPropertyChanged("OpeningMinimum");
            }
        }

        public double OpeningMaximum
        {
            get
            {
                return this.openingMaximum;
            }
            set
            {
                this.openingMaximum = value;
                OnPropertyChanged("OpeningMaximum");
            }
        }

        public double DistanceMinimum
        {
            get
            {
                return this.distanceMinimum;
            }
            set
            {
                this.distanceMinimum = value;
                OnPropertyChanged("DistanceMinimum");
            }
        }

        public double DistanceMaximum
        {
            get
            {
                return this.distanceMaximum;
            }
            set
            {
                this.distanceMaximum = value;
                OnPropertyChanged("DistanceMaximum");
            }
        }
        #endregion Properties


        #region Event handlers

        /// <summary>
        /// Initializes the parameters.
        /// </summary>
        public override void OnAcquireServices(object[] parameters)
        {
            _fishingGearSettings = LocateService<IFishingGearSettings>();
            var trawlSettings = _fishingGearSettings.TrawlSettings;
            // Fields are set directly rather than through the properties, so loading the initial
            // values neither sets HasChanges nor raises notifications.
            _trawlOpening = trawlSettings.ManualTrawlOpening.Value;
            _openingManual = trawlSettings.TrawlOpeningManual;

            _distance2Trawl = trawlSettings.ManualDistance2Trawl.Value;
            _distanceManual = trawlSettings.Distance2TrawlManual;

            this.openingMaximum = trawlSettings.ManualTrawlOpening.Maximum;
            this.openingMinimum = trawlSettings.ManualTrawlOpening.Minimum;

            this.distanceMaximum = trawlSettings.ManualDistance2Trawl.Maximum;
            this.distanceMinimum = trawlSettings.ManualDistance2Trawl.Minimum;

            // Subscribes only after the initial copy is made; the handler is removed again in
            // OnReleaseServices.
            _fishingGearSettings.TrawlInfoDataChanged += FishingGearSettingsOnTrawlInfoDataChanged;

            base.OnAcquireServices(parameters);
        }

        /// <summary>
        /// Fishings the gear settings on trawl info data changed.
        /// </summary>
        /// <param name="trawlSettings">The trawl settings.</param>
        private void FishingGearSettingsOnTrawlInfoDataChanged(Lornevia.CommonAndInterfaces.TopsideApiDataTypes.FishingGear.TrawlSettings trawlSettings)
        {
            // Ranges go through their properties so the sliders update. The values are then
            // written straight into the fields, so a service update replaces unsaved edits without
            // changing HasChanges.
            this.OpeningMaximum = trawlSettings.ManualTrawlOpening.Maximum;
            this.OpeningMinimum = trawlSettings.ManualTrawlOpening.Minimum;
            this.DistanceMaximum = trawlSettings.ManualDistance2Trawl.Maximum;
            this.DistanceMinimum = trawlSettings.ManualDistance2Trawl.Minimum;

            _trawlOpening = trawlSettings.ManualTrawlOpening.Value;
            _openingManual = trawlSettings.TrawlOpeningManual;

            _distance2Trawl = trawlSettings.ManualDistance2Trawl.Value;
            _distanceManual = trawlSettings.Distance2TrawlManual;

            // Explicit notifications are needed because the fields above were written directly.
            this.OnPropertyChanged("TrawlOpening");
            this.OnPropertyChanged("OpeningManual");
            this.OnPropertyChanged("Distance2Trawl");
            this.OnPropertyChanged("DistanceManual");
        }

        public override void OnReleaseServices()
        {
            // Releasing before acquiring, or twice, does nothing beyond the base call.
            if (_fishingGearSettings != null)
            {
                _fishingGearSettings.TrawlInfoDataChanged -= FishingGearSettingsOnTrawlInfoDataChanged;
                _fishingGearSettings = null;
            }

            base.OnReleaseServices();
        }

        public override bool OnAcceptChanges()
        {
            if (_fishingGearSettings != null)
            {
                // Only the four edited values are overwritten, and the other trawl settings keep
                // what the service returned. Assigning the settings back through the property is
                // what hands the edits to the service.
                if (HasChanges)
                {
                    var trawlSettings = _fishingGearSettings.TrawlSettings;
                    trawlSettings.ManualTrawlOpening.Value = _trawlOpening;
                    trawlSettings.TrawlOpeningManual = _openingManual;

                    trawlSettings.ManualDistance2Trawl.Value = _distance2Trawl;
                    trawlSettings.Distance2TrawlManual = _distanceManual;

                    _fishingGearSettings.TrawlSettings = trawlSettings;
                }
            }
            return base.OnAcceptChanges();
        }

        #endregion Event handlers
    }
}

using System.Windows;
using System.Windows.Controls;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Interaction logic for TrawlParameters.xaml
    /// </summary>
    public partial class TrawlParameters : FormBase2
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrawlParameters"/> class.
        /// </summary>
        public TrawlParameters()
        {
            InitializeComponent();
            ViewModel = new TrawlParametersViewModel();
            formBottomLine.Content = ViewModel;
        }

    }
    /// <summary>
    /// View model for the trawl parameters form.
    /// </summary>
    public class TrawlParametersViewModel : FormViewModel
    {
        #region DECLARATIONS

        private Framework.Parameter.User.DoubleParameterProxy trawlOpening = new Framework.Parameter.User.DoubleParameterProxy();
        private Framework.Parameter.User.DoubleParameterProxy distance2Trawl = new Framework.Parameter.User.DoubleParameterProxy();
        private Framework.Parameter.User.BoolParameterProxy openingManual = new Framework.Parameter.User.BoolParameterProxy();
        private Framework.Parameter.User.BoolParameterProxy distanceManual = new Framework.Parameter.User.BoolParameterProxy();

        // this is for ratio slider.
        private double openingMinimum = 0;
        private double openingMaximum = 0;

        private double distanceMinimum = 0;
        private double distanceMaximum = 0;

        #endregion DECLARATIONS

        #region CONSTRUCTORS AND DESTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="TrawlParametersViewModel"/> class.
        /// </summary>
        public TrawlParametersViewModel()
        {
            HelpId = "TrawlParameters";
        }

        #endregion

        #region Methods
        #region protected override InitializeParameters() 
        /// <summary>
        /// Initializes the parameters.
        /// </summary>
        protected override void InitializeParameters()
        {
            string name = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.EKText.FishingGearManagerString+"/";
            ParameterSet.Add(trawlOpening.Initialize(name + "ManualTrawlOpening"));
            ParameterSet.Add(openingManual.Initialize(name + "TrawlOpeningManual"));
            ParameterSet.Add(distance2Trawl.Initialize(name + "ManualDistance2Trawl"));
            ParameterSet.Add(distanceManual.Initialize(name + "Distance2TrawlManual"));

            trawlOpening.ValueChangeEvent += new Framework.Parameter.Interfaces.ValueChangeEventHandler(trawlOpening_ValueChangeEvent);
            openingManual.ValueChangeEvent += new Framework.Parameter.Interfaces.ValueChangeEventHandler(openingManual_ValueChangeEvent);

            distance2Trawl.ValueChangeEvent += new Framework.Parameter.Interfaces.ValueChangeEventHandler(distance2Trawl_ValueChangeEvent);
            distanceManual.ValueChangeEvent += new Framework.Parameter.Interfaces.ValueChangeEventHandler(distanceManual_ValueChangeEvent);

            // Subscribe
            ParameterSet.Subscribe(ServerApplicationPrefix);
            base.InitializeParameters();
        }
        /// <summary>
        /// Handles the _valueChangeEvent event of manual mode or not.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Lornevia.Framework.Parameter.Interfaces.ValueChangeEventArgs"/> instance containing the event data.</param>
        private void trawlOpening_ValueChangeEvent(object sender, Framework.Parameter.Interfaces.ValueChangeEventArgs args)
        {
            if (args.changeType == Framework.Parameter.Interfaces.ChangeType.Attributes)
            {
                this.OpeningMinimum = (double)args.Attributes["Minimum"].Value;            // this needs to be double
                this.OpeningMaximum = (double)args.Attributes["Maximum"].Value;            // this needs to be double
                Notify("TrawlOpening");
            }
            else
            {
                ApplyIsEnabled = true;
            }
        }
        /// <summary>
        /// Handles the _valueChangeEvent event of manual mode or not.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Lornevia.Framework.Parameter.Interfaces.ValueChangeEventArgs"/> instance containing the event data.</param>
        private void openingManual_ValueChangeEvent(object sender, Framework.Parameter.Interfaces.ValueChangeEventArgs args)
        {
            if (args.changeType == Framework.Parameter.Interfaces.ChangeType.Attributes)
            {
                Notify("OpeningManual");
            }
            else
            {
                ApplyIsEnabled = true;
            }
        }

        /// <summary>
        /// Handles the _valueChangeEvent event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Lornevia.Framework.Parameter.Interfaces.ValueChangeEventArgs"/> instance containing the event data.</param>
        private void distance2Trawl_ValueChangeEvent(object sender, Framework.Parameter.Interfaces.ValueChangeEventArgs args)
        {
            if (args.changeType == Framework.Parameter.Interfaces.ChangeType.Attributes)
            {
                this.DistanceMinimum = (double)args.Attributes["Minimum"].Value;         // this needs to be double
                this.DistanceMaximum = (double)args.Attributes["Maximum"].Value;         // this needs to be double
                Notify("Distance2Trawl");
            }
            else
            {
                ApplyIsEnabled = true;
            }
        }
        /// <summary>
        /// Handles the _valueChangeEvent event of Manual mode ot not.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Lornevia.Framework.Parameter.Interfaces.ValueChangeEventArgs"/> instance containing the event data.</param>
        private void distanceManual_ValueChangeEvent(object sender, Framework.Parameter.Interfaces.ValueChangeEventArgs args)
        {
            if (args.changeType == Framework.Parameter.Interfaces.ChangeType.Attributes)
            {
                Notify("DistanceManual");
            }
            else
            {
                ApplyIsEnabled = true;
            }
        }

        #endregion
        #endregion
        #region PROPERTIES

        /// <summary>
        /// This is trawl opening
        /// </summary>
        public double TrawlOpening
        {
            get
            {
                return trawlOpening.GetValue();
            }
            set
            {
                trawlOpening.SetValue(value);
                Notify("TrawlOpening");
            }
        }

        public bool OpeningManual
        {
            get
            {
                return openingManual.GetValue();
            }
            set
            {
                openingManual.SetValue(value);
                Notify("OpeningManual");
            }
        }

        /// <summary>
        /// This is the distance of Trawl.
        /// </summary>
        public double Distance2Trawl
        {
            get
            {
                return distance2Trawl.GetValue();
            }
            set
            {
                distance2Trawl.SetValue(value);
                Notify("Distance2Trawl");
            }
        }

        public bool DistanceManual
        {
            get
            {
                return distanceManual.GetValue();
            }
            set
            {
                distanceManual.SetValue(value);
                Notify("DistanceManual");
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
                Notify("OpeningMinimum");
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
                Notify("OpeningMaximum");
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
                Notify("DistanceMinimum");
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
                Notify("DistanceMaximum");
            }
        }

        #endregion
    }
}

/*
 * Provides a calibration form whose view model starts a calibration by writing 1 to a
 * calibration-initiate parameter on the server. It closes the form when the server sets that
 * parameter back to 0. The form creates the view model, shows it in its bottom line and routes the
 * start button to it. The view model subscribes the parameter in InitializeParameters, tracks a
 * calibrating flag between start and completion, and unsubscribes in ReleaseServices.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Media.Animation;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.Framework.Parameter.Interop;
using Lornevia.Framework.Parameter.User;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Interaction logic for CalibrationForm.xaml
    /// </summary>
    public partial class CalibrationForm : FormBase2
    {
        public CalibrationForm()
        {
            InitializeComponent();

            // The view model receives the form so it can later queue work on the form's
            // dispatcher.
            ViewModel = new CalibrationFormViewModel(this);
            formBottomLine.Content = ViewModel;

            startCalibration.Click += startCalibration_Click;
            
        }

        void startCalibration_Click(object sender, RoutedEventArgs e)
        {
            ((CalibrationFormViewModel)ViewModel).StartCalibration();
        }

    }

    public class CalibrationFormViewModel : FormViewModel
    {


        #region private member varaibales

        private string serverApplicationPrefix = "Local";

        private IntParameterProxy calibrationInitiate = new IntParameterProxy();
        /// <summary>
        /// Button caption; it switches to the waiting text once a calibration starts.
        /// </summary>
        private string calibrationStart = Lornevia.EquipmentManagement.Properties.Resources.StartCalibration;

        private ParameterProxySet parameterSet;
        /// <summary>
        /// Set by StartCalibration; only while it is true does a server reset to 0 close the form.
        /// </summary>
        private bool calibrating;
        Control parentControl;

        #endregion private member varaibales

        #region public member variables

        public string CalibrationStart 
        { 
            get
            {
                return this.calibrationStart;
            }

            set
            {
                this.calibrationStart = value;
                Notify("CalibrationStart");
            }
        }

        #endregion public member variables

        public CalibrationFormViewModel(Control parentControl)
        {
            this.parentControl = parentControl;
            // Only the close button is shown, since there is nothing to apply.
            ApplyButtonVisibility = Visibility.Collapsed;
            OkButtonVisibility = Visibility.Collapsed;
            CancelButtonName = Lornevia.EquipmentManagement.Properties.Resources.Close;
            HelpId = "Calibration";
        }

        public void StartCalibration()
        {
            // SetValue changes the local proxy; AcceptChanges then sends the value.
            calibrationInitiate.SetValue(1);
            calibrationInitiate.AcceptChanges();

            calibrating = true;
            CalibrationStart = Lornevia.EquipmentManagement.Properties.Resources.WaitForCalibrationFinished;

        }

        void calibrationInitiate_ValueChangeEvent(object sender, Framework.Parameter.Interfaces.ValueChangeEventArgs args)
        {
            // Requires a server-side change to 0 while calibrating. The local write of 1, and any
            // 0 arriving before a start, are ignored.
            if (args.changeType == Framework.Parameter.Interfaces.ChangeType.ChangedByServer && ((int)args.parameterValue == 0) && calibrating)
            {
                calibrating = false;
                // Cancel is queued on the form's dispatcher at Input priority rather than called
                // directly from the parameter callback.
                if (parentControl != null)
                    parentControl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                                                    new System.Windows.Threading.DispatcherOperationCallback(
                                                    delegate(object state)
                                                    {
                                                        Cancel();
                                                        return null;
                                                    }), null);
            }
        }

        protected override void ReleaseServices()
        {
            if (parameterSet != null)
            {
                // Unsubscribe comes before Terminate. Nulling the set makes a repeated call do
                // nothing.
                parameterSet.Unsubscribe();
                parameterSet.Terminate();
                parameterSet = null;
            }

            base.ReleaseServices();
        }

        protected override void InitializeParameters()
        {
            parameterSet = new ParameterProxySet(ParameterServer);
            string fishingGearManagerPath = EKText.FishingGearManagerString + "/";

            // The path is the fishing gear manager name plus the parameter name; Subscribe
            // supplies the "Local" prefix.
            parameterSet.Add(calibrationInitiate.Initialize(fishingGearManagerPath + EKText.CalibrationInitiateString));
            // The handler is attached before the set subscribes.
            calibrationInitiate.ValueChangeEvent += calibrationInitiate_ValueChangeEvent;

            parameterSet.Subscribe(serverApplicationPrefix);

            base.InitializeParameters();
        }

    }

}

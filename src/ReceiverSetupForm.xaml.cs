using System.Windows.Controls;
using System.Windows;
using Lornevia.Framework.Base.Forms.AbstractForm;
using Lornevia.Framework.Base.ItemsAndParameters;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.FormsAndControls.CommonWpfForms.FormBase;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
using Lornevia.Framework.Base.Plugins.AgentsAndInterfaces;
using Lornevia.CommonAndInterfaces.TopsideApiInterfaces;
using Lornevia.FormsAndControls.CommonWpfControls.CustomWindows;
using Lornevia.CommonAndInterfaces.NotyfySensorLib;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Interaction logic for ReceiverSetupForm.xaml
    /// </summary>
    public partial class ReceiverSetupForm : FormBase2
    {

        public ReceiverSetupForm()
            : base()
        {
            InitializeComponent();
            this.ViewModel = new ReceiverSetupFormViewModel();
            this.formBottomLine.Content = this.ViewModel;
        }

        private void reset_Click(object sender, RoutedEventArgs e)
        {
            ((ReceiverSetupFormViewModel)(this.ViewModel)).reset_Click(sender, e);
        }
    }
}

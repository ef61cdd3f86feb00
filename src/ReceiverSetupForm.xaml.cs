/*
 * Code-behind for a receiver setup form: the constructor builds the XAML content, sets a new
 * ReceiverSetupFormViewModel as the view model and shows it in the bottom line, and reset clicks
 * are forwarded to it.
 */
using System.Windows.Controls;
using System.Windows;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
using Lornevia.CommonAndInterfaces.TopsideApiInterfaces;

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

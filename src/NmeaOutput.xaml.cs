/*
 * Code-behind for the NMEA output form: after loading its XAML, it creates the view model and
 * places it in the form's bottom line.
 */
using Lornevia.FormsAndControls.CommonWpfControls.FormBase;
using System.Windows;

namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// NMEA Output UI
    /// </summary>
    public partial class NmeaOutput : FormBase2
    {
        public NmeaOutput()
        {
            InitializeComponent();
            this.ViewModel = new NmeaOutputViewModel();
            this.formBottomLine.Content = this.ViewModel;
        }
    }
}

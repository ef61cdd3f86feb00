/*
 * Stand-ins for the host framework's form bases. The host's form window (title, help, OK, Apply
 * and Cancel buttons) is not here; these keep what the plug-in's forms and view models use: the
 * services, the parameter server, the proxy set and property change notification.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lornevia.Framework.Parameter.Interop;
using Lornevia.Framework.Parameter.User;

namespace Lornevia.FormsAndControls.CommonWpfControls
{
    public class NumericUpDown : Control
    {
    }
}

namespace Lornevia.FormsAndControls.CommonWpfControls.FormBase
{
    /// <summary>What the host hands a form control's view model: its services.</summary>
    public interface IFormService : IServiceProvider
    {
    }

    public class FormViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ParameterProxySet ParameterSet { get; set; }

        public IParameterServerDN ParameterServer { get; private set; }

        public string ServerApplicationPrefix
        {
            get { return "Local"; }
        }

        public string HelpId { get; set; }

        public bool ApplyIsEnabled { get; set; }

        public Visibility ApplyButtonVisibility { get; set; }

        public Visibility OkButtonVisibility { get; set; }

        public string CancelButtonName { get; set; }

        /// <summary>Closes the form.</summary>
        public void Cancel()
        {
            ReleaseServices();
        }

        protected internal virtual void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
            ParameterServer = serviceProvider.GetService(typeof(IParameterServerDN)) as IParameterServerDN;
            ParameterSet = new ParameterProxySet(ParameterServer);
            InitializeParameters();
        }

        protected virtual void InitializeParameters()
        {
        }

        protected internal virtual void ReleaseServices()
        {
            if (ParameterSet != null)
            {
                ParameterSet.Unsubscribe();
            }
        }

        protected void Notify(string propertyName)
        {
            PropertyChangedEventHandler handlers = PropertyChanged;
            if (handlers != null)
            {
                handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>A form laid out around its view model.</summary>
    public class FormBase2 : UserControl
    {
        public FormViewModel ViewModel { get; set; }

        public void AcquireServices(IServiceProvider serviceProvider)
        {
            ViewModel.AcquireServices(serviceProvider, null);
        }
    }

    /// <summary>A form that talks to the parameter server itself.</summary>
    public class FormBase : UserControl, INotifyPropertyChanged
    {
        protected string helpID;
        protected IServiceProvider serviceProvider;
        protected IParameterServerDN parameterServer;

        public event PropertyChangedEventHandler PropertyChanged;

        public void AcquireServices(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            parameterServer = serviceProvider.GetService(typeof(IParameterServerDN)) as IParameterServerDN;
            AcquireServices(serviceProvider, null);
        }

        protected virtual void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
        }

        protected virtual bool AcceptChanges()
        {
            return true;
        }

        protected virtual void ReleaseServices()
        {
        }

        protected void Notify(string propertyName)
        {
            PropertyChangedEventHandler handlers = PropertyChanged;
            if (handlers != null)
            {
                handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>View model of a control inside a host form; it finds services through the form service.</summary>
    public class FormControlViewModel : INotifyPropertyChanged
    {
        private readonly IFormService formService;

        public FormControlViewModel(IFormService formService)
        {
            this.formService = formService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string HelpId { get; set; }

        public string Name { get; set; }

        public bool HasChanges { get; set; }

        public T LocateService<T>()
        {
            return (T)formService.GetService(typeof(T));
        }

        public virtual void OnAcquireServices(object[] parameters)
        {
        }

        public virtual void OnReleaseServices()
        {
        }

        public virtual bool OnAcceptChanges()
        {
            HasChanges = false;
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handlers = PropertyChanged;
            if (handlers != null)
            {
                handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

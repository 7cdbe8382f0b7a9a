// Stand-in for the host application's plug-in services (Valletra.PluginFramework), its product
// name and its trace log: what the plug-in's pages ask of the host that loads them.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValletraCentralFx.Framework;

namespace Valletra.PluginFramework
{
    /// <summary>A service that the host offers the plug-ins.</summary>
    public class Service
    {
        private readonly object _instance;

        public Service(object instance)
        {
            _instance = instance;
        }

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(_instance) ? _instance : null;
        }
    }

    /// <summary>The host's services by name; null for one that is absent.</summary>
    public class ServiceList
    {
        private readonly Dictionary<string, Service> _services = new Dictionary<string, Service>();

        public Service this[string name]
        {
            get
            {
                Service service;
                return _services.TryGetValue(name, out service) ? service : null;
            }
            set { _services[name] = value; }
        }
    }

    public class PluginMgr
    {
        private static readonly PluginMgr _current = new PluginMgr();
        private readonly ServiceList _serviceList = new ServiceList();

        public static PluginMgr Current
        {
            get { return _current; }
        }

        public ServiceList ServiceList
        {
            get { return _serviceList; }
        }

        public bool EnableAnimations
        {
            get { return SystemParameters.ClientAreaAnimation; }
        }

        public string Language
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>Shows a message box over the window of <paramref name="owner"/>.</summary>
        public MessageBoxResult ShowMessageBox(DependencyObject owner, string text, MessageBoxButton button, MessageBoxImage image)
        {
            Window window = (owner != null) ? Window.GetWindow(owner) : null;
            if (window == null)
            {
                return MessageBox.Show(text, Valletra.WPF.Utils.RxCertificates.ProductName, button, image);
            }
            return MessageBox.Show(window, text, Valletra.WPF.Utils.RxCertificates.ProductName, button, image);
        }

        /// <summary>While locked, the host shows the wait cursor over its whole window.</summary>
        public void LockUI(bool locked)
        {
            Mouse.OverrideCursor = locked ? Cursors.Wait : null;
        }

        /// <summary>
        /// The options dialog: a check box for each bool setting of the task's plug-in; OK saves
        /// them, which its pages see through the settings' PropertyChanged.
        /// </summary>
        public void ShowOptionsDlg(TaskInfo taskInfo)
        {
            ApplicationSettingsBase options = taskInfo.Options;
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            List<CheckBox> boxes = new List<CheckBox>();
            foreach (SettingsProperty property in options.Properties)
            {
                if (property.PropertyType == typeof(bool))
                {
                    CheckBox box = new CheckBox();
                    box.Content = property.Name;
                    box.IsChecked = (bool)options[property.Name];
                    boxes.Add(box);
                    panel.Children.Add(box);
                }
            }
            Button ok = new Button();
            ok.Content = "OK";
            ok.IsDefault = true;
            ok.HorizontalAlignment = HorizontalAlignment.Right;
            panel.Children.Add(ok);

            Window dialog = new Window();
            dialog.Title = "Options";
            dialog.Content = panel;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.Owner = Application.Current.MainWindow;
            ok.Click += delegate { dialog.DialogResult = true; };
            if (dialog.ShowDialog() == true)
            {
                foreach (CheckBox box in boxes)
                {
                    options[(string)box.Content] = box.IsChecked == true;
                }
                options.Save();
            }
        }
    }

    public static class RcPluginHelper
    {
        /// <summary>
        /// Creates the class whose ProgId attribute is <paramref name="progId"/>, from the
        /// program's own assemblies (not the framework's).
        /// </summary>
        public static object CreateInstance(string progId)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || assembly.GlobalAssemblyCache)
                {
                    continue;
                }
                foreach (Type type in assembly.GetExportedTypes())
                {
                    ProgIdAttribute attribute = Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false) as ProgIdAttribute;
                    if (attribute != null && attribute.Value == progId)
                    {
                        return Activator.CreateInstance(type);
                    }
                }
            }
            return null;
        }
    }
}

namespace Valletra.WPF.Utils
{
    public static class RxCertificates
    {
        /// <summary>The product of the program that hosts the plug-in.</summary>
        public static string ProductName
        {
            get
            {
                Assembly host = Assembly.GetEntryAssembly();
                AssemblyProductAttribute product = (host != null) ? Attribute.GetCustomAttribute(host, typeof(AssemblyProductAttribute)) as AssemblyProductAttribute : null;
                return (product != null) ? product.Product : AppDomain.CurrentDomain.FriendlyName;
            }
        }
    }
}

namespace Valletra.Utils.UTrace
{
    public static class TraceOut
    {
        public static void Error(Exception exception)
        {
            System.Diagnostics.Trace.TraceError(exception.ToString());
        }
    }
}

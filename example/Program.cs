// The start: the host's part, and no more. One window shows the Copy plug-in's three task pages,
// a tab each, as the host application loads them; image files named on the command line go to
// Burn Image.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valletra.PluginFramework;
using Valletra.RCPlugin.RcLabellerSupport;
using ValletraCentralFx.Framework;

namespace Valletra.RCPlugin.Copy.Example
{
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment here, since the window, the controls and the
        /// Application are all created on this thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            PluginMgr.Current.ServiceList["RcLabeller"] = new Service(new DiscLabeller());
            // All three pages share this one TaskInfo, which carries the five image extensions and
            // the plug-in's saved settings.
            TaskInfo taskInfo = new TaskInfo(new FileAssociation[] { new FileAssociation(".iso"), new FileAssociation(".gi"), new FileAssociation(".c2d"), new FileAssociation(".bin"), new FileAssociation(".cue") }, Properties.Settings.Default);

            // Kept in its own variable so that files named on the command line can be handed to it
            // below.
            BurnImageTask burnImage = new BurnImageTask();
            RcTaskUI[] pages = { burnImage, new SaveImageTask(), new CopyDiscTask() };
            // Each title belongs to the page at the same index, so the two arrays must be kept the
            // same length and in the same order.
            string[] titles = { "Burn Image", "Save Image", "Copy Disc" };
            TabControl tabs = new TabControl();
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].TaskInfo = taskInfo;
                TabItem tab = new TabItem();
                tab.Header = titles[i];
                tab.Content = pages[i];
                tabs.Items.Add(tab);
            }
            tabs.SelectionChanged += delegate(object sender, SelectionChangedEventArgs e)
            {
                // SelectionChanged bubbles up from selectors inside the pages too, so only the tab
                // control's own tab switches activate a page.
                if (e.OriginalSource == tabs)
                {
                    TaskUICommands.Activate.Execute(null, ShownPage(tabs));
                }
            };

            Button help = new Button();
            help.Content = "Help";
            help.Click += delegate { ShowHelp(TaskUICommands.Help, ShownPage(tabs)); };
            Button tutorial = new Button();
            tutorial.Content = "Tutorial";
            tutorial.Click += delegate { ShowHelp(TaskUICommands.Tutorial, ShownPage(tabs)); };
            StackPanel bar = new StackPanel();
            bar.Orientation = Orientation.Horizontal;
            bar.HorizontalAlignment = HorizontalAlignment.Right;
            bar.Children.Add(help);
            bar.Children.Add(tutorial);

            DockPanel panel = new DockPanel();
            // The bar docks at the top, and the tabs, added last, fill the rest of the panel.
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(tabs);

            Window window = new Window();
            window.Title = Valletra.WPF.Utils.RxCertificates.ProductName;
            window.Width = 560;
            window.Height = 420;
            window.Content = panel;
            window.Loaded += delegate { TaskUICommands.Activate.Execute(null, ShownPage(tabs)); };

            if (args.Length > 0)
            {
                // The files reach Burn Image before the application runs, so before the window
                // loads and activates the shown page.
                burnImage.HandleFiles(args);
            }
            new Application().Run(window);
        }

        private static RcTaskUI ShownPage(TabControl tabs)
        {
            // Relies on every tab being a TabItem whose Content is an RcTaskUI, as Main builds
            // them.
            return (RcTaskUI)((TabItem)tabs.SelectedItem).Content;
        }

        /// <summary>Help or Tutorial for the shown page; the host's own help when the page has none.</summary>
        private static void ShowHelp(RoutedUICommand command, RcTaskUI page)
        {
            HelpArgs helpArgs = new HelpArgs();
            // The page's handler gets this HelpArgs as its parameter and can set Handled on it to
            // keep the host's help from opening.
            command.Execute(helpArgs, page);
            if (!helpArgs.Handled)
            {
                Help.LaunchHelp("RC_Online_Help.chm");
            }
        }
    }
}

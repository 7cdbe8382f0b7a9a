using System;
using System.Collections.Specialized;
using System.Windows;
using RCEngineLib;
using Valletra.PluginFramework;
using Valletra.RCPlugin.Copy.Properties;
using Valletra.RCPlugin.RcBurnSupport;
using ValletraCentralFx.Framework;

namespace Valletra.RCPlugin.Copy
{
    /// <summary>
    /// Shared by the three task pages: the list of image files and the error pages.
    /// </summary>
    internal static class CopyHelper
    {
        /// <summary>
        /// Puts the file first in the image list, once. A new collection is assigned so that the
        /// settings raise PropertyChanged("ImageCollection").
        /// </summary>
        public static void AddImageFileToImageCollection(string fileName)
        {
            StringCollection images = new StringCollection();
            images.Add(fileName);
            if (Settings.Default.ImageCollection != null)
            {
                foreach (string image in Settings.Default.ImageCollection)
                {
                    if (String.Compare(image, fileName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        images.Add(image);
                    }
                }
            }
            Settings.Default.ImageCollection = images;
            Settings.Default.Save();
        }

        /// <summary>
        /// Tells why a task did not start. A missing drive or image file is told in a message box
        /// and leaves the page in its setup state; too little disk space is an error page.
        /// </summary>
        public static void ShowStartupError(ProjectResultType result, RcTaskUI page, DiscTaskPx task)
        {
            switch (result)
            {
                case ProjectResultType.kEngErrNotEnoughDiskSpace:
                    ShowError(page, String.Format(ValletraCentralFx.Properties.Resources.ResourceManager.GetString("RcsErrDiskSpace"), DiscTaskHelper.FormatKB(((CreateImageTaskPx)task).NeededKB)), true);
                    break;
                case ProjectResultType.kEngErrImageFileMissing:
                    PluginMgr.Current.ShowMessageBox(page, ValletraCentralFx.Properties.Resources.RcsErrFileMissing + ": " + ((RecordImageTaskPx)task).ImageFilePath, MessageBoxButton.OK, MessageBoxImage.Stop);
                    break;
                case ProjectResultType.kEngErrNoDrive:
                    PluginMgr.Current.ShowMessageBox(page, ValletraCentralFx.Properties.Resources.RcsNoDriveDetected, MessageBoxButton.OK, MessageBoxImage.Stop);
                    break;
            }
        }

        /// <summary>
        /// The error page for a fault during a pass, naming the task's drive; Retry and Cancel
        /// when <paramref name="allowRetry"/>, else OK.
        /// </summary>
        public static void ShowErrorInfo(TaskErrorPx error, RcTaskUI page, DiscTaskPx task, bool allowRetry)
        {
            ShowError(page, task.drive.GetDescription(PluginMgr.Current.Language) + ": " + error.Description, allowRetry);
        }

        /// <summary>
        /// The error page for a fault while an image is saved, naming the image file.
        /// </summary>
        public static void ShowSaveImageErrorInfo(TaskErrorPx error, RcTaskUI page, DiscTaskPx task, bool allowRetry)
        {
            ShowError(page, ((CreateImageTaskPx)task).ImageFilePath + ": " + error.Description, allowRetry);
        }

        private static void ShowError(RcTaskUI page, string text, bool allowRetry)
        {
            page.ErrorData.Reset();
            page.ErrorData.Text = text;
            page.ErrorData.ErrorButtons = allowRetry ? ErrorButtons.RetryCancel : ErrorButtons.Ok;
            page.TaskUIState = TaskUIState.Error;
        }
    }
}

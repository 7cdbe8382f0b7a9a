// The Copy plug-in's string resources; the texts are in Resources.resx beside this file.
namespace Valletra.RCPlugin.Copy.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Valletra.RCPlugin.Copy.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All image files ({0})|{1}.
        /// </summary>
        internal static string Copy_AllImages {
            get { return ResourceManager.GetString("Copy_AllImages"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to ISO image (*.iso)|*.iso|.
        /// </summary>
        internal static string Copy_ImgISO {
            get { return ResourceManager.GetString("Copy_ImgISO"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to GI image (*.gi)|*.gi|.
        /// </summary>
        internal static string Copy_ImgGI {
            get { return ResourceManager.GetString("Copy_ImgGI"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The drive cannot record dual-layer DVDs. .
        /// </summary>
        internal static string Copy_NoDVDDLSupport {
            get { return ResourceManager.GetString("Copy_NoDVDDLSupport"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to This is a dual-layer DVD-R disc, and copying it needs a DVD-R DL recorder. Continue anyway?.
        /// </summary>
        internal static string Copy_NeedDashRDLRecorder {
            get { return ResourceManager.GetString("Copy_NeedDashRDLRecorder"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Video Disc.
        /// </summary>
        internal static string Copy_VideoDisc {
            get { return ResourceManager.GetString("Copy_VideoDisc"); }
        }
    }
}

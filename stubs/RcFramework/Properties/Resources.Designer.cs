// Stand-in for the host application's string resources (ValletraCentralFx.Properties), read by
// the plug-in's pages; the texts are in Resources.resx beside this file.
namespace ValletraCentralFx.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ValletraCentralFx.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The file could not be found.
        /// </summary>
        public static string RcsErrFileMissing {
            get { return ResourceManager.GetString("RcsErrFileMissing"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reading disc....
        /// </summary>
        public static string RcsReadingDisc {
            get { return ResourceManager.GetString("RcsReadingDisc"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please insert a disc.
        /// </summary>
        public static string RcsPleaseInsertDisc {
            get { return ResourceManager.GetString("RcsPleaseInsertDisc"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to No drive is selected. Select a drive and try again..
        /// </summary>
        public static string RcsNoDriveDetected {
            get { return ResourceManager.GetString("RcsNoDriveDetected"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The disc in the drive is not supported. .
        /// </summary>
        public static string RcsNotSupported {
            get { return ResourceManager.GetString("RcsNotSupported"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The dual-layer disc was left unfinalized. Some players cannot read an unfinalized disc..
        /// </summary>
        public static string RcsWarnDLUnfinalized {
            get { return ResourceManager.GetString("RcsWarnDLUnfinalized"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The task completed successfully..
        /// </summary>
        public static string RcsTaskCompleteSuccess {
            get { return ResourceManager.GetString("RcsTaskCompleteSuccess"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Canceling....
        /// </summary>
        public static string RcsCanceling {
            get { return ResourceManager.GetString("RcsCanceling"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recording....
        /// </summary>
        public static string RcsRecording {
            get { return ResourceManager.GetString("RcsRecording"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recording and verifying....
        /// </summary>
        public static string RcsRecordingAndVerifying {
            get { return ResourceManager.GetString("RcsRecordingAndVerifying"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Verifying....
        /// </summary>
        public static string RcsVerifying {
            get { return ResourceManager.GetString("RcsVerifying"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Saving image....
        /// </summary>
        public static string RcsSavingImage {
            get { return ResourceManager.GetString("RcsSavingImage"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Track.
        /// </summary>
        public static string RcsTrack {
            get { return ResourceManager.GetString("RcsTrack"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown Artist.
        /// </summary>
        public static string RcsUnknownArtist {
            get { return ResourceManager.GetString("RcsUnknownArtist"); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Data Disc.
        /// </summary>
        public static string RcsDefaultVolumeLabel {
            get { return ResourceManager.GetString("RcsDefaultVolumeLabel"); }
        }
    }
}

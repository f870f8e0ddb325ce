/*
 * Holds application-wide state in static members: the current mode and view, document references,
 * report managers and assorted operation flags. Several setters store the value and then copy it
 * into AppInfoHelper, a TornevanAppInfoHelper created when the type initializes, so the helper
 * mirrors that subset of the state. The AppMode setter also handles mode transitions. Entering
 * CustomViewConfigurationMode saves the current view and forces Secret, and leaving it restores
 * the saved view. Leaving CodeplugComparisonMode clears diff flags on
 * FeatureManager.ActiveDocument. FeatureManager and Utility read and set these members directly.
 */
using AcpUtility;
using SeldeTro.UndoRedo;
using System.Windows;
using System.ComponentModel;
using SeldeTro.FieldsReport;
using SeldeTro.StatusMessage;
using SeldeTro.FindResult;

namespace SeldeTro
{
    public static class AppInfoManager
    {
        /// <summary>
        /// In the designer the static constructor returns before calling
        /// AssemblyValidator.IsCallerAuthorized; at run time the call is always made.
        /// </summary>
        static AppInfoManager()
        {
            // The designer makes this metadata default true, so the check separates design time
            // from run time without needing an element instance.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                return;
            AssemblyValidator.IsCallerAuthorized();
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so the helper exists
        /// even when the design-mode branch returns early.
        /// </summary>
        private static TornevanAppInfoHelper appInfoHelper = new TornevanAppInfoHelper();
        public static TornevanAppInfoHelper AppInfoHelper
        {
            get { return appInfoHelper; }
            private set { appInfoHelper = value; }
        }

        private static DifferentiatedUserViewType appView = DifferentiatedUserViewType.Full;

        public static DifferentiatedUserViewType AppView
        {
            get { return appView; }
            // Stores the field first, then mirrors it to the helper. AppMode, AppHideMatches,
            // ShowRtdButtons, ClonePageNotLoaded, DndOperationCompleted and
            // ImportOperationCompleted follow the same pattern.
            set
            {
                appView = value;
                if (AppInfoHelper != null)
                    AppInfoHelper.AppView = value;
            }
        }

        private static ApplicationMode appMode = ApplicationMode.CodeplugConfigurationMode;

        public static ApplicationMode AppMode
        {
            get { return appMode; }
            set
            {
                // Going through the AppView setter, not the field, so the helper also receives
                // Secret. Example: with AppView Basic, entering this mode stores Basic in
                // appViewTemp and shows Secret.
                if (value == ApplicationMode.CustomViewConfigurationMode)
                {
                    appViewTemp = AppView;
                    AppView = DifferentiatedUserViewType.Secret;
                }
                // Leaving custom view mode restores the saved view; continuing the example,
                // switching to CodeplugConfigurationMode sets AppView back to Basic.
                if (appMode == ApplicationMode.CustomViewConfigurationMode && value != ApplicationMode.CustomViewConfigurationMode)
                {
                    AppView = appViewTemp;
                }
                // appMode still holds the old mode here, which is how the transition out of
                // comparison is detected.
                if (appMode == ApplicationMode.CodeplugComparisonMode && value != ApplicationMode.CodeplugComparisonMode)
                {
                    //dummy call to force Comparator's active tree models to reset their HasDiffs flags to false
                    FeatureManager.ActiveDocument.ClearHasDiffs();
                }
                // Assigned only after the transition checks above, since each of them compares the
                // old appMode with the new value.
                appMode = value;
                if (AppInfoHelper != null)
                    AppInfoHelper.AppMode = value;
            }
        }

        /// <summary>
        /// The view that was active before entering CustomViewConfigurationMode, restored when that
        /// mode is left.
        /// </summary>
        private static DifferentiatedUserViewType appViewTemp = DifferentiatedUserViewType.Full;
        public static DragDropVersionManager DndVersionManager { get; set; }

        private static bool appHideMatches = false;
        public static bool AppHideMatches
        {
            get { return appHideMatches; }
            set
            {
                appHideMatches = value;
                if (AppInfoHelper != null)
                    AppInfoHelper.AppHideMatches = value;
            }
        }

        private static string appVersion;
        /// <summary>
        /// Plain stored value; unlike the neighbouring flags it is not forwarded to AppInfoHelper.
        /// </summary>
        public static string AppVersion
        {
            get { return appVersion; }
            set
            {
                appVersion = value;
            }
        }

        public static Document ComparatorDocument { get; set; }
        public static Document DefaultDocument { get; set; }

        public static ApplicationType AppType { get; set; }
        public static DifferentiatedUserViewType CustomViewBaseView { get; set; }

        public static int GuiVersion { get; set; }

        public static bool DndOperation { get; set; }
        public static bool DragOperation { get; set; }
        public static bool DropOperation { get; set; }
        public static bool BackgroundDeserializeOpertaion { get; set; }
        public static bool LoadingVoiceData { get; set; }

        private static bool showRtdButtons = false;

        public static bool ShowRtdButtons
        {
            get { return showRtdButtons; }
            set
            {
                showRtdButtons = value;
                if (AppInfoHelper != null)
                    AppInfoHelper.ShowRtdButtons = value;
            }
        }

        private static bool clonePageNotLoaded = true;
        public static bool ClonePageNotLoaded
        {
            get { return clonePageNotLoaded; }
            set
            {
                clonePageNotLoaded = value;
                if (AppInfoHelper != null)
                    AppInfoHelper.ClonePageNotLoaded = value;
            }
        }

        //True if current app mode is supported by an undo or redo operation, false if not.
        public static bool CurrentModeSupportsUndo
        {
            // CustomViewConfigurationMode is the one mode that reports false here.
            get { return AppMode == ApplicationMode.CodeplugConfigurationMode || AppMode == ApplicationMode.CodeplugComparisonMode; }
        }

        private static bool dndOperationCompleted = false;
        public static bool DndOperationCompleted
        {
            get { return dndOperationCompleted; }
            set
            {
                dndOperationCompleted = value;
                if (AppInfoHelper != null)
                    AppInfoHelper.DndOperationCompleted = value;
            }
        }

        private static bool importOperationCompleted = false;
        public static bool ImportOperationCompleted
        {
            get { return importOperationCompleted; }
            set
            {
                importOperationCompleted = value;
                if (AppInfoHelper != null)
                    AppInfoHelper.ImportOperationCompleted = value;
            }
        }

        /// <summary>
        /// Utility dereferences ComparatorFieldsReport and ImportExportFieldsReport without null
        /// checks, so they must be assigned before comparison or import reporting runs.
        /// </summary>
        public static FieldsReportManager InvalidFieldsReport { get; set; }
        public static FieldsReportManager ComparatorFieldsReport { get; set; }
        public static FieldsReportManager DragAndDropFieldsReport { get; set; }
        public static FieldsReportManager ImportExportFieldsReport { get; set; }
        public static StatusMessagesManager StatusMsgReport { get; set; }
        public static FindResultsManager FindResultReport { get; set; }
        
        public static bool DataTransferAppendRecords { get; internal set; }
        public static bool ClearNavigationHistory { get; set; }
        /// <summary>
        /// Set and cleared by the FeatureManager Begin/EndAddFeatures overloads that take a
        /// Document, and only for Default documents.
        /// </summary>
        public static bool InitializingDefaultDoc { get; set; }
    }
}

/*
 * Static front end for loading features into documents. A load is bracketed: BeginAddFeatures
 * suspends constraints, clears the target document and marks loading as started. AddFeature calls
 * then put recordsets in, and EndAddFeatures sets IsInitialized and resumes constraints. The
 * parameterless overloads act on ActiveDocument and the Document overloads on the given document.
 * The Document overloads resume constraints only for the main document and toggle
 * AppInfoManager.InitializingDefaultDoc for Default documents.
 */
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;

namespace SeldeTro
{
    public static class FeatureManager
    {
        public static Document ActiveDocument { get; internal set; }

        private static bool initializing = false;
        
        private static bool initialized = false;
        public static bool IsInitialized { get { return initialized; } }
        
        public static IEnumerable<IAcpRecordset> Features
        {
            get { return ActiveDocument.Features; }
        }
        
        public static void AddFeature(IAcpRecordset recset)
        {
            ActiveDocument.AddFeature(recset);
        }

        public static IAcpRecordset GetFeature(int id)
        {
            // In the designer this returns null without touching ActiveDocument.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                return null;

            return ActiveDocument.GetFeature(id);
        }

        public static void BeginAddFeatures()
        {
            ConstraintManager.Suspend();
            ActiveDocument.Clear();
            initializing = true;
            // IsInitialized stays false from here until the matching EndAddFeatures call.
            initialized = false;
        }

        public static void BeginAddFeatures(Document doc)
        {
            ConstraintManager.Suspend();
            doc.Clear();
            if (doc.DocType == DocumentType.Default)
                AppInfoManager.InitializingDefaultDoc = true;    
            initializing = true;
            initialized = false;
        }

        public static void AddFeature(Document doc, IAcpRecordset recset)
        {
            doc.AddFeature(recset);
        }

        public static void EndAddFeatures()
        {
            initializing = false;
            initialized = true;
            ConstraintManager.Resume();
        }

        public static void EndAddFeatures(Document doc)
        {
            initializing = false;
            initialized = true;
            // For a non-main document, constraints remain suspended after this call.
            if(doc.IsMainDocument)
                ConstraintManager.Resume();
            if (doc.DocType == DocumentType.Default)
                AppInfoManager.InitializingDefaultDoc = false;    
        }
    }
}

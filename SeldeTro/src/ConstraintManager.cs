/*
 * Keeps one process-wide Suspended flag. Suspend sets it and reports whether it was clear before,
 * and Resume clears it. FeatureManager brackets feature loading with these calls.
 */
using AcpUtility;

namespace SeldeTro
{
    public static class ConstraintManager
    {
        static ConstraintManager()
        {
            AssemblyValidator.IsCallerAuthorized();
        }

        public static bool Suspended { get; private set; }

        // Return true if state was not already suspended
        public static bool Suspend()
        {
            var returnVal = !Suspended;
            Suspended = true;
            return returnVal;
        }

        /// <summary>
        /// Clears the flag unconditionally with no nesting count, so one Resume undoes any number
        /// of Suspend calls.
        /// </summary>
        public static void Resume()
        {
            Suspended = false;
        }
    }
}

/*
 * Holds the message templates for status output while records are injected into a cube's
 * calculation script. The {0} and {1} are composite format items, so string.Format needs one
 * argument per index used.
 */
namespace App.Processing
{
    internal static class eResources
    {
        internal const string CubeAccess = "Accessing cube {0}";
        internal const string DetectInjectionRecords = "Detecting injection records in the calculation script";
        internal const string ProcessInjectionRecords = "Processing the injection records";
        internal const string NoCubeLocated = "No cube with a calculation script located {0}";
        internal const string AmoError = "Error in {0}: {1}";
        internal const string InjectionRecordFound = "Injection record found: {0}";
        internal const string InjectionRecordProcessed = "Injection record processed: {0}";
        /// <summary>
        /// Takes two arguments, e.g. cube Sales and record Products give "Calculation script of
        /// cube Sales updated for injection record Products".
        /// </summary>
        internal const string MdxScriptUpdate = "Calculation script of cube {0} updated for injection record {1}";
    }
}

using System;
using System.Data;

namespace QuasaRo.Check
{
    /// <summary>
    /// Evaluates a given condition against the installed Visual Studio versions, frameworks and tools e.g. $(VS2K12Installed)=0
    /// </summary>
    public static class CheckConditions
    {
        /// <summary>
        /// Checks the given expression if it is evaluated to true or false
        /// </summary>
        /// <param name="cnd">Condition on which the code will get executed</param>
        public static bool Check(string cnd)
        {
            // Building VSVersions reads the registry for every supported Visual Studio version on
            // each call, so each condition check does fresh registry lookups.
            var vsVersions = new VSVersions();
            var table = new DataTable();
            // Replacement order matters: "HelpViewer20LS" and "HelpViewer10LS" must be replaced
            // before "HelpViewer20" and "HelpViewer10", or the shorter token would consume the
            // prefix and leave a stray "LS" in the expression.
            var cndVal = cnd.Replace("VS2K10Installed",vsVersions.ISVS2K10)
                        .Replace("VS2K12Installed", vsVersions.ISVS2K12)
                        .Replace("VS2K13Installed", vsVersions.ISVS2K13)
                        .Replace("ISSL50INSTALLED", Misc.GetIfSlv5())
                        .Replace("ISWIN81", Misc.CheckIfWindow81())
                        .Replace("HelpViewer20LS", Misc.GetHelpViewer20LocalStorePath())
                        .Replace("HelpViewer10LS", Misc.GetHelpViewer10LocalStorePath())
                        .Replace("HelpViewer20", Misc.GetHelpViewer20Path())
                        .Replace("HelpViewer10", Misc.GetHelpViewer10Path())
                        .Replace("ISNET35", Misc.CheckIfNET35Installed())
                        .Replace("ISNET40", Misc.CheckIfNET40Installed())
                        .Replace("ISNET45", Misc.CheckIfNET45OrLaterInstalled())
                ;
            // DataTable.Compute evaluates the substituted text as a DataColumn expression; a
            // result that is not a boolean, or text that does not parse, makes this throw rather
            // than return false.
            return Convert.ToBoolean(table.Compute(cndVal, String.Empty));
        }
    }

}

/*
 * Maps each Quantifier to its Analyser subclass and to its default identifier list; both methods
 * return null for a value without a case.
 */
namespace BriraRa.VMScanConnect.AutoAnalysing
{
    public static class AnalyserManager
    {
        public static Analyser GetAnalyser(Quantifier quantifier)
        {
            switch (quantifier)
            {
                case Quantifier.Ki67:
                    return new Ki67Analyser();
                default: return null;
            }
        }

        /// <summary>
        /// This comma-separated form is what IsSlideToAnalyse splits, trims and matches
        /// case-insensitively.
        /// </summary>
        public static string GetDefaultIdentifiers(Quantifier quantifier)
        {
            switch (quantifier)
            {
                case Quantifier.Ki67:
                    return "Ki67, Ki-67, Ki_67";
                default: return null;
            }
        }

        public enum Quantifier
        {
            Ki67
        }
    }
}

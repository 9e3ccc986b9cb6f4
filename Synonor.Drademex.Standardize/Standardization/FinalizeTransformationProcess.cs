using System.Globalization;
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Ends the transformation steps. A non-blank line that no step has classified by now is
    /// classified as Unclassified, so the quality assessment counts it and the result keeps it
    /// instead of dropping it.
    /// </summary>
    internal class FinalizeTransformationProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(FinalizeTransformationProcess));
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(FinalizeTransformationProcess), _log);

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Lines left unclassified after transformation");
            foreach (LineClassificationNode line in workInProgress.GetLineProbabilityMatrix())
            {
                // Blank lines, such as a line emptied by isolating its country, stay as they are.
                if (line.IsClassified || string.IsNullOrWhiteSpace(line.LineContent))
                {
                    continue;
                }

                workInProgress.SetClassificationForLine(line.LineNumber, Constant.UnclassifiedClassificationName);
                _logHelper.AppendLineFormat(" Line {0} set to {1}: \"{2}\"", line.LineNumber.ToString(CultureInfo.InvariantCulture), Constant.UnclassifiedClassificationName, line.LineContent);
            }

            return workInProgress;
        }

        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }
    }
}

/*
 * Splits classified lines into atomic components named "classification.group". For each line it
 * uses the first transformation rule whose classification name matches the line's classification,
 * ignoring case. Lines whose classification belongs to a date transformation rule are skipped.
 * Only the first regex match in a line contributes values. When a rule exists but nothing matches,
 * each of its groups still gets a component with an empty value. If any line is in scope, one
 * event reports whether at least one line matched.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class InitialTransformationProcess : ProcessBase
    {
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            IEnumerable<string> dateClassifications = nonContextResource.DateTransformationRules.Select(e => e.ClassificationName).Distinct();

            IEnumerable<LineClassificationNode> classifedNodes = workInProgress.GetLineProbabilityMatrix()
                                                                               .Where(line => line.IsClassified && !dateClassifications.Contains(line.Classification));
            bool applied = false;
            foreach (LineClassificationNode node in classifedNodes)
            {
                string classificationNameOfLine = node.Classification;
                RegexModificationRule rule = nonContextResource.TransformationRules.FirstOrDefault(rule0 => rule0.ClassificationName.Equals(classificationNameOfLine, System.StringComparison.OrdinalIgnoreCase));
                bool isMatched = false;
                IEnumerable<string> groupNames = null;
                if (rule != null)
                {
                    // GetGroupNames also returns numbers for unnamed groups, so only the
                    // whole-match group "0" and blank names are dropped. An unnamed group
                    // therefore yields a component such as "Street.1".
                    groupNames = rule.RegularExpression.GetGroupNames().Where(name => !(string.IsNullOrWhiteSpace(name) || name.Equals("0", System.StringComparison.OrdinalIgnoreCase)));

                    if (groupNames.Any())
                    {
                        // Example: with classification "Street", a group "number" that captured
                        // "12" adds the component "Street.number" with value "12". Groups that did
                        // not take part in the match add nothing.
                        MatchCollection matches = rule.RegularExpression.Matches(node.LineContent);
                        foreach (Match match in matches)
                        {
                            if (match.Success)
                            {
                                foreach (string groupName in groupNames)
                                {
                                    Group group = match.Groups[groupName];
                                    if (group.Success)
                                    {
                                        string atomicComponentName = ConstructAtomicComponentName(classificationNameOfLine, groupName);
                                        workInProgress.AddAtomicComponents(new ClassifiedLineItem(atomicComponentName, group.Value));
                                    }
                                }
                                isMatched = true;
                                applied = true;
                                // Only the first successful match contributes components. Any
                                // later matches in the same line are ignored.
                                break;
                            }
                        }
                    }
                }

                // A rule that exists but did not match still gives every group an empty-valued
                // component. A line with no rule gets no components.
                if (!isMatched && groupNames != null)
                {
                    foreach (string groupName in groupNames)
                    {
                        string atomicComponentName = ConstructAtomicComponentName(classificationNameOfLine, groupName);
                        workInProgress.AddAtomicComponents(new ClassifiedLineItem(atomicComponentName, string.Empty));
                    }
                }
            }

            // AppliedInitialTransformation is raised if any line matched, otherwise
            // FailedInitialTransformation. No event is raised when no line is in scope.
            if (classifedNodes.Any())
            {
                if (applied)
                    AddEvent(Event.AppliedInitialTransformation, nonContextResource, transactionInput, workInProgress);
                else
                    AddEvent(Event.FailedInitialTransformation, nonContextResource, transactionInput, workInProgress);
            }

            return workInProgress;
        }

        private static string ConstructAtomicComponentName(string classificationNameOfLine, string groupName)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", classificationNameOfLine, groupName);
        }
    }
}

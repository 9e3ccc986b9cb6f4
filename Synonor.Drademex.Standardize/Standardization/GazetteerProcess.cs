/*
 * Recognises gazetteer place names (province, locality, dependent and double dependent locality)
 * in the trailing lines of an address and classifies those lines. DoExecute picks the in-scope
 * lines from the bottom up, matches word sequences of them against each gazetteer resource into
 * one shared list of GazetteerNode objects, scores each node that matched text, and then lets
 * FindBestFitWinner pick one highest-scoring hierarchy. ClassifyGazetteer then splits lines so
 * each hierarchy member sits on its own line, and writes classifications, best fits and derived
 * parent or postcode lines into the work-in-progress object. When settings are absent, nothing
 * matches, scores are not positive or a tie cannot be merged, DoDefaultAssignment falls back to
 * the user-supplied line names. The settings field must be set before scoring, and the log helper
 * buffers text that PostExecute writes out.
 */
using Synonor.Drademex.Standardize.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using _Token = Synonor.Drademex.Standardize.Standardization.Token;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Per-run state lives in two instance fields, the log buffer and the settings captured in
    /// DoExecute; the static helpers work only on what they are passed.
    /// </summary>
    internal class GazetteerProcess : ProcessBase
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(GazetteerProcess));
        /// <summary>
        /// Collects the text of the whole run; PostExecute writes it out as one debug entry.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(GazetteerProcess), _log);
        /// <summary>
        /// Position in this list ranks gazetteer types from Province (0) to DoubleDependentLocality
        /// (3); BuildPossiblePath tries deeper types first and ToString prints a hierarchy from the
        /// top down. A type not in the list gets IndexOf -1, so it comes after Province when sorted
        /// descending and before it when sorted ascending.
        /// </summary>
        private readonly static List<string> HierarchyOrder = new List<string>
        {
            GazetteerType.Province.ToString(),
            GazetteerType.Locality.ToString(),
            GazetteerType.DependentLocality.ToString(),
            GazetteerType.DoubleDependentLocality.ToString()
        };
        /// <summary>
        /// Assigned in DoExecute only after tokenization and read by CalculateProbability and
        /// DoGazetteerClassification for match scores and the best-fit threshold, so scoring must
        /// not run before it is set.
        /// </summary>
        private GazetteerSettings _gazetteerSettings;

        /// <summary>
        /// Runs the whole pass: scope, tokenize, score, pick a winner. It returns the same
        /// workInProgress instance it was given, changed in place.
        /// </summary>
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Lines come back in ascending order, and only from the bottom of the address up to
            // the first line that looks like a street, name, company, division or position.
            var inScopeLines = FindInScopeLines(workInProgress, configuration);

            // Stops before any matching; the later steps, DoDefaultAssignment included, take the
            // first in-scope line and need at least one.
            if (inScopeLines.Count() < 1)
            {
                _logHelper.AppendLine("No line in scope");
                return workInProgress;
            }

            // Without settings there are no thresholds or match scores to use, so only the
            // user-supplied line names are applied.
            if (configuration.GazetteerSettings == null)
            {
                _logHelper.AppendLine("Gazetteer settings does not apply in current context. Skipping tokenization and scoring.");
                DoDefaultAssignment(inScopeLines, workInProgress, transactionInput, nonContextResource);
                return workInProgress;
            }

            // Filled by DoTokenization with matched nodes and with token-less placeholder nodes
            // for parents that were not seen in the text; both kinds are used later for parent
            // resolution.
            var foundTokens = new List<GazetteerNode>();
            DoTokenization(configuration, workInProgress, inScopeLines, foundTokens);
            // Must be in place before CalculateProbability runs, because it reads abbreviation and
            // alias scores from it.
            _gazetteerSettings = configuration.GazetteerSettings;
            _logHelper.AppendTaskHeader("Calculation results");
            foreach (var foundToken in foundTokens)
            {
                // Placeholders carry no token and are never scored; their Probability stays 0 and
                // FindBestFitWinner leaves them out.
                if (foundToken.Token == null) continue;
                // Besides setting Probability, scoring appends the chosen parent path to the
                // node's HierarchyStructure, which FindBestFitWinner and ClassifyGazetteer later
                // rely on.
                CalculateProbability(foundToken, foundTokens, workInProgress, configuration);
                _logHelper.AppendLineFormat("Data: {0}, Total: {1}", foundToken.ToString(), foundToken.Probability);
            }

            FindBestFitWinner(nonContextResource, transactionInput, workInProgress, inScopeLines, foundTokens);
            return workInProgress;
        }

        /// <summary>
        /// Writes the buffered process log as one debug entry before the base class finishes.
        /// </summary>
        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _log.Debug(_logHelper.ToString());
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Derive Gazetteer Parents
        /// </summary>
        /// <param name="parentId">parentId</param>
        /// <param name="bestFit">bestFit</param>
        /// <param name="foundTokens">foundTokens</param>
        /// <param name="possibleFoundParents">possibleFoundParents</param>
        private static void DeriveGazetteerParents(Guid parentId, GazetteerNode bestFit, IEnumerable<GazetteerNode> foundTokens, List<GazetteerNode> possibleFoundParents)
        {
            // retrieve the real parent object
            var parent = bestFit.HierarchyStructure.FirstOrDefault(t => t.GazetteerLookup.Id.Equals(parentId));

            // try searching existing found tokens 
            if (parent == null)
            {
                // Reached when an ancestor id is not part of the best fit's own hierarchy: the
                // node is taken from the other found nodes, where it may be a token-less
                // placeholder, and is collected as a parent to derive.
                parent = foundTokens.FirstOrDefault(t => t.GazetteerLookup.Id.Equals(parentId));

                // dunno how this will happen but just a safety
                if (parent == null) return;

                possibleFoundParents.Add(parent);
            }

            // Recursion climbs one ParentId per call and ends at the first node without a parent
            // or at an id found nowhere. Ancestors already inside the best fit's hierarchy are
            // climbed through but not collected; for example a Province that is only a placeholder
            // gets collected, while a Province already in the hierarchy does not.
            if (!parent.GazetteerLookup.ParentId.HasValue) {
                return;
            }

            // keep on looking for a parent
            DeriveGazetteerParents(parent.GazetteerLookup.ParentId.Value, bestFit, foundTokens, possibleFoundParents);
        }

        /// <summary>
        /// Collects, depth first, every node with a token whose lookup id is tokenId and then every
        /// ancestor of those, recursing through placeholders as well, so a grandparent seen in the
        /// text is still reached when the parent was only a placeholder. The same node object is
        /// added at most once.
        /// </summary>
        private static void ResolveImmediateParents(Guid tokenId, IEnumerable<GazetteerNode> foundTokens, List<GazetteerNode> possibleFoundParents)
        {
            var parents = foundTokens.Where(t => t.GazetteerLookup.Id.Equals(tokenId));

            foreach (var parent in parents)
            {
                if (parent.Token != null && !possibleFoundParents.Contains(parent))
                {
                    possibleFoundParents.Add(parent);
                }

                // Recurses for matched nodes too, so the list ends up holding all matched
                // ancestors, not only the nearest one.
                if (parent.GazetteerLookup.ParentId != null)
                {
                    ResolveImmediateParents(parent.GazetteerLookup.ParentId.Value, foundTokens, possibleFoundParents);
                }
            }
        }

        /// <summary>
        /// Returns every matched ancestor of token reachable by ParentId links through the found
        /// nodes, minus any that sit on the same text as token. Example: a Locality and a Province
        /// matched on other lines both come back for a DependentLocality whose parent is that
        /// Locality, while a Province whose words overlap the DependentLocality's words on the same
        /// line is dropped.
        /// </summary>
        private static List<GazetteerNode> TryResolveParents(GazetteerNode token, IEnumerable<GazetteerNode> foundTokens)
        {
            // Lookups are compared by Id; several nodes share an Id when the same lookup matched
            // more than one word sequence, and all of them become candidates.
            var possibleFoundParents = foundTokens.Where(t => t.GazetteerLookup.Id.Equals(token.GazetteerLookup.ParentId));
            var possiblePaths = new List<GazetteerNode>();

            // look for immediate parent
            foreach (var parent in possibleFoundParents)
            {
                // Placeholders bridge the search but are never returned, because they have no
                // token to classify.
                if (parent.Token != null && !possiblePaths.Contains(parent))
                {
                    possiblePaths.Add(parent);
                }

                if (parent.GazetteerLookup.ParentId != null)
                {
                    ResolveImmediateParents(parent.GazetteerLookup.ParentId.Value, foundTokens, possiblePaths);
                }
            }

            var finalList = new List<GazetteerNode>();

            // A candidate is dropped when it is the same word at the same position as token, or
            // when its words overlap token's words on the same line, since one span of text cannot
            // fill two levels of the hierarchy.
            foreach (var possiblePath in possiblePaths)
            {
                var isParentChildPathOverlap = IsParentChildOverlap(token, possiblePath);
                var tokenOverlapsParent = false;
                if (token.LineNumber == possiblePath.LineNumber)
                {
                    // Word spans can only overlap within one line, so the span check is skipped
                    // for candidates on other lines.
                    tokenOverlapsParent = TokenizationHelper.VerifyTokenOverlapping(token.Token, new List<Token>() { possiblePath.Token });
                }
                if (!(isParentChildPathOverlap || tokenOverlapsParent))
                {
                    finalList.Add(possiblePath);
                }
            }

            return finalList;
        }

        /// <summary>
        /// Treats two nodes as the same text when line, start word and content all match; partial
        /// overlaps are not caught here, and TryResolveParents checks those separately.
        /// </summary>
        private static bool IsParentChildOverlap(GazetteerNode token, GazetteerNode parent)
        {
            // checking on line number shouldn't be needed as we are checking between the token and its parent, but we will
            // check the values anyway to be safe.
            return token.LineNumber == parent.LineNumber
                && token.Token.WordPosition == parent.Token.WordPosition
                && token.Token.Content == parent.Token.Content;
        }

        /// <summary>
        /// Cuts a line in two at wordPositionToSplit: the first part stays, the rest moves to a
        /// newly inserted line right after it, and both the found tokens of the work in progress
        /// and every node in bestFit's hierarchy are moved or renumbered to match. Returns the new
        /// line's number, which is originalLineNumber + 1.
        /// </summary>
        private static int SplitLine(IStandardizeWorkInProgress workInProgress, GazetteerNode bestFit, int originalLineNumber, int wordPositionToSplit)
        {
            // Element 0 stays on the original line and element 1 goes on the inserted one, as the
            // two SetLineContent calls below use them.
            var splitInputContent = TokenizationHelper.SplitContent(workInProgress.GetLineProbabilityMatrix()[originalLineNumber].LineContent, wordPositionToSplit);
            var tokensForLine = workInProgress.GetFoundToken(originalLineNumber);

            // Tokens whose last word is exactly the split word get their flag set to End, or Start
            // and End when they also begin the line. Example: a two-word token at words 2 and 3
            // with a split at 3 satisfies 2 + 2 - 1 = 3 and becomes End.
            foreach (var existingToken in tokensForLine.Where(existingToken => existingToken.WordPosition + existingToken.Length - 1 == wordPositionToSplit))
            {
                if (existingToken.WordPosition == 1)
                {
                    existingToken.SetWordPosition(existingToken.WordPosition, TokenPosition.Start | TokenPosition.End);
                }
                else
                {
                    existingToken.SetWordPosition(existingToken.WordPosition, TokenPosition.End);
                }
            }

            // we have to remove the token first, because removing it after inserting new line to the workInProgress
            // will also make the removing deals with adjustments of word position on the new tokens
            workInProgress.RemoveFoundToken(originalLineNumber, wordPositionToSplit);
            workInProgress.InsertLineAfter((uint)originalLineNumber); // this will create a new lineClassification object on workInProgress (the only good place for now)

            workInProgress.SetLineContent(originalLineNumber, splitInputContent[0]);

            var newInputLineNumber = originalLineNumber + 1;
            workInProgress.SetLineContent(newInputLineNumber, splitInputContent[1]);

            // Tokens starting at or after the split word are registered against the new line.
            foreach(var existingToken in tokensForLine.Where(existingToken => existingToken.WordPosition >= wordPositionToSplit))
            {
                workInProgress.AddFoundToken(existingToken, newInputLineNumber);
            }


            // Keeps bestFit's hierarchy aligned with the line table: nodes on later lines shift
            // down by one, and nodes on the split line at or past the split point move to the new
            // line with a word position rebased on it. Example: with two words in the first part,
            // a node at word 3 moves to word 3 - 2 = 1 of the next line.
            foreach (var token in bestFit.HierarchyStructure)
            {
                if (token.LineNumber > originalLineNumber)
                {
                    token.LineNumber += 1;

                    // else is for the case when the same type being split twice (eg. Locality into Locality)
                }
                else if (token.LineNumber == originalLineNumber && token.Token.WordPosition >= wordPositionToSplit)
                {
                    // The number of words the moved node's position must drop by.
                    var noOfWordsInFirstSplit = TokenizationHelper.CountWords(splitInputContent[0]);

                    var tokenNewWordPos = token.Token.WordPosition - noOfWordsInFirstSplit;

                    // + 1 for tokenNewWordPos and -1 because starting is 1
                    var isEndOfInput = tokenNewWordPos + token.Token.Length - 1 == noOfWordsInFirstSplit;
                    // The flag is rebuilt from the rebased position: word 1 gives Start, any later
                    // word gives Middle, and isEndOfInput adds End or replaces Middle with it.
                    TokenPosition newTokenPostion;
                    if (tokenNewWordPos == 1)
                    {
                        if (isEndOfInput)
                            newTokenPostion = TokenPosition.Start | TokenPosition.End;
                        else
                            newTokenPostion = TokenPosition.Start;
                    }
                    else
                    {
                        if (isEndOfInput)
                            newTokenPostion = TokenPosition.End;
                        else
                            newTokenPostion = TokenPosition.Middle;
                    }

                    //reset token position to assume it start as it is a new line
                    token.Token.SetWordPosition(tokenNewWordPos, newTokenPostion);
                    // Moves the node to the inserted line; nodes on earlier lines, and nodes
                    // before the split point on this line, are left alone.
                    token.LineNumber += 1;
                }
            }

            return newInputLineNumber;
        }

        /// <summary>
        /// Resources are keyed by classification name plus the suffix "_GazetteerResource"; a
        /// missing key yields an empty resource, which DoTokenization skips because its Count is 0.
        /// </summary>
        private static GazetteerResource GetResources(IDictionary<string, GazetteerResource> gazetteerContainer, string resourceName)
        {
            var gazetteerName = resourceName + "_GazetteerResource";
            return gazetteerContainer.ContainsKey(gazetteerName) ? gazetteerContainer[gazetteerName] : new GazetteerResource(new List<GazetteerLookup>());
        }

        /// <summary>
        /// True only when an already matched node for the same lookup Id and the same
        /// classification (case-insensitive) overlaps this token on the same line, and the token's
        /// content is one of that lookup's aliases (case-insensitive). Such a match would only
        /// restate a place already found, so DoTokenization drops it. Placeholders never count.
        /// </summary>
        private static bool IsAliasOfFoundToken(IList<GazetteerNode> foundTokens, LineClassification gazetteerClassification, LineClassificationNode lineNode, _Token token, GazetteerLookup gazetteerToken)
        {
            return foundTokens.Any(t => {
                if (t.Token == null)
                    return false;

                if (TokenizationHelper.VerifyTokenOverlapping(token, new List<_Token>() { t.Token }) && t.LineNumber == lineNode.LineNumber)
                {
                    if (t.GazetteerLookup.Id.Equals(gazetteerToken.Id) && t.GazetteerType.Equals(gazetteerClassification.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return t.GazetteerLookup.Aliases.Contains(token.Content, StringComparer.OrdinalIgnoreCase);
                    }
                }

                return false;
            });
        }

        private static List<GazetteerNode> GetImmediateParents(IList<GazetteerNode> foundTokens, LineClassification gazetteerClassification, GazetteerResource resources)
        {
            var immediateParents = new List<GazetteerNode>();
            foreach (var parent in foundTokens)
            {
                // A top-level lookup has no parent to stand in for.
                if (parent.GazetteerLookup.ParentId == null) continue;

                var parentLookup = resources.GetResource(parent.GazetteerLookup.ParentId.Value);

                // A parent id unknown to this classification's resource is skipped here; the pass
                // for another classification may still create it.
                if (parentLookup == null) continue;

                var isParentFound = foundTokens.Any(x => x.GazetteerLookup.Id.Equals(parentLookup.Id));

                if (isParentFound) continue;

                var immediateParent = new GazetteerNode
                {
                    GazetteerType = gazetteerClassification.Name,
                    Token = null,
                    LineNumber = 0,
                    GazetteerLookup = parentLookup
                };
                immediateParents.Add(immediateParent);
            }

            return immediateParents;
        }

        /// <summary>
        /// Turns the winning hierarchy into line classifications: each member ends up alone at the
        /// start of its own line, classified with its gazetteer type and recorded as a best fit,
        /// and leftover non-empty lines after the first hierarchy line are marked Unclassified.
        /// </summary>
        private static void ClassifyGazetteer(
            IStandardizeWorkInProgress workInProgress,
            GazetteerNode bestFit)
        {
            // processing is split into 3 stages because we need to keep track of the best fit's
            // current lineNumber and word position while they are being updated. If we do them together, 
            // we will end up updating the bestFit leading to mismatched linenumber or word position

            // update word position and split line if necessary
            foreach (var token in bestFit.HierarchyStructure)
            {
                // Word 1 already starts its line, so only a later start needs a split, after which
                // the token heads the new line.
                var inputLineNumber = token.LineNumber;
                var wordPositionToSplit = token.Token.WordPosition;

                if (wordPositionToSplit > 1)
                {
                    // SplitLine also moves this very node, and any other hierarchy node on the
                    // same line past the split, to the new line, so the node's LineNumber already
                    // equals the returned line afterwards.
                    var newInputLineNumber = SplitLine(workInProgress, bestFit, inputLineNumber, wordPositionToSplit);

                    // resert the word position and update the splitted line with classification
                    workInProgress.SetClassificationForLine((uint)newInputLineNumber, token.GazetteerType);
                    workInProgress.AddGazetteerBestFit((uint)newInputLineNumber, token.GazetteerType, token.Token);
                    // Forced back to Start alone, overriding the flag SplitLine computed, because
                    // the token now opens its line; any words after it are split off in the second
                    // stage.
                    token.Token.SetWordPosition(1, TokenPosition.Start);
                }
                else
                {
                    workInProgress.SetClassificationForLine((uint)inputLineNumber, token.GazetteerType);
                    workInProgress.AddGazetteerBestFit((uint)inputLineNumber, token.GazetteerType, token.Token);
                }
            }

            // update lines that split does not resolve, eg. Locality 'BURY ST EDMUNDS' in line 5, when processed
            // it will split into BURY, ST EDMUNDS, resulting in BURY to be lost. When line 5 being process again, we will split it again using the 
            // wordPosition of (lineLength - 1)
            foreach (var token in bestFit.HierarchyStructure)
            {
                // Re-reads the line after the first stage, so the word count reflects splits
                // already made. Stage one left every token at word 1, so splitting at Length + 1
                // cuts off exactly the words after it; for example a one-word token on a line
                // reading "X Y Z" splits at word 2, leaving "Y Z" on a new line.
                var splitInputContent = TokenizationHelper.ParseToWords(workInProgress.GetLineProbabilityMatrix()[token.LineNumber].LineContent);

                if (token.Token.Length < splitInputContent.Length)
                {
                    var wordPositionToSplit = token.Token.Length + 1;
                    SplitLine(workInProgress, bestFit, token.LineNumber, wordPositionToSplit);
                }
            }

            // mark at the end '?'
            var classifiedLines = bestFit.HierarchyStructure
                                         .GroupBy(h => h.LineNumber)
                                         .Select(g => g.Key)
                                         .OrderBy(key => key);

            // Fetched after all splits, so the loop also covers every inserted line.
            var lines = workInProgress.GetLineProbabilityMatrix();

            // Starts at the smallest line used by the hierarchy; lines above it keep their state,
            // and every later line that is unclassified, non-empty and outside the hierarchy
            // becomes "Unclassified".
            for (var i = classifiedLines.First(); i < lines.Length; i++)
            {
                var line = lines[i];
                if (!line.IsClassified && !classifiedLines.Contains(i) && !string.IsNullOrWhiteSpace(line.LineContent))
                {
                    workInProgress.SetClassificationForLine((uint)i, "Unclassified");
                }
            }
        }

        /// <summary>
        /// Compares only the immediate ParentId of each tied node with the first one's. The one
        /// caller passes only DependentLocality or DoubleDependentLocality nodes, and each must
        /// have a ParentId, since reading .Value of an empty Nullable throws
        /// InvalidOperationException.
        /// </summary>
        private static bool VerifyPossibleBestFitsHaveSameAncestors(IEnumerable<GazetteerNode> possibleBestFits)
        {
            var tempParentId = Guid.Empty;

            tempParentId = possibleBestFits.First().GazetteerLookup.ParentId.Value;

            return !possibleBestFits.Any(g => !g.GazetteerLookup.ParentId.Value.Equals(tempParentId));
        }

        /// <summary>
        /// Adds a derived line for each ancestor of the winner that appears among the found nodes
        /// but not in the winner's own hierarchy, such as a Province known only as a placeholder. A
        /// winner without a parent, or whose chain reaches no such node, adds nothing.
        /// </summary>
        private static void TryAddDeriveGazetteer(IStandardizeWorkInProgress workInProgress, GazetteerNode bestFit, List<GazetteerNode> foundTokens)
        {
            var winningLookup = bestFit.GazetteerLookup;

            if (!winningLookup.ParentId.HasValue) return;

            // using list for possible scenarios that best found can resolve to multiple parents
            var possibleFoundParents = new List<GazetteerNode>();

            DeriveGazetteerParents(winningLookup.ParentId.Value, bestFit, foundTokens, possibleFoundParents);

            if (possibleFoundParents.Count.Equals(0)) return;

            possibleFoundParents.ForEach(node =>
            {
                workInProgress.AddDerivedGazetteerLine(node.GazetteerType, node.GazetteerLookup);
            });
        }

        /// <summary>
        /// Adds the lookup's postcode as a derived line only when no postcode token was isolated
        /// earlier and the lookup lists exactly one postcode; with zero or several there is no
        /// single value to derive.
        /// </summary>
        private static void TryAddDerivePostcode(IStandardizeWorkInProgress workInProgress, GazetteerLookup gazetteerLookup)
        {
            const string postcode = "Postcode";

            // check if postcode already present in workInProgress
            if (workInProgress.IsolatedTokens.FirstOrDefault(x => postcode.Equals(x.Name)) != null) return;

            if (gazetteerLookup.Postcodes.Count.Equals(1))
            {
                workInProgress.AddDerivedGazetteerLine(postcode, gazetteerLookup);
            }
        }

        /// <summary>
        /// Chooses the highest score among nodes that matched text. A single winner is classified
        /// directly; a tie made only of DependentLocality nodes, or only of DoubleDependentLocality
        /// nodes, that share a parent is merged into one combined hierarchy. Any other tie, an
        /// empty list or a top score of zero or less falls back to DoDefaultAssignment.
        /// </summary>
        private void FindBestFitWinner(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IEnumerable<LineClassificationNode> inScopeLines, List<GazetteerNode> foundTokens)
        {
            if (foundTokens.Count == 0)
            {
                _logHelper.AppendTaskHeader("No Gazetteer token found");
                DoDefaultAssignment(inScopeLines, workInProgress, transactionInput, nonContextResource);
                _logHelper.AppendLine("Performed default assignment.");
                return;
            }

            var foundNodes = foundTokens.Where(t => t.Token != null);
            // Placeholders are left out here because no score was ever calculated for them.
            var highestProbability = foundNodes.Max(f => f.Probability);

            if (highestProbability <= 0)
            {
                _logHelper.AppendTaskHeader("Highest probability is less than or equals to zero");
                DoDefaultAssignment(inScopeLines, workInProgress, transactionInput, nonContextResource);
                _logHelper.AppendLine("Performed default assignment.");
                return; 
            }

            var possibleBestFits = foundNodes.Where(t => t.Probability == highestProbability);
            var countPossibleBestFits = possibleBestFits.Count();

            if (countPossibleBestFits.Equals(1))
            {
                var bestFit = possibleBestFits.FirstOrDefault();
                // Derived parent and postcode lines are added before ClassifyGazetteer splits and
                // relabels lines.
                TryAddDeriveGazetteer(workInProgress, bestFit, foundTokens);
                TryAddDerivePostcode(workInProgress, bestFit.GazetteerLookup);
                DoGazetteerClassification(nonContextResource, transactionInput, workInProgress, bestFit);
                return;
            }

            if (possibleBestFits.All(t => t.GazetteerType.Equals(GazetteerType.DependentLocality.ToString()))
                || possibleBestFits.All(t => t.GazetteerType.Equals(GazetteerType.DoubleDependentLocality.ToString())))
            {
                if (VerifyPossibleBestFitsHaveSameAncestors(possibleBestFits))
                {
                    // A fresh node starts with itself as its only hierarchy member; RemoveFirst
                    // drops that token-less entry, so ClassifyGazetteer and ToString see only real
                    // matched nodes.
                    var assignedBestFit = new GazetteerNode();
                    var firstBestFit = possibleBestFits.First();

                    assignedBestFit.Probability = firstBestFit.Probability;
                    assignedBestFit.HierarchyStructure.RemoveFirst();
                    // The merged hierarchy is the first tied node with all its resolved parents,
                    // followed by each other tied node on its own, whose parent id was just
                    // checked to equal the first one's. Example: tied DependentLocality nodes X
                    // and Y under Locality L give X, L, Y.
                    foreach (var node in firstBestFit.HierarchyStructure)
                    {
                        assignedBestFit.HierarchyStructure.AddLast(node);
                    }

                    foreach (var node in possibleBestFits.Skip(1))
                    {
                        assignedBestFit.HierarchyStructure.AddLast(node);
                    }

                    TryAddDeriveGazetteer(workInProgress, firstBestFit, foundTokens);

                    // Null when the first node has no postcodes; the test below then stops at the
                    // Count check for that node before Equals is reached.
                    var firstPostcode = firstBestFit.GazetteerLookup.Postcodes.FirstOrDefault();

                    // A postcode is derived only when every tied node has exactly one postcode and
                    // all of them are the same value.
                    if (!possibleBestFits.Any(bestFit => !bestFit.GazetteerLookup.Postcodes.Count.Equals(1) || !firstPostcode.Equals(bestFit.GazetteerLookup.Postcodes[0])))
                    {
                        TryAddDerivePostcode(workInProgress, firstBestFit.GazetteerLookup);
                    }

                    AddEvent(Event.MultipleValidGazetteerIdentified, nonContextResource, transactionInput, workInProgress);
                    _logHelper.AppendEventNumber(Event.MultipleValidGazetteerIdentified);
                    // The merged node carries the shared top score, so the threshold check in
                    // DoGazetteerClassification treats it like a single winner.
                    DoGazetteerClassification(nonContextResource, transactionInput, workInProgress, assignedBestFit);
                    return;
                }
            }

            // Ties across mixed types or across different parents cannot be settled by score
            // alone.
            _logHelper.AppendTaskHeader("Tie occured, performing default assignment");
            foreach (var bestFit in possibleBestFits)
            {
                _logHelper.AppendLineFormat("Data: {0}, Score: {1}", bestFit.ToString(), bestFit.Probability);
            }

            DoDefaultAssignment(inScopeLines, workInProgress, transactionInput, nonContextResource);
        }

        /// <summary>
        /// The winner is classified whatever its score; a score at or below BestFitThreshold only
        /// adds the low-confidence event and an extra log line first. Example: with a threshold of
        /// 100, a score of 100 raises the event while 101 does not.
        /// </summary>
        private void DoGazetteerClassification(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, GazetteerNode bestFit)
        {
            if (bestFit.Probability > _gazetteerSettings.BestFitThreshold)
            {
                _logHelper.AppendTaskHeader("Best fit found");
                _logHelper.AppendLineFormat("Data: {0}, Score: {1}", bestFit.ToString(), bestFit.Probability);
                ClassifyGazetteer(workInProgress, bestFit);
            }
            else
            {
                _logHelper.AppendTaskHeader("Best fit found");
                _logHelper.AppendLineFormat("Data: {0}, Score: {1}", bestFit.ToString(), bestFit.Probability);
                _logHelper.AppendLineFormat("Best fit score less than threshold: {0}", _gazetteerSettings.BestFitThreshold);

                AddEvent(Event.IsolateLocalityItemsWithLowConfidence, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(Event.IsolateLocalityItemsWithLowConfidence);

                ClassifyGazetteer(workInProgress, bestFit);
            }
        }

        /// <summary>
        /// For every classification of type Gazetteer with a non-empty resource, matches candidate
        /// tokens of every in-scope line against the resource and records each matching lookup as a
        /// node. After each classification's pass, placeholders are added for parents missing from
        /// the list, so a later pass can fill them when its text matches.
        /// </summary>
        private void DoTokenization(IConfiguration configuration, IStandardizeWorkInProgress workInProgress, IEnumerable<LineClassificationNode> inScopeLines, IList<GazetteerNode> foundTokens)
        {
            var gazetteerTypes = configuration.LineClassifications.Values
                                              .Where(l => l.ClassificationType == ClassificationType.Gazetteer);
            var gazetteerContainer = configuration.LoadGazetteerTokens();

            foreach (var gazetteerClassification in gazetteerTypes)
            {
                var resources = GetResources(gazetteerContainer, gazetteerClassification.Name);

                if (resources.Count == 0)
                {
                    _logHelper.AppendLineFormat("Gazetteer resource for {0} not found. Skipping {0} tokenization and scoring.", gazetteerClassification.Name);
                    continue;
                }

                foreach (var lineNode in inScopeLines)
                {
                    var possiblePartialInputMatches = TokenizationHelper.GetAllPossibleTokens(lineNode.LineContent);
                    var lineProbabilityCalculator = new LineProbabilityCalculation(workInProgress, configuration);
                    // On a line scoring above 30 for PremiseAndStreet, only candidates ending the
                    // line are tried, so a place name is looked for only at the end of a line that
                    // also looks like a street.
                    var premiseAndStreetProbability = lineProbabilityCalculator.GetLineProbability((int)lineNode.LineNumber, "PremiseAndStreet");
                    var hasHighPremiseAndStreetProbability = premiseAndStreetProbability != null && premiseAndStreetProbability > 30;

                    foreach (var token in possiblePartialInputMatches)
                    {
                        if (hasHighPremiseAndStreetProbability && !token.TokenPosition.HasFlag(TokenPosition.End))
                        {
                            continue;
                        }

                        // Lookups are found by the candidate's MatchContent; one candidate can
                        // match several lookups, and each becomes its own node.
                        var lookups = resources.GetResourceWithValue(token.MatchContent);
                        foreach (var gazetteerToken in lookups)
                        {
                            // skip if the found token is alias of Locality which has been added earlier
                            if (IsAliasOfFoundToken(foundTokens, gazetteerClassification, lineNode, token, gazetteerToken))
                                continue;

                            AddOrUpdateToken(foundTokens, gazetteerClassification, lineNode, token, gazetteerToken);
                        }
                    }
                }

                // Runs after every line of this classification, so the placeholders cover parents
                // of all nodes found so far, including nodes from earlier classifications.
                var immediateParents = GetImmediateParents(foundTokens, gazetteerClassification, resources);
                immediateParents.ForEach(x => foundTokens.Add(x));
            }
        }

        /// <summary>
        /// Reuses a placeholder for the same lookup when one exists, giving it this token and line,
        /// and otherwise builds a new node; the token carries the classification name and the
        /// lookup's standard spelling and abbreviation.
        /// </summary>
        private void AddOrUpdateToken(IList<GazetteerNode> foundTokens, LineClassification gazetteerClassification, LineClassificationNode lineNode, _Token token, GazetteerLookup gazetteerToken)
        {
            // Each lookup that the input token matches gets its own copy, so the spelling of one
            // lookup does not overwrite another's.
            token = (_Token)token.Clone();
            token.Name = gazetteerClassification.Name;
            token.NormalizationProperty.LookupStandardSpelling = gazetteerToken.Value;
            token.NormalizationProperty.StandardSpelling = gazetteerToken.Value;
            token.NormalizationProperty.StandardAbbreviation = gazetteerToken.StandardAbbreviation;

            // Only a token-less placeholder is reused; an earlier real match of the same lookup is
            // not, so the same lookup can be matched on several lines or spans.
            var immediateParent = foundTokens.FirstOrDefault(t => t.Token == null && t.GazetteerLookup == gazetteerToken);
            if (immediateParent == null)
            {
                immediateParent = new GazetteerNode
                {
                    GazetteerType = gazetteerClassification.Name,
                    Token = token,
                    LineNumber = (int)lineNode.LineNumber,
                    GazetteerLookup = gazetteerToken
                };
            }
            else
            {
                immediateParent.Token = token;
                immediateParent.LineNumber = (int)lineNode.LineNumber;
            }

            foundTokens.Add(immediateParent);

            // The message is only built when debug logging is on; otherwise an empty string is
            // passed.
            _logHelper.AppendLineFormat(_log.IsDebugEnabled
                                            ? $"Token found [{gazetteerClassification.Name}]: Matched Content: {immediateParent.Token.Content}, Found Gazetteer: {immediateParent.GazetteerLookup.Value}, Line: {immediateParent.LineNumber}, WordPosition: {immediateParent.Token.WordPosition}, InputPosition: {immediateParent.Token.TokenPosition}"
                                            : string.Empty);
        }

        /// <summary>
        /// Scores one matched node by adding half the line's classification probability for this
        /// type (integer division), the token's word count, 5 if it fills the line, 5 if it ends
        /// the line, the configured abbreviation and alias scores, a bonus per parent on the best
        /// path, and the postcode check. Example: a probability of 81 gives 40, a two-word token
        /// filling and ending its line adds 2 + 5 + 5, and a Locality parent adds 90, for 142.
        /// </summary>
        private void CalculateProbability(GazetteerNode foundToken, IList<GazetteerNode> foundTokens, IStandardizeWorkInProgress workInProgress, IConfiguration configuration)
        {
            _logHelper.AppendTaskHeader("Calculating score for token found");
            _logHelper.AppendLineFormat("- Matched content: {0}", foundToken.Token.Content);
            _logHelper.AppendLineFormat("- Found gazetteer: {0}", foundToken.GazetteerLookup.Value);
            _logHelper.AppendLineFormat("- Gazetteer type: {0}", foundToken.GazetteerType);
            _logHelper.AppendLineFormat("- Line number: {0}", foundToken.LineNumber);

            var totalScore = 0;
            string gazetteerType = foundToken.GazetteerType;
            int lineNumber = foundToken.LineNumber;
            int? classificationProbability = workInProgress.GetLineClassificationProbability(lineNumber, gazetteerType);

            if (classificationProbability != null)
            {
                int classificationScore = classificationProbability.Value / 2;
                totalScore += classificationScore;

                _logHelper.AppendLineFormat("Calculating initial score {0} / 2 = {1}", classificationProbability.Value, classificationScore);
            }

            totalScore += foundToken.Token.Length;
            _logHelper.AppendLineFormat("Adding word count: {0}", foundToken.Token.Length);

            // Word count of the line as it stands now, compared with the token's length for the
            // whole-line bonus.
            var lineWordCount = TokenizationHelper.ParseToWords(workInProgress.GetLineProbabilityMatrix()[foundToken.LineNumber].LineContent).Length;
            if (foundToken.Token.Length == lineWordCount)
            {
                totalScore += 5;
                _logHelper.AppendLineFormat("Token consumes whole line, adding score: {0}", 5);
            }

            if (foundToken.Token.TokenPosition.HasFlag(TokenPosition.End))
            {
                totalScore += 5;
                _logHelper.AppendLineFormat("Token is at the end of line, adding score: {0}", 5);
            }

            // Enum.Parse throws for a name that is not a GazetteerType member, so every Gazetteer
            // classification must be named after one.
            GazetteerType currentGazetteerType = (GazetteerType)Enum.Parse(typeof(GazetteerType), foundToken.GazetteerType);

            if (foundToken.Token.MatchesValue(foundToken.GazetteerLookup.StandardAbbreviation))
            {
                var abbrevScore = _gazetteerSettings.GetAbbreviatedMatchScoring(currentGazetteerType);
                totalScore += abbrevScore;
                _logHelper.AppendLineFormat( "Token matches StandardAbbreviation value, adding score: {0}", abbrevScore);
            }

            // Only the first matching alias scores; several matching aliases do not add up.
            foreach (var alias in foundToken.GazetteerLookup.Aliases)
            {
                if (foundToken.Token.MatchesValue(alias))
                {
                    var aliasScore = _gazetteerSettings.GetAliasMatchScoring(currentGazetteerType);
                    totalScore += aliasScore;
                    _logHelper.AppendLineFormat("Token matches Aliases value, adding score: {0}", aliasScore);

                    break;
                }
            }

            // Counts parent levels for the log, starting at 1 for the nearest.
            var idx = 1;
            // find parent here
            var possiblePaths = FindBestPath(foundToken, foundTokens);
            if (possiblePaths != null)
            {
                // The path's first node is foundToken itself, so the loop starts at First.Next;
                // each further node is appended to foundToken's hierarchy in path order.
                for (var node = possiblePaths.First.Next; node != null; node = node.Next, idx++)
                {
                    foundToken.HierarchyStructure.AddLast(node.Value);
                    _logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "Found parent ({0})", node.Value.GazetteerType));
                    _logHelper.AppendLineFormat("Parent level: {0}", idx);
                    _logHelper.AppendLineFormat("Parent content: {0}", node.Value.Token.Content);
                    _logHelper.AppendLineFormat("Parent lineNumber: {0}", node.Value.LineNumber);

                    // get prev node to compare locality and province equality
                    var prevNode = foundToken.HierarchyStructure.Find(node.Value).Previous;

                    // Parent bonuses are DependentLocality 100, Locality 90 and Province 50, but a
                    // Province with the same value (case-insensitive) as the node just below it
                    // adds only 1, so a Locality named like its Province gains almost nothing from
                    // it. A DoubleDependentLocality parent adds nothing.
                    switch (node.Value.GazetteerType)
                    {
                        case "DependentLocality":
                            totalScore += 100;
                            _logHelper.AppendLineFormat("Adding score for parent found: {0}", 100);
                            break;
                        case "Locality":
                            totalScore += 90;
                            _logHelper.AppendLineFormat("Adding score for parent found: {0}", 90);
                            break;
                        case "Province":
                            if (prevNode.Value.GazetteerLookup.Value.Equals(node.Value.GazetteerLookup.Value,
                                StringComparison.OrdinalIgnoreCase))
                            {
                                totalScore += 1;
                                _logHelper.AppendLineFormat("Adding score for Locality equals to Province: {0}", 1);
                            }
                            else
                            {
                                totalScore += 50;
                                _logHelper.AppendLineFormat("Adding score for parent found: {0}", 50);
                            }
                            break;
                    }
                }
            }

            // Postcode support can still raise or lower the total after all other scoring.
            totalScore = VerifyPostcodeOutbound(foundToken, foundTokens, totalScore, workInProgress, configuration);

            foundToken.Probability = totalScore;
        }

        /// <summary>
        /// Cross-checks the first isolated "Postcode" token against the postcodes of the node's
        /// lookup, or of its parent's lookup for a DoubleDependentLocality, and adds the configured
        /// bonus or penalty. The penalty is added as returned, so its sign comes from settings.
        /// Without an isolated postcode, or for a DoubleDependentLocality whose parent is not among
        /// the found nodes, the score comes back unchanged.
        /// </summary>
        private int VerifyPostcodeOutbound(GazetteerNode foundToken, IList<GazetteerNode> foundTokens, int totalScore, IStandardizeWorkInProgress workInProgress, IConfiguration configuration)
        {
            var gazetteerSettings = configuration.GazetteerSettings;

            _logHelper.AppendTaskHeader("Executing postcode outbound crosscheck");
            _logHelper.AppendLineFormat("Postcode mask: {0}", gazetteerSettings.PostcodeMask);

            var postcode = workInProgress.IsolatedTokens.FirstOrDefault(t => t.Name == "Postcode");

            if (postcode == null)
            {
                _logHelper.AppendLine("No postcode found in postcode tokenization and isolation");
                return totalScore;
            }

            _logHelper.AppendLineFormat("Using postcode isolated: {0}", postcode.Content);

            switch (foundToken.GazetteerType)
            {
                case "DoubleDependentLocality":
                    // The parent is found by lookup Id among all found nodes, placeholders
                    // included, because only its postcodes matter here.
                    var parent = foundTokens.FirstOrDefault(t => t.GazetteerLookup.Id.Equals(foundToken.GazetteerLookup.ParentId));

                    if (parent == null)
                    {
                        break;
                    }

                    if (gazetteerSettings.CheckPostcodeSupports(postcode.Content, parent.GazetteerLookup.Postcodes))
                    {
                        var supportDDandalityBonus = gazetteerSettings.GetSupportingPostcodeBonus(GazetteerType.DoubleDependentLocality);
                        totalScore += supportDDandalityBonus;
                        _logHelper.AppendLineFormat("Postcode support DoubleDependantLocalityParent ({0}), adding: {1}", parent.GazetteerLookup.Value, supportDDandalityBonus);
                    }
                    else
                    {
                        var penaltyDDandality = gazetteerSettings.GetNotSupportingPostcodePenalty(GazetteerType.DoubleDependentLocality);
                        totalScore += penaltyDDandality;
                        _logHelper.AppendLineFormat("Postcode does not support DoubleDependantLocalityParent ({0}), adding: {1}", parent.GazetteerLookup.Value, penaltyDDandality);
                    }

                    break;
                case "DependentLocality":
                    if (gazetteerSettings.CheckPostcodeSupports(postcode.Content, foundToken.GazetteerLookup.Postcodes))
                    {
                        var supportDandalityBonus = gazetteerSettings.GetSupportingPostcodeBonus(GazetteerType.DependentLocality);
                        totalScore += supportDandalityBonus;
                        _logHelper.AppendLineFormat("Postcode support {0} type, adding: {1}", foundToken.GazetteerType, supportDandalityBonus);
                    }
                    else
                    {
                        var penaltyDandality = gazetteerSettings.GetNotSupportingPostcodePenalty(GazetteerType.DependentLocality);
                        totalScore += penaltyDandality;
                        _logHelper.AppendLineFormat("Postcode does not support {0} type, adding: {1}", foundToken.GazetteerType, penaltyDandality);
                    }

                    break;
                case "Locality":
                    if (gazetteerSettings.CheckPostcodeSupports(postcode.Content, foundToken.GazetteerLookup.Postcodes))
                    {
                        var supportlocalityBonus = gazetteerSettings.GetSupportingPostcodeBonus(GazetteerType.Locality);
                        totalScore += supportlocalityBonus;
                        _logHelper.AppendLineFormat("Postcode support {0} type, adding: {1}", foundToken.GazetteerType, supportlocalityBonus);
                    }
                    else
                    {
                        var penaltyLocality = gazetteerSettings.GetNotSupportingPostcodePenalty(GazetteerType.Locality);
                        totalScore += penaltyLocality;
                        _logHelper.AppendLineFormat("Postcode does not support {0} type, adding: {1}", foundToken.GazetteerType, penaltyLocality);
                    }

                    break;
                case "Province":
                    if (gazetteerSettings.CheckPostcodeSupports(postcode.Content, foundToken.GazetteerLookup.Postcodes))
                    {
                        var supportProvinceBonus = gazetteerSettings.GetSupportingPostcodeBonus(GazetteerType.Province);
                        totalScore += supportProvinceBonus;
                        _logHelper.AppendLineFormat("Postcode support {0} type, adding: {1}", foundToken.GazetteerType, supportProvinceBonus);
                    }
                    else
                    {
                        var penaltyProvince = gazetteerSettings.GetNotSupportingPostcodePenalty(GazetteerType.Province);
                        totalScore += penaltyProvince;
                        _logHelper.AppendLineFormat("Postcode support {0} type, adding: {1}", foundToken.GazetteerType, penaltyProvince);
                    }
                    break;
            }

            return totalScore;
        }

        /// <summary>
        /// Enumerates the parent chains that can be built upward from token and returns the
        /// longest, token itself first; among equally long chains the first one built wins, since
        /// OrderByDescending is stable. Returns null when no ancestor can be attached, which
        /// CalculateProbability checks.
        /// </summary>
        private LinkedList<GazetteerNode> FindBestPath(GazetteerNode token, IEnumerable<GazetteerNode> foundTokens)
        {
            var immediateParents = TryResolveParents(token, foundTokens);
            var possiblePaths = new List<LinkedList<GazetteerNode>>();

            var path = new LinkedList<GazetteerNode>();
            path.AddLast(token);
            BuildPossiblePath(path, immediateParents, foundTokens, possiblePaths);

            return possiblePaths.OrderByDescending(x => x.Count).FirstOrDefault();
        }

        /// <summary>
        /// Depth first: for each candidate parent, deepest type first by HierarchyOrder, that does
        /// not sit on the same text as a node already in the path, records the path extended by it
        /// and recurses with that parent's own ancestors. Example: a DependentLocality with matched
        /// Locality L and Province P records [DL, L], [DL, L, P] and [DL, P], and FindBestPath
        /// keeps [DL, L, P].
        /// </summary>
        private void BuildPossiblePath(LinkedList<GazetteerNode> path, List<GazetteerNode> junctions, IEnumerable<GazetteerNode> foundTokens, IList<LinkedList<GazetteerNode>> possiblePaths)
        {
            foreach (var junction in junctions.OrderByDescending(t => HierarchyOrder.IndexOf(t.GazetteerType)))
            {
                var isOverlapping = false;

                foreach (var node in path)
                {
                    isOverlapping = IsParentChildOverlap(node, junction);

                    if (isOverlapping) break;
                }

                if (!isOverlapping)
                {
                    // A copy, so sibling branches do not share nodes added deeper in the
                    // recursion.
                    var branchOut = new LinkedList<GazetteerNode>(path);
                    branchOut.AddLast(junction);

                    possiblePaths.Add(branchOut);

                    var parentFound = TryResolveParents(junction, foundTokens);
                    BuildPossiblePath(branchOut, parentFound, foundTokens, possiblePaths);
                }
            }
        }

        private IEnumerable<LineClassificationNode> FindInScopeLines(IStandardizeWorkInProgress workInProgress, IConfiguration configuration)
        {
            var lineProbabilityCalculator = new LineProbabilityCalculation(workInProgress, configuration);
            var lines = workInProgress.GetLineProbabilityMatrix();
            var linesInScope = new List<LineClassificationNode>();

            _logHelper.AppendTaskHeader("Line Scoping starting from last line (zero-based index)");
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                _logHelper.AppendLineFormat("Checking for line {0}", i);

                var line = lines[i];

                if (line.IsClassified)
                {
                    _logHelper.AppendLineFormat("Found classification set: {0}, line not in scope.", line.Classification);
                    continue;
                }

                if (string.IsNullOrWhiteSpace(line.LineContent))
                {
                    _logHelper.AppendLine("Empty line, ignoring from scope lines");
                    continue;
                }

                var premiseAndStreetProbability = lineProbabilityCalculator.GetLineProbability(i, "PremiseAndStreet");
                // Kept in scope because DoTokenization still looks for place names at the end of
                // such a line.
                if (premiseAndStreetProbability != null && premiseAndStreetProbability > 30)
                {
                    _logHelper.AppendLineFormat("Line {0} is in scope", i);
                    linesInScope.Add(line);

                    LogStopScoping(i, "PremiseAndStreet", 30, premiseAndStreetProbability);
                    break;
                }

                var nameProbability = lineProbabilityCalculator.GetLineProbability(i, "Name");
                if (nameProbability != null && nameProbability > 60)
                {
                    LogStopScoping(i, "Name", 60, nameProbability);
                    break;
                }

                var companyProbability = lineProbabilityCalculator.GetLineProbability(i, "Company");
                if (companyProbability != null && companyProbability > 60)
                {
                    LogStopScoping(i, "Company", 60, companyProbability);
                    break;
                }

                var divisionProbability = lineProbabilityCalculator.GetLineProbability(i, "Division");
                if (divisionProbability != null && divisionProbability > 60)
                {
                    LogStopScoping(i, "Division", 60, divisionProbability);
                    break;
                }

                var positionProbability = lineProbabilityCalculator.GetLineProbability(i, "Position");
                if (positionProbability != null && positionProbability > 60)
                {
                    LogStopScoping(i, "Position", 60, positionProbability);
                    break;
                }

                _logHelper.AppendLineFormat("Line {0} is in scope", i);
                linesInScope.Add(line);
            }

            // Reversed to ascending line order; DoDefaultAssignment takes the first element as the
            // top in-scope line.
            linesInScope.Reverse();

            _logHelper.AppendTaskHeader("Lines in scope");
            _logHelper.AppendLine(string.Join(Environment.NewLine, linesInScope.Select(l => string.Format(CultureInfo.InvariantCulture, "{0}: {1}", l.LineNumber, l.LineContent))));

            return linesInScope;
        }

        /// <summary>
        /// Raises the not-verified event, then applies user-supplied line names as classifications
        /// when they name one of the four gazetteer types, with a type-specific event for each.
        /// Afterwards, from the first in-scope line down, every unclassified non-empty line that
        /// follows a classified line is marked "Unclassified". linesInScope must not be empty,
        /// because First is taken from it.
        /// </summary>
        private void DoDefaultAssignment(IEnumerable<LineClassificationNode> linesInScope, IStandardizeWorkInProgress workInProgress, IStandardizeTransactionInput transactionInput, INonContextResource nonContextResource)
        {
            if (linesInScope == null)
            {
                throw new ArgumentNullException("linesInScope");
            }

            AddEvent(Event.LocalityElementHaveNotBeenVerified, nonContextResource, transactionInput, workInProgress);
            _logHelper.AppendEventNumber(Event.LocalityElementHaveNotBeenVerified);

            foreach (var line in linesInScope)
            {
                // Indexed by InputLineNumber, while the classification below is set by LineNumber.
                var userKnowledgeClassification = transactionInput.Lines[(int)line.InputLineNumber].Name;

                if (string.IsNullOrEmpty(userKnowledgeClassification))
                {
                    _logHelper.AppendLineFormat("Line {0} has no UserKnowledge supplied, line remain without classification", line.LineNumber);
                    continue;
                }
                var events = Event.None;

                // Names must match exactly, case included; in the default branch, continue moves
                // on to the next line in the foreach, so that line gets neither classification nor
                // event.
                switch (userKnowledgeClassification)
                {
                    case "Province":
                        events = Event.ProvinceUserKnowledgeAppliedAsGazetteer;
                        break;
                    case "Locality":
                        events = Event.LocalityUserKnowledgeAppliedAsGazetteer;
                        break;
                    case "DependentLocality":
                        events = Event.DependantLocalityUserKnowledgeAppliedAsGazetteer;
                        break;
                    case "DoubleDependentLocality":
                        events = Event.DoubleDependantLocalityUserKnowledgeAppliedAsGazetteer;
                        break;
                    default:
                        _logHelper.AppendLineFormat("Line {0} has is supplied with non Gazetteer UserKnowledge {1}, line remain without classification", line.LineNumber, userKnowledgeClassification);
                        continue;
                }

                workInProgress.SetClassificationForLine(line.LineNumber, userKnowledgeClassification);
                _logHelper.AppendLineFormat("SetClassificationForLine: {0}, Classification: {1}, LineContent: '{2}'", line.LineNumber, userKnowledgeClassification, line.LineContent);

                AddEvent(events, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendLineFormat("Added Event: {0}, used default Gazetteer assignment for {1}.", (uint)events, userKnowledgeClassification);
            }

            // mark at the end '?'
            var lines = workInProgress.GetLineProbabilityMatrix();
            var scopeIdx = linesInScope.Select(x => (int)x.LineNumber);
            var classificationOccured = false;

            for (var i = scopeIdx.First(); i < lines.Length; i++)
            {
                LineClassificationNode line = lines[i];

                if (line.IsClassified)
                {
                    classificationOccured = true;
                }
                else if (classificationOccured && !string.IsNullOrWhiteSpace(line.LineContent))
                {
                    workInProgress.SetClassificationForLine((uint)i, "Unclassified");
                }
            }
        }

        /// <summary>
        /// probability.Value is read directly; each caller passes a value it has just checked to be
        /// non-null.
        /// </summary>
        private void LogStopScoping(int lineNumber, string classification, int threshold, int? probability)
        {
            _logHelper.AppendLineFormat("Line {0} has {1} probability > {2} ({3}), stopping the scoping the process", lineNumber,
                                                                                         classification, threshold, probability.Value);
        }

        #region Helper Node Classes
        /// <summary>
        /// One gazetteer match, or a placeholder when Token is null, with its score and the chain
        /// of nodes, itself first and then its chosen parents, that gets classified if it wins.
        /// Equality is by reference, which the Contains and Find calls above depend on.
        /// </summary>
        private class GazetteerNode : IComparable
        {
            public GazetteerNode()
            {
                // Every node starts as the first member of its own hierarchy; FindBestFitWinner
                // removes that self entry when it builds a merged node.
                HierarchyStructure = new LinkedList<GazetteerNode>(new List<GazetteerNode>() { this });
            }

            public string GazetteerType { get; set; }

            /// <summary>
            /// Index into the work-in-progress line table; 0 for placeholders, and shifted by
            /// SplitLine as lines are inserted.
            /// </summary>
            public int LineNumber { get; set; }

            public _Token Token { get; set; }

            public GazetteerLookup GazetteerLookup { get; set; }

            /// <summary>
            /// Set by CalculateProbability; stays 0 for placeholders.
            /// </summary>
            public int Probability { get; set; }

            public LinkedList<GazetteerNode> HierarchyStructure { get; private set; }

            /// <summary>
            /// Orders by position in the text: a later line, or a later word on the same line,
            /// compares greater. It never returns 0, not even for the node itself, and needs both
            /// nodes to have a Token when the lines are equal.
            /// </summary>
            public int CompareTo(object obj)
            {
                GazetteerNode node = (GazetteerNode)obj;

                //the tricky case is Locality overlapping with Province the one that came after should get higher precedence
                if ((LineNumber > node.LineNumber) ||
                    (LineNumber == node.LineNumber && Token.WordPosition > node.Token.WordPosition))
                {
                    return 1;
                }
                return -1;
            }

            /// <summary>
            /// Prints the hierarchy from Province down as "content (type, Line n)" entries joined
            /// by "-&gt;"; every member must have a Token.
            /// </summary>
            public override string ToString()
            {
                return string.Join("->", HierarchyStructure.OrderBy(t => HierarchyOrder.IndexOf(t.GazetteerType))
                                                           .Select(t => string.Format(CultureInfo.InvariantCulture, "{0} ({1}, Line {2})", 
                                                                                                t.Token.Content, t.GazetteerType, t.LineNumber)));
            }
        }
        #endregion
    }
}

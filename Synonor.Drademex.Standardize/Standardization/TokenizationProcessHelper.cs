/*
 * Recognises named tokens in a line of text, either by a definition's regular expression or by
 * lookup tables that IConfiguration loads per definition name. A lookup definition makes two
 * passes. First, whole tokens are matched against Normal lookups. Then pieces of single words are
 * matched against prefix, suffix and middle lookups, and the parts of each word those pieces leave
 * uncovered are added to a list the caller owns. ConstraintTokenization runs afterwards on those
 * results. It takes lookups that carry prefix or suffix constraints and checks that the
 * neighbouring pieces satisfy them, either as existing partial tokens or by re-running a
 * definition on the neighbour. It then builds paths of tokens across each word recursively and
 * keeps a path only when every leftover piece beside it is explained. Results are copies made with
 * Clone, which get the definition's name, pattern value, confidence and lookup properties.
 */
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Normalization;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Stateless helper: every method is static and passes its working lists explicitly.
    /// </summary>
    internal class TokenizationProcessHelper
    {
        /// <summary>
        /// Output depends on IdentificationType: Lookup returns full matches followed by partial
        /// matches, Regex returns regex matches, and any other type returns an empty list. For
        /// Lookup, remainderTokens is appended to as a side effect, with the uncovered parts of
        /// each word that got a partial match.
        /// </summary>
        internal static IList<Token> Tokenize(IEnumerable<Token> possibleTokensInLine, IEnumerable<Token> singleWordTokens, IEnumerable<Token> possiblePartialTokens, TokenDefinition tokenDefinition, IConfiguration configuration, List<Token> remainderTokens)
        {
            switch (tokenDefinition.IdentificationType)
            {
                case IdentificationType.Lookup:
                    // Loaded once so that the full pass and the partial pass use the same sorted
                    // lookup resource.
                    SortedResource<TokenLookup> tokenLookup = configuration.LoadTokenLookups(tokenDefinition.Name);
                    var foundTokens = new List<Token>();
                    // Full matches and partial matches are computed independently and
                    // concatenated, with no overlap check between the two sets.
                    var foundFullMatchTokens = DoFullLookupTokenization(possibleTokensInLine, tokenDefinition, tokenLookup);
                    foundTokens.AddRange(foundFullMatchTokens);

                    // Only non-constraint partial lookups are used here; constraint lookups are
                    // handled later by ConstraintTokenization.
                    var foundPartialTokens = DoPartialLookupTokenization(singleWordTokens, possiblePartialTokens, tokenDefinition, tokenLookup, remainderTokens);
                    foundTokens.AddRange(foundPartialTokens);

                    return foundTokens;
                case IdentificationType.Regex:
                    return DoRegexTokenization(possibleTokensInLine, tokenDefinition);
                default:
                    return new List<Token>();
            }
        }
        /// <summary>
        /// Returns constraint-based partial tokens for the words. Candidates come from lookups
        /// flagged IsConstraint. Candidates whose constraints fail are dropped. Each remaining
        /// candidate is grown into a path over its word, and the path is accepted whole when
        /// nothing is left over, or when every leftover piece is adjacent to a path candidate and
        /// meets its constraint. foundPartialTokens are the earlier partial results; they serve as
        /// neighbours and are not returned again.
        /// </summary>
        internal static IList<Token> ConstraintTokenization(IEnumerable<Token> singleWordTokens, IEnumerable<Token> possiblePartialTokens, IEnumerable<Token> partialRemainderTokens,
                                                            IEnumerable<TokenDefinition> tokenDefinitions, IConfiguration configuration, IEnumerable<Token> foundPartialTokens)
        {
            var returnTokens = new List<Token>();
            // Candidates are keyed by the cloned token, with the lookup that produced it as the
            // value, because the lookup's PrefixConstraint and SuffixConstraint are read later.
            var candidateConstraintTokens = GetCandidateConstraintTokens(partialRemainderTokens, tokenDefinitions, configuration, foundPartialTokens, singleWordTokens, possiblePartialTokens);
            // This call removes failing candidates from candidateConstraintTokens itself, so the
            // loop below sees only qualified keys; the order of these two calls matters.
            var qualifiedToken = GetQualifiedConstraintTokens(tokenDefinitions, configuration, foundPartialTokens, possiblePartialTokens, candidateConstraintTokens);
            // No candidate survived its constraints, so no path can be built.
            if (qualifiedToken.Count == 0)
            {
                return new Token[] { };
            }

            var singleWordTokenCount = singleWordTokens.Count();
            // A candidate already emitted as part of an earlier candidate's path is skipped, so
            // each path is built only once.
            foreach (var candidateTokens in candidateConstraintTokens.Keys)
            {
                if (returnTokens.Contains(candidateTokens))
                    continue;
                // Finds the whole word this candidate is a piece of, by word position; its
                // MatchContent is the text that paths are measured against.
                var singleToken = singleWordTokens.FirstOrDefault(t => t.WordPosition == candidateTokens.WordPosition);
                // The path starts with no excluded tokens; BuildPath adds exclusions as it
                // recurses.
                var pathToExplore = BuildPath(singleWordTokenCount, singleToken, candidateTokens, qualifiedToken, new Token[] { }, candidateConstraintTokens.Keys, foundPartialTokens);
                if (pathToExplore.Count == 0) continue;

                // Leftover pieces of the word that the path does not cover.
                var remainderTokens = TokenizationHelper.GetRemainderTokens(singleWordTokens.Count(), singleToken.MatchContent, pathToExplore);
                // The path covers the whole word, so its tokens are accepted without any remainder
                // check.
                if (remainderTokens.Count() == 0)
                {
                    foreach (Token t in pathToExplore)
                    {
                        // Deduplicates both by reference and by IsPartialTokenExist under the same
                        // name, because the paths of different candidates can share tokens.
                        if (!returnTokens.Contains(t) && !TokenizationHelper.IsPartialTokenExist(t, t.Name, returnTokens))
                        { returnTokens.Add(t); }
                    }
                    continue;
                }

                List<Token> validRemainders = null;
                // Every leftover piece must lie right next to a path candidate and satisfy that
                // candidate's constraint; if one piece fails, the whole path is dropped.
                var isValidRemainder = TryGetValidRemainders(candidateConstraintTokens, pathToExplore, remainderTokens, tokenDefinitions, configuration, foundPartialTokens, out validRemainders);

                if (isValidRemainder)
                {
                    // The recognised remainder tokens join the path, so together they account for
                    // the word.
                    pathToExplore.AddRange(validRemainders);
                    foreach (Token t in pathToExplore)
                    {
                        // Unlike the no-remainder branch, this also skips tokens already present
                        // in foundPartialTokens, so that re-found neighbours are not returned
                        // twice.
                        if (!returnTokens.Contains(t) && !TokenizationHelper.IsPartialTokenExist(t, t.Name, returnTokens) && !TokenizationHelper.IsPartialTokenExist(t, t.Name, foundPartialTokens))
                        {
                            // Normalization is refreshed from the lookups of each token's own
                            // definition, because the remainder tokens may come from a different
                            // definition than the candidate.
                            var resources = configuration.LoadTokenLookups(t.Name);
                            NormalizeResolver.UpdateNormalizationProperty(t, resources);
                            returnTokens.Add(t);
                        }
                    }
                }

            }
            return returnTokens;
        }
        /// <summary>
        /// Succeeds only if every remainder touches a candidate in foundTokens (the path) on one
        /// side and yields tokens that satisfy that candidate's constraint. On success,
        /// validRemainderTokens holds the recognised tokens for all remainders; on the first
        /// failure it returns false at once. An empty remainderTokens returns true with an empty
        /// list.
        /// </summary>
        private static bool TryGetValidRemainders(Dictionary<Token, TokenLookup> candidates, List<Token> foundTokens, IEnumerable<Token> remainderTokens, IEnumerable<TokenDefinition> tokenDefinitions, IConfiguration configuration, IEnumerable<Token> foundPartialTokens, out List<Token> validRemainderTokens)
        {
            // Only the candidates that belong to this path take part in the adjacency checks.
            var foundPrefixawareTokens = candidates.Where(t => foundTokens.Contains(t.Key));
            validRemainderTokens = new List<Token>();
            foreach (Token remainder in remainderTokens)
            {
                // A prefix candidate starts one character after the remainder ends. For example, a
                // remainder ending at 3 and a candidate starting at 4 give 4 - 1 == 3, so the
                // remainder is that candidate's prefix. Suffix candidates are the mirror case.
                var prefixCandidates = foundPrefixawareTokens.Where(t => t.Key.CharacterPosition - 1 == remainder.CharacterEndPosition);
                var suffixCandidates = foundPrefixawareTokens.Where(t => t.Key.CharacterEndPosition + 1 == remainder.CharacterPosition);
                // A remainder that touches no path candidate cannot be explained by any
                // constraint.
                if (prefixCandidates.Count() == 0 && suffixCandidates.Count() == 0)
                {
                    return false;
                }

                // Collects every token that can stand for exactly this remainder span: earlier
                // partial tokens plus full re-tokenization under each definition.
                var overlappedRemainders = GetOverlappingRemainders(tokenDefinitions, configuration, foundPartialTokens, remainder);

                bool isAsteriskFound = false;
                HashSet<string> validConstraints = null;
                // isAsteriskFound is reset inside TryGetValidConstraints, so its value here does
                // not carry over between remainders.
                if (!TryGetValidConstraints(prefixCandidates, suffixCandidates, overlappedRemainders, ref isAsteriskFound, out validConstraints))
                {
                    return false;
                }

                // When any adjacent candidate allows anything (an empty constraint or "*"), all
                // overlapping tokens are kept. Otherwise only tokens whose names appear among the
                // named constraints are kept.
                if (!isAsteriskFound)
                {
                    overlappedRemainders.RemoveAll(t => !validConstraints.Contains(t.Name));
                }

                // With only wildcard constraints and no recognised tokens, this adds nothing, yet
                // the remainder still counts as valid.
                validRemainderTokens.AddRange(overlappedRemainders);
            }
            return true;
        }

        /// <summary>
        /// Checks prefix candidates against their PrefixConstraint first, then suffix candidates
        /// against their SuffixConstraint. Both checks share isAsteriskFound and validConstraints;
        /// if the prefix check fails, the suffix check is not run.
        /// </summary>
        private static bool TryGetValidConstraints(
            IEnumerable<KeyValuePair<Token, TokenLookup>> prefixCandidates,
            IEnumerable<KeyValuePair<Token, TokenLookup>> suffixCandidates,
            IEnumerable<Token> overlappedRemainders, ref bool isAsteriskFound, out HashSet<string> validConstraints)
        {
            isAsteriskFound = false;
            // Case-insensitive, matching the OrdinalIgnoreCase comparison used on token names in
            // IsAllCandidatesValid.
            validConstraints = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

            if (!IsAllCandidatesValid(prefixCandidates, overlappedRemainders, true, ref isAsteriskFound, validConstraints))
            {
                return false;
            }
            return IsAllCandidatesValid(suffixCandidates, overlappedRemainders, false, ref isAsteriskFound, validConstraints);

        }
        /// <summary>
        /// Returns false on the first named constraint that no overlapping token satisfies.
        /// Wildcard constraints only set isAsteriskFound. Named constraints that are satisfied are
        /// collected into validConstraints for the later filter.
        /// </summary>
        private static bool IsAllCandidatesValid(IEnumerable<KeyValuePair<Token, TokenLookup>> candidates, IEnumerable<Token> overlappedRemainders, bool isPrefix, ref bool isAsteriskFound, HashSet<string> validConstraints)
        {
            foreach (var candidate in candidates)
            {
                var constraint = isPrefix ? candidate.Value.PrefixConstraint : candidate.Value.SuffixConstraint;
                // A missing constraint is treated the same as "*".
                if (string.IsNullOrEmpty(constraint) || constraint.Equals("*"))
                {
                    isAsteriskFound = true;
                    continue;
                }

                // Token names are compared with the constraint string case-insensitively.
                if (!overlappedRemainders.Any(t => t.Name.Equals(constraint, System.StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
                else
                {
                    if (!validConstraints.Contains(constraint))
                    { validConstraints.Add(constraint); }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the list of tokens that cover exactly this remainder span. Earlier partial tokens
        /// with the same word position, start and end come first. Then come full re-tokenizations
        /// under every definition, each added only if no token with that name already covers the
        /// span.
        /// </summary>
        private static List<Token> GetOverlappingRemainders(IEnumerable<TokenDefinition> tokenDefinitions, IConfiguration configuration, IEnumerable<Token> foundPartialTokens, Token remainder)
        {
            var overlappedRemainders = new List<Token>();
            // The Where below requires an exact span match on word, start and end.
            if (TokenizationHelper.IsPartialTokenExist(remainder, foundPartialTokens))
            {
                var foundTokens = foundPartialTokens.Where(t => t.WordPosition == remainder.WordPosition && t.CharacterPosition == remainder.CharacterPosition && t.CharacterEndPosition == remainder.CharacterEndPosition);
                overlappedRemainders.AddRange(foundTokens);
            }
            // ReTokenize runs full-match lookup or regex only, so a remainder is recognised only
            // as a whole.
            foreach (var td in tokenDefinitions)
            {
                var foundTokenDefs = ReTokenize(remainder, td, configuration);
                foreach (var token in foundTokenDefs)
                {
                    if (!TokenizationHelper.IsPartialTokenExist(token, token.Name, overlappedRemainders))
                    {
                        overlappedRemainders.Add(token);
                    }
                }
            }
            return overlappedRemainders;
        }
        /// <summary>
        /// Builds, recursively, the set of tokens that together cover the word around targetToken.
        /// It starts from the target's qualified group, or from the target alone when it is not
        /// qualified. For each leftover piece it then recurses into constraint candidates and
        /// earlier partial tokens that lie inside that piece. tokensToExclude are spans that the
        /// outer calls already cover, so nested calls measure remainders against everything covered
        /// so far.
        /// </summary>
        private static List<Token> BuildPath(int wordCount, Token singleWord, Token targetToken, Dictionary<Token, List<Token>> qualifiedTokens, IEnumerable<Token> tokensToExclude, IEnumerable<Token> constraintCandidates, IEnumerable<Token> foundPartialTokens)
        {
            var pathFound = new List<Token>();
            var validTokens = new List<Token>();
            // A qualified group holds the candidate first, followed by its constraint neighbours,
            // so the path begins with all of them.
            if (qualifiedTokens.ContainsKey(targetToken))
            {
                validTokens.AddRange(qualifiedTokens[targetToken]);
                foreach (var q in qualifiedTokens[targetToken])
                {
                    if (!pathFound.Contains(q) && !TokenizationHelper.IsPartialTokenExist(q, q.Name, pathFound))
                    {
                        pathFound.Add(q);
                    }
                }
            }
            else
            {
                validTokens.Add(targetToken);
                if (!pathFound.Contains(targetToken) && !TokenizationHelper.IsPartialTokenExist(targetToken, targetToken.Name, pathFound))
                {
                    pathFound.Add(targetToken);
                }
            }

            // validTokens (path start plus outer exclusions) defines what counts as covered when
            // remainders are computed.
            validTokens.AddRange(tokensToExclude);

            // Remainders are measured against the whole word's MatchContent, not against the
            // target's own span.
            var remainders = TokenizationHelper.GetRemainderTokens(wordCount, singleWord.MatchContent, validTokens);
            foreach (var remainder in remainders)
            {
                // A token qualifies when it lies on the same word and inside the remainder span.
                // For example, a remainder spanning 0..5 admits a token spanning 2..4, but not one
                // spanning 4..7.
                var candidates = constraintCandidates.Where(t => t.WordPosition == remainder.WordPosition && t.CharacterPosition >= remainder.CharacterPosition &&
                                t.CharacterEndPosition <= remainder.CharacterEndPosition);

                var partialCandidates = foundPartialTokens.Where(t => t.WordPosition == remainder.WordPosition && t.CharacterPosition >= remainder.CharacterPosition &&
                                     t.CharacterEndPosition <= remainder.CharacterEndPosition);
                var tokenCandidates = candidates.Concat(partialCandidates);
                foreach (var c in tokenCandidates)
                {
                    // Tokens overlapping something already in the path are skipped, which keeps
                    // the path free of overlaps.
                    if (TokenizationHelper.IsPartialTokenExist(c, pathFound))
                        continue;

                    // validTokens is passed as the exclusions, so the nested call treats this
                    // level's path and earlier remainders as already covered.
                    var pathFounds = BuildPath(wordCount, singleWord, c, qualifiedTokens, validTokens, constraintCandidates, foundPartialTokens);

                    foreach (var p in pathFounds)
                    {
                        if (!pathFound.Contains(p) && !TokenizationHelper.IsPartialTokenExist(p, p.Name, pathFound))
                        {
                            pathFound.Add(p);
                        }
                    }
                }
                // Once a remainder has been explored, it is marked as covered, so recursion for
                // later remainders does not reach back into it.
                validTokens.Add(remainder);
            }
            // Removes any path entry that equals one of this level's remainder tokens, so that
            // only matched tokens are returned.
            pathFound.RemoveAll(t => remainders.Contains(t));
            return pathFound;
        }
        /// <summary>
        /// Keeps only candidates whose prefix and suffix constraints can be satisfied. Each
        /// survivor maps to a list that starts with itself, followed by the constraint neighbours
        /// that were found. Failing candidates are removed from the dictionary the caller passed
        /// in.
        /// </summary>
        private static Dictionary<Token, List<Token>> GetQualifiedConstraintTokens(IEnumerable<TokenDefinition> tokenDefinitions, IConfiguration configuration, IEnumerable<Token> foundPartialTokens, IEnumerable<Token> possiblePartialTokens, Dictionary<Token, TokenLookup> candidates)
        {
            var qualifiedTokens = new Dictionary<Token, List<Token>>();
            // Walks the entries by index with ElementAt because the loop removes entries; after a
            // removal, i-- makes the loop revisit the same index.
            for (int i = 0; i < candidates.Count; i++)
            {
                var candidate = candidates.ElementAt(i);
                var lookup = candidate.Value;

                var prefixConstraint = lookup.PrefixConstraint;
                var suffixConstraint = lookup.SuffixConstraint;

                var possibleConstraintTokens = new List<Token>();
                if (!string.IsNullOrEmpty(prefixConstraint))
                {
                    // Prefix neighbours end one character before the candidate starts: possible
                    // pieces must be on the same word, while found partial tokens are matched by
                    // character position alone.
                    var possibleCandidates = possiblePartialTokens.Where(t => t.WordPosition == candidate.Key.WordPosition && t.CharacterEndPosition == candidate.Key.CharacterPosition - 1);
                    var foundcandidates = foundPartialTokens.Where(t => t.CharacterEndPosition == candidate.Key.CharacterPosition - 1);
                    List<Token> validConstraintTokens = null;
                    if (!TryGetConstraintTokens(prefixConstraint, foundcandidates, tokenDefinitions, possibleCandidates, configuration, out validConstraintTokens))
                    {
                        // Unlike SearchCandidates, a "*" constraint here goes through
                        // TryGetConstraintTokens, which always accepts it.
                        candidates.Remove(candidate.Key);
                        i--;
                        continue;
                    }

                    possibleConstraintTokens.AddRange(validConstraintTokens);
                }

                // Suffix neighbours start one character after the candidate ends. Both constraints
                // must pass for the candidate to stay.
                if (!string.IsNullOrEmpty(suffixConstraint))
                {
                    var possibleCandidates = possiblePartialTokens.Where(t => t.WordPosition == candidate.Key.WordPosition && t.CharacterPosition == candidate.Key.CharacterEndPosition + 1);
                    var foundcandidates = foundPartialTokens.Where(t => t.CharacterPosition == candidate.Key.CharacterEndPosition + 1);
                    List<Token> validConstraintTokens = null;
                    if (!TryGetConstraintTokens(suffixConstraint, foundcandidates, tokenDefinitions, possibleCandidates, configuration, out validConstraintTokens))
                    {
                        candidates.Remove(candidate.Key);
                        i--;
                        continue;
                    }
                    possibleConstraintTokens.AddRange(validConstraintTokens);
                }
                // When a constraint was met only by re-tokenizing a neighbour, that neighbour is
                // not added here, because TryGetConstraintTokens returns it in no list.
                var validToken = new List<Token>();
                validToken.Add(candidate.Key);
                foreach (var token in possibleConstraintTokens)
                {
                    if (!TokenizationHelper.IsPartialTokenExist(token, validToken))
                    {
                        validToken.Add(token);
                    }
                }

                // Neighbours that overlap the candidate or an earlier neighbour are left out of
                // the group.
                qualifiedTokens.Add(candidate.Key, validToken);
            }
            return qualifiedTokens;
        }

        /// <summary>
        /// "*" always succeeds and returns the adjacent found tokens, if any. A named constraint
        /// succeeds if an adjacent found token has that name, which is then returned. Otherwise it
        /// succeeds if re-tokenizing an adjacent possible piece with the definition of that name
        /// yields anything, and in that case the list stays empty.
        /// </summary>
        private static bool TryGetConstraintTokens(string constraint, IEnumerable<Token> matchedConstrainTokens, IEnumerable<TokenDefinition> tokenDefinitions, IEnumerable<Token> possibleCandidates, IConfiguration configuration, out List<Token> foundConstraintTokens)
        {
            foundConstraintTokens = new List<Token>();
            if (constraint.Equals("*"))
            {
                if (matchedConstrainTokens.Count() > 0)
                    foundConstraintTokens.AddRange(matchedConstrainTokens);
            }
            else
            {
                var constraints = matchedConstrainTokens.Where(t => t.Name.Equals(constraint, System.StringComparison.OrdinalIgnoreCase));
                if (constraints.Count() == 0)
                {
                    // The constraint is expected to name an existing definition; SearchCandidates
                    // only admits lookups whose named constraints match some definition's name.
                    var tokenDef = tokenDefinitions.FirstOrDefault(t => t.Name.Equals(constraint, System.StringComparison.OrdinalIgnoreCase));
                    if (ConstraintReTokenization(possibleCandidates, tokenDef, configuration).Count == 0)
                    {
                        return false;
                    }
                }
                else
                {
                    foundConstraintTokens.AddRange(constraints);
                }
            }
            return true;
        }
        /// <summary>
        /// Runs one definition over each possible piece and concatenates what it finds; an empty
        /// result means the constraint cannot be met there.
        /// </summary>
        private static List<Token> ConstraintReTokenization(IEnumerable<Token> possiblePartialTokens, TokenDefinition tokenDefinition, IConfiguration configuration)
        {
            var foundTokens = new List<Token>();
            foreach (var possibleToken in possiblePartialTokens)
            {
                var returnTokens = ReTokenize(possibleToken, tokenDefinition, configuration);
                foundTokens.AddRange(returnTokens);
            }
            return foundTokens;
        }
        /// <summary>
        /// Gathers constraint candidates for every Lookup definition from both the whole words and
        /// the partial remainders. Candidates that an earlier partial token already covers under
        /// the same definition name are skipped.
        /// </summary>
        private static Dictionary<Token, TokenLookup> GetCandidateConstraintTokens(IEnumerable<Token> partialRemainderTokens, IEnumerable<TokenDefinition> tokenDefinitions,
                                                                                 IConfiguration configuration, IEnumerable<Token> foundPartialTokens, IEnumerable<Token> singleWordTokens,
                                                                                 IEnumerable<Token> possiblePartialTokens)
        {
            var candidateConstraintTokens = new Dictionary<Token, TokenLookup>();

            foreach (var td in tokenDefinitions)
            {
                // Regex definitions have no lookups and therefore carry no constraints.
                if (td.IdentificationType != IdentificationType.Lookup)
                    continue;
                var tokenLookup = configuration.LoadTokenLookups(td.Name);
                var wordCandidates = FindConstraintCandidateTokens(singleWordTokens, possiblePartialTokens, false, td, tokenDefinitions, tokenLookup);
                foreach (var item in wordCandidates)
                {
                    if (!TokenizationHelper.IsPartialTokenExist(item.Key, td.Name, foundPartialTokens))
                    { candidateConstraintTokens.Add(item.Key, item.Value); }
                }
                // For remainders, the expected piece position is adjusted relative to the
                // remainder's own position in the word (see UpdateCandidateTokenPosition).
                var remainderCandidates = FindConstraintCandidateTokens(partialRemainderTokens, possiblePartialTokens, true, td, tokenDefinitions, tokenLookup);
                foreach (var item in remainderCandidates)
                {
                    if (!TokenizationHelper.IsPartialTokenExist(item.Key, td.Name, foundPartialTokens))
                    { candidateConstraintTokens.Add(item.Key, item.Value); }
                }
            }
            return candidateConstraintTokens;
        }

        /// <summary>
        /// singleWordTokens holds either whole words or remainders, depending on isRemainderTokens.
        /// Only non-Normal lookups marked IsConstraint are considered, which is the opposite of the
        /// filter in DoPartialLookupTokenization.
        /// </summary>
        private static Dictionary<Token, TokenLookup> FindConstraintCandidateTokens(IEnumerable<Token> singleWordTokens, IEnumerable<Token> singleWordPartialTokens, bool isRemainderTokens,
                                                                                   TokenDefinition tokenDefinition, IEnumerable<TokenDefinition> allTokenDefinitions,
                                                                                   SortedResource<TokenLookup> resources)
        {
            var foundCandidates = new Dictionary<Token, TokenLookup>();

            // Words whose MatchContent is blank are skipped before any lookup is made.
            var singleWordsWithContent = singleWordTokens.Where(token => !string.IsNullOrWhiteSpace(token.MatchContent));
            foreach (var singleWord in singleWordsWithContent)
            {
                var tokenLookups = resources.GetResourceWithValue(singleWord.MatchContent).Where(lookup => !lookup.Type.Equals(TokenType.Normal) && lookup.IsConstraint);
                if (tokenLookups.Count().Equals(0))
                    continue;

                SearchCandidates(singleWordPartialTokens, isRemainderTokens, tokenDefinition, allTokenDefinitions, singleWord, tokenLookups, foundCandidates);
            }
            return foundCandidates;
        }

        /// <summary>
        /// Adds a cloned, fully populated token to foundCandidates for every piece of the word that
        /// matches a constraint lookup at the expected position. Unlike
        /// DoPartialLookupTokenization, it does not check pieces against each other for overlap, so
        /// several lookups can yield overlapping candidates.
        /// </summary>
        private static void SearchCandidates(IEnumerable<Token> singleWordPartialTokens, bool isRemainderTokens, TokenDefinition tokenDefinition, IEnumerable<TokenDefinition> allTokenDefinitions, Token token, IEnumerable<TokenLookup> tokenLookups, Dictionary<Token, TokenLookup> foundCandidates)
        {
            // Longer lookup values are tried first.
            foreach (var lookup in tokenLookups.OrderByDescending(x => x.CleanedValue.Length))
            {
                // hasPrefix and hasSuffix are true when the constraint is empty or "*". A named
                // constraint is accepted only if some definition has that name,
                // case-insensitively.
                bool hasPrefix = string.IsNullOrEmpty(lookup.PrefixConstraint) || lookup.PrefixConstraint.Equals("*");
                bool hasSuffix = string.IsNullOrEmpty(lookup.SuffixConstraint) || lookup.SuffixConstraint.Equals("*");
                var isValidPrefix = hasPrefix || allTokenDefinitions.Any(t => t.Name.Equals(lookup.PrefixConstraint, System.StringComparison.OrdinalIgnoreCase));
                var isValidSuffix = hasSuffix || allTokenDefinitions.Any(t => t.Name.Equals(lookup.SuffixConstraint, System.StringComparison.OrdinalIgnoreCase));
                if (!isValidPrefix || !isValidSuffix) { continue; }

                // The lookup's type flags decide where in the word the piece must sit: Start, End
                // or Middle.
                var candidatePartialPosition = GetPartialTokenPosition(lookup.Type);
                if (isRemainderTokens)
                {
                    candidatePartialPosition = UpdateCandidateTokenPosition(token, candidatePartialPosition);
                }

                var tokens = singleWordPartialTokens.Where(t => t.WordPosition.Equals(token.WordPosition)
                                                            && t.PartialTokenPosition == candidatePartialPosition
                                                            && t.MatchesContent(lookup.CleanedValue));

                if (tokens.Count() == 0)
                    continue;

                foreach (Token item in tokens)
                {
                    // The source piece is cloned and the copy is given the definition's name,
                    // pattern and confidence, along with the lookup's properties.
                    Token foundToken = item.Clone() as Token;
                    foundToken.Name = tokenDefinition.Name;
                    foundToken.PatternValue = tokenDefinition.PatternValue;
                    foundToken.Probability = GetBestConfidenceScore(lookup, tokenDefinition);
                    // Assign additional properties
                    AssignProperties(foundToken, lookup);

                    // This updates the clone that is stored.
                    NormalizeResolver.UpdateNormalizationProperty(foundToken, tokenLookups);
                    // Normalization uses only the filtered tokenLookups, not the whole resource as
                    // the other lookup passes do.
                    foundCandidates.Add(foundToken, lookup);
                }
            }
        }

        /// <summary>
        /// Maps a lookup's expected position onto a remainder that is itself a piece of a word. A
        /// Start lookup on a remainder at the word's End becomes Middle; on a remainder at Start or
        /// Middle it takes that position. An End lookup is the mirror case: on a remainder at Start
        /// it becomes Middle. A Middle lookup stays Middle.
        /// </summary>
        private static TokenPosition UpdateCandidateTokenPosition(Token token, TokenPosition candidatePartialPosition)
        {
            switch (candidatePartialPosition)
            {
                case TokenPosition.Start:
                    return token.PartialTokenPosition == TokenPosition.End ? TokenPosition.Middle : token.PartialTokenPosition;
                case TokenPosition.End:
                    return token.PartialTokenPosition == TokenPosition.Start ? TokenPosition.Middle : token.PartialTokenPosition;
                default:
                    return candidatePartialPosition;
            }
        }

        /// <summary>
        /// Clamps the lookup's confidence into the definition's optional bounds. For example, 120
        /// with a maximum of 100 gives 100, and 30 with a minimum of 50 gives 50. When the lookup
        /// has no confidence, the definition's default is used; casting a null nullable value to
        /// int throws InvalidOperationException.
        /// </summary>
        private static int GetBestConfidenceScore(TokenLookup tokenLookup, TokenDefinition tokenDefinition)
        {
            if (tokenLookup.Confidence != null)
            {
                if (tokenDefinition.ConfidenceMaximum != null && tokenLookup.Confidence > tokenDefinition.ConfidenceMaximum)
                    return (int)tokenDefinition.ConfidenceMaximum;

                if (tokenDefinition.ConfidenceMinimum != null && tokenLookup.Confidence < tokenDefinition.ConfidenceMinimum)
                    return (int)tokenDefinition.ConfidenceMinimum;

                return (int)tokenLookup.Confidence;
            }

            return (int)tokenDefinition.ConfidenceDefault;
        }

        /// <summary>
        /// Copies the lookup's spelling, abbreviation and language into the token's
        /// NormalizationProperty. It also copies every additional property, by name.
        /// </summary>
        private static void AssignProperties(Token tokenToAssign, TokenLookup tokenLookup)
        {
            tokenToAssign.NormalizationProperty.LookupStandardSpelling = tokenLookup.StandardSpelling;
            tokenToAssign.NormalizationProperty.StandardSpelling = tokenLookup.CleanedStandardSpelling;
            tokenToAssign.NormalizationProperty.StandardAbbreviation = tokenLookup.CleanedStandardAbbreviation;
            tokenToAssign.NormalizationProperty.PrimaryLanguage = tokenLookup.CleanedPrimaryLanguage;
            // A missing EventNumber becomes event value 0.
            tokenToAssign.Event = (Event)(tokenLookup.EventNumber ?? 0);

            foreach (var propertyName in tokenLookup.AdditionalPropertyNames())
            {
                tokenToAssign.AddAdditionalProperty(propertyName, tokenLookup.GetAdditionalProperty(propertyName));
            }
        }

        /// <summary>
        /// Accepts each token that matches the definition's regex and does not overlap one already
        /// accepted, so earlier tokens in input order win.
        /// </summary>
        private static IList<Token> DoRegexTokenization(IEnumerable<Token> possibleTokensInLine, TokenDefinition tokenDefinition)
        {
            IList<Token> foundTokens = new List<Token>();
            foreach (var token in possibleTokensInLine)
            {
                if (TokenizationHelper.VerifyTokenOverlapping(token, foundTokens) || !token.MatchesRegex(tokenDefinition.RegexPattern))
                {
                    continue;
                }

                // Without a default confidence there is no score to assign, so the definition
                // produces no tokens.
                if (tokenDefinition.ConfidenceDefault == null)
                {
                    continue;
                }

                // The copy is added before its fields are set; the list holds that same instance,
                // so the later assignments still show up in the result.
                Token tokenToAdd = token.Clone() as Token;
                foundTokens.Add(tokenToAdd);
                tokenToAdd.Probability = (int)tokenDefinition.ConfidenceDefault;
                tokenToAdd.Name = tokenDefinition.Name;
                tokenToAdd.PatternValue = tokenDefinition.PatternValue;
            }// end for loop in possibleTokensInLine

            return foundTokens;
        }
        /// <summary>
        /// Matches whole tokens against the first Normal-type lookup for their content. Tokens that
        /// overlap an earlier accepted token are skipped, so earlier tokens in the sequence take
        /// precedence.
        /// </summary>
        private static IList<Token> DoFullLookupTokenization(IEnumerable<Token> possibleTokensInLine, TokenDefinition tokenDefinition, SortedResource<TokenLookup> resources)
        {
            IList<Token> foundTokens = new List<Token>();
            foreach (Token token in possibleTokensInLine)
            {
                //possibleToken should not overlap any successful token
                if (TokenizationHelper.VerifyTokenOverlapping(token, foundTokens))
                {
                    continue;
                }

                // Only the first Normal lookup is used, even when the resource has several for
                // this content.
                var tokenLookup = resources.GetResourceWithValue(token.MatchContent).FirstOrDefault(x => x.Type.Equals(TokenType.Normal));
                if (tokenLookup == null)
                {
                    continue;
                }

                Token tokenToAdd = token.Clone() as Token;
                tokenToAdd.Name = tokenDefinition.Name;
                tokenToAdd.PatternValue = tokenDefinition.PatternValue;
                tokenToAdd.Probability = GetBestConfidenceScore(tokenLookup, tokenDefinition);

                // Assign additional properties
                AssignProperties(tokenToAdd, tokenLookup);

                // Normalization is resolved against the whole resource for this definition.
                NormalizeResolver.UpdateNormalizationProperty(tokenToAdd, resources);
                foundTokens.Add(tokenToAdd);
            }// end for loop in possibleTokensInLine end

            return foundTokens;
        }

        /// <summary>
        /// For each whole word, matches its pieces against non-constraint, non-Normal lookups.
        /// After each word, the parts of it not covered by the accepted pieces are added to the
        /// caller's remainderTokens.
        /// </summary>
        private static IList<Token> DoPartialLookupTokenization(IEnumerable<Token> singleWordTokens, IEnumerable<Token> possiblePartialTokens, TokenDefinition tokenDefinition,
            SortedResource<TokenLookup> resources, List<Token> remainderTokens)
        {
            var foundAllTokens = new List<Token>();
            var tokenName = tokenDefinition.Name;
            var patternValue = tokenDefinition.PatternValue;
            foreach (var possibleToken in singleWordTokens)
            {
                // These lookups are the partial prefix, suffix and middle entries that have no
                // constraint.
                var tokenLookups = resources.GetResourceWithValue(possibleToken.MatchContent).Where(lookup => !lookup.IsConstraint && !lookup.Type.Equals(TokenType.Normal));
                if (tokenLookups.Count().Equals(0))
                {
                    continue;
                }

                var foundTokens = new List<Token>();
                // Trying longer values first lets a longer piece claim its span before a shorter
                // overlapping one, because overlap is checked against foundTokens for this word.
                foreach (TokenLookup lookup in tokenLookups.OrderByDescending(x => x.CleanedValue.Length))
                {
                    // GetPartialTokenPosition is evaluated for every piece inside the filter; the
                    // lookup's type fixes the required position.
                    var tokens = possiblePartialTokens.Where(t => t.WordPosition.Equals(possibleToken.WordPosition)
                                                                && t.PartialTokenPosition == GetPartialTokenPosition(lookup.Type)
                                                                && t.MatchesContent(lookup.CleanedValue));

                    if (tokens.Count() == 0)
                        continue;

                    foreach (Token item in tokens)
                    {
                        if (TokenizationHelper.VerifyPartialTokenOverlapping(item, foundTokens)) continue;

                        Token foundToken = item.Clone() as Token;
                        foundToken.Name = tokenName;
                        foundToken.PatternValue = patternValue;
                        foundToken.Probability = GetBestConfidenceScore(lookup, tokenDefinition);
                        // Assign additional properties
                        AssignProperties(foundToken, lookup);
                        NormalizeResolver.UpdateNormalizationProperty(foundToken, resources);
                        foundTokens.Add(foundToken);
                    }
                }
                // Remainders are extracted per word, from only that word's accepted pieces.
                ExtractRemainderTokens(singleWordTokens, possibleToken, foundTokens, remainderTokens);
                foundAllTokens.AddRange(foundTokens);
            }

            return foundAllTokens;
        }

        /// <summary>
        /// Adds to foundRemainderTokens the leftovers around each found piece taken on its own, and
        /// then the leftovers around all found pieces together. Each is added only if no equal
        /// partial token is already in the list. A word with no found pieces adds nothing.
        /// </summary>
        private static void ExtractRemainderTokens(IEnumerable<Token> singleWordTokens, Token singleWordToken, List<Token> foundTokens, List<Token> foundRemainderTokens)
        {
            if (foundTokens.Count == 0)
                return;


            foreach (var foundToken in foundTokens)
            {
                var remainderTokens = TokenizationHelper.GetRemainderTokens(singleWordTokens.Count(), singleWordToken.MatchContent, foundToken);
                foreach (var remainderToken in remainderTokens)
                {
                    if (TokenizationHelper.IsPartialTokenExist(remainderToken, foundRemainderTokens))
                    {
                        continue;
                    }
                    foundRemainderTokens.Add(remainderToken);
                }
            }

            // Computed against the combined set of pieces, so that the gaps left between several
            // pieces are also recorded.
            var allRemainderTokens = TokenizationHelper.GetRemainderTokens(singleWordTokens.Count(), singleWordToken.MatchContent, foundTokens);
            foreach (var remainderToken in allRemainderTokens)
            {
                if (TokenizationHelper.IsPartialTokenExist(remainderToken, foundRemainderTokens))
                {
                    continue;
                }
                foundRemainderTokens.Add(remainderToken);
            }
        }

        /// <summary>
        /// Prefix-type flags alone give Start and suffix-type flags alone give End. Both together,
        /// or neither, give Middle. For example, PartialPrefix | ConstraintSuffix gives Middle.
        /// </summary>
        private static TokenPosition GetPartialTokenPosition(TokenType tokenType)
        {
            if (tokenType.HasFlag(TokenType.PartialPrefix) || tokenType.HasFlag(TokenType.ConstraintPrefix))
            {
                if (tokenType.HasFlag(TokenType.PartialSuffix) || tokenType.HasFlag(TokenType.ConstraintSuffix))
                {
                    return TokenPosition.Middle;
                }
                else
                {
                    return TokenPosition.Start;
                }
            }
            else if (tokenType.HasFlag(TokenType.PartialSuffix) || tokenType.HasFlag(TokenType.ConstraintSuffix))
            {
                if (tokenType.HasFlag(TokenType.PartialPrefix) || tokenType.HasFlag(TokenType.ConstraintPrefix))
                {
                    return TokenPosition.Middle;
                }
                else
                {
                    return TokenPosition.End;
                }
            }
            else
            {
                // A lookup type with none of the four flags is treated as a middle piece.
                return TokenPosition.Middle;
            }
        }

        /// <summary>
        /// Runs one definition on a single token as a whole: Lookup uses the full-match pass only
        /// (no partial pieces), Regex uses the regex pass, and any other type gives an empty list.
        /// For Lookup, the lookups are loaded again on every call.
        /// </summary>
        internal static IList<Token> ReTokenize(Token remainderToken, TokenDefinition tokenDefinition, IConfiguration configuration)
        {
            switch (tokenDefinition.IdentificationType)
            {
                case IdentificationType.Lookup:
                    SortedResource<TokenLookup> tokenLookup = configuration.LoadTokenLookups(tokenDefinition.Name);

                    // The token is cloned before being passed in, so the caller's token is not
                    // changed; the passes clone it again before setting the name and other fields.
                    return DoFullLookupTokenization(new[] { (Token)remainderToken.Clone() }, tokenDefinition, tokenLookup);

                case IdentificationType.Regex:
                    return DoRegexTokenization(new[] { (Token)remainderToken.Clone() }, tokenDefinition);

                default:
                    return new List<Token>();
            }
        }
    }
}

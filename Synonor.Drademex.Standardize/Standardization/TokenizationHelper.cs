namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using log4net;
    using Model;

    internal static class TokenizationHelper
    {
        /// <summary>
        ///     List of word seperator.
        /// </summary>
        public static char[] WordSeparator = { ' ', ',' };

        /// <summary>
        ///     List of characters to be removed from the token such as '.'
        /// </summary>
        /// <remarks>
        ///     Character needs to be removed in order for the regular expression to find the match.
        /// </remarks>
        public static char[] IgnoredCharactersDuringMatch = { '.' };

        /// <summary>
        ///     Get all possible token from a <paramref name="content" />.
        /// </summary>
        /// <param name="content">Full address content to be searched.</param>
        /// <returns>Collection of tokens found in <paramref name="content" />.</returns>
        /// <remarks>
        ///     For example, Giving a content with words "1234 XYZ STREET, MANCHESTER".
        ///     Tokens found will be
        ///     1234
        ///     XYZ
        ///     STREET,
        ///     MANCHESTER
        ///     1234 XYZ
        ///     XYZ STREET,
        ///     STREET, MANCHESTER
        ///     1234 XYZ STREET,
        ///     XYZ STREET, MANCHESTER
        ///     1234 XYZ STREET, MANCHESTER
        ///     Note:
        ///     PartialTokenPosition and TokenPosition is Flag, please read this post to understand Flag.
        ///     http://stackoverflow.com/questions/4455151/is-there-a-difference-between-a-flags-enum-and-an-enum
        /// </remarks>
        internal static IEnumerable<Token> GetAllPossibleTokens(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return new List<Token>(0);
            }

            // Tokens are rebuilt from the split words joined by single spaces, so separators from
            // the input are not kept in the content.
            var words = ParseToWords(content).ToArray();
            var result = new List<Token>();
            // Longest spans come first. Four words give 4 + 3 + 2 + 1 = 10 tokens, and
            // WordPosition is the one-based index of the first word.
            for (var l = words.Length; l > 0; l--)
            {
                for (var i = 0; i + l <= words.Length; i++)
                {
                    var token = FormString(i, l, words);
                    result.Add(
                        new Token(string.Empty, string.Empty, token, GetTokenPosition(i, l, words.Length, content, token), i + 1));
                }
            }

            return result;
        }

        /// <summary>
        ///     Get all single word token from a <paramref name="content" />.
        /// </summary>
        /// <param name="content">Full address content to be searched.</param>
        /// <returns>Collection of single word tokens found in <paramref name="content" />.</returns>
        /// <remarks>
        ///     For example, Giving a content with words "1234 XYZ STREET, MANCHESTER".
        ///     Tokens found will be
        ///     1234
        ///     XYZ
        ///     STREET,
        ///     MANCHESTER
        ///     Note:
        ///     PartialTokenPosition and TokenPosition is Flag, please read this post to understand Flag.
        ///     http://stackoverflow.com/questions/4455151/is-there-a-difference-between-a-flags-enum-and-an-enum
        /// </remarks>
        internal static IEnumerable<Token> GetAllSingleWordTokens(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return new List<Token>(0);
            }

            var words = ParseToWords(content).ToArray();
            var result = new List<Token>();
            for (var i = 0; i < words.Length; i++)
            {
                var word = words[i];
                result.Add(
                    new Token(string.Empty, string.Empty, word, GetTokenPosition(i, 1, words.Length, content, word), i + 1));
            }

            return result;
        }

        /// <summary>
        ///     Get all possible partial token from a <paramref name="content" />.
        /// </summary>
        /// <param name="content">Full address content to be searched.</param>
        /// <returns>Collection of partial tokens found in <paramref name="content" />.</returns>
        /// <remarks>
        ///     For example, Giving a content with words "BTH25 8DY".
        ///     Tokens found will be
        ///     BTH2
        ///     TH25
        ///     BTH25 8
        ///     TH25 8D
        ///     BTH25 8DY
        ///     H25
        ///     BT
        ///     H25 8
        ///     BTH25
        ///     BTH25 8
        ///     BTH25 8D
        ///     Note:
        ///     PartialTokenPosition and TokenPosition is Flag, please read this post to understand Flag.
        ///     http://stackoverflow.com/questions/4455151/is-there-a-difference-between-a-flags-enum-and-an-enum
        /// </remarks>
        internal static IEnumerable<Token> GetAllPossiblePartialTokens(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return new List<Token>(0);
            }

            var result = new List<Token>();
            var singleWordTokens = GetAllSingleWordTokens(content);
            foreach (var singleWordToken in singleWordTokens)
            {
                var wordLength = singleWordToken.MatchContent.Length;
                // The length starts at wordLength - 1, so the whole word is never a fragment and
                // one-character words produce none. A five-character word gives 4 + 3 + 2 + 1...
                // by length: 2 + 3 + 4 + 5 = 14 fragments.
                for (var l = wordLength - 1; l > 0; l--)
                {
                    for (var i = 0; i + l <= wordLength; i++)
                    {
                        // CharacterPosition is stored one-based as i + 1.
                        var token = singleWordToken.MatchContent.Substring(i, l);
                        var partialPosition = GetPartialTokenPosition(i, l, wordLength);
                        var remainderPosition = GetRemainderTokenPosition(
                            singleWordToken.WordPosition,
                            singleWordTokens.Count(),
                            partialPosition);

                        var newToken = new Token(
                            string.Empty,
                            string.Empty,
                            token,
                            remainderPosition,
                            partialPosition,
                            singleWordToken.WordPosition,
                            i + 1);
                        result.Add(newToken);
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///     Get all remainder tokens based on a collection of partial tokens found.
        /// </summary>
        /// <param name="wordCount">Number of words in the full address content.</param>
        /// <param name="wordContent">Content of the word.</param>
        /// <param name="foundPartialTokens">Collection of partial tokens found.</param>
        /// <returns>Collection of still available tokens that contains the partial tokens.</returns>
        /// <exception cref="ArgumentException"><paramref name="foundPartialTokens" /> is empty.</exception>
        /// <remarks>
        ///     For example, Giving a content with words "GU18 5RT"
        ///     Partial Tokens found = GU1 , GU18 5, GU18 5R, GU18 5RT
        ///     Available tokens = GU1, 8 5, 8 5R, 8 5RT, 8, 5, 5R, 5RT, RT, T
        ///     Available tokens that contains the partial tokens =  8 5, 8 5R, 8 5RT, 5, 5R, 5RT, RT, T
        /// </remarks>
        internal static IEnumerable<Token> GetRemainderTokens(
            int wordCount,
            string wordContent,
            IEnumerable<Token> foundPartialTokens)
        {
            // Every candidate is placed in the word of the first found token, so all found tokens
            // are expected to belong to that same word.
            if (foundPartialTokens.Count() == 0)
            {
                throw new ArgumentException("Partial tokens collection is empty.", nameof(foundPartialTokens));
            }

            var partialTokens = GetAllPossiblePartialTokens(wordContent);
            // The found tokens seed the result, so the overlap check below rejects any candidate
            // touching them; they are removed again before returning.
            var result = new List<Token>(foundPartialTokens);
            var foundPartialToken = foundPartialTokens.ElementAt(0);
            foreach (var possibleToken in partialTokens)
            {
                var remainderPosition = GetRemainderTokenPosition(
                    foundPartialToken.WordPosition,
                    wordCount,
                    possibleToken.PartialTokenPosition);

                possibleToken.SetWordPosition(foundPartialToken.WordPosition, remainderPosition);

                // Candidates are also checked against candidates accepted earlier in this loop.
                // The partial tokens arrive longest first, so longer fragments claim characters
                // before shorter ones.
                var overlapped = VerifyPartialTokenOverlapping(possibleToken, result);
                if (!overlapped)
                {
                    result.Add(possibleToken);
                }
            }

            // Membership is tested with Contains on the found collection, so only those token
            // instances or equal values are dropped, not the accepted candidates.
            result.RemoveAll(t => foundPartialTokens.Contains(t));
            return result.OrderBy(t => t.CharacterPosition);
        }

        /// <summary>
        ///     Get all remainder tokens based on a partial token found.
        /// </summary>
        /// <param name="wordCount">Number of words in the full address content.</param>
        /// <param name="wordContent">Content of the word.</param>
        /// <param name="foundPartialToken">Partial tokens found.</param>
        /// <returns>The still available token that contain the partial token.</returns>
        /// <remarks>
        ///     For example, Giving a content with words "GU18 5RT"
        ///     Partial Tokens found = GU1 ,
        ///     Available tokens = GU1, 8 5, 8 5R, 8 5RT, 8, 5, 5R, 5RT, RT, T
        ///     Available tokens that contains the partial tokens =  8 5, 8 5R, 8 5RT
        ///     <br />
        ///
        ///     Giving a content with words "GU18 5RT"
        ///     Partial Tokens found = 8 5RT
        ///     Available tokens = GU1, 8 5, 8 5R, 8 5RT, 8, 5, 5R, 5RT, RT, T, GU1
        ///     Available tokens that contains the partial tokens =  GU1
        /// </remarks>
        internal static IEnumerable<Token> GetRemainderTokens(int wordCount, string wordContent, Token foundPartialToken)
        {
            var result = new List<Token>();
            var position = foundPartialToken.PartialTokenPosition;
            // Only exact Start, End or Middle values are handled. A combined flag value matches no
            // case and yields an empty result.
            switch (position)
            {
                case TokenPosition.Start:
                case TokenPosition.End:
                    {
                        // CharacterPosition is one-based, hence the minus one. For "BTH25" with
                        // "BT" found at position 1, the remainder is "H25".
                        var remainder = wordContent.Remove(foundPartialToken.CharacterPosition - 1, foundPartialToken.Content.Length);
                        var partialPosition = foundPartialToken.PartialTokenPosition.HasFlag(TokenPosition.Start)
                                                  ? TokenPosition.End
                                                  : TokenPosition.Start;

                        var remainderPosition = GetRemainderTokenPosition(foundPartialToken.WordPosition, wordCount, partialPosition);
                        // A Start fragment leaves a tail beginning right after its last character;
                        // for "BT" ending at 2 the tail "H25" starts at 3. An End fragment leaves
                        // a head starting at 1.
                        var characterPosition = foundPartialToken.PartialTokenPosition.HasFlag(TokenPosition.Start)
                                                    ? foundPartialToken.CharacterEndPosition + 1
                                                    : 1;
                        var token = new Token(string.Empty, string.Empty, remainder, remainderPosition, partialPosition, foundPartialToken.WordPosition, characterPosition);
                        result.Add(token);
                    }

                    break;

                case TokenPosition.Middle: // Single part of the word has multiple partial token found in the middle.
                    {
                        // For "BTH25" with "TH2" found at 2 to 4, the head is "B" (characters 1 to
                        // 1) and the tail is "5" from character 5. CharacterEndPosition is treated
                        // as the one-based inclusive end, so it is also the zero-based start of
                        // the tail.
                        var firstPart = wordContent.Substring(0, foundPartialToken.CharacterPosition - 1);
                        var lastPart = wordContent.Substring(foundPartialToken.CharacterEndPosition);

                        var firstPartPosition = GetRemainderTokenPosition(foundPartialToken.WordPosition, wordCount, TokenPosition.Start);
                        var lastPartPosition = GetRemainderTokenPosition(foundPartialToken.WordPosition, wordCount, TokenPosition.End);

                        var firstToken = new Token(string.Empty, string.Empty, firstPart, firstPartPosition, TokenPosition.Start, foundPartialToken.WordPosition, 1);
                        var lastToken = new Token(string.Empty, string.Empty, lastPart, lastPartPosition, TokenPosition.End, foundPartialToken.WordPosition, foundPartialToken.CharacterEndPosition + 1);
                        // The order of adding does not matter because the result is sorted by
                        // CharacterPosition on return.
                        result.Add(lastToken);
                        result.Add(firstToken);
                    }
                    break;
            }

            return result.OrderBy(t => t.CharacterPosition);
        }

        /// <summary>
        ///     Get the longest token from the collection of all single word token.
        /// </summary>
        /// <param name="allTokens">Collection of all possible token.</param>
        /// <param name="inputString">Full address content to be searched.</param>
        /// <returns>Collection of partial tokens found in <paramref name="allTokens" />.</returns>
        /// <remarks>
        ///     This method will use the highest probability and longest token available to replace the token found by the
        ///     previous iteration.
        ///     Example:
        ///     Full address content "SECC1 2HQ" Tokens found = SECC = 1, SECC1 = 85, SECC1 2 = 10, SECC1 2HQ = 95.
        ///     First iteration PatternList = {SECC1 2HQ = 95}
        ///     Second iteration PatternList = {SECC1 2 = 10}
        ///     Third iteration PatternList = {SECC1 2 = 10}
        ///     Sample 2: Full address content "PO22 9SJ" Tokens found = PO22 9S = 95, PO22 9SJ = 90.
        ///     First iteration PatternList = {PO22 9S = 95}
        ///     Second iteration PatternList = {9S = 3} (this is the part that the predicate did not let through because a better PO22 9S
        ///     was found.
        ///     Third iteration PatternList = {PO22 9SJ = 90} This token will be used to patch the hole created in the second
        ///     iteration.
        /// </remarks>
        internal static List<Token> ModifiedLongestPath(IEnumerable<Token> allTokens, string inputString)
        {
            // A blank input yields an empty list rather than unclassified tokens.
            if (allTokens == null || string.IsNullOrWhiteSpace(inputString))
            {
                // If nothing is found in the patterns, internal KeyValue pair will be empty.
                return new List<Token>();
            }

            var wordList = ParseToWords(inputString).ToArray();
            // The matrix is keyed by zero-based word index, while WordPosition and the patternList
            // keys are one-based.
            var matrix = TopologyMatrix(allTokens);
            var patternList = new SortedList<int, Token>();

            /*
             * This code moves through matrix by small steps
             * 
             * 1. try find position i in input matrix
             * 2. argmax in elementList find highest probability and largest length
             * 3. Fill up all the pattern names, values from special conditions.
             *      If char at index i - 1 is foundSoFar then add a new element to PatternLIst from the previous entries
             * 4. add the entry to the patternList
             * 
             */

            // This is the most right character that has been added to the returning patterns
            var lastAddedWord = -1;

            // This is the previous best match that have been added (as we need to make sure we have patterns taht are cosecutive)
            Token perviousToken = null;

            // Look through the input %% go from left to right in the input string
            for (var wordIndex = 0; wordIndex < wordList.Length; wordIndex++)
            {
                // Can we find an entry that corresponds to the current word index?
                if (matrix.ContainsKey(wordIndex))
                {
                    // Tokens whose starting word is already a key in patternList are skipped,
                    // because SortedList.Add throws on a duplicate key.
                    var currentMatrix = matrix[wordIndex].Where(x => !patternList.ContainsKey(x.WordPosition));

                    // if there are more then one entry the tak the longer one (recursive)
                    if (!currentMatrix.Count().Equals(0))
                    {
                        // The winner is the highest probability, with ties broken by greater
                        // length.
                        var largestToken = GetLargestToken(currentMatrix);

                        // Verify if the token has cover part of the word/string
                        // at this point in the loop we are only going to be adding entries to the patternList that are the first words -- this means we need to fill up the patternList
                        // With all the entries that we have missed in the for loop that is in between the lastAddedChar and the current wordIndex.
                        if ((largestToken.WordPosition + largestToken.Length - 2).Equals(wordIndex))
                        {
                            FillTokensFromLastWord(patternList, matrix, lastAddedWord, wordIndex, perviousToken, largestToken);

                            //  Add the entry to the matrix
                            lastAddedWord = wordIndex;
                        }
                        // The best token is remembered even when it is not committed, so the gap
                        // filling can exclude it when patching the words before the next committed
                        // token.
                        perviousToken = largestToken;
                    }
                }
            }
            //If there are entries that we have not added from the very last added entry in the loop above (this part covers the entries from the lastAddedchar and the end of the string.
            FillUnClassifiedTokens(patternList, wordList, inputString);

            var partialTokens = allTokens.Where(x => x.IsPartialToken);
            // Sorting by probability, then length, decides which fragment is tried first inside
            // each chosen word.
            var orderedPartialTokens = partialTokens.OrderByDescending(x => x.Probability).ThenByDescending(x => x.Content.Length).ToList();
            // Each whole-word token is replaced by its best fragment split when a fragment beats
            // it; otherwise the token itself is kept.
            return patternList.SelectMany(x => ModifiedLongestPathForPartialTokens(wordList.Length, x.Value, true, orderedPartialTokens, new List<Token>())).ToList();
        }

        /// <summary>
        ///     Verify if a <paramref name="token" /> overlaps with any of the <paramref name="foundTokens" />.
        /// </summary>
        /// <param name="token">A token to be verified.</param>
        /// <param name="foundTokens">Tokens that has been found.</param>
        /// <returns>
        ///     <c>true</c> if <paramref name="token" /> overlaps with any of the <paramref name="foundTokens" />; otherwise
        ///     <c>false</c>.
        /// </returns>
        internal static bool VerifyTokenOverlapping(Token token, IEnumerable<Token> foundTokens)
        {
            // We are restrict the token length is attach to one word only.
            var tokenStartPosition = token.WordPosition;
            // Word ranges are inclusive, so a token at word 2 with length 2 spans words 2 to 3.
            var tokenEndPosition = tokenStartPosition + token.Length - 1;

            // Partial tokens are skipped; only whole-word tokens count for word-level overlap.
            var notPartialTokens = foundTokens.Where(t => !t.IsPartialToken);
            foreach (var foundToken in notPartialTokens)
            {
                // We are restrict the token length is attach to one word only.
                var foundTokenStartPosition = foundToken.WordPosition;
                var foundTokenEndPosition = foundTokenStartPosition + foundToken.Length - 1;

                var singleOverlap = tokenStartPosition >= foundTokenStartPosition && tokenStartPosition <= foundTokenEndPosition;
                var doubleOverlap = tokenEndPosition >= foundTokenStartPosition && tokenEndPosition <= foundTokenEndPosition;
                var totalOverlap = tokenStartPosition >= foundTokenStartPosition && tokenEndPosition <= foundTokenEndPosition;
                var totalOverlapping = tokenStartPosition <= foundTokenStartPosition && tokenEndPosition >= foundTokenEndPosition;

                // Together the four tests are true exactly when the two inclusive ranges share at
                // least one word.
                if (singleOverlap || doubleOverlap || totalOverlap || totalOverlapping)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Verify if a <paramref name="partialToken" /> overlaps with any of the <paramref name="foundTokens" />.
        /// </summary>
        /// <param name="partialToken">A partial token to be verified.</param>
        /// <param name="foundTokens">Tokens that has been found.</param>
        /// <returns>
        ///     <c>true</c> if <paramref name="partialToken" /> overlaps with any of the <paramref name="foundTokens" />;
        ///     otherwise <c>false</c>.
        /// </returns>
        internal static bool VerifyPartialTokenOverlapping(Token partialToken, IEnumerable<Token> foundTokens)
        {
            // We restrict the token length to attach to only one word.
            var overlappedTokens = foundTokens.Where(
                t =>
                {
                    // Only partial tokens with the same start and end word are compared, because
                    // character positions are relative to a single word.
                    return t.WordPosition.Equals(partialToken.WordPosition)
                           && t.WordEndPosition.Equals(partialToken.WordEndPosition)
                           && t.IsPartialToken;
                });

            var partialTokenStartPosition = partialToken.CharacterPosition;
            var partialTokenEndPosition = partialToken.CharacterEndPosition;
            foreach (var foundToken in overlappedTokens)
            {
                var foundTokenStartPosition = foundToken.CharacterPosition;
                var foundTokenEndPosition = foundToken.CharacterEndPosition;

                var singleOverlap = partialTokenStartPosition >= foundTokenStartPosition && partialTokenStartPosition <= foundTokenEndPosition;
                var doubleOverlap = partialTokenEndPosition >= foundTokenStartPosition && partialTokenEndPosition <= foundTokenEndPosition;
                var totalOverlap = partialTokenStartPosition >= foundTokenStartPosition && partialTokenEndPosition <= foundTokenEndPosition;
                var totalOverlapping = partialTokenStartPosition <= foundTokenStartPosition && partialTokenEndPosition >= foundTokenEndPosition;

                // Character ranges are inclusive, so fragments that merely touch (one ending at 3,
                // the next starting at 4) do not overlap.
                if (singleOverlap || doubleOverlap || totalOverlap || totalOverlapping)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Verify if a <paramref name="partialToken" /> overlaps with any of the <paramref name="foundToken" />.
        /// </summary>
        /// <param name="partialToken">A partial token to be verified.</param>
        /// <param name="foundToken">Tokens that has been found.</param>
        /// <returns>
        ///     <c>true</c> if <paramref name="partialToken" /> overlaps with any of the <paramref name="foundToken" />;
        ///     otherwise <c>false</c>.
        /// </returns>
        internal static bool VerifyPartialTokenOverlapping(Token partialToken, Token foundToken)
        {
            // We restrict the token length to attach to only one word.
            if (foundToken.WordPosition != partialToken.WordPosition
                && foundToken.WordEndPosition != partialToken.WordEndPosition)
            {
                return false;
            }

            var partialTokenStartPosition = partialToken.CharacterPosition;
            var partialTokenEndPosition = partialToken.CharacterEndPosition;

            var foundTokenStartPosition = foundToken.CharacterPosition;
            var foundTokenEndPosition = foundToken.CharacterEndPosition;

            var singleOverlap = partialTokenStartPosition >= foundTokenStartPosition && partialTokenStartPosition <= foundTokenEndPosition;
            var doubleOverlap = partialTokenEndPosition >= foundTokenStartPosition && partialTokenEndPosition <= foundTokenEndPosition;
            var totalOverlap = partialTokenStartPosition >= foundTokenStartPosition && partialTokenEndPosition <= foundTokenEndPosition;
            var totalOverlapping = partialTokenStartPosition <= foundTokenStartPosition && partialTokenEndPosition >= foundTokenEndPosition;

            return singleOverlap || doubleOverlap || totalOverlap || totalOverlapping;
        }

        /// <summary>
        ///     Verify if a <paramref name="partialToken" /> exist in <paramref name="foundTokens" />.
        /// </summary>
        /// <param name="partialToken">A partial token to be verified.</param>
        /// <param name="foundTokens">Collection of tokens that has been found.</param>
        /// <returns>
        ///     <c>true</c> if <paramref name="partialToken" /> name exist in <paramref name="foundTokens" />; otherwise
        ///     <c>false</c>.
        /// </returns>
        internal static bool IsPartialTokenExist(Token partialToken, IEnumerable<Token> foundTokens)
        {
            return foundTokens.Where(
                t =>
                {
                    // This is a value comparison of positions and content, so a separately built
                    // token with the same values counts as existing.
                    return t.WordPosition == partialToken.WordPosition
                           && t.WordEndPosition == partialToken.WordEndPosition
                           && t.Content.Equals(partialToken.Content)
                           && t.CharacterPosition == partialToken.CharacterPosition
                           && t.CharacterEndPosition == partialToken.CharacterEndPosition;
                }).Count() > 0;
        }

        /// <summary>
        ///     Verify if a <paramref name="partialToken" /> name and position exist in <paramref name="foundTokens" />.
        /// </summary>
        /// <param name="partialToken">A token to be verified.</param>
        /// <param name="tokenName">Name of the token.</param>
        /// <param name="foundTokens">Collection of tokens that has been found.</param>
        /// <returns>
        ///     <c>true</c>
        ///     if <paramref name="partialToken" /> name and position exist in <paramref name="foundTokens" />; otherwise
        ///     <c>false</c>
        ///     .
        /// </returns>
        internal static bool IsPartialTokenExist(Token partialToken, string tokenName, IEnumerable<Token> foundTokens)
        {
            return foundTokens.Where(
                t =>
                {
                    return t.WordPosition == partialToken.WordPosition
                           && t.WordEndPosition == partialToken.WordEndPosition
                           && t.Content.Equals(partialToken.Content)
                           && t.Name.Equals(tokenName)
                           && t.CharacterPosition == partialToken.CharacterPosition
                           && t.CharacterEndPosition == partialToken.CharacterEndPosition;
                }).Count() > 0;
        }

        /// <summary>
        ///     Parse the content to words.
        /// </summary>
        /// <param name="content">Content to be parse.</param>
        /// <returns>Value that contain word seperator.</returns>
        internal static string[] ParseToWords(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return new string[0];
            }

            // Empty entries are dropped, so runs such as ", " between words never produce empty
            // words.
            return content.Split(WordSeparator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        ///     Count the number of words in a string array.
        /// </summary>
        /// <param name="content">Value to be counted.</param>
        /// <returns>Number of word in content.</returns>
        internal static int CountWords(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return 0;
            }

            return ParseToWords(content).Length;
        }

        /// <summary>
        ///     Trim word separator from the end of the string.
        /// </summary>
        /// <param name="originalLine">String to be trim.</param>
        /// <returns>Trimmed string.</returns>
        internal static string TrimEndFromWordSeperator(string originalLine)
        {
            if (string.IsNullOrEmpty(originalLine))
            {
                return originalLine;
            }

            return originalLine.TrimEnd(WordSeparator);
        }

        /// <summary>
        ///     Trim word separator from the start of the string.
        /// </summary>
        /// <param name="originalLine">String to be trim.</param>
        /// <returns>Trimmed string.</returns>
        internal static string TrimStartFromWordSeperator(string originalLine)
        {
            if (string.IsNullOrEmpty(originalLine))
            {
                return originalLine;
            }

            return originalLine.TrimStart(WordSeparator);
        }

        /// <summary>
        ///     Trim word separator from the string.
        /// </summary>
        /// <param name="originalLine">String to be trim.</param>
        /// <returns>Trimmed string.</returns>
        internal static string TrimWordSeperator(string originalLine)
        {
            if (string.IsNullOrEmpty(originalLine))
            {
                return originalLine;
            }

            return originalLine.Trim(WordSeparator);
        }

        /// <summary>
        ///     Split the string content into 2 strings.
        /// </summary>
        /// <param name="content">Value to be split.</param>
        /// <param name="wordPosition">The nth word to split at.</param>
        /// <returns>The splitted content.</returns>
        internal static string[] SplitContent(string content, int wordPosition)
        {
            if (string.IsNullOrEmpty(content))
            {
                throw new ArgumentNullException(nameof(content));
            }

            // Valid positions run from 2 to the word count; position 1 would leave nothing for the
            // first part.
            if (wordPosition <= 1)
            {
                throw new ArgumentException("Word position to split must be greater than 1", nameof(wordPosition));
            }

            var words = ParseToWords(content);

            if (wordPosition > words.Length)
            {
                throw new ArgumentException("Word position to split must not be greater than word count", nameof(wordPosition));
            }

            int currentWord = 0;
            int i;
            bool previousCharacterIsWordSeparator = false;
            // A run of consecutive separators counts as one word boundary. For "A, B C" with
            // position 2, the loop stops at index 3 ('B'), giving "A" and "B C" after trimming.
            for (i = 0; i < content.Length; i++)
            {
                if (WordSeparator.Contains(content[i]))
                {
                    if (!previousCharacterIsWordSeparator)
                    {
                        currentWord++;
                    }

                    previousCharacterIsWordSeparator = true;
                }
                else
                {
                    previousCharacterIsWordSeparator= false;
                }

                // The loop stops on the first non-separator character once enough boundaries have
                // been passed, so the split falls before the start of the requested word.
                if (currentWord >= wordPosition - 1 && !previousCharacterIsWordSeparator)
                {
                    break;
                }
            }

            var firstPartResult = content.Substring(0, i);
            var secondPartResult = content.Substring(i);

            return new[] { TrimWordSeperator(firstPartResult), TrimWordSeperator(secondPartResult) };
        }

        /// <summary>
        ///     Cleans the content of any excess information.
        /// </summary>
        /// <param name="contentToBeCleaned">Content to be cleaned.</param>
        /// <returns>The cleaned content.</returns>
        internal static string CleanContent(string contentToBeCleaned)
        {
            // Only the characters in IgnoredCharactersDuringMatch at the ends of each word are
            // removed, and the words are rejoined with single spaces.
            return FormString(ParseToWords(contentToBeCleaned).Select(word => word.Trim(IgnoredCharactersDuringMatch)));
        }

        /// <summary>
        ///     Check if the regex pattern is surrounded by ^ and $.
        /// </summary>
        /// <param name="regexPattern">Pattern to be checked.</param>
        /// <returns>The correctly surrounded regex pattern.</returns>
        internal static string AddToRegexBeginAndEndOfString(string regexPattern)
        {
            var hasStart = regexPattern.StartsWith("^", StringComparison.Ordinal);
            var hasEnd = regexPattern.EndsWith("$", StringComparison.Ordinal);

            // Wrapping happens only when neither anchor is present, so "AB" becomes "^(AB)$". A
            // pattern with just one anchor is returned unchanged.
            if (!hasStart && !hasEnd)
            {
                return $"^({regexPattern})$";
            }

            return regexPattern;
        }
        /// <summary>
        /// Returns one index per run of separators, namely the index of the last separator in that
        /// run; for "A, B" the result is [2].
        /// </summary>
        internal static int[] GetSeparatorIndexes(string insertionContent)
        {
            var result = new List<int>();

            var separatorIndex = -1;
            do
            {
                if (result.Any())
                {
                    separatorIndex = insertionContent.IndexOfAny(
                        WordSeparator,
                        result.Last() + 1);
                }
                else
                {
                    separatorIndex = insertionContent.IndexOfAny(WordSeparator);
                }

                if (separatorIndex > -1)
                {
                    // A separator directly after the stored one extends the run by moving the
                    // stored index forward instead of adding a new entry.
                    if (result.Any() 
                        && separatorIndex == result.Last() + 1)
                    {
                        result[result.Count - 1]++;
                    }
                    else
                    {
                        result.Add(separatorIndex);
                    }
                }
            }
            while (separatorIndex > -1);
            return result.ToArray();
        }

        /// <summary>
        ///     Gets the position of the token.
        /// </summary>
        /// <param name="position">The character position of the token captured.</param>
        /// <param name="length">The length of the token.</param>
        /// <param name="numberOfWord">The number of the word.</param>
        /// <param name="lineContent">Full line content.</param>
        /// <param name="tokenContent">Content of the token.</param>
        /// <returns>Position of the token.</returns>
        private static TokenPosition GetTokenPosition(int position, int length, int numberOfWord, string lineContent, string tokenContent)
        {
            // If the token has as many words as the whole line, it touches both ends and carries
            // both flags.
            if (ParseToWords(lineContent).Length == ParseToWords(tokenContent).Length)
            {
                return TokenPosition.Start | TokenPosition.End;
            }
            else if (position == 0)
            {
                return TokenPosition.Start;
            }
            else if (position + length == numberOfWord)
            {
                return TokenPosition.End;
            }
            else
            {
                return TokenPosition.Middle;
            }
        }

        /// <summary>
        ///     Gets the partial token position.
        /// </summary>
        /// <param name="characterPosition">The character position of the sub token.</param>
        /// <param name="tokenLength">The length of the token.</param>
        /// <param name="wordLength">The length of the word.</param>
        /// <returns>Position of the partial token.</returns>
        private static TokenPosition GetPartialTokenPosition(int characterPosition, int tokenLength, int wordLength)
        {
            // The whole word is never passed here, so Start and End are exclusive of each other.
            if (characterPosition == 0)
            {
                return TokenPosition.Start;
            }
            else if (characterPosition + tokenLength == wordLength)
            {
                return TokenPosition.End;
            }
            else
            {
                return TokenPosition.Middle;
            }
        }

        /// <summary>
        ///     Gets the partial token position.
        /// </summary>
        /// <param name="currentPosition">Position of the token.</param>
        /// <param name="wordCount">Number of word found in the content.</param>
        /// <param name="partialTokenPosition">Position of the token.</param>
        /// <returns>Position of the remainder token.</returns>
        /// <exceptions>
        /// This method assume that current position - previous position = 1, when current position != word position
        /// </exceptions>
        private static TokenPosition GetRemainderTokenPosition(int currentPosition, int wordCount, TokenPosition partialTokenPosition)
        {
            // The remainder's place in the line depends on both the word's place and the side of
            // the word. For wordCount 2, word 2 and Start, the head sits after word 1, so it is
            // Middle.
            if (currentPosition == wordCount)
            {
                if (wordCount > 1 && partialTokenPosition == TokenPosition.Start)
                {
                    return TokenPosition.Middle;
                }
                else
                {
                    return partialTokenPosition;
                }
            }
            else if (currentPosition > 1 || partialTokenPosition == TokenPosition.End)
            {
                return TokenPosition.Middle;
            }
            else
            {
                return partialTokenPosition;
            }
        }

        /// <summary>
        /// Fills the missing content into the list.
        /// </summary>
        /// <param name="tokenList">List of tokens.</param>
        /// <param name="wordArray">List of words.</param>
        /// <param name="inputString">Content.</param>
        private static void FillUnClassifiedTokens(SortedList<int, Token> tokenList, string[] wordArray, string inputString)
        {
            if (wordArray.Length < 1 || tokenList == null)
            {
                return;
            }

            // The walk is one-based and jumps by each token's Length, so multi-word tokens are
            // stepped over as a whole.
            var wordIndex = 1;
            do
            {
                if (!tokenList.ContainsKey(wordIndex))
                {
                    var word = wordArray[wordIndex - 1];
                    tokenList.Add(
                        wordIndex,
                        new Token(
                            "Unclassified",
                            "U",
                            word,
                            GetTokenPosition(wordIndex - 1, 1, wordArray.Length, inputString, word),
                            wordIndex));
                }

                // This relies on the keys forming a chain: each key plus its token's Length must
                // land on the next key or past the last word.
                wordIndex += tokenList[wordIndex].Length;
            }
            while (wordIndex < wordArray.Length + 1);
        }

        /// <summary>
        /// Adds items (starting from the last added item till the current wordIndex) to the pattern list.
        /// </summary>
        /// <param name="patternList">List of patterns found so far.</param>
        /// <param name="topMatrix">Tokens by word index.</param>
        /// <param name="lastAddedWord">Index of the last added word.</param>
        /// <param name="wordIndex">Current word index.</param>
        /// <param name="previousToken">Previous best match.</param>
        /// <param name="largestToken">Current best match.</param>
        private static void FillTokensFromLastWord(SortedList<int, Token> patternList, Dictionary<int, List<Token>> topMatrix, int lastAddedWord, int wordIndex, Token previousToken, Token largestToken)
        {
            // Add the token to the pattern set
            patternList.Add(largestToken.WordPosition, largestToken);
            // Gap filling covers words after the last commit up to the word just before the
            // current token starts, skipping words already claimed by a token added here.
            var endOfLastItem = 0;
            for (var i = lastAddedWord + 1; i <= wordIndex - largestToken.Length; i++)
            {
                if (endOfLastItem <= i && topMatrix.ContainsKey(i))
                {
                    //Insert a new Token into PatternList
                    if (!topMatrix[i].Count.Equals(0))
                    {
                        var bestFitSoFar = (Token)null;
                        var bestProbablityFoundSoFar = 0;

                        foreach (var ignoredToken in topMatrix[i])
                        {
                            // Strict greater-than keeps the first token on a probability tie and
                            // ignores tokens with probability 0 or less; the previous best match
                            // is excluded by reference.
                            if (bestProbablityFoundSoFar < ignoredToken.Probability && !ReferenceEquals(ignoredToken, previousToken))
                            {
                                bestFitSoFar = ignoredToken;
                                bestProbablityFoundSoFar = ignoredToken.Probability;
                            }
                        }

                        if (bestFitSoFar != null)
                        {
                            // This is the zero-based index of the last word of the candidate, so
                            // it can be compared with wordIndex.
                            var lastWordOfBestFit = bestFitSoFar.WordPosition + bestFitSoFar.Length - 2; // Since the .Length refers to the ussage count of the method
                            // and we need the index of the word rather than the usage count, we subtract 1 and then the actual position of the array need to subtracted again by 1.

                            // Verify that the bets fit token is not the last token in the result
                            if (!lastWordOfBestFit.Equals(wordIndex) && !patternList.ContainsKey(bestFitSoFar.WordPosition))
                            {
                                // The best fit token has not been included in the best patch list
                                // We add the token to the pattern list
                                patternList.Add(bestFitSoFar.WordPosition, bestFitSoFar);

                                endOfLastItem = bestFitSoFar.WordPosition + bestFitSoFar.Length - 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the largest token from a collection of tokens.
        /// </summary>
        /// <param name="currentMatrix">List of tokens.</param>
        /// <returns>The largest token.</returns>
        private static Token GetLargestToken(IEnumerable<Token> currentMatrix)
        {
            // The caller guarantees a non-empty sequence; ElementAt(0) throws otherwise.
            var bestFitToken = currentMatrix.ElementAt(0);
            foreach (var token in currentMatrix.Skip(1))
            {
                // Strict comparisons keep the earlier token when both probability and length are
                // equal.
                if (token.Probability > bestFitToken.Probability
                    || (token.Probability.Equals(bestFitToken.Probability) && token.Length > bestFitToken.Length))
                {
                    // I.e. GU18 5 is the best fit but GU18 5R have a higher probability then the operation replace the GU18 5 with GU18 5R.
                    bestFitToken = token;
                }
            }

            return bestFitToken;
        }

        /// <summary>
        /// Create a dictionary of tokens.
        /// </summary>
        /// <param name="allTokens">List of tokens.</param>
        /// <returns>Dictionary of tokens.</returns>
        private static Dictionary<int, List<Token>> TopologyMatrix(IEnumerable<Token> allTokens)
        {
            var matrix = new Dictionary<int, List<Token>>();
            var index = 0;
            foreach (var token in allTokens)
            {
                // Partial tokens are left out; they are resolved within one word afterwards.
                if (!token.IsPartialToken)
                {
                    // A token is listed under every word it spans, so it is a candidate at each of
                    // those indexes.
                    for (var i = 0; i < token.Length; i++)
                    {
                        index = token.WordPosition + i - 1;
                        if (!matrix.ContainsKey(index))
                        {
                            matrix.Add(index, new List<Token>());
                        }

                        matrix[index].Add(token);
                    }
                }
            }

            return matrix;
        }

        /// <summary>
        /// Recursively search for token based on the highest probability.
        /// </summary>
        /// <param name="wordCount">Number of word in the string.</param>
        /// <param name="compareToken">Token to be compared against.</param>
        /// <param name="shouldHigherThanCompareToken">A flag to determine if finding the highest probability token should be higher than compared token.</param>
        /// <param name="partialTokenList">List of found tokens.</param>
        /// <param name="previousFoundTokens">List of previously found tokens.</param>
        /// <returns>If exist, the highest probability tokens that matched character position with the <paramref name="compareToken" />; otherwise the <paramref name="compareToken" />.</returns>
        /// <remarks>
        /// This is a recursive function to find the partial token list from the higher probability from fragments from left to right.
        /// </remarks>
        private static IEnumerable<Token> ModifiedLongestPathForPartialTokens(int wordCount, Token compareToken, bool shouldHigherThanCompareToken, IEnumerable<Token> partialTokenList, IEnumerable<Token> previousFoundTokens)
        {
            // The tokens found so far seed the result so that GetRemainderTokens can cut around
            // them; they are removed again before returning.
            var result = new List<Token>(previousFoundTokens);
            var tokens = partialTokenList.Where(t => t.WordPosition == compareToken.WordPosition);
            if (tokens.Count() == 0)
            {
                return new[] { compareToken };
            }

            // At the top level a fragment must beat the whole-word token's probability. In
            // recursive calls any fragment with the highest probability wins.
            var highestPartialTokens = GetHighestPartialToken(compareToken, shouldHigherThanCompareToken, tokens);
            if (highestPartialTokens.Count() == 0)
            {
                return new[] { compareToken };
            }

            var bestFitToken = SelectBestFitToken(highestPartialTokens);

            result.Add(bestFitToken);
            // The remainders are the uncovered stretches of the word, ordered by character
            // position.
            var remainderTokens = GetRemainderTokens(wordCount, compareToken.MatchContent, result);
            foreach (var remainderToken in remainderTokens)
            {
                // Only fragments lying fully inside this remainder can fill it.
                var possibleMatches = tokens.Where(token =>
                    token.CharacterPosition >= remainderToken.CharacterPosition
                    && token.CharacterEndPosition <= remainderToken.CharacterEndPosition)
                                            .OrderByDescending(token => token.Probability)
                                            .ThenByDescending(token => token.MatchContent.Length);

                // A stretch no fragment fits is kept as is and labelled "Unclassified".
                if (possibleMatches.Count() == 0)
                {
                    remainderToken.Name = "Unclassified";
                    remainderToken.PatternValue = "U";
                    result.Add(remainderToken);

                    continue;
                }

                // The recursive call sees every token already placed except the current remainder,
                // so its fragments are cut only against the rest of the word.
                var tokenList = new List<Token>(result.Concat(remainderTokens));
                tokenList.Remove(remainderToken);

                var recursiveResult = ModifiedLongestPathForPartialTokens(wordCount, compareToken, false, possibleMatches, tokenList);
                result.AddRange(recursiveResult);
            }

            // Tokens passed in by the caller are dropped so they are not returned twice up the
            // recursion.
            result.RemoveAll(t => previousFoundTokens.Contains(t));
            return result.OrderBy(x => x.CharacterPosition);
        }

        /// <summary>
        /// Selects the best fit token.
        /// </summary>
        /// <param name="highestPartialTokens">Collection of tokens that has highest probability.</param>
        /// <returns>If multiple tokens exist, the longest selected; otherwise the only single token.</returns>
        private static Token SelectBestFitToken(IEnumerable<Token> highestPartialTokens)
        {
            if (highestPartialTokens.Count() > 1)
            {
                // OrderByDescending is stable, so among equally long tokens the first in the input
                // wins.
                return highestPartialTokens.OrderByDescending(token => token.MatchContent.Length).FirstOrDefault();
            }
            else
            {
                return highestPartialTokens.ElementAt(0);
            }
        }

        /// <summary>
        /// Gets the highest partial token.
        /// </summary>
        /// <param name="compareToken">Token to be compared against.</param>
        /// <param name="shouldHigherThanCompareToken">A flag to determine if finding the highest probability token should be higher than compared token.</param>
        /// <param name="partialTokens">Collection of partial tokens found.</param>
        /// <returns>Collection of highest probability partial token from <paramref name="compareToken"/>.</returns>
        private static IEnumerable<Token> GetHighestPartialToken(Token compareToken, bool shouldHigherThanCompareToken, IEnumerable<Token> partialTokens)
        {
            // Max throws on an empty sequence; the caller has already returned when there are no
            // tokens.
            var highestProbability = partialTokens.Max(token => token.Probability);
            if (shouldHigherThanCompareToken)
            {
                // This can return nothing when no fragment is more probable than the whole token,
                // and the caller then keeps the whole token.
                return partialTokens.Where(
                    token => token.Probability > compareToken.Probability && token.Probability == highestProbability);
            }

            return partialTokens.Where(
                token => token.Probability == highestProbability);
        }

        /// <summary>
        /// Convert a list of words to a string.
        /// </summary>
        /// <param name="input">List of words.</param>
        /// <returns>String that seperates word with space.</returns>
        private static string FormString(IEnumerable<string> input)
        {
            return string.Join(" ", input);
        }

        /// <summary>
        /// Form a string from an array and the starting index till the length.
        /// </summary>
        /// <param name="start">Starting index. Zero-based.</param>
        /// <param name="length">How many to select.</param>
        /// <param name="input">Content to be select from.</param>
        /// <returns>String value that has been seperated by space.</returns>
        private static string FormString(int start, int length, string[] input)
        {
            return string.Join(" ", input, start, length);
        }
    }
}

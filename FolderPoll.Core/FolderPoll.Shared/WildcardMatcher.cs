/*
 * Decides case-insensitively whether a file name matches a wildcard expression that can contain
 * "*", "?" and three DOS wildcard characters. After trying shortcuts for the match-all and
 * single-leading-star cases, it runs a state machine. Each expression offset k has state 2k, and
 * state 2k+1 marks having just passed a star at k. The set of reachable states is kept in
 * ascending order in one array and advanced by one name character per pass into a second array,
 * then the arrays are swapped. The name matches when the highest final state equals twice the
 * expression length.
 */
using System;

namespace FolderPoll.Shared
{
    /// <summary>
    /// Matches file names against wildcard expressions, including the DOS wildcard characters.
    /// </summary>
    internal static class WildcardMatcher
    {
        /// <summary>
        /// This is the initial capacity of both state arrays. They grow together when a pass nears
        /// the end.
        /// </summary>
        private const int MatchesArraySize = 16;
        /// <summary>
        /// "&gt;" acts like "*", except at the name's last dot.
        /// </summary>
        private const char AnsiDosStar = '>';
        /// <summary>
        /// "&lt;" consumes one non-dot character and is skipped at a dot or at the end of the name.
        /// </summary>
        private const char DosStar = '<';
        /// <summary>
        /// A double quote consumes a dot and is skipped at the end of the name.
        /// </summary>
        private const char DosDot = '"';

        public static bool MatchesPattern(string expression, string name)
        {
            int nameOffset;
            int exprOffset;
            int length;
            int srcCount;
            int destCount;
            int previousDestCount;
            int matchesCount;
            char nameChar = '\0';
            char exprChar = '\0';
            int[] previousMatches = new int[MatchesArraySize];
            int[] currentMatches = new int[MatchesArraySize];
            int maxState;
            int currentState = 0;
            bool nameFinished = false;

            // A null or empty name or expression never matches.
            if (name == null || name.Length == 0 || expression == null || expression.Length == 0)
                return false;

            if (expression.Equals("*") || expression.Equals("*.*"))
                return true;

            // For a single leading star, a case-insensitive suffix compare handles the common
            // case. For example, "*.xml" against "a.XML" compares ".xml" with ".XML" and returns
            // true. A failed compare falls through to the full algorithm.
            if (expression[0] == '*' && expression.IndexOf('*', 1) == -1)
            {
                int rightLength = expression.Length - 1;

                if (name.Length >= rightLength &&
                    string.Compare(expression, 1, name, name.Length - rightLength, rightLength, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }

            // Matching starts from state 0, which is before the first expression character.
            previousMatches[0] = 0;
            matchesCount = 1;
            nameOffset = 0;
            maxState = expression.Length * 2;

            while (!nameFinished)
            {
                if (nameOffset < name.Length)
                {
                    nameChar = name[nameOffset];
                    length = 1;
                    nameOffset++;
                }
                else
                {
                    // One extra pass after the last character lets trailing stars and skippable
                    // DOS characters reach the end state. It is not needed if the highest state is
                    // already at the end.
                    nameFinished = true;

                    if (previousMatches[matchesCount - 1] == maxState)
                        break;
                }

                srcCount = 0;
                destCount = 0;
                previousDestCount = 0;

                while (srcCount < matchesCount)
                {
                    // Converts a state to an expression offset. For example, state 3 maps to
                    // offset 2, which is past the star at offset 1.
                    exprOffset = (previousMatches[srcCount++] + 1) / 2;
                    length = 0;

                    var skipCharacterTest = false;

                    while (true)
                    {
                        // A state already at the end of the expression cannot consume another
                        // character, so it dies.
                        if (exprOffset == expression.Length)
                        {
                            skipCharacterTest = true;
                            break;
                        }

                        // On the first iteration length is 0. After a star or a skipped DOS
                        // character it is 1, which moves to the next expression character.
                        exprOffset += length;
                        currentState = exprOffset * 2;

                        if (exprOffset == expression.Length)
                        {
                            // The end was reached through zero-width elements, so the end state is
                            // recorded.
                            currentMatches[destCount++] = maxState;
                            skipCharacterTest = true;
                            break;
                        }

                        exprChar = expression[exprOffset];
                        length = 1;

                        // Two free slots are kept for the pair a star adds. Both arrays grow to
                        // the same size because they are swapped after every pass.
                        if (destCount >= currentMatches.Length - 2)
                        {
                            int newSize = currentMatches.Length * 2;
                            int[] grown = new int[newSize];
                            Array.Copy(currentMatches, grown, currentMatches.Length);
                            currentMatches = grown;
                            grown = new int[newSize];
                            Array.Copy(previousMatches, grown, previousMatches.Length);
                            previousMatches = grown;
                        }

                        if (exprChar == '*')
                        {
                            // State 2k stays on the star after consuming the character. State 2k+1
                            // moves past the star.
                            currentMatches[destCount++] = currentState;
                            currentMatches[destCount++] = currentState + 1;
                            continue;
                        }

                        if (exprChar == AnsiDosStar)
                        {
                            bool dotFound = false;

                            if (!nameFinished && nameChar == '.')
                            {
                                for (int offset = nameOffset; offset < name.Length; offset++)
                                {
                                    if (name[offset] == '.')
                                    {
                                        dotFound = true;
                                        break;
                                    }
                                }
                            }

                            if (nameFinished || nameChar != '.' || dotFound)
                            {
                                currentMatches[destCount++] = currentState;
                                currentMatches[destCount++] = currentState + 1;
                            }
                            else
                            {
                                // The current character is the name's last dot, so only the state
                                // past ">" is kept.
                                currentMatches[destCount++] = currentState + 1;
                            }

                            continue;
                        }

                        // From here on, currentState is the state after this expression character.
                        currentState += length * 2;

                        if (exprChar == DosStar)
                        {
                            if (nameFinished || nameChar == '.')
                                continue;

                            currentMatches[destCount++] = currentState;
                            skipCharacterTest = true;
                            break;
                        }

                        if (exprChar == DosDot)
                        {
                            if (nameFinished)
                                continue;

                            if (nameChar == '.')
                            {
                                currentMatches[destCount++] = currentState;
                                skipCharacterTest = true;
                                break;
                            }
                        }

                        break;
                    }

                    if (!skipCharacterTest && !nameFinished)
                    {
                        if (exprChar == '?' || char.ToUpperInvariant(exprChar) == char.ToUpperInvariant(nameChar))
                            currentMatches[destCount++] = currentState;
                    }

                    // Skips source states below the states just added, because expanding them
                    // would only produce duplicates. For "a*c" against "abc", the last pass yields
                    // {2,3,6}, and source state 3 is skipped because offset 2 would add 6 again.
                    // Since 6 equals the end state (3 × 2), the name matches.
                    if (srcCount < matchesCount && previousDestCount < destCount)
                    {
                        while (previousDestCount < destCount)
                        {
                            int previousLength = previousMatches.Length;

                            while (srcCount < previousLength && previousMatches[srcCount] < currentMatches[previousDestCount])
                                srcCount++;

                            previousDestCount++;
                        }
                    }
                }

                // If no state survived, later characters cannot revive the match.
                if (destCount == 0)
                    return false;

                int[] swap = previousMatches;
                previousMatches = currentMatches;
                currentMatches = swap;
                matchesCount = destCount;
            }

            // The states stay in ascending order, so the last state is the highest one.
            currentState = previousMatches[matchesCount - 1];
            return currentState == maxState;
        }
    }
}

/*
 * Validates a TokenLookup entry against the loaded configuration and the event table. The
 * two-argument Validate runs the attribute checks and then inspects Value. A plain value must have
 * no '*' in the standard fields. A value with '*' or curly braces goes through the wildcard and
 * constraint pipelines, which apply each rule to Value, StandardSpelling, StandardAbbreviation and
 * PrimaryLanguage and name the failing fields in the message. Confidence and event number are then
 * checked against the named token definition and the descriptive events. All errors gather in one
 * ValidationResult field, and a ValidationException is thrown once at the end if it holds any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Synonor.Drademex.Standardize.Standardization;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Token Lookup Validator.
    /// </summary>
    internal class TokenLookupValidator : BaseValidator<TokenLookup>
    { 
        /// <summary>
        /// Group names used by MultiConstraintRegex. They must match the names written inside the
        /// pattern exactly, because captures are read back by these strings.
        /// </summary>
        private const string PrefixContraintName = "PrefixContraint";

        private const string SuffixContraintName = "SuffixContraint";

        private const string TokenTypeName = "TokenType";

        /// <summary>
        /// Also used as the reflection name of the lookup's Value property and as the dictionary
        /// key under which Value is stored. The cross-field check uses this key to find its
        /// reference entry.
        /// </summary>
        private const string ValueName = "Value";

        /// <summary>
        /// Splits a value into repeated {type} prefixes, a body without braces, and repeated {type}
        /// suffixes. For example, "{Street}Main{Road}" gives PrefixContraint "{Street}", Value
        /// "Main" and SuffixContraint "{Road}". Both TokenType groups share one name, so they pool
        /// their captures in order: "Street" then "Road".
        /// </summary>
        private const string MultiConstraintRegex =
                    @"(?<PrefixContraint>\{(?<TokenType>[^\}]*)\})*(?<Value>[^\{\}]*)(?<SuffixContraint>\{(?<TokenType>[^\}]*)\})*";

        /// <summary>
        /// Matches two or more consecutive opening or closing braces, for example "{{Street}".
        /// </summary>
        private const string RepeatedCurlyBraces = @"\{{2,}|\}{2,}";

        /// <summary>
        /// Matches two or more consecutive asterisks, for example "ab**".
        /// </summary>
        private const string RepeatedAsterisk = @"\*{2,}";
  
        private ValidationResult _result;
        private IConfiguration _configuration;
        /// <summary>
        /// Token type names allowed inside {…} constraints, compared case-insensitively.
        /// </summary>
        private HashSet<string> _validContraintTokenTypes;  
 
        /// <summary>
        /// Initializes a new instance of the <see cref="TokenLookupValidator"/> class.
        /// </summary>
        /// <param name="context">The context.</param> 
        /// <param name="configuration">The configuration.</param>
        public TokenLookupValidator(IContext context, IConfiguration configuration)
            : base(context)
        {
            _configuration = configuration;

            // Holds the name of every configured token definition. Duplicate names collapse into
            // one entry, and removing a name that is not present does nothing.
            _validContraintTokenTypes = new HashSet<string>(
                _configuration.TokenDefinitions.Select(t => t.Value.Name),
                StringComparer.OrdinalIgnoreCase);
 
            // Remove all subdivision token definition name from valid token
            _validContraintTokenTypes.Remove("Country");
            _validContraintTokenTypes.Remove("Postcode");
            _validContraintTokenTypes.Remove("DoubleDependentLocality");
            _validContraintTokenTypes.Remove("DependentLocality");
            _validContraintTokenTypes.Remove("Locality");
            _validContraintTokenTypes.Remove("Province");
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public override void Validate(TokenLookup value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Only the attribute checks run here. The wildcard, constraint, confidence and event
            // rules need a token name and run only in the overload below.
            _result = ValidateProperty(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        /// <summary>
        /// Validates the specified token name.
        /// </summary>
        /// <param name="tokenName"></param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Validate(string tokenName, TokenLookup value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Replaces any result from an earlier call, so each call reports only its own errors;
            // the checks below append to this instance.
            _result = ValidateProperty(value);

            ValidateValue(value);

            ValidateConfidence(value.Confidence, tokenName);

            ValidateEventNumber(value.EventNumber, tokenName);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }
        /// <summary>
        /// Reads each named property by reflection and keeps only those whose ToString text is
        /// non-empty, keyed by property name; these keys appear in the error messages. Entries are
        /// added in list order, so Value comes first wherever it is listed.
        /// </summary>
        private static Dictionary<string, string> RetrievePropertyValues(TokenLookup lookup, List<string> properties)
        {
            var propertyValues = new Dictionary<string, string>();
            foreach (var property in properties)
            {
                var propertyInfo = lookup.GetType().GetProperty(property);
                object value = propertyInfo.GetValue(lookup, null);

                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    propertyValues.Add(property, value.ToString());
                }
            }

            return propertyValues;
        }

        /// <summary>
        /// With isExist true, collects the fields that contain '*'; with false, collects the fields
        /// that lack it. For example, StandardSpelling "Main" is reported when isExist is false.
        /// </summary>
        private static List<string> ValidateWildcardExistence(Dictionary<string, string> values, bool isExist)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (value.Value.Contains("*") == isExist)
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateWildcardPosition(TokenLookup lookup, Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();

            // Each field must match Value in whether it begins with '*' and whether it ends with
            // '*', and may have at most one non-empty piece between asterisks. With Value
            // "*street", "*st" passes and "st*" fails on both ends. "*s*t" splits into "s" and
            // "t", so it fails.
            bool valueStartWithWildChar = lookup.Value.StartsWith("*", StringComparison.OrdinalIgnoreCase);
            bool valueEndWithWildChar = lookup.Value.EndsWith("*", StringComparison.OrdinalIgnoreCase);

            foreach (var value in values)
            {
                if (value.Value.StartsWith("*", StringComparison.OrdinalIgnoreCase) != valueStartWithWildChar || 
                    value.Value.EndsWith("*", StringComparison.OrdinalIgnoreCase) != valueEndWithWildChar ||
                    value.Value.Split(new []{'*'}, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }
     
        private static bool IsValidWildcardCount(string value)
        {
            // The asterisk count is the length lost when every '*' is removed. For example, "*ab*"
            // loses 2 and passes, while "*a*b*" loses 3 and fails.
            int withoutWildcardLength = value.Replace("*", string.Empty).Length;
 
            return (value.Length - withoutWildcardLength) < 3;
        }

        private static bool IsValidWildcardContent(string value)
        {
            // Requires at least one character other than '*' and no space anywhere, so "**" and
            // "*a b" both fail.
            return value.Replace("*", string.Empty).Length > 0 && !value.Contains(" ");
        }

        private static List<string> ValidateWildcardCount(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (!IsValidWildcardCount(value.Value))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateWildcardContent(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (!IsValidWildcardContent(value.Value))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateWildcardRepeated(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                // Flags fields such as "ab**". Fields with two separate asterisks, such as "*ab*",
                // are left to the count and position checks.
                if (RegexHelper.IsMatch(value.Value, RepeatedAsterisk))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static Dictionary<string, Match> PrepareConstraintMatchResult(Dictionary<string, string> values)
        {
            var matchValues = new Dictionary<string, Match>();
            foreach (var value in values)
            {
                // Empty text gets no Match entry, so the Match-based checks never see that field.
                if (string.IsNullOrEmpty(value.Value))
                {
                    continue;
                }

                // Each field gets one Match, and the Match-based checks read its named groups.
                matchValues.Add(value.Key, RegexHelper.Match(value.Value, MultiConstraintRegex));
            }

            return matchValues;
        }

        /// <summary>
        /// Valid only if all values consist of the same constraints at the same positions as the lookup value.
        /// </summary>
        private static List<string> ValidateConstraintTypeAndPositionAcrossTokenLookup(Dictionary<string, Match> matchValues)
        {
            var invalidValues = new List<string>();

            // Reference data taken from the Value entry: its TokenType captures, and whether any
            // of them opens or closes Value.
            CaptureCollection constraintRef = null;
            var inputValue = string.Empty;
            bool isInputStartWithConstraint = false;
            bool isInputEndWithConstraint = false;

            foreach (var value in matchValues)
            {
                string key = value.Key;
                Match match = value.Value;

                // The Value entry sets the reference instead of being compared. An entry met
                // before it still sees a null reference, which counts as zero constraints.
                if (key.Equals(ValueName, StringComparison.OrdinalIgnoreCase))
                {
                    constraintRef = match.Groups[TokenTypeName].Captures;
                    inputValue = match.Value;

                    foreach (var capture in constraintRef)
                    {
                        // Once a flag turns true it stays true, so each flag records whether any
                        // reference constraint sits at that end. For example, "{Street}Main" sets
                        // only the start flag.
                        isInputStartWithConstraint = !isInputStartWithConstraint ? 
                            inputValue.StartsWith("{" + capture + "}", StringComparison.OrdinalIgnoreCase) :
                            isInputStartWithConstraint;

                        isInputEndWithConstraint = !isInputEndWithConstraint ? 
                            inputValue.EndsWith("{" + capture + "}", StringComparison.OrdinalIgnoreCase) :
                            isInputEndWithConstraint;
                    }

                    continue;
                }

                var currentRef = match.Groups[TokenTypeName].Captures;

                // A field whose constraint count differs from Value's is an error at once. For
                // example, Value "{Street}Main" against StandardSpelling "Main" compares 0
                // constraints with 1.
                if (currentRef.Count != (constraintRef?.Count ?? 0))
                {
                    invalidValues.Add(key);
                    continue;
                }

                var currentValue = match.Value;

                for (int i = 0; constraintRef != null && i < constraintRef.Count; i++)
                {
                    var currentConstraint = "{" + currentRef[i].Value + "}";
                    var inputConstraint = "{" + constraintRef[i].Value + "}";

                    bool currentStartWithConstraint = currentValue.StartsWith(currentConstraint, StringComparison.OrdinalIgnoreCase);
                    bool currentEndWithConstraint = currentValue.EndsWith(currentConstraint, StringComparison.OrdinalIgnoreCase);

                    // Constraints are compared pairwise by index. A field fails if its type text
                    // differs from Value's at that index, ignoring case, or if both its start and
                    // end placement differ from the reference flags. For example, Value
                    // "{Street}Main" against "Main{Street}" fails: the start flag is true versus
                    // false and the end flag is false versus true.
                    if ((isInputStartWithConstraint != currentStartWithConstraint &&
                        isInputEndWithConstraint != currentEndWithConstraint) ||
                        !currentConstraint.Equals(inputConstraint, StringComparison.OrdinalIgnoreCase))
                    {
                        invalidValues.Add(key);
                        // One failure is enough to report the field, so its remaining constraints
                        // are skipped.
                        break;
                    }
                }
            }

            return invalidValues;
        }

        private static List<string> ValidateConstraintRepeatedCurlyBraces(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (RegexHelper.IsMatch(value.Value, RepeatedCurlyBraces))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateConstraintBracketClosed(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (!IsValidContraintBracketClosed(value.Value))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateConstraintBracketCount(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (!IsValidContraintBracketCount(value.Value))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateConstraintPosition(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                // Fails only when the text neither starts with '{' nor ends with '}', so a
                // constraint must sit at one end. For example, "a{Street}b" fails while
                // "{Street}ab" passes.
                if (!value.Value.StartsWith("{", StringComparison.OrdinalIgnoreCase) &&
                    !value.Value.EndsWith("}", StringComparison.OrdinalIgnoreCase))
                { 
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateConstraintContent(Dictionary<string, Match> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (!IsValidConstraintContent(value.Value))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateConstraintType(Dictionary<string, Match> values, HashSet<string> tokenDefinitions)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (!IsValidConstraintType(value.Value, tokenDefinitions))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static List<string> ValidateWildCharAndConstraintPosition(Dictionary<string, string> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                // An asterisk directly beside a brace, as in "*{Street}" or "{Street}*", marks the
                // field.
                if (value.Value.Contains("*{") || value.Value.Contains("}*"))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        #region Validation statement
        /// <summary>
        /// Every TokenType capture must be non-blank and in the allowed set. For example, "{}Main"
        /// captures an empty type and fails, while a value with no constraints has no captures and
        /// passes.
        /// </summary>
        private static bool IsValidConstraintType(Match value, HashSet<string> tokenDefinitions)
        {
            CaptureCollection constraintRef = value.Groups[TokenTypeName].Captures;
            bool isValid = true;
            foreach (var type in constraintRef)
            {
                isValid &= !string.IsNullOrWhiteSpace(type.ToString()) && 
                    tokenDefinitions.Contains(type.ToString());
            }

            return isValid;
        }

        private static bool IsValidContraintBracketClosed(string value)
        {
            // Each count is the length left after removing one kind of brace; equal remainders
            // mean equal numbers of '{' and '}'. For example, "{Street}Main" leaves 11 both times.
            int openingBracketLength = value.Replace("{", string.Empty).Length;
 
            int closingBracketLength = value.Replace("}", string.Empty).Length;
 
            return openingBracketLength == closingBracketLength;
        }

        private static bool IsValidContraintBracketCount(string value)
        {
            int openingBracketLength = value.Replace("{", string.Empty).Length;
 
            int closingBracketLength = value.Replace("}", string.Empty).Length;
 
            // The removed length equals the brace count, so at most two of each kind are allowed,
            // which fits one prefix and one suffix. For example, "{A}x{B}" has two of each and
            // passes.
            return (value.Length - openingBracketLength) < 3 && (value.Length - closingBracketLength) < 3;
        }

        private static bool IsValidConstraintContent(Match value)
        {
            // Reads the body between the constraints, which must be non-empty and contain no
            // space. So "{Street}" alone fails, because its body is empty.
            string constraintValue = value.Groups[ValueName].ToString();

            return constraintValue.Length > 0 && !constraintValue.Contains(" ");
        }
        #endregion

        #region  Constraint Count Validation
        private static List<string> ValidateConstraintCount(Dictionary<string, Match> values)
        {
            var invalidVales = new List<string>();
            foreach (var value in values)
            {
                if (!IsValidConstraintCount(value.Value))
                {
                    invalidVales.Add(value.Key);
                }
            }

            return invalidVales;
        }

        private static bool IsValidConstraintCount(Match value)
        {
            // Each repetition of the prefix or suffix group records one capture. So "{A}{B}Main"
            // has two PrefixContraint captures and fails, even though it passes the brace count
            // and repeated-brace checks.
            return value.Groups[PrefixContraintName].Captures.Count < 2 && 
                value.Groups[SuffixContraintName].Captures.Count < 2;
        }
        #endregion

        private void ValidateConfidence(int? confidence, string tokenName)
        {
            if (confidence == null)
            {
                return;
            }
 
            // The definition is found by exact, case-sensitive Name equality. If none matches, the
            // confidence is not checked.
            var tokenDefinition = _configuration.TokenDefinitions.Values
                .Where(t => t.Name == tokenName)
                .FirstOrDefault();

            if (tokenDefinition == null)
            {
                return;
            }

            var minimum = tokenDefinition.ConfidenceMinimum;
            var maximum = tokenDefinition.ConfidenceMaximum;

            // Minimum and maximum are each optional. With minimum 3 and maximum 8, a confidence of
            // 2 or 9 adds the out-of-range error; with neither bound set, any value passes.
            if (minimum != null && confidence < minimum)
            {
                _result.AddError("Confidence is out of range.");
                return;
            }

            if (maximum != null && confidence > maximum)
            {
                _result.AddError("Confidence is out of range.");
                return;
            }
        }

        private void ValidateEventNumber(uint? eventNumber, string tokenName)
        {
            if (eventNumber == null)
            {
                // A missing number is an error only for the token named exactly "Events", compared
                // case-sensitively; any other token may leave it out.
                if (tokenName.Equals("Events"))
                {
                    _result.AddError("Event Number is not defined.");
                }

                return;
            }

            // Numbers of all descriptive events in the context; the lookup's number must be one of
            // them.
            var numbers = Context.DescriptiveEventGroup.DescriptiveEvents.Values
                .Select(e => e.Number)
                .ToList();

            if (numbers.Contains((uint)eventNumber) == false)
            {
                _result.AddError("Event Number is not defined in event table.");
            }
        }
        
        private void ValidateValue(TokenLookup lookup)
        {
            //check whether there is wildcard token is empty.
            if (string.IsNullOrEmpty(lookup.Value))
            {
                // An empty Value is treated like a plain token, so only the standard fields are
                // checked for stray asterisks.
                ValidateNormalToken(lookup);
                return;
            }
 
            // A value with both '*' and braces runs both the wildcard and the constraint checks,
            // and both may add errors.
            if (lookup.Value.Contains("*") || lookup.Value.Contains("{") || lookup.Value.Contains("}"))
            { 
                if (lookup.Value.Contains("*"))
                {
                    ValidateWildcardToken(lookup);
                }

                if (lookup.Value.Contains("{") || lookup.Value.Contains("}"))
                { 
                    ValidateConstraintToken(lookup);
                }
            }
            else
            {
                ValidateNormalToken(lookup);
            }
        }

        #region General validation
        private void ValidateNormalToken(TokenLookup lookup)
        {
            // Plain tokens check only these three fields. Value is left out because it is either
            // empty or already known to have no '*'.
            var targetProperty = new List<string>
                                        {
                                            "StandardSpelling",
                                            "StandardAbbreviation",
                                            "PrimaryLanguage"
                                        };
            var propertyValues = RetrievePropertyValues(lookup, targetProperty);
            var invalidValues = ValidateWildcardExistence(propertyValues, true);
             
            if (invalidValues.Count > 0)
            {
                _result.AddError("Normal token contains wildcard characters (*) (" + string.Join(", ", invalidValues) + ").");
            }
        }
        #endregion

        #region Wildcard validation
        private void ValidateWildcardToken(TokenLookup lookup)
        {
            // Value is included so that its own asterisk count, repetition, content and placement
            // are checked along with the standard fields.
            var targetProperty = new List<string>
                                        {
                                            ValueName,
                                            "StandardSpelling",
                                            "StandardAbbreviation",
                                            "PrimaryLanguage"
                                        };
            var propertyValues = RetrievePropertyValues(lookup, targetProperty);
            var invalidValues = ValidateWildcardExistence(propertyValues, false);

            // This error does not stop the checks. Each later check returns on its first failure,
            // so at most one of those is reported.
            if (invalidValues.Count > 0)
            {
                _result.AddError("Concatenated token does not contains wildcard characters (*) (" + string.Join(", ", invalidValues) + ").");
            }

            invalidValues = ValidateWildcardCount(propertyValues);
 
            if (invalidValues.Count > 0)
            {
                _result.AddError("Concatenated token contains more than 2 wildcard characters (*) (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            invalidValues = ValidateWildcardRepeated(propertyValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Concatenated token contains repeated wildcard characters (*) (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            invalidValues = ValidateWildcardContent(propertyValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Concatenated token contains spaces or wildcard character (*) only (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            // Position runs last, so it is reached only when every field has at most two
            // asterisks, none adjacent, and some content that is not a space.
            invalidValues = ValidateWildcardPosition(lookup, propertyValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Invalid wildcard character (*) position (" + string.Join(", ", invalidValues) + ").");
                return;
            }
        }
        #endregion

        #region Constraint validation
        private void ValidateConstraintToken(TokenLookup lookup)
        {
            var targetProperty = new List<string>
                                        {
                                            ValueName,
                                            "StandardSpelling",
                                            "StandardAbbreviation",
                                            "PrimaryLanguage"
                                        };

            var propertyValues = RetrievePropertyValues(lookup, targetProperty);
            // The matches are built before any check but are used only by the later Match-based
            // steps.
            var matchValues = PrepareConstraintMatchResult(propertyValues);
            var invalidValues = ValidateConstraintBracketClosed(propertyValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Insufficient opening or closing curly braces (\"{\" or \"}\") (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            invalidValues = ValidateConstraintBracketCount(propertyValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Constraint token contains too many curly braces, curly braces must be less than or equals to 2 pairs (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            invalidValues = ValidateConstraintRepeatedCurlyBraces(propertyValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Constraint token contains repeated curly braces (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            // All four fields are joined only to learn whether any of them has an asterisk; a '*'
            // next to a brace counts as an error only then.
            string concatenatedTokens = lookup.Value + lookup.StandardAbbreviation + lookup.StandardSpelling + lookup.PrimaryLanguage;

            invalidValues = ValidateWildCharAndConstraintPosition(propertyValues);

            if (concatenatedTokens.Contains("*") && invalidValues.Count > 0)
            {
                _result.AddError("Invalid position for wildcard and constraint token (" + 
                    string.Join(", ", invalidValues) + ").");
                return;
            }

            invalidValues = ValidateConstraintPosition(propertyValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Invalid constraint ({<tokenType>}) position (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            invalidValues = ValidateConstraintContent(matchValues);

            if (invalidValues.Count > 0)
            {
                // Unlike the checks around it, this error does not return, so the count, type and
                // cross-field checks still run and may add more errors.
                _result.AddError("Constraint token contains spaces or constraints only (" + string.Join(", ", invalidValues) + ").");
            }

            invalidValues = ValidateConstraintCount(matchValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Constraint token contains more than one prefix or suffix constraints (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            // Each type must name a configured token definition other than the six names removed
            // in the constructor.
            invalidValues = ValidateConstraintType(matchValues, _validContraintTokenTypes);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Invalid constraint token types (" + string.Join(", ", invalidValues) + ").");
                return;
            }

            // Runs last: it compares every field's constraints with those of Value once the
            // per-field count and type checks have passed.
            invalidValues = ValidateConstraintTypeAndPositionAcrossTokenLookup(matchValues);

            if (invalidValues.Count > 0)
            {
                _result.AddError("Constraint tokens do not contain same constraint or position (" + 
                    string.Join(", ", invalidValues) + ").");
                return;
            }
        }
        #endregion
    }
}

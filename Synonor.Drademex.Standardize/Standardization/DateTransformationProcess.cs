/*
 * Rewrites date lines of a transaction into a rule-defined output layout and records their day,
 * month, year and weekday as separate atomic components. DoExecute picks a rule for each
 * explicitly classified line whose classification has rules. It prefers the rule matching the
 * spotted country's Iso3, falls back to the rule with an empty Iso3, and passes the chosen rule to
 * TransformLine. TransformLine parses the line with the rule's input format, overwrites the line
 * content, and adds four components named after the classification. DateTransformationRule
 * normalises and validates its formats when constructed, and every step writes to one log helper
 * that PostExecute saves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class DateTransformationProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DateTransformationProcess));
        /// <summary>
        /// Per-instance log buffer filled by DoExecute and TransformLine; it is only written out in
        /// PostExecute.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(DateTransformationProcess), _log);

        internal override IStandardizeWorkInProgress DoExecute(
            INonContextResource nonContextResource,
            IConfiguration configuration,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            // With no rules at all the work in progress is returned unchanged and neither the
            // applied nor the failed event is raised.
            if (nonContextResource.DateTransformationRules.Count() < 1)
            {
                _logHelper.AppendLine("No date transformation rules found.");
                return workInProgress;
            }

            var dateClassifications = nonContextResource
                .DateTransformationRules
                .Select(x => x.ClassificationName)
                .Distinct();

            // Only lines with an explicit classification are considered; the query is lazy, so
            // Count and the loop each evaluate it against the matrix.
            var dateLines = workInProgress
                .GetLineProbabilityMatrix()
                .Where(line => line.IsExplicitClassification &&
                               dateClassifications.Contains(line.Classification));

            if (dateLines.Count() < 1)
            {
                _logHelper.AppendLine("No date lines found.");
                return workInProgress;
            }

            var transformed = false;
            foreach (var line in dateLines)
            {
                DateTransformationRule rule = null;
                var lineClassification = line.Classification;

                // Lookup order: a rule matching both the classification and the spotted country's
                // Iso3 wins; otherwise the default rule is used, whose Iso3 is empty because the
                // four-argument rule constructor sets it so.
                if (workInProgress.CountrySpotted != null)
                {
                    rule = nonContextResource
                        .DateTransformationRules
                        .FirstOrDefault(x => x.ClassificationName.Equals(lineClassification) &&
                                             x.Iso3.Equals(workInProgress.CountrySpotted.Iso3));
                }

                if (rule == null)
                {
                    rule = nonContextResource
                        .DateTransformationRules
                        .FirstOrDefault(x => x.ClassificationName.Equals(lineClassification) &&
                                             string.IsNullOrEmpty(x.Iso3));

                    if (rule == null)
                    {
                        // A classification with only country rules and no default fails the whole
                        // process as soon as a line from another country, or with no spotted
                        // country, is met.
                        throw new StandardizeException(
                            "Date transformation failed. Default date transformation rule for " +
                            lineClassification + " not found.");
                    }
                }

                if (TransformLine(rule, line, workInProgress))
                {
                    transformed = true;
                }
            }

            // One event is raised per run, not per line: Applied if at least one line parsed,
            // Failed only if every date line failed to parse.
            if (transformed)
            {
                _logHelper.AppendEventNumber(Event.AppliedDateTransformation);
                AddEvent(Event.AppliedDateTransformation, nonContextResource, transactionInput, workInProgress);
            }
            else
            {
                _logHelper.AppendEventNumber(Event.FailedDateTransformation);
                AddEvent(Event.FailedDateTransformation, nonContextResource, transactionInput, workInProgress);
            }

            return workInProgress;
        }

        internal override void PostExecute(
            INonContextResource nonContextResource,
            IConfiguration configuration,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            // Saves the lines gathered during DoExecute before the base class post-processing
            // runs.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Turns a run of three or more 'd' into "dd" and of three or more 'y' into "yyyy", e.g.
        /// "ddd.MM.yyy" becomes "dd.MM.yyyy". Counting every character equals the run length only
        /// because a rule format holds one run per letter. Runs of 'M' are kept, so "MMM" still
        /// formats as an abbreviated month name.
        /// </summary>
        private static string CleanDateFormat(string orignalFormat)
        {
            var numberOfDayCharacters = orignalFormat.Count(x => x.Equals('d'));
            var numberOfYearCharacters = orignalFormat.Count(x => x.Equals('y'));
            if (numberOfDayCharacters > 2)
            {
                orignalFormat = orignalFormat.Replace(new string('d', numberOfDayCharacters), "dd");
            }

            if (numberOfYearCharacters > 2)
            {
                orignalFormat = orignalFormat.Replace(new string('y', numberOfYearCharacters), "yyyy");
            }

            return orignalFormat;
        }

        /// <summary>
        /// A single 'd' needs the "%d" form because "d" alone is the .NET short-date standard
        /// format; day 5 gives "5" here and "05" for two or more 'd'. Empty when the output format
        /// has no day.
        /// </summary>
        private static string GetDayValue(DateTime date, string outputFormat)
        {
            var dayCount = outputFormat.Count(x => x.Equals('d'));
            if (dayCount < 1)
            {
                return string.Empty;
            }

            if (dayCount == 1)
            {
                return date.ToString("%d", CultureInfo.InvariantCulture);
            }

            return date.ToString("dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Month width follows the output format: one 'M' gives "3", "MM" gives "03", and "MMM" and
        /// "MMMM" give invariant English names such as "Mar" and "March".
        /// </summary>
        private static string GetMonthValue(DateTime date, string outputFormat)
        {
            var monthCount = outputFormat.Count(x => x.Equals('M'));
            if (monthCount < 1)
            {
                return string.Empty;
            }

            if (monthCount == 1)
            {
                return date.ToString("%M", CultureInfo.InvariantCulture);
            }

            var mCode = new string('M', monthCount);
            return date.ToString(mCode, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One or two 'y' yield a two-digit year and three or more a four-digit year.
        /// </summary>
        private static string GetYearValue(DateTime date, string outputFormat)
        {
            var yearCount = outputFormat.Count(x => x.Equals('y'));
            if (yearCount < 1)
            {
                return string.Empty;
            }

            return yearCount < 3
                ? date.ToString("yy", CultureInfo.InvariantCulture)
                : date.ToString("yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The weekday is only reported when the input format has all of y, M and d;
        /// DayOfWeek.ToString gives the English enum name, e.g. "Thursday".
        /// </summary>
        private static string GetDayOfWeek(DateTime date, string inputFormat)
        {
            if (!inputFormat.Contains("y") ||
                !inputFormat.Contains("M") ||
                !inputFormat.Contains("d"))
            {
                return string.Empty;
            }

            return date.DayOfWeek.ToString();
        }

        /// <summary>
        /// Returns false and leaves the line untouched when the content does not match. On success
        /// the line content is replaced in place and four atomic components are added, including
        /// any whose value is empty.
        /// </summary>
        private bool TransformLine(DateTransformationRule rule, LineClassificationNode line, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendLineFormat("Line {0}: \"{1}\"", line.LineNumber, line.LineContent)
                .AppendLine(" Transform Rule")
                .AppendLineFormat("  - Classification Name: {0}", rule.ClassificationName)
                .AppendLineFormat("  - Input Format: {0}", rule.InputFormat)
                .AppendLineFormat("  - Output Format: {0}", rule.OutputFormat)
                .AppendLineFormat("  - ISO: {0}", rule.Iso3)
                .AppendLineFormat("  - Century Break: {0}", rule.CenturyBreak);

            var inputDateFormat = CleanDateFormat(rule.InputFormat);
            // A CultureInfo built from the invariant name is writable, unlike
            // CultureInfo.InvariantCulture, so its calendar's TwoDigitYearMax can be set.
            var cultureInfo = new CultureInfo(CultureInfo.InvariantCulture.Name);

            if (inputDateFormat.Count(x => x.Equals('y')) < 3)
            {
                // Maps two-digit years into the century given by CenturyBreak: 20 gives 1999, so
                // "98" parses as 1998 and "05" as 1905; 21 gives 2099, so "05" becomes 2005.
                cultureInfo.Calendar.TwoDigitYearMax = ((rule.CenturyBreak - 1) * 100) + 99;
            }

            // Exact match with DateTimeStyles.None: surrounding spaces or a different separator
            // make the line fail. Example: format "dd/MM/yy", century break 20 and content
            // "05/03/98" parse to day 5, month 3, year 1998.
            if (!DateTime.TryParseExact(line.LineContent, inputDateFormat,
                    cultureInfo, DateTimeStyles.None, out DateTime date))
            {
                _logHelper.AppendLineFormat("Line {0} content does not match input format.", line.LineNumber);
                return false;
            }

            // Clean up output format.
            var outputDateFormat = CleanDateFormat(rule.OutputFormat);

            // Continuing the example, output format "yyyy-MM-dd" turns the line into "1998-03-05",
            // and the components become Day "05", Month "03", Year "1998" and DayOfWeek
            // "Thursday".
            line.LineContent = date.ToString(outputDateFormat, CultureInfo.InvariantCulture);
            _logHelper.AppendLineFormat(" Formatted Line Content: \"{0}\"", line.LineContent);

            var dayAtomicName = rule.ClassificationName + ".Day";
            var monthAtomicName = rule.ClassificationName + ".Month";
            var yearAtomicName = rule.ClassificationName + ".Year";
            var dayOfWeekAtomicName = rule.ClassificationName + ".DayOfWeek";

            var dayValue = GetDayValue(date, outputDateFormat);
            var monthValue = GetMonthValue(date, outputDateFormat);
            var yearValue = GetYearValue(date, outputDateFormat);
            // The weekday uses the raw input format, while the other parts use the cleaned output
            // format.
            var dayOfWeekValue = GetDayOfWeek(date, rule.InputFormat);

            AddAtomicComponent(workInProgress, dayAtomicName, dayValue);
            AddAtomicComponent(workInProgress, monthAtomicName, monthValue);
            AddAtomicComponent(workInProgress, yearAtomicName, yearValue);
            AddAtomicComponent(workInProgress, dayOfWeekAtomicName, dayOfWeekValue);

            _logHelper.AppendLine();

            return true;
        }

        private void AddAtomicComponent(IStandardizeWorkInProgress workInProgress, string name, string value)
        {
            _logHelper.AppendLineFormat("  - Set Atomic Component {0}: \"{1}\"", name, value);
            workInProgress.AddAtomicComponents(new ClassifiedLineItem(name, value));
        }
    }

    /// <summary>
    /// Date rule holding a classification name, input and output patterns, an optional three-letter
    /// country code, and a century break used to expand two-digit years; all are set only in the
    /// constructors.
    /// </summary>
    public class DateTransformationRule
    {
        private static readonly char[] ValidSeparators = { '.', '-', '/', ' ' };
        private static readonly char[] ValidCharacters = { 'd', 'M', 'y' };
        private const string Default = "DEFAULT";

        private string _inputFormat;
        private string _outputFormat;

        /// <summary>
        /// Chains to the four-argument constructor first, so the format and century checks run
        /// before Iso3 is validated and replaces the empty default.
        /// </summary>
        public DateTransformationRule(
            string classificationName,
            string inputFormat,
            string outputFormat,
            string iso3,
            int centuryBreak)
            : this(classificationName, inputFormat, outputFormat, centuryBreak)
        {
            if (string.IsNullOrEmpty(iso3))
            {
                throw new ArgumentNullException(nameof(iso3));
            }

            if (!iso3.Length.Equals(3))
            {
                throw new ArgumentException("Iso must consist of the standard 3 characters format.", nameof(iso3));
            }

            Iso3 = iso3;
        }

        /// <summary>
        /// Creates a default rule: its empty Iso3 is what DoExecute uses to find the fallback rule
        /// for a classification.
        /// </summary>
        public DateTransformationRule(
            string classificationName,
            string inputFormat,
            string outputFormat,
            int centuryBreak)
        {
            if (string.IsNullOrEmpty(classificationName))
            {
                throw new ArgumentNullException(nameof(classificationName));
            }

            if (string.IsNullOrEmpty(inputFormat))
            {
                throw new ArgumentNullException(nameof(inputFormat));
            }

            if (string.IsNullOrEmpty(outputFormat))
            {
                throw new ArgumentNullException(nameof(outputFormat));
            }

            // Keeping CenturyBreak in 1..100 keeps TwoDigitYearMax between 99 and 9999.
            if (centuryBreak < 1 || centuryBreak > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(centuryBreak),
                    "Century Break must be centuries defined between 1 and 100.");
            }

            Iso3 = string.Empty;
            ClassificationName = classificationName;
            InputFormat = inputFormat;
            OutputFormat = outputFormat;
            CenturyBreak = centuryBreak;
        }

        /// <summary>
        /// Century of today's year, counting a year ending in 00 as the last of its century:
        /// year/100, plus one unless the year is an exact multiple of 100.
        /// </summary>
        public static int GetCurrentCentury
        {
            get
            {
                var year = DateTime.Today.Year;
                var centuary = year / 100;
                if ((year % 100) > 0)
                {
                    centuary++;
                }

                return centuary;
            }
        }

        public string ClassificationName { get; private set; }

        public string InputFormat
        {
            get { return _inputFormat; }
            // Converts D and Y to lower case and m to upper case before validating, so
            // "DD/mm/YYYY" is stored as "dd/MM/yyyy"; an invalid pattern throws
            // StandardizeException out of the constructor.
            private set
            {
                _inputFormat = ConvertToDateTimeFormat(value);
                var charArray = _inputFormat.ToArray();

                CheckInvalidCharacters(charArray);
                CheckInvalidDateFormat(charArray);
            }
        }

        public string OutputFormat
        {
            get { return _outputFormat; }
            private set
            {
                _outputFormat = ConvertToDateTimeFormat(value);
                var charArray = _outputFormat.ToArray();

                CheckInvalidCharacters(charArray);
                CheckInvalidDateFormat(charArray);
            }
        }

        public string Iso3 { get; private set; }

        public int CenturyBreak { get; private set; }

        /// <summary>
        /// Except works on distinct characters, so any character outside the separators and d, M,
        /// y, such as ':' or 'h', throws.
        /// </summary>
        private static void CheckInvalidCharacters(char[] charArray)
        {
            var exceptCount = charArray
                .Except(ValidSeparators)
                .Except(ValidCharacters)
                .Count();

            if (exceptCount.Equals(0))
            {
                return;
            }

            throw new StandardizeException(
                "Engine only support empty space or the following type of separators: '.', '/', '-'.");
        }

        /// <summary>
        /// Walks the pattern run by run, and each letter must form exactly one run: "dd-MM-dd"
        /// throws because 'd' appears again. Exactly three distinct letters are required.
        /// Separators are skipped and need not be present, so "ddMMyy" passes.
        /// </summary>
        private static void CheckInvalidDateFormat(char[] charArray)
        {
            var length = charArray.Length;
            if (length < 4)
            {
                throw new StandardizeException("Date format must be at least 4 characters.");
            }

            if (ValidSeparators.Contains(charArray[0]) ||
                ValidSeparators.Contains(charArray[length - 1]))
            {
                throw new StandardizeException("Date format should not start or end with a separator.");
            }

            var validCharacters = new List<char>();
            for (var i = 0; length > i; i++)
            {
                var c = charArray[i];
                if (ValidSeparators.Contains(c))
                {
                    continue;
                }

                if (validCharacters.Contains(c))
                {
                    throw new StandardizeException(
                        "Invalid string format. Strings should only contain a day(d), month(M) and year(y).");
                }

                validCharacters.Add(c);

                // Skips the rest of the current run so that "yyyy" counts as one letter.
                while (length > i + 1)
                {
                    if (!c.Equals(charArray[i + 1]))
                    {
                        break;
                    }

                    i++;
                }
            }

            if (validCharacters.Count.Equals(3))
            {
                return;
            }

            throw new StandardizeException(
                "Invalid string format. Strings should only contain a day(d), month(M) and year(y).");
        }

        /// <summary>
        /// Because of this case mapping, a pattern cannot express minutes ('m').
        /// </summary>
        private static string ConvertToDateTimeFormat(string value)
        {
            value = value.Replace('D', 'd');
            value = value.Replace('m', 'M');
            value = value.Replace('Y', 'y');
            return value;
        }
    }
}

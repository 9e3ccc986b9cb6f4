namespace Synonor.Drademex.Standardize.Report
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Xml;
    using System.Xml.Xsl;

    using Synonor.Drademex.Standardize.Model;

    /// <summary>
    /// Turns XML results into HTML files, either from a stylesheet path or from one of the
    /// stylesheets embedded as manifest resources.
    /// </summary>
    internal static class ReportGenerator
    {
        /// <summary>
        /// Generates the HTML report.
        /// </summary>
        /// <param name="reportStyleSheetFilePath">The report style sheet file path.</param>
        /// <param name="xmlFilePath">The XML file path.</param>
        /// <param name="reportFilePath">The report file path.</param>
        internal static void GenerateHtmlReport(string reportStyleSheetFilePath, string xmlFilePath, string reportFilePath)
        {
            try
            {
                XslCompiledTransform xsl = new XslCompiledTransform();
                xsl.Load(reportStyleSheetFilePath);
                xsl.Transform(xmlFilePath, reportFilePath);
            }
            catch (XsltException)
            {
                // Any XSLT failure, whether in loading or transforming, is rethrown carrying only
                // the stylesheet path, so the original exception and its line details are not
                // passed on.
                throw new XsltException(reportStyleSheetFilePath);
            }
        }

        /// <summary>
        /// Generates the unique file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="startInteger">The start integer.</param>
        /// <returns>A path that does not exist with the file name generated from the arguments.</returns>
        internal static string GetUniqueFilePath(string filePath, string fileName, string extension, int startInteger)
        {
            // Any extension on the given file name is replaced, so "report.xml" with extension
            // "html" becomes "report.html".
            fileName = Path.GetFileNameWithoutExtension(fileName) + "." + extension;
            string result = Path.Combine(filePath, fileName);
            // If the directory does not exist yet, nothing can collide, so the plain combined path
            // is returned unchanged.
            if (!Directory.Exists(filePath))
            {
                return result;
            }
            if (File.Exists(result))
            {
                // The counter is incremented before its first use, so with a start of 0 the first
                // candidate is suffixed with 1.
                int counter = startInteger;
                while (File.Exists(result))
                {
                    counter++;
                    string sourceFileName = Path.GetFileNameWithoutExtension(result);
                    int containsUnderscore = sourceFileName.LastIndexOf("_", StringComparison.OrdinalIgnoreCase);
                    string reNamedFile = string.Empty;
                    // An underscore past position 0 is treated as a suffix separator and
                    // everything after it is replaced. For example "report_3" becomes "report_4",
                    // but "my_report" also becomes "my_1" on its first collision.
                    if (containsUnderscore > 0)
                    {
                        reNamedFile = sourceFileName.Substring(0, containsUnderscore + 1) + counter + "." + extension;
                    }
                    else
                    {
                        // This branch runs when there is no underscore, or when it sits at index
                        // 0; "report" becomes "report_1".
                        reNamedFile = sourceFileName + "_" + counter + "." + extension;
                    }

                    result = Path.Combine(filePath, reNamedFile);
                }
            }

            return result;
        }

        /// <summary>
        /// Generates the unique file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="extension">The ext.</param>
        /// <returns>A path that does not exist with the file name generated from the arguments.</returns>
        internal static string GetUniqueFilePath(string filePath, string fileName, string extension)
        {
            return GetUniqueFilePath(filePath, fileName, extension, 0);
        }

        /// <summary>
        /// Gets the default XSLT.
        /// </summary>
        /// <param name="xsltType">Type of the XSLT.</param>
        /// <returns>
        /// The path to an Xml report Stylesheet that is embedded in the standardize DLL 
        /// object.
        /// </returns>
        internal static string GetDefaultXSLT(DefaultXslt xsltType)
        {
            // GetTempFileName creates an empty file on disk. The caller receives this path and is
            // responsible for the file afterwards.
            string tempFilePath = Path.GetTempFileName();
            string stylesheet = string.Empty;
            switch (xsltType)
            {
                case DefaultXslt.PatternAnalysis:
                    stylesheet = "PatternStyleSheet.xslt";
                    break;

                case DefaultXslt.EventSampling:
                    stylesheet = "EventSamplingStyleSheet.xslt";
                    break;

                case DefaultXslt.FormatEventSampling:
                    stylesheet = "FormatEventSamplingStyleSheet.xslt";
                    break;

                case DefaultXslt.FormatCountrySampling:
                    stylesheet = "FormatCountrySamplingStyleSheet.xslt";
                    break;
            }

            // The resource name is the namespace prefix plus the file name. An enum value without
            // a case leaves the name as just the prefix, so no stream is found.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Synonor.Drademex.Standardize." + stylesheet))
            using (StreamReader reader = new StreamReader(stream))
            {
                string result = reader.ReadToEnd();
                using (StreamWriter writer = new StreamWriter(tempFilePath))
                {
                    // WriteLine appends a trailing newline after the stylesheet text.
                    writer.WriteLine(result);
                }
            }

            return tempFilePath;
        }

        /// <summary>
        /// Generates the HTML report.
        /// </summary>
        /// <param name="xsltFilePath">The style sheet file path.</param>
        /// <param name="xmlFilePath">The XML file path.</param>
        /// <param name="outputPath">The output path.</param>
        /// <param name="outputFile">The output file.</param>
        /// <returns>
        /// The path to the report that was written.
        /// </returns>
        /// <exception cref="System.IO.FileNotFoundException">
        /// The <paramref name="xsltFilePath"/> is not the path to an xslt file or a directory.
        /// </exception>
        internal static string GenerateHtmlReport(string xsltFilePath, string xmlFilePath, string outputPath, string outputFile)
        {
            string outputFilePath = string.Empty;
            // Both inputs are checked before the output directory is created, so a missing input
            // never leaves a new empty directory behind.
            if (!File.Exists(xsltFilePath))
            {
                throw new FileNotFoundException(xsltFilePath);
            }

            if (!File.Exists(xmlFilePath))
            {
                throw new FileNotFoundException(xmlFilePath);
            }

            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }

            // The report never overwrites an existing file; it is written to the next free "_N"
            // name instead.
            outputFilePath = GetUniqueFilePath(outputPath, outputFile, "html");
            GenerateHtmlReport(xsltFilePath, xmlFilePath, outputFilePath);

            return outputFilePath;
        }

        /// <summary>
        /// Using the <see cref="System.Security.SecurityElement"/> escape method, cleans the content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>Original text escaped of bad characters.</returns>
        internal static string XmlEscapeAndClean(string content)
        {
            // The text is escaped first and then every character that is not a valid XML character
            // becomes '_'. Surrogate halves fail the per-character test, so characters outside the
            // BMP come out as "__".
            return new string(SecurityElement.Escape(content).Select(ch => XmlConvert.IsXmlChar(ch) ? ch : '_').ToArray());
        }
    }
}

/*
 * Plain record of one country's probability for a line and its probability type; ToString formats
 * the values with the invariant culture.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
    internal class LineCountryProbability
    {
        public string CountryCode { get; set; }
        public int Probability { get; set; }
        public int Line { get; set; }
        public CountryProbabilityType ProbabilityType { get; set; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "CountryCode:{0}, Probability:{1}, Line:{2}, ProbabilityType:{3} ", CountryCode, Probability, Line, ProbabilityType);
            return sb.ToString();
        }
    }
}

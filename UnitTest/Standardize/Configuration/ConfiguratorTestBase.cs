using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Configuration;
using Synonor.Drademex.Standardize.Standardization;

namespace UnitTest.Standardize.Configuration
{
    /// <summary>
    /// A Configurator on a knowledgebase of the test's own; a change is read back by a new
    /// Configurator or the engine on the same folder.
    /// </summary>
    public abstract class ConfiguratorTestBase
    {
        protected string Folder { get; private set; }

        internal Configurator Configurator { get; private set; }

        [TestInitialize]
        public void OpenConfigurator()
        {
            Folder = Knowledgebase.BuildNew();
            Configurator = new Configurator(Knowledgebase.OpenProvider(Folder));
        }

        internal Configurator Reopen()
        {
            return new Configurator(Knowledgebase.OpenProvider(Folder));
        }

        /// <summary>
        /// Standardises the lines with GBR as the session's default country.
        /// </summary>
        protected IStandardizeResult Standardize(params string[] lines)
        {
            return StandardizeHinted(string.Empty, lines);
        }

        /// <summary>
        /// Standardises the lines, each hinted with the classification, with GBR as the session's
        /// default country.
        /// </summary>
        protected IStandardizeResult StandardizeHinted(string classification, params string[] lines)
        {
            using (StandardizeSession session = Knowledgebase.CreateEngine(Folder).CreateSession())
            {
                session.SetDefaultCountry("GBR");
                StandardizeTransaction transaction = session.CreateTransaction();
                foreach (string line in lines)
                {
                    transaction.AddLine(line, classification);
                }

                return transaction.Process();
            }
        }
    }
}

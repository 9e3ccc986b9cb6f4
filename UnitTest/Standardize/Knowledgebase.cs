using System;
using System.Collections.Specialized;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Configuration;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Knowledgebase;
using Synonor.Drademex.Standardize.Model;

namespace UnitTest.Standardize
{
    /// <summary>
    /// The knowledgebase that the project ships, built once for the test run into a temporary
    /// folder.
    /// </summary>
    [TestClass]
    public static class Knowledgebase
    {
        private static string _root;

        public static string Folder { get; private set; }

        [AssemblyInitialize]
        public static void Build(TestContext context)
        {
            _root = Path.Combine(Path.GetTempPath(), "kb-" + Guid.NewGuid().ToString("N"));
            Folder = BuildNew();

            // The knowledgebase that the test project's configuration names, for the code that
            // opens DalProviderManager.Provider; it also holds the country and the language that
            // the first commit's tests name.
            string configured = Path.Combine(AppContext.BaseDirectory, "kb");
            if (Directory.Exists(configured))
            {
                Directory.Delete(configured, true);
            }

            KnowledgebaseBuilder.Build(configured);
            var configurator = new Configurator(OpenProvider(configured));
            configurator.CreateCountry(new Country("USA"));
            configurator.CreateLanguage(new Language("english"));
        }

        /// <summary>
        /// Gives the country USA and the language english of the configured knowledgebase empty
        /// name-manipulation containers of their own, which the first commit's tests plant their
        /// rules in; called before each of those tests, so none depends on what another saved.
        /// </summary>
        public static void GiveNameManipulationContainers()
        {
            var configurator = new Configurator();
            CountryConfiguration country = configurator.GetCountryConfiguration("USA");
            LanguageConfiguration language = configurator.GetLanguageConfiguration("english");
            country.AddNameManipulationContainer(new ManipulationContainer());
            language.AddNameManipulationContainer(new ManipulationContainer());
            using (ITransaction transaction = DalProviderManager.Provider.BeginTransaction())
            {
                DalProviderManager.Provider.SaveCountryConfiguration(country);
                DalProviderManager.Provider.SaveLanguageConfiguration(language);
                transaction.Commit();
            }
        }

        [AssemblyCleanup]
        public static void Delete()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds a knowledgebase of its own, for a test that changes it.
        /// </summary>
        public static string BuildNew()
        {
            string folder = Path.Combine(_root, Guid.NewGuid().ToString("N"));
            KnowledgebaseBuilder.Build(folder);
            return folder;
        }

        /// <summary>
        /// Opens the knowledgebase in the given folder as a caller of the library does.
        /// </summary>
        public static DalBinaryProvider OpenProvider(string folder)
        {
            var provider = new DalBinaryProvider();
            provider.Initialize("BinaryProvider", new NameValueCollection { { "FilePath", folder } });
            return provider;
        }

        public static StandardizeEngine CreateEngine()
        {
            return CreateEngine(Folder);
        }

        public static StandardizeEngine CreateEngine(string folder)
        {
            DalBinaryProvider provider = OpenProvider(folder);
            var engine = new StandardizeEngine(provider);
            provider.Context = engine.EngineContext;
            return engine;
        }
    }
}

using System;
using System.Collections.Specialized;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Knowledgebase;

namespace UnitTest.Standardize
{
    /// <summary>
    /// The knowledgebase that the project ships, built once for the test run into a temporary
    /// folder.
    /// </summary>
    [TestClass]
    public static class Knowledgebase
    {
        public static string Folder { get; private set; }

        [AssemblyInitialize]
        public static void Build(TestContext context)
        {
            Folder = Path.Combine(Path.GetTempPath(), "kb-" + Guid.NewGuid().ToString("N"));
            KnowledgebaseBuilder.Build(Folder);
        }

        [AssemblyCleanup]
        public static void Delete()
        {
            Directory.Delete(Folder, true);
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
            DalBinaryProvider provider = OpenProvider(Folder);
            var engine = new StandardizeEngine(provider);
            provider.Context = engine.EngineContext;
            return engine;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Knowledgebase;
using Synonor.Drademex.Standardize.Standalone;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;

namespace UnitTest.Standalone
{
    /// <summary>
    /// The server as the program builds it: CreateServer with its settings, over a knowledgebase
    /// built for the run, called through the generated client over loopback.
    /// </summary>
    [TestClass]
    public class ServerTests
    {
        private const string ConfigTemplate = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""Standardization"">
      <section name=""StandardizationDalProvider"" type=""Synonor.Drademex.Standardize.Configuration.DalProviderConfiguration, Synonor.Drademex.Standardize"" />
      <section name=""ThriftServer"" type=""System.Configuration.NameValueSectionHandler, System.Configuration.ConfigurationManager"" />
    </sectionGroup>
  </configSections>
  <Standardization>
    <StandardizationDalProvider default=""BinaryProvider"">
      <providers>
        <add name=""BinaryProvider"" type=""Synonor.Drademex.Standardize.Dal.DalBinaryProvider"" FilePath=""{0}"" />
      </providers>
    </StandardizationDalProvider>
    <ThriftServer>
      <add key=""hostIp"" value=""{1}"" />
      <add key=""port"" value=""{2}"" />
      <add key=""defaultCountryInfluence"" value=""{3}"" />
    </ThriftServer>
  </Standardization>
</configuration>";

        private static string _folder;
        private static string _configFile;
        private static int _port;
        private static TServer _server;
        private static CancellationTokenSource _cancellation;
        private static Task _serverTask;

        [ClassInitialize]
        public static void StartServer(TestContext context)
        {
            _folder = Path.Combine(Path.GetTempPath(), "standalone-" + Guid.NewGuid().ToString("N"));
            KnowledgebaseBuilder.Build(Path.Combine(_folder, "kb"));
            // The settings go to the file that this process's configuration is read from.
            _configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WriteSettings("127.0.0.1", _port.ToString(), "50");

            _server = DrademexInitialize.CreateServer();
            _cancellation = new CancellationTokenSource();
            _serverTask = _server.RunAsync(_cancellation.Token);
        }

        [ClassCleanup]
        public static void StopServer()
        {
            _cancellation.Cancel();
            _serverTask.Wait(TimeSpan.FromSeconds(10));
            Directory.Delete(_folder, true);
            File.Delete(_configFile);
        }

        [TestMethod]
        public void TestServiceAnswers()
        {
            using (var client = Connect())
            {
                client.testService();
            }
        }

        [TestMethod]
        public void StandardiseReturnsTheStandardisedRecord()
        {
            List<StandardizeResult> results;
            using (var client = Connect())
            {
                results = client.standardise(new List<StandardizeField>
                {
                    Field("Mr John Smith", StandardizeDataType.Name),
                    Field("Acme Ltd", StandardizeDataType.Company),
                    Field("10 Downing Street", StandardizeDataType.PremiseAndStreet),
                    Field("London", StandardizeDataType.Locality),
                    Field("SW1A 2AA", StandardizeDataType.Postcode),
                    Field("GBR", StandardizeDataType.Country)
                });
            }

            AssertResult(results, StandardizeResultDataType.Title, "PRECASED=Mr", "FULL=MISTER", "CASE_ADJUSTED_FULL=Mister");
            AssertResult(results, StandardizeResultDataType.Forenames, "PRECASED=John");
            AssertResult(results, StandardizeResultDataType.Surname, "PRECASED=Smith");
            AssertResult(results, StandardizeResultDataType.Company, "PRECASED=Acme Ltd");
            AssertResult(results, StandardizeResultDataType.BuildingNumber, "PRECASED=10");
            AssertResult(results, StandardizeResultDataType.MajorStreetDescription, "PRECASED=Downing");
            AssertResult(results, StandardizeResultDataType.MajorStreetType, "PRECASED=Street", "FULL=STREET", "CASE_ADJUSTED_FULL=Street");
            AssertResult(results, StandardizeResultDataType.Locality, "PRECASED=London", "FULL=London");
            AssertResult(results, StandardizeResultDataType.Postcode, "PRECASED=SW1A 2AA");
            AssertResult(results, StandardizeResultDataType.Province, "FULL=Greater London", "Derived=Greater London");
            AssertResult(results, StandardizeResultDataType.Country, "PRECASED=GBR");
            AssertResult(results, StandardizeResultDataType.Country, "PRECASED=United Kingdom");
            AssertResult(results, StandardizeResultDataType.CountryIso3, "PRECASED=GBR");
        }

        [TestMethod]
        public void StandardiseToleratesWhatTheHandlerChecks()
        {
            using (var client = Connect())
            {
                // Lines of the Address type, which the engine classifies itself, and a country code
                // that the knowledgebase does not know, which only raises an event: the record is
                // still answered.
                var results = client.standardise(new List<StandardizeField>
                {
                    Field("10 Downing Street", StandardizeDataType.Address),
                    Field("London", StandardizeDataType.Address),
                    Field("XYZ", StandardizeDataType.Country)
                });
                Assert.AreNotEqual(0, results.Count);

                Assert.AreEqual(0, client.standardise(new List<StandardizeField>()).Count);
            }
        }

        [TestMethod]
        public void CreateServerRefusesBadSettings()
        {
            try
            {
                StringAssert.Contains(CreateServerError("127.0.0.1", "70000", "50"), "port number is not valid");
                StringAssert.Contains(CreateServerError("127.0.0.1", "http", "50"), "port number is not valid");
                StringAssert.Contains(CreateServerError("localhost-ip", "9090", "50"), "IP Address is not valid");
                StringAssert.Contains(CreateServerError("127.0.0.1", "9090", "fifty"), "Unable to convert value to integer");
                StringAssert.Contains(CreateServerError("127.0.0.1", "9090", "1001"), "Value must be between 0-1000");
            }
            finally
            {
                WriteSettings("127.0.0.1", _port.ToString(), "50");
            }
        }

        private static string CreateServerError(string host, string port, string influence)
        {
            WriteSettings(host, port, influence);
            var error = Assert.ThrowsExactly<Exception>(() => DrademexInitialize.CreateServer());
            return error.Message;
        }

        private static void WriteSettings(string host, string port, string influence)
        {
            File.WriteAllText(_configFile, string.Format(ConfigTemplate, Path.Combine(_folder, "kb"), host, port, influence));
            ConfigurationManager.RefreshSection("Standardization/ThriftServer");
            ConfigurationManager.RefreshSection("Standardization/StandardizationDalProvider");
        }

        private static DRADEMEXStandardize.Client Connect()
        {
            var socket = new TSocket("127.0.0.1", _port);
            socket.Open();
            return new DRADEMEXStandardize.Client(new TBinaryProtocol(socket));
        }

        private static StandardizeField Field(string content, StandardizeDataType dataType)
        {
            return new StandardizeField { Content = content, DataType = dataType };
        }

        private static void AssertResult(List<StandardizeResult> results, StandardizeResultDataType dataType, params string[] expected)
        {
            var contents = results.Where(r => r.DataType == dataType)
                .Select(r => string.Join(", ", r.Content.Select(pair => pair.Key + "=" + pair.Value).OrderBy(entry => entry)));
            CollectionAssert.Contains(contents.ToList(), string.Join(", ", expected.OrderBy(entry => entry)), dataType.ToString());
        }
    }
}

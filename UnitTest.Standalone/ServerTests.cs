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
        /// <summary>
        /// string.Format fills {0} with the knowledgebase folder, {1} host, {2} port and {3}
        /// defaultCountryInfluence. A literal brace added to this text would have to be doubled or
        /// Format throws.
        /// </summary>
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
            // A fresh folder per run, so two runs never share a knowledgebase; cleanup deletes it.
            _folder = Path.Combine(Path.GetTempPath(), "standalone-" + Guid.NewGuid().ToString("N"));
            KnowledgebaseBuilder.Build(Path.Combine(_folder, "kb"));
            // The settings go to the file that this process's configuration is read from.
            _configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            // Port 0 makes the OS pick a free port. The listener is stopped straight away so the
            // server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // CreateServer reads its host, port and influence from configuration, so the file must
            // be written first.
            WriteSettings("127.0.0.1", _port.ToString(), "50");

            _server = DrademexInitialize.CreateServer();
            _cancellation = new CancellationTokenSource();
            // Not awaited: the one server serves every test in the class until cleanup cancels the
            // token.
            _serverTask = _server.RunAsync(_cancellation.Token);
        }

        [ClassCleanup]
        public static void StopServer()
        {
            _cancellation.Cancel();
            // Waits at most ten seconds, so a server slow to stop cannot hold up cleanup past
            // that.
            _serverTask.Wait(TimeSpan.FromSeconds(10));
            Directory.Delete(_folder, true);
            File.Delete(_configFile);
        }

        [TestMethod]
        public void TestServiceAnswers()
        {
            // Each test opens its own connection; disposing the client closes it.
            using (var client = Connect())
            {
                client.testService();
            }
        }

        [TestMethod]
        public void StandardiseReturnsTheStandardisedRecord()
        {
            // Two records that together use every field type, as the engine takes at most ten
            // lines a record.
            List<StandardizeResult> first, second;
            using (var client = Connect())
            {
                // Nine lines, within the engine's ten-line limit.
                first = client.standardise(new List<StandardizeField>
                {
                    Field("Mr John Smith", StandardizeDataType.Name),
                    Field("Acme Ltd", StandardizeDataType.Company),
                    Field("10 Downing St", StandardizeDataType.Address),
                    Field("Whitehall", StandardizeDataType.DoubleDependentLocality),
                    Field("Westminster", StandardizeDataType.Address),
                    Field("London", StandardizeDataType.Locality),
                    Field("Greater London", StandardizeDataType.Province),
                    Field("SW1A 2AA", StandardizeDataType.Postcode),
                    Field("GBR", StandardizeDataType.Country)
                });
                second = client.standardise(new List<StandardizeField>
                {
                    Field("Jane Doe", StandardizeDataType.Name),
                    Field("Sales Director", StandardizeDataType.Position),
                    Field("Marketing", StandardizeDataType.Division),
                    Field("Flat 2 rear", StandardizeDataType.Unclassified),
                    Field("5 High Road", StandardizeDataType.PremiseAndStreet),
                    Field("Westminster", StandardizeDataType.DependentLocality),
                    Field("SW1A 0AA", StandardizeDataType.Postcode)
                });
            }

            AssertResult(first, StandardizeResultDataType.Title, "PRECASED=Mr", "FULL=MISTER", "CASE_ADJUSTED_FULL=Mister");
            AssertResult(first, StandardizeResultDataType.Forenames, "PRECASED=John");
            AssertResult(first, StandardizeResultDataType.Surname, "PRECASED=Smith");
            AssertResult(first, StandardizeResultDataType.Company, "PRECASED=Acme Ltd");
            AssertResult(first, StandardizeResultDataType.BuildingNumber, "PRECASED=10");
            AssertResult(first, StandardizeResultDataType.MajorStreetDescription, "PRECASED=Downing");
            AssertResult(first, StandardizeResultDataType.MajorStreetType, "PRECASED=St", "FULL=STREET", "CASE_ADJUSTED_FULL=Street");
            AssertResult(first, StandardizeResultDataType.DoubleDependentLocality, "PRECASED=Whitehall", "FULL=Whitehall");
            AssertResult(first, StandardizeResultDataType.DependentLocality, "PRECASED=Westminster", "FULL=Westminster");
            AssertResult(first, StandardizeResultDataType.Locality, "PRECASED=London", "FULL=London");
            AssertResult(first, StandardizeResultDataType.Province, "PRECASED=Greater London", "FULL=Greater London");
            AssertResult(first, StandardizeResultDataType.Postcode, "PRECASED=SW1A 2AA");
            AssertResult(first, StandardizeResultDataType.Country, "PRECASED=GBR");
            // Country is asserted twice because the record yields two Country results, one with
            // the code as given and one with the name. AssertResult matches any result of the
            // type, so both can be found.
            AssertResult(first, StandardizeResultDataType.Country, "PRECASED=United Kingdom");
            AssertResult(first, StandardizeResultDataType.CountryIso3, "PRECASED=GBR");

            AssertResult(second, StandardizeResultDataType.Name, "PRECASED=Jane Doe");
            AssertResult(second, StandardizeResultDataType.Forenames, "PRECASED=Jane");
            AssertResult(second, StandardizeResultDataType.Surname, "PRECASED=Doe");
            AssertResult(second, StandardizeResultDataType.Position, "PRECASED=Sales Director");
            AssertResult(second, StandardizeResultDataType.Division, "PRECASED=Marketing");
            AssertResult(second, StandardizeResultDataType.BuildingNumber, "PRECASED=5");
            AssertResult(second, StandardizeResultDataType.MajorStreetDescription, "PRECASED=High");
            AssertResult(second, StandardizeResultDataType.MajorStreetType, "PRECASED=Road", "FULL=ROAD", "CASE_ADJUSTED_FULL=Road");
            AssertResult(second, StandardizeResultDataType.DependentLocality, "PRECASED=Westminster", "FULL=Westminster");
            // Locality and Province were not in the input, so there is no PRECASED entry, only the
            // derived values.
            AssertResult(second, StandardizeResultDataType.Locality, "FULL=London", "Derived=London");
            AssertResult(second, StandardizeResultDataType.Province, "FULL=Greater London", "Derived=Greater London");
            Assert.IsFalse(second.Any(r => r.Content.Values.Contains("Flat 2 rear")), "the line left unclassified is not reported");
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
                // An unknown country code still yields a result.
                Assert.AreNotEqual(0, results.Count);

                // An empty record gives an empty list, not an error.
                Assert.AreEqual(0, client.standardise(new List<StandardizeField>()).Count);
            }
        }

        [TestMethod]
        public void CreateServerRefusesBadSettings()
        {
            // Every case rewrites the shared settings file; the finally block restores valid
            // settings for the tests that follow and for cleanup.
            try
            {
                // 70000 is above the highest TCP port, 65535.
                StringAssert.Contains(CreateServerError("127.0.0.1", "70000", "50"), "port number is not valid");
                StringAssert.Contains(CreateServerError("127.0.0.1", "http", "50"), "port number is not valid");
                StringAssert.Contains(CreateServerError("localhost-ip", "9090", "50"), "IP Address is not valid");
                StringAssert.Contains(CreateServerError("127.0.0.1", "9090", "fifty"), "Unable to convert value to integer");
                // Influence must lie in 0..1000.
                StringAssert.Contains(CreateServerError("127.0.0.1", "9090", "1001"), "Value must be between 0-1000");

                // A server on a port that is already in use fails its task.
                WriteSettings("127.0.0.1", _port.ToString(), "50");
                // The class's server already holds this port, so binding fails. Wait wraps the
                // SocketException in an AggregateException, and ThrowsExactly accepts only that
                // exact type.
                var error = Assert.ThrowsExactly<AggregateException>(() => DrademexInitialize.CreateServer().RunAsync(CancellationToken.None).Wait());
                Assert.IsInstanceOfType<SocketException>(error.InnerException);
            }
            finally
            {
                WriteSettings("127.0.0.1", _port.ToString(), "50");
            }
        }

        private static string CreateServerError(string host, string port, string influence)
        {
            WriteSettings(host, port, influence);
            // ThrowsExactly<Exception> matches only the base Exception type; a subclass such as
            // FormatException fails the assertion.
            var error = Assert.ThrowsExactly<Exception>(() => DrademexInitialize.CreateServer());
            return error.Message;
        }

        private static void WriteSettings(string host, string port, string influence)
        {
            File.WriteAllText(_configFile, string.Format(ConfigTemplate, Path.Combine(_folder, "kb"), host, port, influence));
            // ConfigurationManager caches sections. Without these refreshes the next read would
            // return the values from before the file was rewritten.
            ConfigurationManager.RefreshSection("Standardization/ThriftServer");
            ConfigurationManager.RefreshSection("Standardization/StandardizationDalProvider");
        }

        private static DRADEMEXStandardize.Client Connect()
        {
            // Binary protocol on a plain socket; client and server must agree on protocol and
            // framing or calls fail.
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
            // Each result becomes its key=value pairs sorted and joined. For example,
            // {PRECASED=St, FULL=STREET, CASE_ADJUSTED_FULL=Street} becomes
            // "CASE_ADJUSTED_FULL=Street, FULL=STREET, PRECASED=St". The expected entries are
            // sorted the same way, so pair order does not matter, but a result with an extra or
            // missing key does not match.
            var contents = results.Where(r => r.DataType == dataType)
                .Select(r => string.Join(", ", r.Content.Select(pair => pair.Key + "=" + pair.Value).OrderBy(entry => entry)));
            CollectionAssert.Contains(contents.ToList(), string.Join(", ", expected.OrderBy(entry => entry)), dataType.ToString());
        }
    }
}

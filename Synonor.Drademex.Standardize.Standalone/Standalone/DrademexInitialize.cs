/*
 * Builds a Thrift server for the standardize service from the "Standardization/ThriftServer"
 * config section. It validates the host and port, builds an engine from the DAL provider, and runs
 * a sample address through that engine. It then wraps a handler around the engine and serves it on
 * a threaded server over a TCP listener. Bad settings or an engine failure throw before any server
 * is returned.
 */
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Standardization;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using Thrift.Server;
using Thrift.Transport;

namespace Synonor.Drademex.Standardize.Standalone
{
  public static class DrademexInitialize
  {
    private const string HostSettingName = "hostIp";
    private const string PortSettingName = "port";
    private const string DefaultCountrySettingName = "defaultCountry";
    private const string DefaultCountryInfluenceSettingName = "defaultCountryInfluence";


    public static TServer CreateServer()
    {
      var settings =
        ConfigurationManager.GetSection("Standardization/ThriftServer") as NameValueCollection;

      // A missing section, host key or port key throws here, but the two default-country keys are
      // not checked and may reach the handler as null.
      if (settings == null || settings[HostSettingName] == null || settings[PortSettingName] == null) // No Config Found
      {
        throw new Exception(
          "No Settings Found! The 'host' and 'port' must be supplied in ThriftServer section.");
      }

      var host = settings[HostSettingName];
      var port = 0;
      // TryParse leaves port at 0 for text like "abc", so such a value fails the range check below
      // just as "0" or "70000" would.
      int.TryParse(settings[PortSettingName], out port);

      if (port <= 0 || port > 65535) // Port number is not in range.
      {
        throw new Exception(
          "The supplied port number is not valid, must be between 0-65535. Supplied value: " +
          settings[PortSettingName]);
      }

      IPAddress ip = null;
      if (!IPAddress.TryParse(host, out ip))
      {
        throw new Exception("The supplied IP Address is not valid. Supplied value: " + host);
      }

      var processor = new DRADEMEXStandardize.Processor(new StandardizeHandler(GetEngine(),
                                                                          settings[DefaultCountrySettingName],
                                                                          settings[DefaultCountryInfluenceSettingName]));
      var transport = new TServerSocket(new TcpListener(ip, port), 300000);

      return new TThreadedServer(processor, transport);
    }

    /// <summary>
    /// Gets the engine.
    /// </summary>
    /// <returns>StandardizeEngine object</returns>
    private static StandardizeEngine GetEngine()
    {
      var provider = DalProviderManager.Provider as DalBinaryProvider;

      var engine = new StandardizeEngine(provider);
      // The engine is built from the provider first, and only then is the engine's context handed
      // back to the provider.
      provider.Context = engine.EngineContext;
      DrademexInitialize.TestEngine(engine);
      return engine;
    }

    public static void TestEngine(StandardizeEngine engine)
    {
      // Simple test to ensure SDK is working.
      using (StandardizeSession session = engine.CreateSession())
      {
        // Any exception from this sample run reaches the caller of CreateServer, so an engine that
        // fails here stops startup.
        StandardizeTransaction transaction = session.CreateTransaction();
        transaction.AddLine("10 Downing Street");
        transaction.AddLine("London");
        transaction.AddLine("GBR");
        transaction.Process();
      }
    }
  }
}

using System.Threading;
using System.Threading.Tasks;

using Thrift.Server;

namespace Synonor.Drademex.Standardize
{
    public static class TServerExtensions
    {
        public static Task RunAsync(this TServer server, CancellationToken cancellationToken)
        {
            // Cancelling the token calls Stop, which makes the blocking Serve return.
            var registration = cancellationToken.Register(server.Stop);

            // The continuation frees the registration whether Serve ends normally, faults or is
            // cancelled, and the returned task surfaces Serve's exception if it faulted.
            return Task.Run(() => server.Serve(), cancellationToken)
                .ContinueWith(t => { registration.Dispose(); return t.IsFaulted ? t : Task.CompletedTask; })
                .Unwrap();
        }
    }
}

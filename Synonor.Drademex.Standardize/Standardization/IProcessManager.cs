/*
 * Abstract contract for a standardization run. One method produces the StandardizeResult for a
 * transaction, and three return the ProcessBase sequences for the initial, standardize and
 * spot-country stages.
 */
using Synonor.Drademex.Standardize.Model;
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal abstract class IProcessManager
    {
        public abstract StandardizeResult ProcessStandardization(StandardizeTransaction transaction, IStandardizeTransactionInput transactionInput);

        public abstract IEnumerable<ProcessBase> BindInitialProcess();

        public abstract IEnumerable<ProcessBase> BindStandardizeProcess();

        public abstract IEnumerable<ProcessBase> BindSpotCountryProcess();
    }
}

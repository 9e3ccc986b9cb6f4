/*
 * Stores initial line contexts under generated keys. Adding gives the context a fresh GUID string
 * as its Key, and updating replaces whichever entry has that Key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class InitialLineContextContainer : ConfigurationModelBase
    {
        private IDictionary<string, InitialLineContext> _initialLineContexts;

        public InitialLineContextContainer()
        {
            _initialLineContexts = new Dictionary<string, InitialLineContext>();
        }

        public ReadOnlyDictionary<string, InitialLineContext> InitialLineContexts
        {
            get { return new ReadOnlyDictionary<string, InitialLineContext>(_initialLineContexts); }
        }

        public void AddInitialLineContext(InitialLineContext initialLineContext)
        {
            if (initialLineContext == null)
            {
                throw new ArgumentNullException(nameof(initialLineContext));
            }

            // Any Key already on the context is replaced, so a caller must read Key after adding
            // in order to update the entry later.
            initialLineContext.Key = Guid.NewGuid().ToString();

            _initialLineContexts.Add(initialLineContext.Key, initialLineContext);
        }

        public void UpdateInitialLineContext(InitialLineContext initialLineContext)
        {
            if (initialLineContext == null)
            {
                throw new ArgumentNullException(nameof(initialLineContext));
            }

            // The indexer inserts when no entry has this Key, and throws ArgumentNullException if
            // Key is null.
            _initialLineContexts[initialLineContext.Key] = initialLineContext;
        }

        internal void ClearInitialLineContext()
        {
            _initialLineContexts.Clear();
        }
    }
}

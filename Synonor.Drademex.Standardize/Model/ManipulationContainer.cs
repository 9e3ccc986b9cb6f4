/*
 * Keeps manipulation rules in a dictionary keyed by a GUID string that the container assigns
 * itself, and keeps their ExecutionOrder values as a run from 1 upward. Adding puts a rule at the
 * highest order plus one. Removing moves every later rule down one. Swapping exchanges orders with
 * the direct neighbour, and its bounds rely on the run having no gaps or repeats, which a
 * localizing add does not set up itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents manipulation container.
    /// </summary>
    [Serializable]
    public class ManipulationContainer : ConfigurationModelBase
    {
        private IDictionary<string, Manipulation> _manipulations;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManipulationContainer"/> class.
        /// </summary>       
        public ManipulationContainer()
        {
            this._manipulations = new Dictionary<string, Manipulation>();
        }

        /// <summary>
        /// Gets the manipulations.
        /// </summary>
        /// <value>The manipulations.</value>
        public ReadOnlyDictionary<string, Manipulation> Manipulations
        {
            // A new wrapper is built on each read, but it reads through to the live dictionary, so
            // later adds and removes show in it, and the rules inside stay mutable.
            get
            {
                return new ReadOnlyDictionary<string, Manipulation> (this._manipulations); 
            }
        }

        /// <summary>
        /// Adds the manipulation rule.
        /// </summary>
        /// <param name="manipulationRule">The manipulation rule.</param>
        public void AddManipulationRule(Manipulation manipulationRule)
        {
            if (manipulationRule == null)
            {
                throw new ArgumentNullException("manipulationRule");
            }

            this.AddManipulationRule(manipulationRule, false);
        }

        /// <summary>
        /// Adds the manipulation rule.
        /// </summary>
        /// <param name="manipulationRule">The manipulation rule.</param>
        /// <param name="isLocalizing">if set to <c>true</c> [is localizing].</param>
        public void AddManipulationRule(Manipulation manipulationRule, bool isLocalizing)
        {
            if (manipulationRule == null)
            {
                throw new ArgumentNullException("manipulationRule");
            }

            // Any Key the caller set is replaced, so the caller must read the Key back from the
            // rule before updating or removing it.
            manipulationRule.Key = Guid.NewGuid().ToString();
            // With localizing on, the rule keeps the ExecutionOrder it arrived with. Otherwise the
            // first rule gets 1 and later ones get the current maximum plus one, so orders 1, 2
            // and 3 give the new rule 4.
            if (this._manipulations.Count < 1 && !isLocalizing)
            {
                manipulationRule.ExecutionOrder = 1;
            }
            else if (!isLocalizing)
            {
                manipulationRule.ExecutionOrder = this._manipulations.Values.Max(e => e.ExecutionOrder) + 1;
            }

            this._manipulations.Add(manipulationRule.Key, manipulationRule);
        }

        /// <summary>
        /// Updates the manipulation rule.
        /// </summary>
        /// <param name="manipulationRule">The manipulation rule.</param>
        public void UpdateManipulationRule(Manipulation manipulationRule)
        {
            if (manipulationRule == null)
            {
                throw new ArgumentNullException("manipulationRule");
            }

            // Matches by Key only, and the stored object is replaced whole, so its ExecutionOrder
            // becomes whatever the new object carries.
            if (!this._manipulations.ContainsKey(manipulationRule.Key))
            {
                throw new InvalidOperationException("Invalid manipulation key.");
            }

            this._manipulations[manipulationRule.Key] = manipulationRule;
        }

        /// <summary>
        /// Removes the manipulation rule.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        public void RemoveManipulationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            // Uses the dictionary indexer, so an unknown GUID throws KeyNotFoundException before
            // any order is changed.
            Manipulation manipulationToBeDeleted = this._manipulations[guid];

            // Closes the gap: removing order 2 from 1, 2, 3, 4 turns 3 and 4 into 2 and 3. The
            // rule being removed is not shifted, because its order is not greater than itself.
            foreach (Manipulation manipulation in this._manipulations.Values.Where(e => e.ExecutionOrder > manipulationToBeDeleted.ExecutionOrder))
            {
                manipulation.ExecutionOrder--;
            }

            this._manipulations.Remove(guid);            
        }
        
        /// <summary>
        /// Swaps the manipulation rule.
        /// </summary>
        /// <param name="manipulationRule">The manipulation rule.</param>
        /// <param name="withPrevious">if set to <c>true</c> [with previous].</param>
        public void SwapManipulationRule(Manipulation manipulationRule, bool withPrevious)
        {
            if (manipulationRule == null)
            {
                throw new ArgumentNullException("manipulationRule");
            }

            // Works on the stored instance found by Key, not on the passed object, and throws
            // KeyNotFoundException for an unknown Key.
            Manipulation swapFrom = this._manipulations[manipulationRule.Key];            
            
            if (withPrevious)
            {
                // Order 1 has no previous rule, so nothing changes; order 3 trades with the rule
                // at 2, leaving them at 2 and 3.
                if (swapFrom.ExecutionOrder > 1)
                {
                    Manipulation swapTo = this._manipulations.Values.Where(e => e.ExecutionOrder == (swapFrom.ExecutionOrder - 1)).First();
                    swapFrom.ExecutionOrder--;
                    swapTo.ExecutionOrder++;
                }
            }
            else
            {
                // The last place is taken to be the rule count, so a rule whose order equals Count
                // stays put; this assumes orders run from 1 to Count.
                if (swapFrom.ExecutionOrder < this._manipulations.Count)
                {
                    Manipulation swapTo = this._manipulations.Values.Where(e => e.ExecutionOrder == (swapFrom.ExecutionOrder + 1)).First();
                    swapFrom.ExecutionOrder++;
                    swapTo.ExecutionOrder--;
                }
            }            
        }

        /// <summary>
        /// Clears the manipulation rule.
        /// </summary>
        internal void ClearManipulationRule()
        {
            this._manipulations.Clear();
        }
    }
}

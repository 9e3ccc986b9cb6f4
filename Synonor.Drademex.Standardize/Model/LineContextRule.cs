/*
 * Maps score names to InitialScore objects for one line context rule. The constructor wraps each
 * name and value of the given dictionary in a new InitialScore. After that, scores are added,
 * updated in place or removed by name, and InitialScores gives a read-only view over the live map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class LineContextRule : ModelBase
    {
        private Dictionary<string, InitialScore> _initialScores;

        public LineContextRule()
            : this(new Dictionary<string, int?>())
        {
        }

        public LineContextRule(IDictionary<string, int?> initialScores)
        {
            if (initialScores == null)
            {
                throw new ArgumentNullException(nameof(initialScores), "Initial Scores is null.");
            }

            _initialScores = new Dictionary<string, InitialScore>();
            foreach (var score in initialScores)
            {
                // Each entry's key and its InitialScore.Name are the same string.
                _initialScores.Add(score.Key, new InitialScore(score.Key, score.Value));
            }
        }

        public ReadOnlyDictionary<string, InitialScore> InitialScores
        {
            get { return new ReadOnlyDictionary<string, InitialScore>(_initialScores); }
        }

        public void AddInitialScore(string name, int? score)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", nameof(name));
            }

            // Empty names are rejected here; the InitialScore overload checks only for null and
            // keys the entry by the score's Name.
            AddInitialScore(new InitialScore(name, score));
        }

        public void AddInitialScore(InitialScore initialScore)
        {
            if (initialScore == null)
            {
                throw new ArgumentNullException(nameof(initialScore));
            }

            // Dictionary.Add throws ArgumentException for a name already present and
            // ArgumentNullException for a null Name.
            _initialScores.Add(initialScore.Name, initialScore);
        }

        public void UpdateInitialScore(string name, int? score)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", nameof(name));
            }

            // Throws KeyNotFoundException for an unknown name; the stored InitialScore is changed
            // in place, so anyone holding that object sees the new score.
            _initialScores[name].Score = score;
        }

        public void RemoveInitialScore(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", nameof(name));
            }

            // Unknown names are ignored.
            _initialScores.Remove(name);
        }
    }
}

/*
 * A named score whose value may be null; Name is marked required, and Score carries a range
 * annotation of -999 to 999.
 */
using System;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class InitialScore : ModelBase
    {
        private string _name;
        private int? _score;

        /// <summary>
        /// The default instance has an empty name and no score.
        /// </summary>
        public InitialScore()
            : this(string.Empty, null)
        {
        }

        public InitialScore(string name, int? score)
        {
            Name = name;
            Score = score;
        }

        [Required]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Range(-999, 999, true)]
        public int? Score
        {
            get { return _score; }
            set { _score = value; }
        }
    }
}

/*
 * Represents one line of a layout: a blank flag, an optional join precedence that also decides
 * whether the line is joinable, and an ordered list of layout items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class LayoutLine : ModelBase
    {
        private bool _isBlank;
        private int? _joinPrecedence;
        private List<LayoutItem> _layoutItems;

        /// <summary>
        /// Resolves to the three-argument constructor with no items, so the line has null
        /// precedence (not joinable) and an empty item list.
        /// </summary>
        public LayoutLine(bool isBlank)
            : this(isBlank, null)
        {
        }

        public LayoutLine(int? joinPrecedence, params LayoutItem[] layoutItems)
            : this(false, joinPrecedence, layoutItems)
        {
        }

        public LayoutLine(bool isBlank, int? joinPrecedence, params LayoutItem[] layoutItems)
        {
            // Zero or negative precedence throws; null is allowed and means the line cannot be
            // joined.
            if (joinPrecedence.HasValue && joinPrecedence.Value < 1)
            {
                throw new ArgumentOutOfRangeException("joinPrecedence", "Join precedence must be null or greater than zero.");
            }

            if (layoutItems == null)
            {
                throw new ArgumentNullException("layoutItems");
            }

            _joinPrecedence = joinPrecedence;
            _isBlank = isBlank;
            // Copies the items into a new list, so later changes to the caller's array do not
            // affect this line.
            _layoutItems = new List<LayoutItem>(layoutItems);
        }

        public bool IsBlank
        {
            get { return _isBlank; }
            set { _isBlank = value; }
        }

        public bool IsJoinable
        {
            // Follows JoinPrecedence directly: setting it to null makes the line non-joinable.
            get { return _joinPrecedence.HasValue; }
        }

        [Range(1, 15)]
        public int? JoinPrecedence
        {
            get { return _joinPrecedence; }
            set { _joinPrecedence = value; }
        }

        public ReadOnlyCollection<LayoutItem> LayoutItems
        {
            get { return new ReadOnlyCollection<LayoutItem>(_layoutItems); }
        }
    }
}

/*
 * Describes one edit to a LineProbabilityMatrix: moving a span of token slots, removing a span,
 * inserting a line or removing a line. ApplyOn replays the edit on a matrix. Static factories fill
 * only the fields that each kind uses and leave the others null. The private apply methods check
 * those fields and then call the matching matrix method. All fields are assigned only in the
 * constructor, so one instance describes the same edit for its whole life.
 */
using Synonor.Drademex.Standardize.Model;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Position change of token.
    /// </summary>
    internal class TokenPositionChange
    {
        private TokenPositionChangeType _changeType;
        /// <summary>
        /// Source line and slot are set only by the move factories; removals and line edits leave
        /// both null.
        /// </summary>
        private uint? _sourceLineIndex;
        private uint? _sourceTokenPositionIndex;
        /// <summary>
        /// Target line is set by every factory. Target slot is set only for moves and token
        /// removals, and for a removal it locates the token being deleted.
        /// </summary>
        private uint? _targetLineIndex;
        private uint? _targetTokenPositionIndex;
        /// <summary>
        /// Number of slots covered, starting at the source slot for a move or the target slot for a
        /// removal; null for line additions and removals.
        /// </summary>
        private uint? _tokenWordLength;
        /// <summary>
        /// Token carried by a move. It is null for removals, line edits and moves from the
        /// five-argument factory, and the builder reads it to tell partial tokens apart.
        /// </summary>
        private Token _referenceToken;

        /// <summary>
        /// Delegates with a null reference token, so only CreateTokenMove's six-argument overload
        /// ever sets one.
        /// </summary>
        private TokenPositionChange(TokenPositionChangeType changeType,
            uint? fromLineIndex,
            uint? fromPositionIndex,
            uint? toLineIndex,
            uint? toPositionIndex,
            uint? tokenWordLength)
            : this(changeType, fromLineIndex, fromPositionIndex, toLineIndex, toPositionIndex, tokenWordLength, null)
        {
        }

        private TokenPositionChange(TokenPositionChangeType changeType,
            uint? fromLineIndex,
            uint? fromPositionIndex,
            uint? toLineIndex,
            uint? toPositionIndex,
            uint? tokenWordLength,
            Token referenceToken)
        {
            this._changeType = changeType;
            this._sourceLineIndex = fromLineIndex;
            this._sourceTokenPositionIndex = fromPositionIndex;
            this._targetLineIndex = toLineIndex;
            this._targetTokenPositionIndex = toPositionIndex;
            this._tokenWordLength = tokenWordLength;
            this._referenceToken = referenceToken;
        }

        public TokenPositionChangeType ChangeType => this._changeType;

        public uint? SourceLineIndex => this._sourceLineIndex;

        public uint? SourceTokenPositionIndex => this._sourceTokenPositionIndex;

        public uint? TargetLineIndex => this._targetLineIndex;

        public uint? TargetTokenPositionIndex => this._targetTokenPositionIndex;

        public uint? WordLength => this._tokenWordLength;

        public Token ReferenceToken => this._referenceToken;

        /// <summary>
        /// Dispatches on the change type. A value outside the four handled cases leaves the matrix
        /// untouched. The instance itself is returned, so the call can be chained.
        /// </summary>
        public TokenPositionChange ApplyOn(LineProbabilityMatrix resultLineMatrix, IEnumerable<LineClassificationNode> referenceSourceLines)
        {
            switch (this._changeType)
            {
                case TokenPositionChangeType.TokenMove:
                    this.MoveToken(resultLineMatrix, referenceSourceLines);
                    break;
                case TokenPositionChangeType.TokenRemove:
                    this.RemoveToken(resultLineMatrix);
                    break;
                case TokenPositionChangeType.LineAdd:
                    this.AddLine(resultLineMatrix);
                    break;
                case TokenPositionChangeType.LineRemove:
                    this.RemoveLine(resultLineMatrix);
                    break;
            }

            return this;
        }

        /// <summary>
        /// A null index formats as an empty field, for example "ChangeType:LineAdd,,,4,". Word
        /// length and reference token are not printed.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "ChangeType:{0},{1},{2},{3},{4}", this._changeType, this._sourceLineIndex, this._sourceTokenPositionIndex, this._targetLineIndex, this._targetTokenPositionIndex);
        }

        /// <summary>
        /// Builds a move with no reference token; the matrix call then receives null for it.
        /// </summary>
        internal static TokenPositionChange CreateTokenMove(uint sourceLineIndex, uint sourcePositionIndex, uint targetLineIndex, uint targetPositionIndex, uint tokenWordLength)
        {
            return new TokenPositionChange(TokenPositionChangeType.TokenMove, sourceLineIndex, sourcePositionIndex, targetLineIndex, targetPositionIndex, tokenWordLength);
        }

        internal static TokenPositionChange CreateTokenMove(uint sourceLineIndex, uint sourcePositionIndex, uint targetLineIndex, uint targetPositionIndex, uint tokenWordLength, Token referenceToken)
        {
            return new TokenPositionChange(TokenPositionChangeType.TokenMove, sourceLineIndex, sourcePositionIndex, targetLineIndex, targetPositionIndex, tokenWordLength, referenceToken);
        }

        /// <summary>
        /// A removal has no destination, so the location of the token being deleted goes into the
        /// target fields and the source fields stay null.
        /// </summary>
        internal static TokenPositionChange CreateTokenRemove(uint targetLineIndex, uint targetPositionIndex, uint tokenWordLength)
        {
            return new TokenPositionChange(TokenPositionChangeType.TokenRemove, null, null, targetLineIndex, targetPositionIndex, tokenWordLength);
        }

        internal static TokenPositionChange CreateLineAdd(uint targetLineIndex)
        {
            return new TokenPositionChange(TokenPositionChangeType.LineAdd, null, null, targetLineIndex, null, null);
        }

        internal static TokenPositionChange CreateLineRemove(uint targetLineIndex)
        {
            return new TokenPositionChange(TokenPositionChangeType.LineRemove, null, null, targetLineIndex, null, null);
        }

        private void MoveToken(LineProbabilityMatrix resultLineMatrix, IEnumerable<LineClassificationNode> referenceSourceLines)
        {
            // Any null among the four indices is an error. Word length is not checked here, but
            // both move factories always set it.
            if (!this._sourceLineIndex.HasValue || !this._targetLineIndex.HasValue || !this._sourceTokenPositionIndex.HasValue || !this._targetTokenPositionIndex.HasValue)
            {
                throw new InvalidOperationException("Move token operation has invalid source line/token index or target line/token index.");
            }

            resultLineMatrix.MoveToken(referenceSourceLines, (int)this._sourceLineIndex, (int)this._sourceTokenPositionIndex, (int)this.WordLength, (int)this._targetLineIndex, (int)this._targetTokenPositionIndex, this._referenceToken);
        }

        private void RemoveToken(LineProbabilityMatrix resultLineMatrix)
        {
            // The word length is not checked here because CreateTokenRemove always sets it.
            if (!this._targetLineIndex.HasValue || !this._targetTokenPositionIndex.HasValue)
            {
                throw new InvalidOperationException("Remove token operation has invalid target line/token index.");
            }

            // Removes WordLength slots starting at the target slot of the target line.
            resultLineMatrix.RemoveToken((int)this._targetLineIndex, (int)this._targetTokenPositionIndex, (int)this.WordLength);
        }

        private void AddLine(LineProbabilityMatrix resultLineMatrix)
        {
            if (!this._targetLineIndex.HasValue)
            {
                throw new InvalidOperationException("Add line operation has invalid target line index.");
            }

            // The line is inserted at the target index, so the lines after it move down by one.
            resultLineMatrix.InsertLine((int)this._targetLineIndex);
        }

        private void RemoveLine(LineProbabilityMatrix resultLineMatrix)
        {
            if (!this._targetLineIndex.HasValue)
            {
                throw new InvalidOperationException("Remove line operation has invalid target line index.");
            }

            resultLineMatrix.RemoveLine((int)this._targetLineIndex);
        }
    }
}

/*
 * Mutable working state for a standardization in progress. It tracks country probabilities per
 * line and evidence type, and classification probabilities per line, classification name and
 * source type. It also holds found, contributed and isolated tokens, atomic components, events,
 * and gazetteer results. Other members reshape lines by splitting, inserting, or applying token
 * moves and removals.
 */
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Normalization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Standardization
{
	internal interface IStandardizeWorkInProgress
	{
		ReadOnlyCollection<Token> IsolatedTokens
		{
			get;
		}

		ReadOnlyDictionary<string, LineClassificationNode> IsolatedTokenLines
		{
			get;
		}

		ReadOnlyDictionary<LineClassificationNode, NormalizationProperty> DerivedGazetteerLines
		{
			get;
		}

		CountryDetail CountrySpotted
		{
			get;
			set;
		}

		int UpdateCountryProbability(string countryCode, int amount, int line, CountryProbabilityType probabilityType);

		/// <summary>
		/// The overloads without a line, and the total, return int?, so callers must handle null as
		/// well as a number.
		/// </summary>
		int GetCountryProbability(string countryCode, int line, CountryProbabilityType probabilityType);

		int? GetCountryProbability(string countryCode, CountryProbabilityType probabilityType);

		int? GetTotalCountryProbability(string countryCode);

		LineCountryProbability[] GetCountryMatrix();

		int UpdateLineProbability(int lineNumber, string classificationName, int probability, ClassificationProbabilityType type);

		/// <summary>
		/// Entries are keyed by line, classification name and ClassificationProbabilityType, so
		/// removal must name all three.
		/// </summary>
		void SetLineProbability(int lineNumber, string classificationName, int probability, ClassificationProbabilityType type);

		void SetLineContent(int lineNumber, string content);

		void RemoveLineProbability(int lineNumber, string classificationName, ClassificationProbabilityType type);

		int? GetLineClassificationProbability(int lineNumber, string classificationName);

		int? GetLineClassificationProbability(string classificationName);

		/// <summary>
		/// Returns every classification name on the line with its int probability.
		/// </summary>
		Dictionary<string, int> GetLineClassificationProbability(int lineNumber);

		IEnumerable<Token> GetContributtedTokens(int lineNumber);

		/// <summary>
		/// Takes a LinkedList, while the matching getter returns only an IEnumerable.
		/// </summary>
		void SetContributtedTokens(int lineNumber, LinkedList<Token> contributedToken);

		IEnumerable<Token> GetFoundToken(int lineNumber);

		void AddFoundTokens(int lineNumber, IEnumerable<Token> foundTokens);

		void AddFoundToken(Token tokenToAdd, int lineNumber);

		void RemoveFoundToken(int lineNumber, int tokenPosition);

		void AddAtomicComponents(ClassifiedLineItem atomicComponent);

		ReadOnlyCollection<ClassifiedLineItem> GetAtomicComponentList();

		LineClassificationNode[] GetLineProbabilityMatrix();

		/// <summary>
		/// Line numbers are int in the probability and token members but uint in the line-structure
		/// members, so callers convert between the two.
		/// </summary>
		void SetClassificationForLine(uint lineNumber, string classificationDefinition);

		IEnumerable<Token> GetAllFoundToken(int lineNumber);

		/// <summary>
		/// Takes a batch of changes and returns uint line numbers.
		/// </summary>
		IEnumerable<uint> ApplyTokenPositionChanges(IEnumerable<TokenPositionChange> tokenPositionChanges);

		/// <summary>
		/// Follows the Try pattern: it returns a bool and passes the resulting scoped line numbers
		/// out.
		/// </summary>
		bool TryManipulateLines(string transformationKey, Manipulation manipulation, IEnumerable<uint> newScopedLineNumbers, out IEnumerable<uint> scopedLineNumbers);

		void SplitLine(uint lineNumber, uint positionToSplit);

		void InsertLineAfter(uint lineNumber);

		/// <summary>
		/// Events are added with a sender object and removed by Guid. GetEventList pairs each event
		/// with a Type.
		/// </summary>
		StandardizeEvent AddEvent(object sender, StandardizeEvent standardizeEvent);

		StandardizeEvent RemoveEvent(Guid eventID);

		ReadOnlyCollection<KeyValuePair<Type, StandardizeEvent>> GetEventList();

		void AddIsolatedTokens(int lineNumber, Token token);

		/// <summary>
		/// Returns a bool rather than throwing when the token cannot be removed.
		/// </summary>
		bool TryRemoveIsolatedToken(Token token);

		void AddDerivedGazetteerLine(string gazetteerType, GazetteerLookup gazetteerLookup);

		void AddGazetteerBestFit(uint lineNumber, string gazetteerType, Token token);
	}
}

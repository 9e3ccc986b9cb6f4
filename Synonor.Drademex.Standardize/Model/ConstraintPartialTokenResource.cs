using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
    ///  main logic for constraint Spotting. 
    ///  return all Constraint Tokens from Constraint dictionary and spotted partial Tokens of {cons} types.
	/// </summary>
	public class ConstraintPartialTokenResource : SortedResource<TokenLookup>
	{
		/// <summary>
		/// Prefix tokens are bucketed by their upper-cased first character and suffix tokens by
		/// their last, so Search only scans tokens that can match the input's first or last
		/// character.
		/// </summary>
		private Dictionary<char, List<TokenLookup>> _prefixTokenResource = new Dictionary<char, List<TokenLookup>>();
		private Dictionary<char, List<TokenLookup>> _subfixTokenResource = new Dictionary<char, List<TokenLookup>>();
		private List<TokenLookup> _middleTokenResource = new List<TokenLookup>();
		private List<TokenLookup> _constraintAsteriskTokenResource = new List<TokenLookup>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ConstraintPartialTokenResource"/> class.
		/// </summary>
		/// <param name="resource">The Partial Resource.</param>
		/// <exception cref="System.ArgumentNullException">parameter: resource; resource is null.</exception>
		public ConstraintPartialTokenResource(IEnumerable<TokenLookup> resource)		
        {			
            if (resource == null)			
                throw new ArgumentNullException("resource", "Resource is null or empty");			

    		//Sort the Constraint resource by Partial Type.			
            Sort(resource);
        }		
        

		
		/// <summary>
        ///Get Dictionary count
		/// </summary>
		/// <value>The counter.</value>
		public override int Count
		{
			get
			{
				// The count sums every bucket and list; tokens of types not handled in Sort are
				// dropped there and never counted.
				return _prefixTokenResource.Sum((x => x.Value.Count)) + 
					_subfixTokenResource.Sum((x => x.Value.Count)) + 
					_middleTokenResource.Count + _constraintAsteriskTokenResource.Count;
			}
		}


		internal override List<TokenLookup>[] Resource
		{
			// This resource keeps its own buckets instead of the base array, so anything reading
			// Resource gets null.
			get { return null; }
		}

		/// <summary>
		/// Continues with Constraint or Partial Token paired with the member value. 
		/// </summary>
		/// <param name="value">The resource value.</param>
		/// <returns>Returns token lookups for specified value.</returns>
		public override IEnumerable<TokenLookup> GetResourceWithValue(string value)
		{
			// Multi-word values and an empty resource short-circuit to an empty array, so Search
			// is only reached with one non-empty word.
			if (string.IsNullOrEmpty(value) || value.Contains(" ") ||
				(_prefixTokenResource.Count.Equals(0) && _subfixTokenResource.Count.Equals(0)
		             && _middleTokenResource.Count.Equals(0) && _constraintAsteriskTokenResource.Count.Equals(0)))
			{
				return new TokenLookup[0];
			}

			return Search(value);
		}

		/// <summary>
        ///Sort the Constraint Resource based on Partial Type Dictionary.
        ///Constraint and Partial Tokens both.
        ///Constraint Token:-The start and end character of a name is removeable.
        ///Partial Token:-{Cons} and {Para}n start or end a token.
		/// </summary>
		/// <param name="resource">The Constraint Resource.</param>
		protected override void Sort(IEnumerable<TokenLookup> resource)
		{
			if (resource == null)
				throw new ArgumentNullException("resource", "Resource is null");

			foreach (var current in resource)
			{
				var cleanedValue = current.Value;

				//constraint type
				switch (current.Type)
				{						
                    case TokenType.ConstraintPrefix:
                    {
                        // An empty token value would throw here on index 0; values are expected to
                        // hold at least one character.
                        char firstPrefix = char.ToUpperInvariant(cleanedValue[0]);
                        if (!_prefixTokenResource.ContainsKey(firstPrefix))
                            _prefixTokenResource.Add(firstPrefix, new List<TokenLookup>());
                        _prefixTokenResource[firstPrefix].Add(current);
                        break;
                   }
					//suffix token.
                    case TokenType.ConstraintSuffix:
                    {
                        char lastSubfix = char.ToUpperInvariant(cleanedValue[cleanedValue.Length - 1]);
                        if (!_subfixTokenResource.ContainsKey(lastSubfix))
                            _subfixTokenResource.Add(lastSubfix, new List<TokenLookup>());
                        _subfixTokenResource[lastSubfix].Add(current);
                        break;
                    }
                   //middle token...
                   case TokenType.ConstraintMiddle:
                        _middleTokenResource.Add(current);
                        break;
                //from constraint dictionary
                    case TokenType.PartialSuffix | TokenType.ConstraintPrefix:
                    case TokenType.PartialPrefix | TokenType.ConstraintSuffix:
                        _constraintAsteriskTokenResource.Add(current);
                        break;
				}
			}
		}


		/// <summary>
		/// get  a matching tokens , either partial or constraint.
		/// </summary>
		/// <param name="value">Resource value.</param>
		/// <returns>Returns matching partial token value. </returns>
		/// <exception cref="System.ArgumentException">parameter: value; value is null or empty</exception>
		protected override IEnumerable<TokenLookup> Search(string value)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentException("Value is null or empty.", "value");

			// Upper-casing here is required because the bucket keys were stored upper-cased in
			// Sort.
			value = value.ToUpperInvariant();

			char prefixValue = value[0];
			char subfixValue = value[value.Length - 1];

			var tokenLookups = new List<TokenLookup>();

			#region Asterisk Token matching

			// Result order is asterisk matches, then prefix, then suffix, then middle; callers
			// that take the first hit depend on this order.
			if (_constraintAsteriskTokenResource.Count() > 0)
			{
				//all inputs that are sub-string middle match go first
				var asteriskTokens = GetMiddleMatchTokens(value, _constraintAsteriskTokenResource);
				tokenLookups.AddRange(asteriskTokens);
			}

			#endregion

			#region Prefix Token Matching

			if (_prefixTokenResource.ContainsKey(prefixValue))
			{
				foreach (var prefixToken in _prefixTokenResource[prefixValue])
				{
					string prefixTokenValue = prefixToken.Value;
					var withoutConstraintChars = GetTrimValue(prefixTokenValue);

					//---< Case where complete word which is in the input and in the prefix dictionary
					//ROAD R and  RO
					if (value.StartsWith(withoutConstraintChars, StringComparison.OrdinalIgnoreCase) &&
						value.Length != withoutConstraintChars.Length)
					{
						tokenLookups.Add(prefixToken);
					}
				}
			}

			#endregion

			#region Suffix Token Matching

			if (_subfixTokenResource.ContainsKey(subfixValue))
			{
				foreach (var subfixToken in _subfixTokenResource[subfixValue])
				{
                    string subfixTokenValue = subfixToken.Value;
					//return string after suffix ....i.e.;R
					var withoutConstraintChars = GetTrimValue(subfixTokenValue);

					//------< Case where complete word which is in the input and in the suffix dictionary
					//R ROAD and R	
					if (value.EndsWith(withoutConstraintChars, StringComparison.OrdinalIgnoreCase) &&
						value.Length != withoutConstraintChars.Length)
					{
						tokenLookups.Add(subfixToken);
					}
				}
			}

			#endregion

			#region Middle Token Matching

			//constraint list
			if (_middleTokenResource.Count > 0)
			{
				var middleTokens = GetMiddleMatchTokens(value, _middleTokenResource);
				tokenLookups.AddRange(middleTokens);
			}
			#endregion
            
            return tokenLookups;
        }

        static IEnumerable<TokenLookup> GetMiddleMatchTokens(string value, IEnumerable<TokenLookup> tokenLookups)
        {

            var tokenList = new List<TokenLookup>();
            foreach (var tokenLookup in tokenLookups)
            {
                string tokenValue = tokenLookup.CleanedValue.ToUpperInvariant();
                // Starting the search at index 1 excludes a match at the very start of the value,
                // so only true interior or trailing occurrences count; for "BROAD" and "ROAD" the
                // index is 1 and it matches.
                int subStringIndex = value.IndexOf(tokenValue, 1, StringComparison.OrdinalIgnoreCase);
                if (value.Contains(tokenValue) && subStringIndex > 0)
                {
                    tokenList.Add(tokenLookup);
                }
            }
            return tokenList;
        }

		private string GetTrimValue(string tokenValue)
		{
		
			// The token must contain a "{...}" marker; without one startElement is -1 and
			// Substring throws.
			int startElement = tokenValue.IndexOf("{", StringComparison.OrdinalIgnoreCase);
			int endElement = tokenValue.IndexOf("}", StringComparison.OrdinalIgnoreCase);
			var partialValue = tokenValue.Substring(startElement, endElement - startElement + 1);
			int i = tokenValue.IndexOf(partialValue, StringComparison.OrdinalIgnoreCase);
			tokenValue = i < 0 ? tokenValue : tokenValue.Remove(i, partialValue.Count());
			if (tokenValue.IndexOf("{", StringComparison.OrdinalIgnoreCase) > -1)
			{
				// Recursion removes each further "{...}" block until none remain, e.g. "{C}RO{P}"
				// becomes "RO".
				tokenValue = GetTrimValue(tokenValue);
			}
			return tokenValue.ToUpperInvariant();
		}
	}
}

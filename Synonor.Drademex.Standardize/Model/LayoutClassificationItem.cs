using System;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
	/// Layout Classification Item
	/// </summary>
	[Serializable]
	public class LayoutClassificationItem : LayoutItem
	{
		private string _classificationName;

		/// <summary>
		/// Initializes a new instance of the <see cref="LayoutClassificationItem"/> class.
		/// </summary>
		/// <param name="classificationName">Name of the classification.</param>
		/// <param name="lineIndex">Index of the line.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">lineIndex</exception>
		public LayoutClassificationItem(string classificationName, int lineIndex)
			: base(classificationName, lineIndex)
		{
			if (string.IsNullOrEmpty(classificationName))
			{
				throw new ArgumentException("Classification name is null or empty.", "classificationName");
			}

			// Line indexes are zero-based; only negatives are rejected.
			if (lineIndex < 0)
			{
				throw new ArgumentOutOfRangeException("lineIndex", "Invalid line index range. Index must be greater than or equals to zero.");
			}

			ClassificationName = classificationName;
		}

		/// <summary>
		/// Gets the name of the classification.
		/// </summary>
		/// <value>The name of the classification.</value>
		public string ClassificationName
		{
			get { return _classificationName; }
			private set { _classificationName = value; }
		}


	}
}

using System;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
	/// Layout Atomic Item
	/// </summary>
	[Serializable]
	public class LayoutAtomicItem : LayoutItem
	{
		private string _classificationName;
		private string _atomicComponentName;

		/// <summary>
		/// Initializes a new instance of the <see cref="LayoutAtomicItem"/> class.
		/// </summary>
		/// <param name="classificationName">Name of the classification.</param>
		/// <param name="atomicComponentName">Name of the atomic component.</param>
		/// <param name="lineIndex">Index of the line.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">lineIndex</exception>
		public LayoutAtomicItem(string classificationName, string atomicComponentName, int lineIndex)
			: base(classificationName + "." + atomicComponentName, lineIndex)
		{
			if (string.IsNullOrEmpty(classificationName))
			{
				throw new ArgumentException("Classification name is null or empty.", "classificationName");
			}

			if (string.IsNullOrEmpty(atomicComponentName))
			{
				throw new ArgumentException("Atomic Component name is null or empty.", "atomicComponentName");
			}

			// Negative indexes are rejected; no upper bound is checked here.
			if (lineIndex < 0)
			{
				throw new ArgumentOutOfRangeException("lineIndex", "Invalid line index range. Index must be greater than or equals to zero.");
			}

			// The name parts are kept separately alongside the combined "classification.component"
			// name given to the base.
			ClassificationName = classificationName;
			AtomicComponentName = atomicComponentName;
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

		/// <summary>
		/// Gets the name of the atomic component.
		/// </summary>
		/// <value>The name of the atomic component.</value>
		public string AtomicComponentName
		{
			get { return _atomicComponentName; }
			private set { _atomicComponentName = value; }
		}
	}
}

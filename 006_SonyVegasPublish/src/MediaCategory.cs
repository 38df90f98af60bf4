using System;

namespace Sony.Vegas.Publish
{
	/// <summary>
	/// One category of the video site: the term sent with an entry and the label shown to the user.
	/// </summary>
	class MediaCategory
	{
		public readonly string Term;
		public readonly string Label;

		public MediaCategory(string term, string label)
		{
			this.Term = term;
			this.Label = label;
		}

		// The category combo box lists the labels.
		public override string ToString()
		{
			return Label;
		}
	}
}

/*
 * Validates a comma-separated keyword list. The base checks come first: the text must be
 * non-empty, at most 120 characters and free of PublishToYouTube.InvalidMediaRSSChars. Then each
 * non-blank trimmed keyword must be 2 to 25 characters long, and there must be at least one.
 */
using System;
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	class KeywordValidator : EntryValidator
	{
		public KeywordValidator(TextBox box, Label label) : base(box, label, 120, PublishToYouTube.InvalidMediaRSSChars)
		{
		}
		
		public override bool Validate()
		{
			if (!base.Validate())
			{
				return false;
			}
			
			// Split the comma-seperated values
			string [] keywords = myBox.Text.Split(SplitKeywordChars);
			if (keywords == null || keywords.Length == 0)
			{
				return false;
			}
			
			// Walk through each one, checking that each is between 2 and 25 characters
			bool anyValidKeywords = false;
			foreach (string keyword in keywords)
			{
				// Empty pieces from ",," or a trailing comma are skipped, not rejected.
				if (string.IsNullOrEmpty(keyword))
				{
					continue;
				}
				
				string trimmed = keyword.Trim();
				if (string.IsNullOrEmpty(trimmed))
				{
					continue;
				}
				
				// One bad keyword fails the whole list; "ab, c" fails on "c".
				if (25 < trimmed.Length)
				{
					return false;
				}
				else if (trimmed.Length < 2)
				{
					return false;
				}
				
				anyValidKeywords = true;
			}
				
			// Text such as " , ," passes the base checks but yields only blank pieces, so it fails
			// here.
			if (!anyValidKeywords)
			{
				return false;
			}
			
			return true;
		}
		
		private static char[] SplitKeywordChars = new char[] {','};
	}
}

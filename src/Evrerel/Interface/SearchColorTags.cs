/*
 * Holds three immutable colour tag strings for title, comment and icon text; in Empty all three
 * are null.
 */
namespace Evrerel.Interface
{
	public struct SearchColorTags
	{
		public SearchColorTags(string titleColorTag, string commentColorTag, string iconColorTag)
		{
			TitleColorTag = titleColorTag;
			CommentColorTag = commentColorTag;
			IconColorTag = iconColorTag;
		}

		public readonly string TitleColorTag;
		public readonly string CommentColorTag;
		public readonly string IconColorTag;

		public static SearchColorTags Empty { get { return new SearchColorTags(null, null, null); } }
	}
}

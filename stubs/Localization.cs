// Stand-in for the maker's C1.Util.Localization library, which cannot be had: F.dq gives the
// text as it is written, and the two attributes are the framework's description and category.
using System.ComponentModel;

namespace C1.Util.Localization
{
	/// <summary>
	/// Gives the text of a message; there is one language here, the one it is written in.
	/// </summary>
	internal static class F
	{
		public static string dq(string text)
		{
			return text;
		}
	}

	/// <summary>
	/// A description shown in the property grid; the key names it for translation.
	/// </summary>
	internal class C1DescriptionAttribute : DescriptionAttribute
	{
		public C1DescriptionAttribute(string key, string description) : base(description)
		{
		}
	}

	/// <summary>
	/// A category of the property grid.
	/// </summary>
	internal class C1CategoryAttribute : CategoryAttribute
	{
		public C1CategoryAttribute(string category) : base(category)
		{
		}
	}
}

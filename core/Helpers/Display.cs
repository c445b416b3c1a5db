namespace Eco.Welbeto.Helpers
{
	/// <summary>
	/// Columns in panel text; widths are in tenths of the line.
	/// </summary>
	public static class Display
	{
		/// <summary>
		/// Two columns of the given widths.
		/// </summary>
		public static string TextDisplayColumn(string first, int firstWidth, string second, int secondWidth)
		{
			return TextColumnIdent(first, firstWidth, second) + "<pos=" + ((firstWidth + secondWidth) * 10) + "%>";
		}

		/// <summary>
		/// A column of the given width, then the next text.
		/// </summary>
		public static string TextColumnIdent(string column, int width, string next)
		{
			return column + "<pos=" + (width * 10) + "%>" + next;
		}
	}
}

/*
 * Helpers for how activity bars are drawn. BarSymbol writes left, center and right symbol and
 * color codes into one slot of a bar's six S_*SYM and S_*COL arrays. SymbolSet applies three of
 * these to slots 0–2, and BarLayout holds layout settings.
 */
namespace Privozo.Network
{
	public class BarSymbol
	{
		public int Lsym { get; }
		public int Lcol { get; }
		public int Csym { get; }
		public int Ccol { get; }
		public int Rsym { get; }
		public int Rcol { get; }

		public BarSymbol(int lsym, int lcol, int csym, int ccol, int rsym, int rcol)
		{
			Lsym = lsym;
			Lcol = lcol;
			Csym = csym;
			Ccol = ccol;
			Rsym = rsym;
			Rcol = rcol;
		}

		/// <summary>
		/// k picks the slot in each array, so it must be within their bounds.
		/// </summary>
		public void SetTo(ActivityBar bar, int k)
		{
			bar.S_LSYM[k] = Lsym;
			bar.S_CSYM[k] = Csym;
			bar.S_RSYM[k] = Rsym;
			bar.S_LCOL[k] = Lcol;
			bar.S_CCOL[k] = Ccol;
			bar.S_RCOL[k] = Rcol;
		}
	}

	public class SymbolSet
	{
		private readonly BarSymbol[] symbols;

		public SymbolSet(int lsym, int lcol, int csym, int ccol, int rsym, int rcol)
		{
			symbols = new BarSymbol[3]
			{
				new BarSymbol(lsym, lcol, csym, ccol, rsym, rcol),
				new BarSymbol(lsym, lcol, csym, ccol, rsym, rcol),
				new BarSymbol(lsym, lcol, csym, ccol, rsym, rcol),
			};
		}
		/// <summary>
		/// Takes the first three arguments, so fewer than three throws IndexOutOfRangeException and
		/// any extra arguments are ignored.
		/// </summary>
		public SymbolSet(params BarSymbol[] symbols)
		{
			this.symbols = new BarSymbol[3] { symbols[0], symbols[1], symbols[2] };
		}
		public void SetSymbolTo(ActivityBar bar)
		{
			for (int i = 0; i < symbols.Length; i++)
				symbols[i].SetTo(bar, i);
		}
	}

	public class BarLayout
	{
		public int PercentHeight { get; set; }
		public string DateFormat { get; set; }
		public BarType BarType { get; set; }
		public TextType[] TextType { get; set; }
		public int DelimiterType { get; set; }
		public LayoutDelimiter Delimiter
		{
			// A typed view of DelimiterType, with no check that the value is defined.
			get { return (LayoutDelimiter)DelimiterType; }
			set { DelimiterType = (int)value; }
		}
		public LogFont LogFont { get; set; }
	}


}

/*
 * Holds a label's text, font and alignment for drawing, after passing the label's bounds to the
 * smiDrawInfo constructor. The constructor and SetFromLabel copy these values from a label, and
 * Clear resets them to no font, empty text and top-left alignment.
 */
namespace ElsaFen
{
	public class smiDrawTextObject : smiDrawInfo
	{
		private System.Drawing.ContentAlignment FTextAlign;
		private string FText;
		private System.Drawing.Font FFont;

		public smiDrawTextObject(System.Windows.Forms.Label aLabel, System.Drawing.Brush aBrush) : base(aLabel.Bounds.Left, aLabel.Bounds.Top, aLabel.Bounds.Width, aLabel.Bounds.Height)
		{
			// SetFromLabel is virtual, so a subclass override runs here before that subclass's own
			// constructor body.
			SetFromLabel(aLabel, aBrush);
		}

		public override void Clear()
		{
			base.Clear ();

			FFont = null;
			FTextAlign = System.Drawing.ContentAlignment.TopLeft;
			FText = string.Empty;
		}

		public System.Drawing.Font Font
		{
			get
			{
				return FFont;
			}

			set
			{
				if (FFont != value)
				{
					FFont = value;
				}
			}
		}

		public override void SetFromLabel(System.Windows.Forms.Label aLabel, System.Drawing.Brush aBrush)
		{
			// The base version runs first, then the label's font, text and alignment are copied
			// over the current values.
			base.SetFromLabel(aLabel, aBrush);

			FFont = aLabel.Font;
			FText = aLabel.Text;
			FTextAlign = aLabel.TextAlign;
		}

		public System.Drawing.ContentAlignment TextAlign
		{
			get
			{
				return FTextAlign;
			}

			set
			{
				FTextAlign = value;
			}
		}

		public string Text
		{
			get
			{
				return FText;
			}

			set
			{
				FText = value;
			}
		}
	}
}

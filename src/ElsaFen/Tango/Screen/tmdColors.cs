using System.Drawing;
using System.Windows.Forms;

namespace ElsaFen.Tango.Screen
{
	/// <summary>
	/// Defines the custom colors used in the Tango+ product.  This is a set of constants that are named for
	/// how the color looks rather than how it is used.  If you need to change the color of a component, please
	/// consider the options shown below.  If none of those apply, then update the tmdColors class itself.
	/// 
	/// --- Example: ---
	/// (?) How would I update the secondary button to be bold and orange given that we suddenly
	///	have a new client with orange as their corporate color?
	/// You'll need to do two things:
	///	Inherit from the the "tmdButton" class.  Use the existing code as a template.  Let's call this class "tmdOrangeButton".
	///	Update the constructor for that class to set the foreground and background colors to those orange colors defined in Colors.cs:
	///		this.ForeColor = tmdColors.Orange30;
	///		this.BackColor = tmdColors.Orange100;
	///	(see Colors.cs for a list of the orange colors)
	///
	/// Optional: If you wish to handle this differently on individual screens, you may change the property there:
	///		In the constructor for that screen, after calling InitializeComponent, call this code:
	///		this.FMdRefreshTestButton.BackColor = tmdColors.Orange100;
	/// </summary>
	public static class tmdColors
	{
		// Slate Grey 10%:
		public static readonly Color Slate100 = Color.FromArgb(69, 85, 96);       // c=75, m=45, y=35, k=55
		/// <summary>
		/// Each ramp steps from the 100 shade, darkest, down to the 10 shade, lightest; the
		/// trailing CMYK values are print references and are not used by the code.
		/// </summary>
		public static readonly Color Slate90  = Color.FromArgb(85, 102, 112);     // c=65, m=42, y=35, k=48
		public static readonly Color Slate80  = Color.FromArgb(100, 117, 127);    // c=55, m=41, y=35, k=40
		public static readonly Color Slate70  = Color.FromArgb(116, 132, 143);    // c=46, m=39, y=35, k=33
		public static readonly Color Slate60  = Color.FromArgb(132, 147, 158);    // c=38, m=37, y=35, k=25
		public static readonly Color Slate50  = Color.FromArgb(149, 163, 173);    // c=30, m=34, y=35, k=18
		public static readonly Color Slate40  = Color.FromArgb(169, 180, 189);    // c=22, m=30, y=35, k=10
		public static readonly Color Slate30  = Color.FromArgb(188, 198, 204);    // c=15, m=25, y=35, k=5
		public static readonly Color Slate20  = Color.FromArgb(208, 216, 220);    // c=9, m=18, y=35, k=8
		public static readonly Color Slate10  = Color.FromArgb(230, 234, 237);    // c=3, m=10, y=35, k=1

		// Blue 10%:
		public static readonly Color Blue100 = Color.FromArgb(0, 119, 192);       // c=100, m=44, y=0, k=16
		/// <summary>
		/// Blue shades keep red at or below green and blue, holding the hue while they lighten.
		/// </summary>
		public static readonly Color Blue90  = Color.FromArgb(0, 127, 196);       // c=90, m=44, y=0, k=14
		public static readonly Color Blue80  = Color.FromArgb(33, 136, 201);      // c=82, m=42, y=0, k=12 
		public static readonly Color Blue70  = Color.FromArgb(71, 147, 207);      // c=69, m=38, y=0, k=8
		public static readonly Color Blue60  = Color.FromArgb(98, 158, 213);      // c=57, m=35, y=0, k=7
		public static readonly Color Blue50  = Color.FromArgb(124, 170, 219);     // c=49, m=30, y=0, k=5
		public static readonly Color Blue40  = Color.FromArgb(149, 184, 225);     // c=41, m=25, y=0, k=3
		public static readonly Color Blue30  = Color.FromArgb(173, 199, 232);     // c=33, m=18, y=0, k=1
		public static readonly Color Blue20  = Color.FromArgb(199, 216, 240);     // c=24, m=12, y=0, k=0
		public static readonly Color Blue10  = Color.FromArgb(225, 234, 247);     // c=14, m=5, y=0, k=0

		// Green 10%:
		public static readonly Color Green100 = Color.FromArgb(140, 198, 63);     // c=44, m=0, y=100, k=0
		/// <summary>
		/// The hundred-shade green and its ramp pair with Yellow and Orange, all with k=0 in print.
		/// </summary>
		public static readonly Color Green90  = Color.FromArgb(153, 203, 79);     // c=39, m=0, y=90,  k=0 
		public static readonly Color Green80  = Color.FromArgb(163, 208, 99);     // c=35, m=0, y=83,  k=0
		public static readonly Color Green70  = Color.FromArgb(174, 213, 119);    // c=30, m=0, y=73,  k=0
		public static readonly Color Green60  = Color.FromArgb(185, 218, 137);    // c=26, m=0, y=63,  k=0
		public static readonly Color Green50  = Color.FromArgb(196, 223, 155);    // c=22, m=0, y=52,  k=0
		public static readonly Color Green40  = Color.FromArgb(207, 229, 174);    // c=18, m=0, y=41,  k=0
		public static readonly Color Green30  = Color.FromArgb(218, 235, 193);    // c=14, m=0, y=30,  k=0
		public static readonly Color Green20  = Color.FromArgb(230, 241, 213);    // c=10, m=0, y=19,  k=0
		public static readonly Color Green10  = Color.FromArgb(241, 248, 232);    // c=5, m=0, y=9,  k=0

		// Yellow - 10%
		public static readonly Color Yellow100 = Color.FromArgb(255, 210, 4);     // c=0, m=20, y=100, k=0
		/// <summary>
		/// Yellow keeps red at 255 across the ramp; only green and blue rise.
		/// </summary>
		public static readonly Color Yellow90  = Color.FromArgb(255, 213, 48);    // c=0, m=20, y=90,  k=0 
		public static readonly Color Yellow80  = Color.FromArgb(255, 217, 78);    // c=0, m=17, y=83,  k=0
		public static readonly Color Yellow70  = Color.FromArgb(255, 223, 105);   // c=0, m=13, y=73,  k=0
		public static readonly Color Yellow60  = Color.FromArgb(255, 227, 128);   // c=0, m=10, y=63,  k=0
		public static readonly Color Yellow50  = Color.FromArgb(255, 231, 148);   // c=0, m=7, y=52,   k=0
		public static readonly Color Yellow40  = Color.FromArgb(255, 236, 169);   // c=0, m=5, y=41,   k=0
		public static readonly Color Yellow30  = Color.FromArgb(255, 240, 189);   // c=0, m=3, y=30,  k=0
		public static readonly Color Yellow20  = Color.FromArgb(255, 245, 210);   // c=0, m=1, y=19,  k=0
		public static readonly Color Yellow10  = Color.FromArgb(255, 250, 231);   // c=0, m=0, y=9,  k=0

		// Orange - 10%
		public static readonly Color Orange100 = Color.FromArgb(252, 176, 51);    // c=0, m=42, y=86,  k=0
		/// <summary>
		/// Orange30 and Orange100 are the pair used in the button example above.
		/// </summary>
		public static readonly Color Orange90  = Color.FromArgb(252, 183, 75);    // c=0, m=30, y=85,  k=0 
		public static readonly Color Orange80  = Color.FromArgb(253, 190, 95);    // c=0, m=29, y=75,  k=0
		public static readonly Color Orange70  = Color.FromArgb(254, 198, 116);   // c=0, m=23, y=65,  k=0
		public static readonly Color Orange60  = Color.FromArgb(254, 205, 133);   // c=0, m=19, y=56,  k=0
		public static readonly Color Orange50  = Color.FromArgb(254, 212, 151);   // c=0, m=16, y=40,  k=0
		public static readonly Color Orange40  = Color.FromArgb(255, 220, 169);   // c=0, m=13, y=34,  k=0
		public static readonly Color Orange30  = Color.FromArgb(255, 228, 189);   // c=0, m=10, y=27,  k=0
		public static readonly Color Orange20  = Color.FromArgb(255, 237, 210);   // c=0, m=6, y=21,  k=0
		public static readonly Color Orange10  = Color.FromArgb(254, 246, 231);   // c=0, m=3, y=14,  k=0

		// Red - 10%
		public static readonly Color Red100 = Color.FromArgb(229, 25, 55);        // c=0, m=89, y=77, k=0
		/// <summary>
		/// Red keeps a high red channel while green and blue rise toward the Red10 tint.
		/// </summary>
		public static readonly Color Red90  = Color.FromArgb(231, 61, 69);        // c=0, m=79, y=70, k=0 
		public static readonly Color Red80  = Color.FromArgb(234, 88, 83);        // c=0, m=70, y=65, k=0
		public static readonly Color Red70  = Color.FromArgb(237, 110, 99);       // c=0, m=62, y=60, k=0
		public static readonly Color Red60  = Color.FromArgb(239, 129, 114);      // c=0, m=56, y=53, k=0
		public static readonly Color Red50  = Color.FromArgb(242, 148, 132);      // c=0, m=49, y=45, k=0
		public static readonly Color Red40  = Color.FromArgb(244, 168, 153);      // c=0, m=41, y=38, k=0
		public static readonly Color Red30  = Color.FromArgb(247, 188, 175);      // c=0, m=32, y=30,  k=0
		public static readonly Color Red20  = Color.FromArgb(250, 209, 198);      // c=0, m=22, y=20,  k=0
		public static readonly Color Red10  = Color.FromArgb(252, 231, 224);      // c=0, m=13, y=30,  k=0
	}
}

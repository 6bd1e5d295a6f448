/*
 * Holds four integer edge offsets, Top, Right, Bottom and Left, all zero after the parameterless
 * constructor.
 */
namespace Welnodex.V16.Core.Interfaces.Helper
{
	public class Margin
	{
		#region Properties

		public int Top { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }

		public int Left { get; set; }

		#endregion Properties

		#region Constructor

		public Margin()
		{
		}

        #endregion Constructor
    }
}

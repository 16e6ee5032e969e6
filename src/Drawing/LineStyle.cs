/*
 * Pairs two sprites, LineTexture and CapTexture, as a settable style with no behaviour of its own.
 */
using Microsoft.DirectX;
using Eldenex.Drawing;

namespace Eldenex.Drawing
{
	/// <summary>
	/// 
	/// </summary>
	public class LineStyle
	{
		/// <summary>
		/// 
		/// </summary>
		public Sprite LineTexture
		{
			get;
			set;
		}
		/// <summary>
		/// 
		/// </summary>
		public Sprite CapTexture
		{
			get;
			set;
		}
	}
}

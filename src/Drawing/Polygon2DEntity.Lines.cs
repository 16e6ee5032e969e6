/*
 * The outline drawing of Polygon2DEntity: a textured line when a LineStyle is set, plain lines
 * otherwise.
 */
using System.Drawing;
using Microsoft.DirectX;

namespace Eldenex.Drawing
{
	public partial class Polygon2DEntity
	{
		/// <summary>
		/// Draws the polyline through the points. The textured line gets the same seed every
		/// frame, so its texture offsets do not flicker.
		/// </summary>
		private void DrawLines(Renderer renderer, Vector3[] points, Color color)
		{
			if (LineStyle != null)
			{
				renderer.DrawTexturedLine(LineStyle, points, color, new FastRand(0), 1f);
				return;
			}
			LineF3D[] lines = new LineF3D[points.Length - 1];
			for (int i = 0; i < lines.Length; i++)
				lines[i] = new LineF3D(points[i], points[i + 1]);
			renderer.DrawLines(lines, color);
		}
	}
}

/*
 * A 2D shape given by a list of points joined by straight segments.
 */
using System.Collections.Generic;
using System.Drawing;
using Eldenex.Drawing.Drawing2D;

namespace Eldenex.Drawing
{
	public interface IPointShape2D : IShape2D
	{
		IList<PointF> Points { get; }
		IList<LineF2D> GetLineSegments();
	}
}

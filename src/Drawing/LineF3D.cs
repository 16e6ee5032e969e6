/*
 * A 3D segment from Start to End that can be sampled by parameter.
 */
using Eldenex.Drawing;

using Microsoft.DirectX;

namespace Eldenex.Drawing
{
    public struct LineF3D
    {
        public Vector3 Start;
        public Vector3 End;

        public LineF3D(Vector3 start, Vector3 end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Returns Start + t·(End − Start): t = 0 gives Start, 1 gives End, and values outside 0..1
        /// extend the line. E.g. from (0,0,0) to (2,4,6), t = 0.25 gives (0.5,1,1.5).
        /// </summary>
        public Vector3 GetValue(float t)
        {
            float x = (End.X - Start.X) * t + Start.X;
            float y = (End.Y - Start.Y) * t + Start.Y;
            float z = (End.Z - Start.Z) * t + Start.Z;
            return new Vector3(x, y, z);
        }

        public override string ToString()
        {
            return "(" + Start.X + "," + Start.Y + "," + Start.Z +
                ")-(" + End.X + "," + End.Y + "," + End.Z + ")";
        }
    }
}

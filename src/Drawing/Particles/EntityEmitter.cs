/*
 * Spawns particles at random points inside an entity's screen bounding box, keeping only points
 * where the entity itself reports a hit. This makes particles appear on its visible shape rather
 * than in the empty corners of the box.
 */
using System;
using Eldenex.Drawing;
using Microsoft.DirectX;
using Eldenex.Drawing.SceneManagement;
namespace Eldenex.Drawing.Particles
{
	public class EntityEmitter: Emitter
	{
		public EntityEmitter(Entity emitEntity)
		{
			EmitFrom = emitEntity;
			if (EmitFrom != null)
			{
				_lastPoint = EmitFrom.ScreenBoundingBox.Center;
			}
		}
		public Entity EmitFrom 
		{
			get;
			set;
		}
		public Random rand = new Random();

		/// <summary>
		/// Starts far off-screen. It holds the last sample that hit the entity.
		/// </summary>
		public Vector3 _lastPoint = new Vector3(-10000, -10000, short.MaxValue);

		protected override Vector3 CreateParticlePosition(float createdt, float dt)
		{
			if (EmitFrom != null)
			{
				var emitBb = EmitFrom.ScreenBoundingBox;
				float xPos = (float)(rand.NextDouble() * emitBb.Width + emitBb.Left);
				float yPos = (float)(rand.NextDouble() * emitBb.Height + emitBb.Top);
				// A sample that misses keeps the previous hit point, so a sparse shape can emit
				// repeatedly from one spot.
				if (EmitFrom.EntityAtPoint(new System.Drawing.Point((int)xPos, (int)yPos)) != null)
				{
					_lastPoint = new Vector3(xPos, yPos, emitBb.Back + 1);
				}
				return _lastPoint;
			}
			return new Vector3(0, 0, 0);
		}
	}
}

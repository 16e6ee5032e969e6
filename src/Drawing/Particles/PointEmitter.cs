/*
 * Emits particles from the entity's world-space origin, spreading each tick's particles along the
 * path the origin moved during that tick.
 */
using System;
using Microsoft.DirectX;

namespace Eldenex.Drawing.Particles
{
	/// <summary>
	/// An emitter that emits particles from an entity that is just a point
	/// </summary>
	public class PointEmitter : Emitter
	{
		private Vector3 _lastPosition;
		private Vector3 _currentPosition;
		private bool Init = false;

		/// <summary>
		/// Create a particle at a position within the bounds of the entitiy.
		/// Leave the velocity, acceleration variables alone,
		/// They are prepopulated
		/// </summary>
		/// <returns>The position to make this particle.</returns>
		protected override Vector3 CreateParticlePosition(float create, float dt)
		{
			// On first use both positions are set to the current origin, so the first particles
			// are not spread out from the world origin.
			if (!Init)
			{
				_currentPosition = new Vector3(0, 0, 0);
				_currentPosition.TransformCoordinate(LocalToWorld);
				_lastPosition = _currentPosition;
				Init = true;
			}

			// create / dt is the fraction of the tick. With create 0.25 and dt 0.5, the particle
			// is placed halfway from the last position to the current one.
			return _lastPosition + ((_currentPosition - _lastPosition) * (create / dt));
		}

		/// <summary>
		/// advances the emitter in time, calculating the last position in case it moved
		/// </summary>
		/// <param name="deltaT">timeslice to advance</param>
		protected override void OnTick(Game game, TimeSpan deltaT)
		{
			_lastPosition = _currentPosition;
			_currentPosition = new Vector3(0, 0, 0);
			_currentPosition.TransformCoordinate(LocalToWorld);
			base.OnTick(game, deltaT);
		}
	}
}

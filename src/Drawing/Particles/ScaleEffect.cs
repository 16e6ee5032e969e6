/*
 * Adds size animation to a particle effect, and GetPosition builds each particle's world matrix by
 * scaling and then translating to the particle's position. The scale moves linearly from
 * StartScale to ScaleEnd over the particle's life and is multiplied by a random factor drawn from
 * the FastRand the caller passes in.
 */
using System;
using Microsoft.DirectX;
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.Particles
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class ScaleEffect : Emitter.ParticleEffect
	{
		public Vector3 _startScale = new Vector3(1,1,1);
		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.Category( "Appearance(Scale)" )]
		[System.ComponentModel.Description("Start Scale of Particles")]
		public Vector3 StartScale
		{
			get{ return _startScale; }
			set{ _startScale = value; }
		}
		public Vector3 _endScale = new Vector3(1,1,1);
		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.Category( "Appearance(Scale)" )]
		[System.ComponentModel.Description("Rate Of Scale of the Particles")]
		public Vector3 ScaleEnd
		{
			get{ return _endScale; }
			set{ _endScale = value; }
		}
		public Vector3 _scaleVariation = new Vector3(0,0,0);
		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.Category( "Appearance(Scale)" )]
		[System.ComponentModel.Description("Variation in Scale of Particles")]
		public Vector3 ScaleVariation
		{
			get{ return _scaleVariation; }
			set{ _scaleVariation = value; }
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="entity"></param> 
		/// <param name="deltaT"></param> 
		public override void Simulate(Emitter entity, TimeSpan deltaT )
		{
			base.Simulate (entity, deltaT);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="rand"></param> 
		/// <param name="entity"></param> 
		/// <param name="particle"></param> 
		public virtual Matrix GetPosition( FastRand rand, Emitter entity, int particle )
		{
			float[] ages = entity.Ages;

			Vector3 deltaScale = _endScale - _startScale;
			// The factor (1 + variation) raised to a value between -1 and 1 is symmetric as a
			// ratio: with variation 0.5 it ranges from 1/1.5 ≈ 0.67 to 1.5.
			float random = rand.GetNextValue(-1f,1f);
			Vector3 variation = new Vector3(
				(float)Math.Pow(1+_scaleVariation.X,random),
				(float)Math.Pow(1+_scaleVariation.Y,random),
				(float)Math.Pow(1+_scaleVariation.Z,random) );

			// Age is taken as a fraction of the lifetime, so with start 1 and end 3, a particle at
			// half its lifetime gets a scale of 2 before variation.
			float normalizedAge = ages[particle]/(float)ParticleLifetime.TotalSeconds;
			Vector3 scale = new Vector3( 
				(_startScale.X + deltaScale.X*normalizedAge)*variation.X,
				(_startScale.Y + deltaScale.Y*normalizedAge)*variation.Y,
				(_startScale.Z + deltaScale.Z*normalizedAge)*variation.Z );

			Matrix trans = Matrix.Scaling( scale ) * Matrix.Translation( entity.Positions[particle] );

			return trans;
		}
	}
}

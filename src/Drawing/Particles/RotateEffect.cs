/*
 * Adds spin on top of ScaleEffect: the particle is first rotated about the StartingRotation axis
 * and then scaled and translated by the base matrix. Spin grows with age at RotationRate
 * revolutions per second, multiplied by a random factor.
 */
using System;
using Microsoft.DirectX;
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.Particles
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class RotateEffect : ScaleEffect
	{
		private Vector3 _rotaionAxis = new Vector3(0,0,1);
		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.Category( "Physics(Rotation)" )]
		[System.ComponentModel.Description("Axis Of Rotation")]
		public Vector3 StartingRotation
		{
			get{ return _rotaionAxis; }
			set{ _rotaionAxis = value; }
		}
		private float _rotationRate = 0;
		/// <summary>
		/// Revolutions Per Second
		/// </summary>
		[System.ComponentModel.Category( "Physics(Rotation)" )]
		[System.ComponentModel.Description("Rate of Rotation of Particles (Revolutions per Second)")]
		public float RotationRate
		{
			get{ return _rotationRate; }
			set{ _rotationRate = value; }
		}
		private float _rotationVariation = 1;
		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.Category( "Physics(Rotation)" )]
		[System.ComponentModel.Description("Variation in rotation of Particles")]
		public float RotationVariation
		{
			get{ return _rotationVariation; }
			set{ _rotationVariation = value; }
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="rand"></param> 
		/// <param name="entity"></param> 
		/// <param name="particle"></param> 
		public override Matrix GetPosition( FastRand rand, Emitter entity, int particle )
		{
			float random = rand.GetNextValue(-1f,1f);
			// The angle is in revolutions: rate 0.5, variation 1, a drawn value of 1 and age 2 s
			// give one full turn. With variation 1, drawn values from -1 to 1 let particles spin
			// either way.
			float angle = random*RotationVariation*this.RotationRate*entity.Ages[particle];
			Quaternion rotation = Quaternion.RotationAxis( _rotaionAxis, (float)(angle*2*Math.PI) );
			
			// The rotation value is drawn before the base draws its scale value from the same
			// generator, so reordering these calls changes which number each one gets.
			Matrix matrix = Matrix.RotationQuaternion(rotation) * base.GetPosition(rand,entity,particle);

			return matrix;
		}
	}
}

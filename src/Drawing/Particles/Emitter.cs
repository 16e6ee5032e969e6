/*
 * Runs a particle system as fixed-size parallel arrays on the Emitter, with the ParticleEffect
 * holding the settings and the per-frame logic. Each tick, OnTick resizes the arrays when
 * MaxParticleCount changes and then calls Simulate. Simulate first calls Emit, which ages every
 * slot, turns dead slots into new particles at EmissionRate and records in _simTimes how much of
 * the frame each slot should move. Simulate then updates velocity and position for slots with a
 * positive sim time and recolours them from the Colors channels. Drawing is left to subclasses
 * through Draw, which read the public arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.Particles
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class Emitter : Entity 
	{
		/// <summary>
		/// 
		/// </summary>
		public abstract class ParticleEffect
		{
			/// <summary>
			/// 
			/// </summary>
			/// <param name="renderer"></param>
			/// <param name="entity"></param> 
			public abstract void Draw(Renderer renderer, Emitter entity);

			/// <summary>
			/// Colour channels; when the list is non-empty, Simulate gives each particle one
			/// channel, chosen with its slot's seed, and samples it at the particle's age as a
			/// fraction of ParticleLifetime.
			/// </summary>
			private List<Eldenex.Drawing.Animation.AnimationChannel<Color>> _colors =
				new List<Eldenex.Drawing.Animation.AnimationChannel<Color>>();
			/// <summary>
			/// 
			/// </summary>
			public List<Eldenex.Drawing.Animation.AnimationChannel<Color>> Colors
			{
				get{ return _colors; }
			}
			/// <summary>
			/// 
			/// </summary>
			private bool _emmit2D = true;
			/// <summary>
			/// 
			/// </summary>
			public bool Emmit2D
			{
				get{ return _emmit2D; }
				set{ _emmit2D = value; }
			}
			private float _emissionRate = 100;
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Emmision" )]
			[System.ComponentModel.Description("Rate at which particles are emmited, particles per second")]
			public float EmissionRate
			{
				get{ return _emissionRate; }
				set{ _emissionRate = value; }
			}
			private TimeSpan _emissionDelay = TimeSpan.Zero;
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Emmision(Delay)" )]
			[System.ComponentModel.Description("Amount of time before the emitter starts emmiting")]
			public TimeSpan EmmisionDelay
			{
				get{ return _emissionDelay; }
				set{ _emissionDelay = value; }
			}
			private TimeSpan _emissionTime = TimeSpan.Zero;
			/// <summary>
			/// How log the particle effect is to work.  To have the effect go forever, set this value to zero or less.
			/// </summary>
			[System.ComponentModel.Category( "Emmision(Delay)" )]
			[System.ComponentModel.Description("Amount of time that this emitter emits")]
			public TimeSpan EmmisionTime
			{
				get{ return _emissionTime; }
				set{ _emissionTime = value; }
			}
			private TimeSpan _particleLifeTime = TimeSpan.FromSeconds( 3.0f );
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Emmision" )]
			[System.ComponentModel.Description("Lifetime of each particle")]
			public TimeSpan ParticleLifetime
			{
				get{ return _particleLifeTime; }
				set{ _particleLifeTime = value; }
			}
			private Vector3 _acceleration = new Vector3(0,200,0);
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Physics(Acceleration)" )]
			[System.ComponentModel.Description("Acceleration of the particle in World Space")]
			public Vector3 Acceleration
			{
				get{ return _acceleration; }
				set{ _acceleration = value; }
			}
			private float _accelerationVariance = 0;
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Physics(Acceleration)" )]
			[System.ComponentModel.Description("Variation of Acceleration")]
			public float AccelerationVariance
			{
				get{ return _accelerationVariance; }
				set{ _accelerationVariance = value; }
			}
			private float _initalVelocity = 20;
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Physics(Velocity)" )]
			[System.ComponentModel.Description("Intial Velocity of the particles")]
			public float InitialVelocity
			{
				get{ return _initalVelocity; }
				set{ _initalVelocity = value; }
			}
			private float _velocityVarition = 0;
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Physics(Velocity)" )]
			[System.ComponentModel.Description("Variation of inital Velocity")]
			public float InitialVelocityVariance
			{
				get{ return _velocityVarition; }
				set{ _velocityVarition = value; }
			}
			private Angle _emmsionSpread = Angle.FromDegrees(90);
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category( "Emmision" )]
			[System.ComponentModel.Description("Spread angle which particles are emmited")]
			public Angle EmmisionSpread
			{
				get{ return _emmsionSpread; }
				set{ _emmsionSpread = value; }
			}
			/// <summary>
			/// 
			/// </summary>
			[System.ComponentModel.Category("Statistics")]
			[System.ComponentModel.Description("Maximum particles that will be on the screen at any given time")]
			public int MaxParticleCount
			{
				// This is the slot count that lets every particle live its full lifetime at a
				// steady rate, for example a 3 s lifetime at 100 per second gives ceil(300) = 300
				// slots.
				get{ return (int)Math.Ceiling( ParticleLifetime.TotalSeconds * EmissionRate ); }
			}
			/// <summary>
			/// 
			/// </summary>
			/// <param name="entity"></param> 
			/// <param name="deltaT"></param> 
			public void Emit( Emitter entity, TimeSpan deltaT )
			{
				// Emit repeats OnTick's resize check so it also works when called on its own; a
				// resize drops every particle in flight.
				if( MaxParticleCount != entity._positions.Length )
				{
					entity.ResizeArrays( MaxParticleCount );
				}

				float dt = (float)deltaT.TotalSeconds;

				entity._emitterAge += deltaT;

				Matrix local2World = entity.LocalToWorld;

				int emitParticles = 0;

				// With EmmisionTime zero or less there is no end. Otherwise emission runs while
				// the emitter age is between EmmisionDelay and EmmisionTime + EmmisionDelay, for
				// example from 1 s to 3 s with a 1 s delay and a 2 s time.
				if( EmmisionTime <= TimeSpan.Zero || entity._emitterAge <= (EmmisionTime + EmmisionDelay) )
				{
					if( EmmisionDelay <= TimeSpan.Zero || entity._emitterAge >= EmmisionDelay )
					{
						if( entity.Emitting )
						{
							// Fractions of a particle carry over between frames: at 100 per second
							// and dt 0.016, 1.6 accumulates, 1 is emitted and 0.6 is kept, so the
							// next frame reaches 2.2 and emits 2.
							entity._particlesToEmit += dt * EmissionRate;
							emitParticles = (int)entity._particlesToEmit;
							entity._particlesToEmit -= emitParticles;

							// No more particles can start in one frame than there are slots to
							// recycle.
							if( emitParticles > MaxParticleCount )
								emitParticles = MaxParticleCount;
						}
					}
				}

				float currentTime = 0;
				// New particles are spaced evenly across the frame, so a burst is not born at a
				// single instant.
				float deltaTime = dt / emitParticles;

				// _simTimes belongs to the effect, not the emitter, so Emit and Simulate must run
				// as a pair for one emitter before another emitter uses the same effect.
				if( _simTimes.Length <= MaxParticleCount ) _simTimes = new float[MaxParticleCount];

				float particleLifeTime = (float)_particleLifeTime.TotalSeconds;

				Random rand = entity._rand;

				// The count is rebuilt every frame and includes only slots that were still alive
				// after ageing, not the ones just emitted.
				entity._liveParticles = 0;

				for( int i = 0; i < MaxParticleCount; ++i )
				{
					entity._ages[i] += dt;
					_simTimes[i] = dt;

					// Dead slots, including every slot right after a resize whose age is
					// float.MaxValue, are reused while emissions remain.
					if( entity._ages[i] >= particleLifeTime )
					{
						if( emitParticles > 0 )
						{
							// A new particle's age is its birth offset within the frame, and it
							// moves only for the rest of the frame. With dt 0.02 and two
							// emissions, the first gets age 0 and sim time 0.02, and the second
							// gets age 0.01 and sim time 0.01.
							entity._ages[i] = currentTime;
							_simTimes[i] = (dt - currentTime);
							entity._positions[i] = entity.CreateParticlePosition(currentTime,dt);
							currentTime += deltaTime;
										
							Polar3 vel;
							Vector3 velDirection = Vector3.Empty;
							if(_emmit2D)
							{
								// The first angle is uniform within half the spread on either
								// side. The third argument is InitialVelocity reduced by a random
								// fraction of up to InitialVelocityVariance of itself, so 20 with
								// variance 0.5 gives 10 to 20.
								vel = new Polar3(Angle.FromRadians((float)( _emmsionSpread.Radians*(-0.5 + rand.NextDouble()) )),
									Angle.FromDegrees(0),
									(float)( InitialVelocity - InitialVelocity*InitialVelocityVariance*rand.NextDouble() ) );
								
								velDirection = vel.GetCartesian();
								
								// Copying Z into Y and clearing Z puts the 2D spread in the XY
								// plane.
								velDirection.Y = velDirection.Z;
								velDirection.Z = 0;//might as well
							}
							else
							{
								vel = new Polar3(Angle.FromRadians((float)( _emmsionSpread.Radians*(-0.5 + rand.NextDouble()) )),
									Angle.FromRadians((float)( 2*Math.PI*rand.NextDouble() )),
									(float)( InitialVelocity - InitialVelocity*InitialVelocityVariance*rand.NextDouble() ) );

								velDirection = vel.GetCartesian();
							}

							// TransformNormal applies the emitter's rotation and scale but not its
							// translation, so launch directions follow the emitter's orientation.
							velDirection.TransformNormal( local2World );

							entity._colors[i] = System.Drawing.Color.White;
							entity._accelerations[i] = Acceleration;
							entity._velocities[i] = velDirection;
							emitParticles -= 1;
						}
						else
						{
							// A zero sim time makes Simulate skip the slot, and the slot is parked
							// at (-1, -1, -1).
							_simTimes[i] = 0;
							entity._positions[i].X = -1;
							entity._positions[i].Y = -1;
							entity._positions[i].Z = -1;
						}
					}
					else
					{
						entity._liveParticles += 1;
					}
				}
			}
			/// <summary>
			/// Simulatees the particles in 'entity'
			/// </summary>
			/// <param name="entity"></param> 
			/// <param name="deltaT"></param> 
			public virtual void Simulate( Emitter entity, TimeSpan deltaT )
			{
				Emit(entity,deltaT);
				
				Color entityColor = entity.EntityColor.Value;

				for( int i = 0; i < MaxParticleCount; ++i )
				{
					// Only slots that are alive or were just born have a positive sim time.
					float simT = _simTimes[i];
					if( simT > 0 )
					{
						// Velocity is updated before position, so this step's movement already
						// uses the new velocity.
						entity._velocities[i] += entity._accelerations[i]*simT;
						entity._positions[i] += entity._velocities[i]*simT;

						if( Colors.Count > 0 )
						{
							// The generator is seeded from the slot's seed, which changes only in
							// ResizeArrays.
							FastRand rand = new FastRand(entity._seeds[i]);
							int channelNumber = rand.GetNextValue(0,Colors.Count);
							Color color = Colors[channelNumber].ComputeValue(entity._ages[i]/(float)ParticleLifetime.TotalSeconds);
							
							// The channel colour is combined with the emitter's EntityColor, so
							// tinting the entity affects every particle.
							entity._colors[i] = DrawingTools.ModulateColors( entityColor, color );
						}
					}
				}
			}
			[NonSerialized]
			private float[] _simTimes = new float[0];
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="createdt"></param> 
		/// <param name="dt"></param> 
		protected abstract Vector3 CreateParticlePosition( float createdt, float dt );


		/// <summary>
		/// These per-slot arrays are always reallocated together by ResizeArrays, and index i
		/// refers to the same particle in each of them.
		/// </summary>
		private Vector3[] _positions = new Vector3[0];

		/// <summary>
		/// 
		/// </summary>
		public int ParticleCount
		{
			// This is the total number of slots, live or dead.
			get{ return this._positions.Length; }
		}

		private Vector3[] _accelerations = new Vector3[0];
	
		private int _liveParticles;

		/// <summary>
		/// 
		/// </summary>
		public int LiveParticleCount
		{
			get{ return _liveParticles; }
		}

		private Vector3[] _velocities = new Vector3[0];

		/// <summary>
		/// 
		/// </summary>
		public Vector3[] Velocities
		{
			get{ return _velocities; }
		}

		/// <summary>
		/// 
		/// </summary>
		public Vector3[] Positions
		{
			get{ return _positions; }
		}

		private Color[] _colors = new Color[0];
		private int[] _seeds = new int[0];
		private float[] _ages = new float[0];

		/// <summary>
		/// This is the time since emission last started; Emit advances it, and switching Emitting on
		/// or OnTick, when a finite EmmisionTime runs out, resets it.
		/// </summary>
		private TimeSpan _emitterAge;
		/// <summary>
		/// 
		/// </summary>
		public float[] Ages
		{
			get{ return _ages; }
		}

		/// <summary>
		/// 
		/// </summary>
		public TimeSpan EmitterAge
		{
			get{ return _emitterAge; }
			set{ _emitterAge = value; }
		}

		/// <summary>
		/// This holds the part of a particle left over from earlier frames, and Emit always leaves
		/// it below one.
		/// </summary>
		private float _particlesToEmit = 0;
		private Random _rand = new Random();

		/// <summary>
		/// 
		/// </summary>
		/// <param name="size"></param> 
		private void ResizeArrays( int size )
		{
			// Every array is replaced, so particles in flight are lost and arrays taken earlier
			// from Positions, Velocities, Ages, Colors or Seeds go stale.
			_positions = new Vector3[size];
			_accelerations = new Vector3[size];
			_velocities = new Vector3[size];

			_ages = new float[size];
			_colors = new Color[size];
			_seeds = new int[size];

			Random r = new Random();

			for( int i = 0; i < _ages.Length; ++i )
			{
				// float.MaxValue marks the slot as dead, so Emit recycles it at once.
				_ages[i] = float.MaxValue;
				_colors[i] = System.Drawing.Color.White;
				_seeds[i] = r.Next();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="game"></param> 
		/// <param name="deltaT"></param> 
		protected override void OnTick(Game game, TimeSpan deltaT)
		{
			if( Effect.MaxParticleCount != this._positions.Length )
			{
				ResizeArrays( Effect.MaxParticleCount );
			}

			Effect.Simulate( this, deltaT );

			// Once the window of a finite EmmisionTime after the delay has passed, emission stops
			// and the age returns to zero, so setting Emitting again replays the delay and the
			// window from the start.
			if( Emitting && Effect.EmmisionTime > TimeSpan.Zero &&
				_emitterAge > Effect.EmmisionTime + Effect.EmmisionDelay )
			{
				Emitting = false;
				_emitterAge = TimeSpan.Zero;
			}

			base.OnTick (game, deltaT);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="renderer"></param> 
		protected override void OnDraw(Renderer renderer)
		{
			Effect.Draw( renderer, this );
			base.OnDraw (renderer);
		}

		/// <summary>
		/// 
		/// </summary>
		public Color[] Colors
		{
			get{ return _colors; }
		}
		/// <summary>
		/// 
		/// </summary>
		public int[] Seeds
		{
			get{ return _seeds; }
		}

		private ParticleEffect _effect;
		/// <summary>
		/// 
		/// </summary>
		public ParticleEffect Effect
		{
			get{ return _effect; }
			set{ _effect = value; }
		}

		private bool _emitting;
		/// <summary>
		/// Switching it on starts the emitter's age again, so the delay and the window replay.
		/// </summary>
		public bool Emitting
		{
			get{ return _emitting; }
			set
			{
				if( value && !_emitting )
					_emitterAge = TimeSpan.Zero;
				_emitting = value;
			}
		}
	}
}

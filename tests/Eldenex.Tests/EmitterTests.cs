using System;
using System.Drawing;
using System.Linq;
using Eldenex.Drawing;
using Eldenex.Drawing.Animation;
using Eldenex.Drawing.Particles;
using Eldenex.Drawing.SceneManagement;
using Microsoft.DirectX;
using Xunit;

namespace Eldenex.Tests
{
	public class EmitterTests : SceneGraphTest
	{
		class Fx : Emitter.ParticleEffect
		{
			public int Drawn;
			public override void Draw(Renderer r, Emitter e) => Drawn++;
		}

		class Scale : ScaleEffect
		{
			public override void Draw(Renderer r, Emitter e) { }
		}

		class Spin : RotateEffect
		{
			public override void Draw(Renderer r, Emitter e) { }
		}

		static Fx Still(float rate, double life) =>
			new Fx { EmissionRate = rate, ParticleLifetime = S(life), InitialVelocity = 0, Acceleration = V(0, 0) };

		static T Emitting<T>(T e, Emitter.ParticleEffect fx) where T : Emitter
		{
			e.Effect = fx;
			e.Emitting = true;
			return e;
		}

		static int Alive(Emitter e) => e.Ages.Count(a => a < e.Effect.ParticleLifetime.TotalSeconds);

		[Fact]
		public void EmitsAtItsRateAgesAndRecyclesSlots()
		{
			var fx = Still(10, 1);
			var e = Emitting(new PointEmitter(), fx);
			Run(e, 0.25);
			Assert.Equal(10, e.ParticleCount);
			Assert.Equal(new[] { 0f, 0.125f }, e.Ages.Where(a => a < 1));
			Assert.Equal(0, e.LiveParticleCount);
			Assert.All(e.Positions.Skip(2), p => Near(V(-1, -1, -1), p));
			Run(e, 0.25);
			Assert.Equal(5, Alive(e));
			Assert.Equal(2, e.LiveParticleCount);
			Run(e, 0.25, 0.25, 0.25);
			Assert.Equal(10, Alive(e));
			Assert.Equal(8, e.LiveParticleCount);
			Assert.Equal(new[] { 0f, 0.125f }, e.Ages.Take(2));
			e.Draw(R);
			e.Visible = false;
			e.Draw(R);
			Assert.Equal(1, fx.Drawn);
			e.Emitting = false;
			Run(e, 1);
			Assert.Equal(0, Alive(e));
		}

		[Fact]
		public void EmitsOnlyInItsWindowAfterTheDelay()
		{
			var fx = Still(10, 10);
			fx.EmmisionDelay = S(2);
			fx.EmmisionTime = S(1);
			var e = Emitting(new PointEmitter(), fx);
			var counts = Enumerable.Range(0, 8).Select(i =>
			{
				Run(e, 0.5);
				return Alive(e);
			}).ToArray();
			Assert.Equal(new[] { 0, 0, 0, 5, 10, 15, 15, 15 }, counts);
			Assert.False(e.Emitting);
			// Switched on again after idling, it replays the delay and the window.
			Run(e, 2);
			e.Emitting = true;
			Run(e, 0.5, 0.5, 0.5);
			Assert.Equal(15, Alive(e));
			Run(e, 0.5);
			Assert.Equal(20, Alive(e));
		}

		[Fact]
		public void VelocitiesFollowTheEmitterAndColoursTheirChannel()
		{
			var fx = new Fx { EmissionRate = 10, ParticleLifetime = S(1), EmmisionSpread = Angle.Zero, Acceleration = V(0, 10) };
			var e = Emitting(new PointEmitter(), fx);
			e.LocalToParent = Matrix.RotationQuaternion(Quaternion.RotationAxis(V(0, 0, 1), (float)Math.PI / 2)) * Matrix.Translation(50, 60, 0);
			Run(e, 0.1);
			Near(V(-20, 1), e.Velocities[0]);
			Near(V(48, 60.1f), e.Positions[0]);
			fx.Emmit2D = false;
			Run(e, 0.1);
			Near(V(0, 1, 20), e.Velocities[1]);
			Assert.Equal(Color.White, e.Colors[1]);

			// Spread and variance bound the direction and speed.
			fx = new Fx { EmissionRate = 100, Acceleration = V(0, 0), EmmisionSpread = Angle.FromDegrees(90), InitialVelocityVariance = 0.5f };
			e = Emitting(new PointEmitter(), fx);
			Run(e, 0.1);
			Assert.All(e.Velocities.Take(10), v =>
			{
				Assert.InRange(v.Length(), 10, 20.001);
				Assert.InRange(Math.Abs(Math.Atan2(v.X, v.Y)), 0, Math.PI / 4 + 1e-4);
			});

			var channel = new ColorChannel();
			channel.SetKey(0, Color.Red);
			channel.SetKey(1, Color.Blue);
			fx = Still(1, 1);
			fx.Colors.Add(channel);
			e = Emitting(new PointEmitter(), fx);
			e.EntityColor = Color.FromArgb(128, 255, 255, 255);
			Run(e, 1);
			Assert.Equal(Color.FromArgb(128, 255, 0, 0), e.Colors[0]);
			Run(e, 0.5);
			Assert.Equal(Color.FromArgb(128, 127, 0, 127), e.Colors[0]);
		}

		[Fact]
		public void PointEmitterSpreadsAlongItsPath()
		{
			var e = Emitting(new PointEmitter(), Still(10, 10));
			Run(e, 0.1);
			e.LocalLocation = V(100, 0);
			Run(e, 0.5);
			float[] xs = e.Positions.Where((p, i) => e.Ages[i] < 10).Select(p => p.X).OrderBy(x => x).ToArray();
			// each born where the emitter was at its birth offset, the first at the tick's start
			Assert.Equal(6, xs.Length);
			for (int i = 0; i < 6; i++)
				Assert.Equal(20 * Math.Max(i - 1, 0), xs[i], 3);
		}

		[Fact]
		public void EntityEmitterEmitsOnTheEntitysShape()
		{
			var shape = new SpriteEntity(MakeSprite(40, 10, (x, y) => x < 30));
			shape.LocalLocation = V(100, 50);
			var e = Emitting(new EntityEmitter(shape), Still(100, 10));
			Run(e, 1);
			Assert.Equal(100, Alive(e));
			var alive = e.Positions.Where((p, i) => e.Ages[i] < 10).ToArray();
			Assert.True(alive.Distinct().Count() > 10);
			Assert.All(alive, p => Assert.NotNull(shape.EntityAtPoint(new Point((int)p.X, (int)p.Y))));
		}

		[Fact]
		public void ScaleAndRotateEffectsBuildParticleMatrices()
		{
			var scale = new Scale { ParticleLifetime = S(4), ScaleEnd = V(3, 5, 1), ScaleVariation = V(0.5f, 0, 0) };
			var spin = new Spin { ParticleLifetime = S(4), ScaleEnd = V(3, 5, 1), RotationRate = 0.5f };
			var e = Emitting(new PointEmitter(), scale);
			Run(e, 0.1);
			e.Ages[0] = 2;
			e.Positions[0] = V(5, 7);
			var twin = new FastRand(7);
			double r = twin.GetNextValue(-1f, 1f);
			Near(V(2 * (float)Math.Pow(1.5, r) + 5, 10), Vector3.TransformCoordinate(V(1, 1), scale.GetPosition(new FastRand(7), e, 0)));

			double a = new FastRand(7).GetNextValue(-1f, 1f) * 2 * Math.PI;
			Near(V(2 * (float)Math.Cos(a) + 5, 3 * (float)Math.Sin(a) + 7), Vector3.TransformCoordinate(V(1, 0), spin.GetPosition(new FastRand(7), e, 0)));
		}
	}
}

/*
 * A model: a tree of joints under this entity, each a mesh with a texture, found by bone name in
 * BoneMap. The model plays its own ModelAnimation: each tick moves the animation's time on by the
 * tick, looping back to the start at its end, and applies it to the bones.
 *
 * File format, read after the name and mesh count that ResourceManager.LoadModel skips (strings
 * as BinaryReader.ReadString writes them):
 *   Int32 joint count, then for each joint:
 *     string bone name
 *     string parent bone name, empty for a joint hung on the model; a parent comes before its
 *            children
 *     string sprite name of the joint's texture, empty for none
 *     a Mesh, as Mesh(BinaryReader) reads it; vertex UVs run 0 to 1 across the sprite
 *     Vector3 position, Vector3 scale, Quaternion rotation (Singles X Y Z, and X Y Z W): the
 *            local transform, composed as TransformChannel does (scale, rotation, translation)
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Eldenex.Drawing.Animation;
using Eldenex.Drawing.SceneManagement;
using Eldenex.IO;

namespace Eldenex.Drawing.Drawing3D
{
	public class ModelEntity : Entity
	{
		/// <summary>
		/// A bone of the model: a mesh entity that remembers in _original the texture it was
		/// loaded with, so an animation can switch textures and back.
		/// </summary>
		public class JointEntity : MeshEntity
		{
			public JointEntity(Mesh mesh, TextureElement texture) : base(mesh)
			{
				Texture = texture;
				_original = texture;
			}
		}

		private Dictionary<string, Entity> _boneMap = new Dictionary<string, Entity>();

		public Dictionary<string, Entity> BoneMap
		{
			get { return _boneMap; }
		}

		public Entity GetBone(string name)
		{
			return _boneMap[name];
		}

		private ModelAnimation _animation;

		private float _animationTime;

		/// <summary>
		/// The animation the model plays; setting one starts it from time 0.
		/// </summary>
		public ModelAnimation Animation
		{
			get { return _animation; }
			set
			{
				_animation = value;
				_animationTime = 0;
			}
		}

		public ModelEntity(Game game, BinaryReader reader) : base()
		{
			int jointCount = reader.ReadInt32();
			for (int i = 0; i < jointCount; i++)
			{
				string name = reader.ReadString();
				string parent = reader.ReadString();
				string spriteName = reader.ReadString();
				Mesh mesh = new Mesh(reader);
				TextureElement texture = null;
				if (spriteName.Length > 0)
				{
					texture = game.ResourceManager.LoadSprite(spriteName);
					// Moves the UVs from the whole sprite into its place on the texture page.
					RectangleF uv = texture.UVSpace;
					CustomVertex.PositionColoredTextured[] verts = mesh.Verticies;
					for (int v = 0; v < verts.Length; v++)
					{
						verts[v].Tu = uv.Left + verts[v].Tu * uv.Width;
						verts[v].Tv = uv.Top + verts[v].Tv * uv.Height;
					}
				}
				JointEntity joint = new JointEntity(mesh, texture);
				Vector3 position = reader.ReadVector3();
				Vector3 scale = reader.ReadVector3();
				Quaternion rotation = reader.ReadQuaternion();
				joint.LocalToParent = Matrix.Scaling(scale) * Matrix.RotationQuaternion(rotation) * Matrix.Translation(position);
				if (parent.Length == 0)
					Children.Add(joint);
				else
					_boneMap[parent].Children.Add(joint);
				_boneMap[name] = joint;
			}
		}

		protected override void OnTick(Game game, TimeSpan deltaT)
		{
			base.OnTick(game, deltaT);
			if (_animation != null)
			{
				_animationTime += (float)deltaT.TotalSeconds;
				if (_animation.TotalTime > 0)
					_animationTime %= _animation.TotalTime;
				_animation.SetValue(this, _animationTime);
			}
		}
	}
}

/*
 * A node of the scene graph. It holds its children, its transforms (pivot to local, local to
 * parent, and local to world built from the parent's), a color, and visible and touchable flags.
 * A change of transform or parent tells it and its descendants through OnDirty. Each tick runs
 * the head of its queue of states, then OnTick, then the children; drawing runs OnDraw, then the
 * children, unless it is hidden. Mouse calls reach the protected On... handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Eldenex.Drawing.SceneManagement.States;

namespace Eldenex.Drawing.SceneManagement
{
	/// <summary>
	/// An object in a scene: drawn, ticked, hit tested, and parent of other entities
	/// </summary>
	public class Entity
	{
		/// <summary>
		/// The children of an entity; adding one makes the entity its parent
		/// </summary>
		public class EntityCollection : Collection<Entity>
		{
			private Entity _owner;

			internal EntityCollection(Entity owner)
			{
				_owner = owner;
			}

			protected override void InsertItem(int index, Entity item)
			{
				base.InsertItem(index, item);
				item.SetParent(_owner);
			}
		}

		private Entity _parent;
		private EntityCollection _children;
		private Matrix _localToParent = Matrix.Identity;
		private Matrix _pivotToLocal = Matrix.Identity;
		private List<State> _states = new List<State>();
		private bool _headStarted;

		public Entity()
		{
			_children = new EntityCollection(this);
			Visible = true;
			EntityColor = Color.White;
		}

		public EntityCollection Children
		{
			get { return _children; }
		}

		public bool Visible { get; set; }

		/// <summary>
		/// Whether mouse events go to this entity; the scene sends them to the highest touchable
		/// entity above the one hit
		/// </summary>
		public bool Touchable { get; set; }

		public Color? EntityColor { get; set; }

		/// <summary>
		/// Set by an entity while it drags, so the scene keeps sending it mouse moves
		/// </summary>
		public bool Dragging { get; protected set; }

		#region Transforms
		public Matrix LocalToParent
		{
			get { return _localToParent; }
			set
			{
				_localToParent = value;
				MakeDirty();
			}
		}

		public Matrix PivotToLocal
		{
			get { return _pivotToLocal; }
			set
			{
				_pivotToLocal = value;
				MakeDirty();
			}
		}

		public Matrix LocalToWorld
		{
			get
			{
				Matrix m = _pivotToLocal * _localToParent;
				return _parent == null ? m : m * _parent.LocalToWorld;
			}
		}

		public Matrix WorldToLocal
		{
			get { return Matrix.Invert(LocalToWorld); }
		}

		/// <summary>
		/// The translation part of LocalToParent
		/// </summary>
		public Vector3 LocalLocation
		{
			get { return new Vector3(_localToParent.M41, _localToParent.M42, _localToParent.M43); }
			set
			{
				Matrix m = _localToParent;
				m.M41 = value.X;
				m.M42 = value.Y;
				m.M43 = value.Z;
				LocalToParent = m;
			}
		}

		/// <summary>
		/// The scale part of LocalToParent: the length of each axis row
		/// </summary>
		public Vector3 LocalScale
		{
			get
			{
				Matrix m = _localToParent;
				return new Vector3(new Vector3(m.M11, m.M12, m.M13).Length(),
					new Vector3(m.M21, m.M22, m.M23).Length(),
					new Vector3(m.M31, m.M32, m.M33).Length());
			}
		}

		public float LocalX
		{
			get { return _localToParent.M41; }
		}

		public float LocalY
		{
			get { return _localToParent.M42; }
		}

		public float LocalZ
		{
			get { return _localToParent.M43; }
		}

		private void SetParent(Entity parent)
		{
			_parent = parent;
			MakeDirty();
		}

		private void MakeDirty()
		{
			OnDirty();
			foreach (Entity child in _children)
				child.MakeDirty();
		}

		/// <summary>
		/// Called when the transform of this entity or of one of its ancestors changes
		/// </summary>
		protected virtual void OnDirty()
		{
		}
		#endregion

		#region Bounds and hit testing
		/// <summary>
		/// The entity's own box, in local space
		/// </summary>
		protected virtual Box3F GetBoundingBox()
		{
			return Box3F.Empty;
		}

		/// <summary>
		/// The local box taken through LocalToWorld, joined with the children's screen boxes
		/// </summary>
		public virtual Box3F GetScreenBoundingBox()
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			Box3F box = GetBoundingBox();
			if (!box.Equals(Box3F.Empty))
			{
				Matrix trans = LocalToWorld;
				Vector3 size = new Vector3(box.Width, box.Height, box.Size.Depth);
				Vector3 corner = box.Center - size * 0.5f;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = new Vector3(corner.X + ((i & 1) != 0 ? size.X : 0),
						corner.Y + ((i & 2) != 0 ? size.Y : 0),
						corner.Z + ((i & 4) != 0 ? size.Z : 0));
					Grow(ref min, ref max, Vector3.TransformCoordinate(p, trans));
				}
			}
			foreach (Entity child in _children)
			{
				Box3F c = child.GetScreenBoundingBox();
				if (c.Equals(Box3F.Empty))
					continue;
				Vector3 half = new Vector3(c.Width, c.Height, c.Size.Depth) * 0.5f;
				Grow(ref min, ref max, c.Center - half);
				Grow(ref min, ref max, c.Center + half);
			}
			if (min.X > max.X)
				return Box3F.Empty;
			return new Box3F(min, max - min);
		}

		private static void Grow(ref Vector3 min, ref Vector3 max, Vector3 p)
		{
			min = new Vector3(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
			max = new Vector3(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
		}

		public Box3F ScreenBoundingBox
		{
			get { return GetScreenBoundingBox(); }
		}

		/// <summary>
		/// Whether the entity's own shape covers the screen point
		/// </summary>
		protected virtual bool HitTest(Point screenPoint)
		{
			return false;
		}

		/// <summary>
		/// Hit test that may skip the visible and touchable checks and may include the children
		/// </summary>
		public bool HitTest(Point screenPoint, bool ignoreVisible, bool ignoreTouchable, bool includeChildren)
		{
			if ((!ignoreVisible && !Visible) || (!ignoreTouchable && !Touchable))
				return false;
			if (HitTest(screenPoint))
				return true;
			if (includeChildren)
			{
				foreach (Entity child in _children)
				{
					if (child.HitTest(screenPoint, ignoreVisible, ignoreTouchable, true))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The topmost visible entity of this subtree under the point: children before their
		/// parent, the last drawn first
		/// </summary>
		public Entity EntityAtPoint(Point screenPoint)
		{
			if (!Visible)
				return null;
			for (int i = _children.Count - 1; i >= 0; i--)
			{
				Entity hit = _children[i].EntityAtPoint(screenPoint);
				if (hit != null)
					return hit;
			}
			return HitTest(screenPoint) ? this : null;
		}

		/// <summary>
		/// The highest touchable entity among this one and its ancestors, or null
		/// </summary>
		public Entity HighestTouchableParent()
		{
			Entity highest = null;
			for (Entity e = this; e != null; e = e._parent)
			{
				if (e.Touchable)
					highest = e;
			}
			return highest;
		}
		#endregion

		#region Mouse
		public void MouseDown(Point loc, MouseButtons buttons)
		{
			OnMouseDown(loc, buttons);
		}

		public void MouseUp(Point loc, MouseButtons buttons)
		{
			OnMouseUp(loc, buttons);
		}

		public void MouseMove(Point loc, MouseButtons buttons)
		{
			OnMouseMove(loc, buttons);
		}

		public void MouseClick(Point loc, MouseButtons buttons)
		{
			OnMouseClick(loc, buttons);
		}

		public void MouseEnter()
		{
			OnMouseEnter();
		}

		public void MouseLeave()
		{
			OnMouseLeave();
		}

		protected virtual void OnMouseDown(Point loc, MouseButtons buttons)
		{
		}

		protected virtual void OnMouseUp(Point loc, MouseButtons buttons)
		{
		}

		protected virtual void OnMouseMove(Point loc, MouseButtons buttons)
		{
		}

		protected virtual void OnMouseClick(Point loc, MouseButtons buttons)
		{
		}

		protected virtual void OnMouseEnter()
		{
		}

		protected virtual void OnMouseLeave()
		{
		}
		#endregion

		#region Frame
		/// <summary>
		/// Queues a state; the states run one after another, each until it is complete
		/// </summary>
		public void AddState(State state)
		{
			_states.Add(state);
		}

		/// <summary>
		/// Runs the state queue, then OnTick, then the children
		/// </summary>
		public void Tick(Game game, TimeSpan deltaT)
		{
			// The head is started, then ticked unless starting completed it; a completed state is
			// ended and the next one starts in the same tick, but the tick's time goes to one
			// state only, so a state started after another one ended waits for the next tick.
			bool ticked = false;
			while (_states.Count > 0)
			{
				State state = _states[0];
				if (!_headStarted)
				{
					state.Start(this);
					_headStarted = true;
				}
				if (!state.Complete)
				{
					if (ticked)
						break;
					state.Tick(game, this, deltaT);
					ticked = true;
					if (!state.Complete)
						break;
				}
				state.End(this);
				_states.RemoveAt(0);
				_headStarted = false;
			}
			OnTick(game, deltaT);
			for (int i = 0; i < _children.Count; i++)
				_children[i].Tick(game, deltaT);
		}

		protected virtual void OnTick(Game game, TimeSpan deltaT)
		{
		}

		/// <summary>
		/// Draws the entity, then its children; nothing when hidden
		/// </summary>
		public void Draw(Renderer renderer)
		{
			if (!Visible)
				return;
			OnDraw(renderer);
			for (int i = 0; i < _children.Count; i++)
				_children[i].Draw(renderer);
		}

		protected virtual void OnDraw(Renderer renderer)
		{
		}
		#endregion
	}
}

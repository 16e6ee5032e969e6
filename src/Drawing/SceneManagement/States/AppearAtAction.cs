/*
 * A scene state that, when it starts, moves the acting entity to a fixed point or to a spot on
 * another entity's screen bounding box. In both cases the actor's own Z is kept.
 */
using Microsoft.DirectX;
using System;
using System.Drawing;

namespace Eldenex.Drawing.SceneManagement.States {
	public class AppearAtAction : State {
		public enum AppearSpot {
			CENTER_BOTTOM,
			CENTER
		}

		public AppearSpot Spot;

		/// <summary>
		/// Target Entity
		/// </summary>
		public Entity TargetEntity {
			get;
			set;
		}

		public Point TargetPoint {
			get;
			set;
		}

		#region Constructors & Desctructors

		public AppearAtAction(Entity target) {
			TargetEntity = target;
			TargetPoint = new Point(0, 0);
			Spot = AppearSpot.CENTER_BOTTOM;
		}

		public AppearAtAction(int nX, int nY) {
			TargetPoint = new Point(nX, nY);
			TargetEntity = null;
			Spot = AppearSpot.CENTER_BOTTOM;
		}

		public AppearAtAction(Entity target, AppearSpot spot) {
			TargetEntity = target;
			TargetPoint = new Point(0, 0);
			Spot = spot;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Perform The Action
		/// </summary>
		/// <param name="actor"></param>
		protected override void OnStart(Entity actor) {
			// Without a target entity, TargetPoint is used. The entity constructors leave
			// TargetPoint at the origin, where it is ignored.
			if (TargetEntity == null) {
				actor.LocalLocation = new Vector3(TargetPoint.X, TargetPoint.Y, actor.LocalLocation.Z);
				return;
			}
			float y;
			Box3F box = TargetEntity.ScreenBoundingBox;
			// X is always the box center. Y is the center for CENTER and the Bottom otherwise, so
			// the default places the actor at the target's bottom-center.
			if (Spot == AppearSpot.CENTER) {
				y = box.Center.Y;
			} else {
				y = box.Bottom;
			}
			actor.LocalLocation = new Vector3(box.Center.X, y, actor.LocalLocation.Z);
		}

		#endregion
	}
}

/*
 * Wraps a sprite as a scene entity, and delegates drawing, bounds and hit testing to that sprite.
 * Each of these is skipped, or returns empty or false, when no sprite is set. Drawing uses the
 * entity's local-to-world matrix and color. Hit testing maps a screen point back through the
 * world-to-local matrix before asking the sprite.
 */
using System.Drawing;
using Microsoft.DirectX;

namespace Eldenex.Drawing.SceneManagement {
	public class SpriteEntity : Entity, ISpriteObject {
		private Sprite _sprite = null;
		
		public Sprite Sprite {
			get {
				return _sprite;
			}
			set {
				_sprite = value;
			}
		}

		public SpriteEntity(Sprite sprite) {
			_sprite = sprite;
		}
		
		public SpriteEntity() : base() {
		}
		
		protected override void OnDraw(Renderer renderer) {
			if (_sprite != null) {
				_sprite.Draw(renderer, LocalToWorld, EntityColor.Value, false, false);
			}
		}
		
		/// <summary>
		/// Moves the pivot to the sprite's center by offsetting half the image size; a 64x32 image
		/// gives a translation of (-32, -16, 0). A sprite must be set first.
		/// </summary>
		public void CenterPiviot() {
			this.PivotToLocal = Matrix.Translation(-_sprite.ImageSize.Width / 2, -_sprite.ImageSize.Height / 2, 0);
		}
		
		protected override Box3F GetBoundingBox() {
			if (_sprite == null) {
				return Box3F.Empty;
			} else {
				// The box is in the sprite's own image space, starting at the origin; the entity
				// transform is not applied.
				return new Box3F(0, 0, 0, _sprite.ImageSize.Width, _sprite.ImageSize.Height, 0);
			}
		}
		
		protected override bool HitTest(Point screenPoint) {
			if (_sprite == null) {
				return false;
			} else {
				Vector3 v = new Vector3(screenPoint.X, screenPoint.Y, 0);
				Matrix trans = this.WorldToLocal;
				
				v.TransformCoordinate(trans);
				// Casting truncates toward zero, so a local coordinate of -0.5 becomes pixel 0.
				return _sprite.HitTest(new Point((int) v.X, (int) v.Y));
			}
		}
	}
}

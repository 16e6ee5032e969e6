/*
 * A state that, on start, assigns its sprite to the entity; the entity must implement
 * ISpriteObject or the cast throws InvalidCastException.
 */
using Eldenex.Drawing.SceneManagement;
using Eldenex.Drawing.SceneManagement.States;

namespace Eldenex.Drawing.SceneManagement.States
{
    public class ImageState : State
    {
        private Sprite _sprite;

        public ImageState(Sprite sprite)
        {
            _sprite = sprite;
        }

        protected override void OnStart(Entity entity)
        {
            ISpriteObject so = (ISpriteObject)entity;
            so.Sprite = _sprite;
            base.OnStart(entity);
        }
    }
}

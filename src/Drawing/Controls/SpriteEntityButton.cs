/*
 * Draws a button by switching which of up to four child sprite entities is visible: one each for
 * the unpressed, pressed, hover and optional disabled looks. The constructors add the distinct
 * visuals as children and show only the unpressed one. OnDraw then picks the visible one from the
 * Enabled, Pressed and Hovering flags every frame, before the base draw runs. Hit testing follows
 * the shape of the pressed or unpressed sprite. When no disabled visual is given, disabling fades
 * the unpressed sprite instead.
 */
using System.Drawing;

using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.Controls
{
    public class SpriteEntityButton : Button
    {
        private SpriteEntity _unpressed;
        private SpriteEntity _pressed;
        private SpriteEntity _hover;
        private SpriteEntity _disabled;

        public SpriteEntity UnpressedVisual
        {
            get { return _unpressed; }
            set { _unpressed = value; }
        }

        public SpriteEntity PressedVisual
        {
            get { return _pressed; }
            set { _pressed = value; }
        }

        public SpriteEntity HoverVisual
        {
            get { return _hover; }
            set { _hover = value; }
        }

        public SpriteEntityButton(Game game, SpriteEntity unpressed, SpriteEntity pressed, SpriteEntity hover)
            : base(game)
        {
            _unpressed = unpressed;
            _pressed = pressed;
            _hover = hover;

            // One entity may serve several roles, so each visual is added as a child only if no
            // earlier role already holds it; e.g. one sprite passed as both unpressed and hover is
            // added once.
            Children.Add(_unpressed);
            if (_pressed != _unpressed)
                Children.Add(_pressed);
            if (_pressed != _hover && _unpressed != _hover)
                Children.Add(_hover);

            // Unpressed is made visible last so that, if it shares an entity with pressed or
            // hover, it still ends up showing.
            _pressed.Visible = false;
            _hover.Visible = false;
            _unpressed.Visible = true;

            // The visuals never take touches themselves; the button's own HitTest decides hits.
            _unpressed.Touchable = false;
            _pressed.Touchable = false;
            _hover.Touchable = false;
        }

        public SpriteEntityButton(Game game, SpriteEntity unpressed, SpriteEntity pressed, SpriteEntity hover, SpriteEntity disabled)
            : base(game)
        {
            _unpressed = unpressed;
            _pressed = pressed;
            _hover = hover;
            _disabled = disabled;

            Children.Add(_unpressed);
            if (_pressed != _unpressed)
                Children.Add(_pressed);
            if (_pressed != _hover && _unpressed != _hover)
                Children.Add(_hover);
            if (_pressed != _disabled && _unpressed != _disabled && _hover != _disabled)
                Children.Add(_disabled);

            _pressed.Visible = false;
            _hover.Visible = false;
            _disabled.Visible = false;
            _unpressed.Visible = true;

            _unpressed.Touchable = false;
            _pressed.Touchable = false;
            _hover.Touchable = false;
            _disabled.Touchable = false;
        }

        /// <summary>
        /// A disabled button is never hit. Otherwise the test uses the pressed sprite's shape while
        /// pressed and the unpressed sprite's shape at all other times, hovering included.
        /// </summary>
        protected override bool HitTest(Point screenPoint)
        {
            if (!Enabled)
                return false;

            if (Pressed)
            {
                return _pressed.HitTest(screenPoint, true, true, false);
            }
            else
            {
                return _unpressed.HitTest(screenPoint, true, true, false);
            }
        }

        public override bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Without a disabled visual, the unpressed sprite's alpha shows the state while
                // its RGB is kept: 255 when enabled, 64 when disabled, e.g. (255,200,10,30)
                // becomes (64,200,10,30).
                if (_disabled == null)
                    _unpressed.EntityColor = value ? Color.FromArgb(255, (Color)_unpressed.EntityColor) :
                        Color.FromArgb(64, (Color)_unpressed.EntityColor);

                base.Enabled = value;
            }
        }

        protected override void OnDraw(Renderer renderer)
        {
            // In each branch the visual to show is set visible last, so an entity shared with a
            // role that was just hidden is shown again.
            if (!Enabled)
            {
                _pressed.Visible = false;
                _hover.Visible = false;
                if (_disabled == null)
                    _unpressed.Visible = true;
                else
                {
                    _unpressed.Visible = false;
                    _disabled.Visible = true;
                }
            }
            else
            {
                if (_disabled != null)
                    _disabled.Visible = false;

                if (Pressed)
                {
                    _unpressed.Visible = false;
                    _hover.Visible = false;
                    _pressed.Visible = true;
                }
                else
                {
                    // With no hover visual, the unpressed one stays shown while hovering.
                    if (Hovering && _hover != null)
                    {
                        _unpressed.Visible = false;
                        _pressed.Visible = false;
                        _hover.Visible = true;
                    }
                    else
                    {
                        _pressed.Visible = false;
                        _hover.Visible = false;
                        _unpressed.Visible = true;
                    }
                }
            }
            base.OnDraw(renderer);
        }
    }
}

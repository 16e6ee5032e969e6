/*
 * Draws one word of text and, when the word-help database has a sound for it, plays that sound
 * while pulsing the word's size. The database lookup uses the text lowercased and trimmed of
 * punctuation, and it is repeated whenever Text is set. Mouse enter (when PlayPhonemeOnMouseover
 * is set) or mouse down calls OnStartPhoneme, which only arms the state. OnTick then waits
 * PhonemeStartDelay, raises ScaffoldStarted, starts a sound instance, grows the word during the
 * first half of the sound and shrinks it in the second half. At the end it resets and raises
 * ScaffoldStopped. OnDraw and HitTest both use the scale that OnTick leaves behind.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Eldenex.Drawing.SceneManagement;
using Eldenex.Drawing.Animation;
using Eldenex.Media;
using Eldenex.Input.Speech;

namespace Eldenex.Drawing
{
	/// <summary>
	/// A scaffolded text Entity.
	/// Normally can draw it's self
	/// The entity will change color and play a sound on mouse over that it
	/// will display its phonemes when clicked
	/// </summary>
	public class ScaffoldedTextEntity : Entity
	{
		#region Public Methods
		/// <summary>
		/// The Font the text is drawn in
		/// </summary>
		public ScreenFont Font { get; set; }

		/// <summary>
		/// The Scaffold Started Event
		/// </summary>
		public event EventHandler ScaffoldStarted;

		/// <summary>
		/// The Scaffold Stopped Event
		/// </summary>
		public event EventHandler ScaffoldStopped; 
        #endregion

		#region Private Variables 
		/// <summary>
		/// The Time since the phoneme started playing
		/// </summary>
		private TimeSpan _textAnimationTimer;

		/// <summary>
		/// The Time Since starting
		/// </summary>
		private TimeSpan _phonemeStartTimer;

		/// <summary>
		/// The Time before the scaffold animation and the phoneme sound start
		/// </summary>
		public static TimeSpan PhonemeStartDelay = TimeSpan.FromMilliseconds(350);

		/// <summary>
		/// The float channel for the animating of the scaffolded entity
		/// </summary>
		public FloatChannel _pronounceChannel;

		/// <summary>
		/// The list of punctuation characters trimmed from the text
		/// </summary>
		private static readonly char[] _punctuations = ":;\"',.?! ".ToCharArray();

		/// <summary>
		/// Whether or not to play the scaffolded sound when the mouse enters
		/// </summary>
		public bool PlayPhonemeOnMouseover;

		/// <summary>
		/// A public bool that determines if the animation(scale up and down) will accompany the phoneme
		/// </summary>
		public bool AnimatePhoneme;

		/// <summary>
		/// The wordhelp db that provides all the sounds and text animations
		/// </summary>
		private WordHelpDB _wordHelpDB;

		/// <summary>
		/// Whether the sound should be played
		/// </summary>
		private bool _playSound;

		/// <summary>
		/// The state variable that determines whether the scaffold/phoneme sound has started
		/// </summary>
		private bool _started;

		/// <summary>
		/// The text to render onscreen
		/// </summary>
		private string _text;

		/// <summary>
		/// The point size of the original npc font
		/// </summary>
		private float _originalFontScale;

		/// <summary>
		/// The current scale of the text that is modified by an animation
		/// Comes from the original size up 20% and then back down
		/// </summary>
		private float _currentScale;

		/// <summary>
		/// The entire phoneme sound to be played from the wordhelp database
		/// </summary>
		private Sound _pronounce;
		#endregion

		/// <summary>
		/// Gets the float channel of the pronunciation
		/// </summary>
		public FloatChannel FloatChannel
		{
			get { return _pronounceChannel; }
		}

		/// <summary>
		/// Gets the Sound that is currently being played, or null if none
		/// </summary>
		public Sound SoundPlaying
		{
			get { return _pronounce; }
		}

		/// <summary>
		/// Get the rectangle bounds of the text 
		/// </summary>
		protected override Box3F GetBoundingBox()
		{
			// The box starts at the entity's origin, in its own space, and uses the unscaled text
			// size. HitTest instead uses the world position and the current animated scale.
			if (_text != "")
			{
				Size s = Font.MeasureText(_text);
				Box3F b = new Box3F(new Vector3(0, 0, 0), 
												new Vector3(s.Width, 
															s.Height, 
															0));
				return b;
			}
			return Box3F.Empty;
		}

		/// <summary>
		/// Gets if the scaffolded entity has any phonemes to play
		/// </summary>
		private bool HasPhonemes
		{
			get { return _pronounce != null; }
		}

		/// <summary>
		/// Gets or sets the point size of the original npc font
		/// </summary>
		public float FontScale
		{
			get { return _originalFontScale; }
			set { _originalFontScale = value; }
		}

		/// <summary>
		/// Gets if the word is puncuation
		/// </summary>
		public bool IsPuncuation
		{
			get { return char.IsPunctuation(_text[0]); }
		}

		/// <summary>
		/// Gets or sets the text to draw
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
			{ 
				_text = value;
                // Both lookups use the prepared text rather than the raw text, so the sound and
                // channel follow each new word.
                _pronounce = _wordHelpDB.GetWord(PrepText(_text));
                _pronounceChannel = _wordHelpDB.GetFloatChannel(PrepText(_text));
			}
		}

		/// <summary>
		/// Strips the text of its puncuation characters
		/// </summary>
		private static string PrepText(string text)
		{
			// Trim removes the listed characters only at the two ends: "Hello!" becomes "hello"
			// and "'Tis," becomes "tis", but "don't" keeps its apostrophe.
			return text.Trim(_punctuations).ToLower();
		}

		/// <summary>
		/// Create a new Scaffolded Entity
		/// </summary>
		/// <param name="font">the font to draw in</param>
		/// <param name="text">The text of the entity</param>
		/// <param name="wordHelpDB">The WordHelp database to contain this entity</param>
		public ScaffoldedTextEntity(ScreenFont font, string text, WordHelpDB wordHelpDB)
		{
			_text = text;
			_wordHelpDB = wordHelpDB;
            // HasPhonemes depends on this lookup; a null sound turns off both highlighting and
            // playback for the word.
            _pronounce = _wordHelpDB.GetWord(PrepText(_text));
            _pronounceChannel = _wordHelpDB.GetFloatChannel(PrepText(_text));
			Font = font;
			EntityColor = Color.Black;
			Touchable = true;
			_originalFontScale = 1;
			_currentScale = 1;
			_playSound = false;
			PlayPhonemeOnMouseover = false;
			AnimatePhoneme = true;
		}

		/// <summary>
		/// Create a new ScaffolderEntity for the use of the reference wordhelp tutor
		/// There is no scaffold created for this entity and cannot be manually set
		/// This entity can only be updated via the wordhelp database updating it
		/// </summary>
		/// <param name="font">The font to draw this entity with</param>
		/// <param name="wordHelpDB">The wordHelp database to update this entity</param>
		public ScaffoldedTextEntity(ScreenFont font, WordHelpDB wordHelpDB)
		{
			// Text, sound and channel stay unset here until the Text property is assigned.
			_wordHelpDB = wordHelpDB;
			Font = font;
			EntityColor = Color.Black;
			Touchable = true;
			_originalFontScale = 1;
			_currentScale = 1;
			_playSound = false;
			PlayPhonemeOnMouseover = false;
			AnimatePhoneme = true;
		}

		/// <summary>
		/// Gets the text as a string
		/// </summary>
		public override string ToString()
		{
			return _text;
		}

		/// <summary>
		/// draw the entity to the renderer
		/// </summary>
		/// <param name="renderer">the renderer</param>
		protected override void OnDraw(Renderer renderer)
		{
			Vector3 temp = new Vector3(0, 0, 0);
			temp.TransformCoordinate(LocalToWorld);
			if (_playSound && AnimatePhoneme)
			{
				// The word is lifted as it grows. With a font height of 30 and a scale of 1.2, the
				// offset is 30 / 3 * (1.44 - 1) = 4.4 units upward; at scale 1 the offset is zero.
				float y = temp.Y - Font.Height(_originalFontScale) / 3 * (_currentScale * _currentScale - 1);
				Color c;
				// During playback EntityColor is ignored: the word is red while the scale is above
				// its original scale and black otherwise.
				if (_currentScale > _originalFontScale)
					c = Color.Red;
				else
					c = Color.Black;

				Font.Draw(renderer, Text, new Vector3(temp.X, y, temp.Z), c, _currentScale);
			}
			else
				Font.Draw(renderer, Text, temp, (Color)EntityColor, _currentScale);

			base.OnDraw(renderer);
		}

		/// <summary>
		/// Animate the text, or stop the animation and send an event
		/// </summary>
		/// <param name="deltaT">the timespan since the last tick</param>
		protected override void OnTick(Game game, TimeSpan deltaT)
		{
			// The delay timer grows on every tick, even when idle. OnStartPhoneme and the stop
			// branch reset it, so the delay is measured from the trigger.
			_phonemeStartTimer += (deltaT);
			// ScaffoldStarted is raised before the sound starts, on every tick where the delay has
			// passed and _started is still false.
			if(_playSound && !_started && _phonemeStartTimer >= PhonemeStartDelay)
			{
				if(ScaffoldStarted != null)
					ScaffoldStarted(this, new EventArgs());
			}
			//Play the phonemes if we should
			if (_playSound && _phonemeStartTimer >= PhonemeStartDelay)
			{
				//Play the sound if it has not been already
				if (!_started)
				{
					// With no sound, or while the sound still reports that it is playing, _started
					// stays false and this check is repeated on the next tick.
					if (_pronounce != null && !_pronounce.Playing)
					{
						// The result of PlayInstance replaces _pronounce, so the checks below,
						// SoundPlaying and the next playback all use this instance.
						_pronounce = _pronounce.PlayInstance();
						_started = true;
						_currentScale = _originalFontScale;
						//We dont want the delay time duplicated
						_textAnimationTimer = default(TimeSpan);
					}
				}
				//Always animate the timer
				_textAnimationTimer += (deltaT);
				//Animate the text
				//Only animate if it is playing and it is supposed to animate
				if (_started && _pronounce != null && _pronounce.Playing)
				{
					TimeSpan current = _pronounce.CurrentTime;
					TimeSpan total = _pronounce.TotalTime;
					// val is the fraction of the sound still to play. With a total of 1000 ms and
					// 300 ms played, val is 0.7 and the word grows; past 500 ms played, it
					// shrinks.
					double val = (total.TotalMilliseconds - current.TotalMilliseconds) / total.TotalMilliseconds;
					// The scale changes by a fixed factor per tick, not per deltaT. Growing by
					// 1.01 from scale 1 reaches the 1.2 cap after 19 ticks (1.01 to the 19th is
					// about 1.208, which is clamped). Shrinking by 0.99 is clamped at the original
					// scale.
					if (AnimatePhoneme)
					{
						//Do the actual animationing
						if (val > .5)
						{
							//Step the animation up
							if ((_currentScale *= 1.01f) > 1.2f * _originalFontScale)
								_currentScale = 1.2f * _originalFontScale;
						}
						else
						{
							//Step the animation down
							if ((_currentScale *= .99f) < _originalFontScale)
								_currentScale = _originalFontScale;
						}
					}
				}
				//Stop the animation when the time is ready
				if (_started && _pronounce != null && !_pronounce.Playing)
				{
					//Reset the scale
					_currentScale = _originalFontScale;
					//Stop the animation when the time is ready
					if (_textAnimationTimer.TotalMilliseconds >= _pronounce.TotalTime.TotalMilliseconds)
					{
						// Reached only after a stopped sound's total time has passed on the
						// animation timer; until then the word is held at its original scale.
						// Clearing these flags and the delay timer returns the entity to idle,
						// ready for the next OnStartPhoneme.
						_started = false;
						_playSound = false;
						_phonemeStartTimer = default(TimeSpan);
						if(ScaffoldStopped != null)
							ScaffoldStopped(this, new EventArgs());
					}
				}
			}
			else
				_currentScale = _originalFontScale;
		}

		/// <summary>
		/// The hit test for the scaffolded entity for the mouse to select it
		/// </summary>
		/// <param name="screenPoint">the mouse coordinate</param>
		/// <returns>true if the point is within the text, false otherwise</returns>
		protected override bool HitTest(Point screenPoint)
		{
			Vector3 temp = new Vector3(0, 0, 0);
			temp.TransformCoordinate(LocalToWorld);
			// Measuring with the current scale makes the clickable area grow along with the pulse.
			Size s = Font.MeasureText(Text, _currentScale);
			Rectangle r = new Rectangle((int)temp.X, (int)temp.Y,
											s.Width, s.Height);
			return r.Contains(screenPoint);
		}

		/// <summary>
		/// On mouse enter, play the sound and color it
		/// </summary>
		protected override void OnMouseEnter()
		{
			// With PlayPhonemeOnMouseover set, entering arms playback and the word stays black.
			// Otherwise a word with a sound turns goldenrod, and a word without one stays black.
			EntityColor = Color.Black;
			if (HasPhonemes)
			{
				//If you should play the phoneme on mouse over, do so
				if (PlayPhonemeOnMouseover && !_playSound)
					OnStartPhoneme();
				//Otherwise just color it
				else
					EntityColor = Color.Goldenrod;
			}
		}

		/// <summary>
		/// Mouse Left
		/// Stop drawing the phoneme, if it shoud stop
		/// </summary>
		protected override void OnMouseLeave()
		{
			EntityColor = Color.Black;
			// Leaving cancels only a hover-started sound that is still in its delay. A pass over
			// the word shorter than PhonemeStartDelay plays nothing, while a sound that has
			// already started runs to its end.
			if (HasPhonemes && PlayPhonemeOnMouseover && _playSound && !_started)
				_playSound = false;
		}

		/// <summary>
		/// Track where the mouse is and color the text appropriately
		/// </summary>
		protected override void OnMouseMove(Point loc, MouseButtons buttons)
		{
			EntityColor = Color.Black;
			// Recomputed on every move, so the highlight goes away as soon as the point leaves the
			// measured text rectangle.
			if (HitTest(loc) && HasPhonemes && !PlayPhonemeOnMouseover)
				EntityColor = Color.Goldenrod;
		}

		/// <summary>
		/// Mouse was clicked on the entity, play the phoneme
		/// </summary>
		protected override void OnMouseDown(Point loc, MouseButtons buttons)
		{
			// Presses are ignored while a sound is armed or playing, so repeated clicks do not
			// restart it.
			if(!_playSound)
			{
				if (HitTest(loc) && HasPhonemes)
					OnStartPhoneme();
				else
					_playSound = false;
			}
		}

		/// <summary>
		/// Find the correct sound and start the phoneme animation
		/// </summary>
		private void OnStartPhoneme()
		{
			// This only arms the state. OnTick starts the sound once the delay timer, reset here,
			// reaches PhonemeStartDelay.
			_playSound = true;
			_phonemeStartTimer = new TimeSpan();
			_started = false;
			_currentScale = _originalFontScale;
		}
	}
}

/*
 * Draws a resizable frame from nine child sprites in a 3 by 3 grid, laid out as if each piece were
 * 16 units square. The corners stay unscaled, the edges stretch between them and the centre fills
 * the inside. Setting Size repositions every piece at once. StartTransition makes OnTick move the
 * size toward a target over about one second.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.Controls 
{ 
	/// <summary>
	/// 
	/// </summary>
	public class DialogOutline : Entity
	{
		private SpriteEntity _topLeft;
		private SpriteEntity _topCenter;
		private SpriteEntity _topRight;

		private SpriteEntity _middleLeft;
		private SpriteEntity _middleCenter;
		private SpriteEntity _middleRight;
		
		private SpriteEntity _bottomLeft;
		private SpriteEntity _bottomCenter;
		private SpriteEntity _bottomRight;

		private Size _size;
		private float _t;
		/// <summary>
		/// A negative width or height means no transition is running.
		/// </summary>
		private Size _nextSize = new Size(-1,-1);
		/// <summary>
		/// 
		/// </summary>
		/// <param name="game"></param> 
		/// <param name="filePath"></param> 
		public DialogOutline( Eldenex.Game game, string filePath )
		{
			// The Size setter is not run here, so the pieces keep their default transforms until
			// Size is first assigned.
			_size = new Size(20,20);

			// filePath is joined directly to each file name, so a folder path must end with a
			// separator.
			_topLeft = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"top_left.png" ));
			_topCenter = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"top_middle.png" ));
			_topRight = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"top_right.png" ));
			
			_middleLeft = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"middle_left.png" ));
			_middleCenter = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"middle.png" ));
			_middleRight = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"middle_right.png" ));

			_bottomLeft = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"bottom_left.png" ));
			_bottomCenter = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"bottom_middle.png" ));
			_bottomRight = new SpriteEntity( game.ResourceManager.LoadSprite( filePath+"bottom_right.png" ));

			this.Children.Add( _topLeft );
			this.Children.Add( _topCenter );
			this.Children.Add( _topRight );

			this.Children.Add( _middleLeft );
			this.Children.Add( _middleCenter );
			this.Children.Add( _middleRight );

			this.Children.Add( _bottomLeft );
			this.Children.Add( _bottomCenter );
			this.Children.Add( _bottomRight );

		}
		/// <summary>
		/// 
		/// </summary>
		public System.Drawing.Size Size
		{
			get{ return _size; }
			set
			{
				_size = value;
				int width = value.Width;
				int height = value.Height;

				// Each edge stretches its 16-unit sprite across the gap between corners: for width
				// 100 the top centre is scaled by 68/16 = 4.25 and spans 16 to 84, where the
				// top-right corner begins. The top-left piece is never moved.
				_topCenter.LocalToParent = Matrix.Multiply( Matrix.Scaling( (width-32)/16f, 1, 1 ),
					Matrix.Translation( 16, 0, 0 ) );
				_topRight.LocalToParent = Matrix.Translation( width-16, 0, 0 );

				_middleLeft.LocalToParent = Matrix.Multiply( Matrix.Scaling( 1, (height-32)/16f, 1 ),
					Matrix.Translation( 0, 16, 0 ) );
				_middleCenter.LocalToParent =Matrix.Multiply(
					Matrix.Scaling( (width-32)/16f, (height-32)/16f, 1 ),
					Matrix.Translation(16,16,0) );
				_middleRight.LocalToParent =Matrix.Multiply( Matrix.Scaling( 1, (height-32)/16f, 1 ),
					Matrix.Translation( width-16, 16, 0 ) );

				_bottomLeft.LocalToParent = Matrix.Translation( 0, height-16, 0 );
				_bottomCenter.LocalToParent =Matrix.Multiply( Matrix.Scaling( (width-32)/16f,1,1 ),
					Matrix.Translation(16,height-16,0) );
				_bottomRight.LocalToParent = Matrix.Translation(width-16,height-16,0);
			}
		}
		/// <summary>
		/// Fades the border from the current size to the parameter size.
		/// </summary>
		/// <param name="size"></param> 
		public void StartTransition( Size size )
		{
			// Calling this during a transition restarts the timer and blends from whatever size
			// was last set.
			_nextSize = size;
			_t = 0;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="game"></param> 
		/// <param name="dt"></param> 
		protected void LocalTick( Game game, float dt )
		{
			if( _nextSize.Width < 0 || _nextSize.Height < 0 )
				return;

			// _t counts seconds, so the transition finishes once more than one second has passed.
			if( dt > 0 )
				_t += dt;

			if( _t > 1 )
			{
				_t = 1;
				Size = _nextSize;
				_nextSize = new Size(-1,-1);
				return;
			}

			// _size is rewritten on every step, so each blend starts from the previous step's
			// size. From width 100 to 200, _t 0.5 gives 150, and then _t 0.6 gives 0.6*200 +
			// 0.4*150 = 180. Results are truncated to integers.
			Size s = new Size((int)(_t*_nextSize.Width+(1-_t)*_size.Width),(int)(_t*_nextSize.Height+(1-_t)*_size.Height));

			Size = s;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="game"></param> 
		/// <param name="deltaT"></param> 
		protected override void OnTick(Game game, TimeSpan deltaT)
		{
			LocalTick( game, (float)deltaT.TotalSeconds );
			base.OnTick(game, deltaT);
		}
	}
}

/*
 * Bug-report hook that keeps the Game it was created with. Subclasses implement the three-argument
 * QueryUserForBug, and the parameterless overload forwards to it with an empty title, description
 * and file list.
 */
using System.Xml.Serialization;

namespace Eldenex.Diagnostics 
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class BugTracker
	{
		/// <summary>
		/// 
		/// </summary>
		private Eldenex.Game _game;

		/// <summary>
		/// 
		/// </summary>
		public abstract void QueryUserForBug( string title, string description, string[] files );
		/// <summary>
		/// 
		/// </summary>
		public void QueryUserForBug()
		{
			QueryUserForBug( "", "", new string[]{} );
		}
		/// <summary>
		/// 
		/// </summary>
		protected Eldenex.Game Game
		{
			get{ return _game; }
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="game"></param> 
		public BugTracker( Eldenex.Game game )
		{
			this._game = game;
		}
	}
}

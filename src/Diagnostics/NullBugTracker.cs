using System.Xml.Serialization;

namespace Eldenex.Diagnostics 
{
	/// <summary>
	/// 
	/// </summary>
	public class NullBugTracker : BugTracker
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="game"></param> 
		public NullBugTracker( Eldenex.Game game ) : base( game )
		{ 
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="title"></param> 
		/// <param name="description"></param> 
		/// <param name="files"></param> 
		public override void QueryUserForBug(string title, string description, string[] files)
		{
		}
	}
}

/*
 * Sends bug reports straight to the database it was given, passing title, description and files
 * through without asking the user.
 */
namespace Eldenex.Diagnostics
{
	public class EndUserBugTracker : BugTracker
	{
		private IBugDatabase _bugDB;
		
		public EndUserBugTracker(Game game, IBugDatabase bugDB) : base(game)
		{
			_bugDB = bugDB;
		}

		public override void QueryUserForBug(string title, string description, string[] files)
		{
			_bugDB.SubmitBug(title, description, files);
		}
	}
}

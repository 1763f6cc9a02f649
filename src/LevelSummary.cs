/*
 * Plain public integer fields grouping one level's result figures; no behavior or validation.
 */
namespace Bubbles
{
	public class LevelSummary 
	{
		
		public int Bubbles;
		public int Coins;
		public int Skill;
		public int Time;
		public int Rating;
		public int TotalScore;
		
		public int Highscore;
		public int HighRating;
		
		
	} //endclass
} //endnamespace

/// <summary>
/// Plain record for one quest: group, category, target, required count, SP, up to three item
/// rewards, and current progress.
/// </summary>
public class QuestData 
{
	public int 					questid;			
	public int 					questGroup;		
	public string				des;
	public QuestCategory 		category;
	public int 					target;		
	public int 					count;		
	public int 					SP;		
	public int 					Item1;		
	public int 					count1;		
	public int 					Item2;		
	public int 					count2;		
	public int 					Item3;		
	public int 					count3;		
	public int                  currentCount;
}

/// <summary>
/// Base behavior whose hooks do nothing. Update returns false, which the caller treats as already
/// finished. The comeback position is the current position, and no comeback is requested.
/// Subclasses override the hooks they need.
/// </summary>
public class AI_Behavior {
	
	public AI_Behavior() {
	}
	
	public virtual void Start(AIProcessData aiData, float startTime, string[] args) {
		
	}
	
	public virtual bool Update(AIProcessData aiData, float clockTime) {
		return false;
	}
	
	public virtual float GetBehaviorRatio(AIProcessData aiData, float clockTime) {
		return 0;
	}

	public virtual void Stop(AIProcessData aiData) {
		
	}
		
	public virtual void SetStats(AIProcessData aiData) {
		
	}
	
	public virtual string[] GetInitArgs() {
		return null;
	}
	
	public virtual void GetComebackPosition(AIProcessData aiData, ref float toPosX, ref float toPosY){
		toPosX = aiData.Sync_PosX;
		toPosY = aiData.Sync_PosY;
		
	}
	
	public virtual bool MustDoComeback (AIProcessData aiData, AI_Behavior behavior){
		
		return false;
	}
}

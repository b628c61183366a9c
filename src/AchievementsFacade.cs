/// <summary>
/// Achievement service that does nothing: every method is empty and isAuthenticated returns false,
/// so subclasses override what they support.
/// </summary>
public class AchievementsFacade {
	public AchievementsFacade() {}
	
	public virtual void unlockAchievement(string id, float percent) {}
	
	public virtual void viewAchievements() {}
	
	public virtual void signInThePlayer() { }
	
	public virtual void setResultPlayer(string lid, int val) {}
	
	public virtual bool isAuthenticated() {
		return false;
	}
}

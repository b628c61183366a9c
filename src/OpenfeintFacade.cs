/// <summary>
/// Achievement facade whose unlock and view overrides have empty bodies, so those calls do nothing.
/// </summary>
public class OpenfeintFacade: AchievementsFacade
{
	
	public OpenfeintFacade ()
	{
	}
	
	public override void unlockAchievement(string id, float percent) {
	}
	
	public override void viewAchievements() {
	}
}

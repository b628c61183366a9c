/*
 * Pages a tutorial through a UIPanelManager and plays the Animation attached to the page being
 * shown. currentPage is tracked by hand alongside the manager's own position. Each page change
 * therefore stops the old page's animation, moves the manager, updates the index and then plays
 * the new page's animation.
 */
using UnityEngine;

public class TutorialPanelScript : MonoBehaviour {
	private UIPanelManager panelManager;
	public Animation[] slideAnimations;
	protected int currentPage;
	private GameEngine gameEngine;

	// Use this for initialization
	private void Awake() {
		// The manager is fetched in Awake, so it is ready even if a page is requested before Start
		// runs.
		panelManager = GetComponent<UIPanelManager>();
	}
	
	void Start () {
		gameEngine = GameObject.Find("GameEngine").GetComponent<GameEngine>();
		
		for(int i=0; i<slideAnimations.Length;i++) {
			if(slideAnimations[i] != null) {
				slideAnimations[i].Stop();
			}
		}
	}
	
	void backFromTutorial() {
		gameEngine.backFromTutorial();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void showNext() {
		this.stopCurrentAnimation();
		panelManager.MoveForward();
		currentPage += 1;
		this.playCurrentPageAnimation();
	}
	
	public void showPrev() {
		this.stopCurrentAnimation();
		panelManager.MoveBack();
		currentPage -= 1;
		this.playCurrentPageAnimation();
	}
	
	public void showTutorialPage(int index) {
		this.stopCurrentAnimation();
		currentPage = index;
		panelManager.BringIn(index);
		this.playCurrentPageAnimation();
	}
	
	protected void stopCurrentAnimation() {
		// Pages without an animation, and indexes past the end of the array, are skipped.
		if(slideAnimations.Length > currentPage && slideAnimations[currentPage] != null) {
			Debug.Log("Playing animation");
			slideAnimations[currentPage].Stop();
		}
	}	
	
	protected void playCurrentPageAnimation() {
		if(slideAnimations.Length > currentPage && slideAnimations[currentPage] != null) {
			Debug.Log("Playing animation");
			slideAnimations[currentPage].Play();
		}
	}
	
	public void hide() {
		for(int i=0; i<slideAnimations.Length;i++) {
			if(slideAnimations[i] != null) {
				slideAnimations[i].Stop();
			}
		}
		
		panelManager.Dismiss();	
	}
}

using UnityEngine;

public delegate void OnDialogHidden();

/// <summary>
/// Yes/no dialog; callbacks are kept until the next showDialog and either may be null.
/// </summary>
public class QuestionDialogScript : MonoBehaviour {
	
	public SpriteText messageLabel;
	public UIButton okButton;
	public UIButton cancelButton;
	private OnDialogHidden onConfirmDial = null;
	private OnDialogHidden onCancelDial = null;

	// Use this for initialization
	void Start () {
		if(okButton!=null) {
			okButton.AddValueChangedDelegate(onOkClicked);
		}
		
		if(cancelButton!=null) {
			cancelButton.AddValueChangedDelegate(onCancelClicked);
		}
	}
	
	/// <summary>
	/// Replaces both callbacks, so only the latest caller is notified when a button is pressed.
	/// </summary>
	public void showDialog(string question,
							OnDialogHidden onConfirm,
							OnDialogHidden onCancel)
	{
		onConfirmDial = onConfirm;
		onCancelDial = onCancel;
		
		UIPanel panel = GetComponent<UIPanel>();
		panel.BringIn();
		
		messageLabel.Text = question;
		
		Debug.Log("Showing dialog...");
	}
	
	/// <summary>
	/// The panel is dismissed before the callback runs, so the callback can bring this dialog in
	/// again with a new question.
	/// </summary>
	private void onOkClicked(IUIObject ob) {
		dismissDialog();
		
		if(onConfirmDial!=null) {
			onConfirmDial();
		}
	}
	
	private void onCancelClicked(IUIObject ob) {
		dismissDialog();
		
		if(onCancelDial!=null) {
			onCancelDial();
		}
	}
	
	private void dismissDialog() {
		UIPanel panel = GetComponent<UIPanel>();
		panel.Dismiss();
				
		Debug.Log("Hidding dialog...");
	}
}

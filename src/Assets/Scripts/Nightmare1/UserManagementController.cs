/*
 * Coordinates a choose-game panel and a new-game panel, turning their events into this
 * controller's own events and playing a UI click after each handled action. Show must run before
 * SetMode or any panel event, because it creates the mode stack they all use. Each SetMode pushes
 * a mode onto that stack, and a cancel steps back to the mode below it, or raises userCancelled
 * once the stack is empty. Duplicate names and delete requests open a HUD dialog. The confirm
 * handler unsubscribes from that dialog before acting on the button that was pressed.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserManagementController : MonoBehaviour {
	
	// events
	public delegate void NewUserCreated();
	public event NewUserCreated newUserCreated;
	public delegate void UserSelected();
	public event UserSelected userSelected;
	public delegate void UserCancelled();
	public event UserCancelled userCancelled;
	public delegate void UserDeleted();
	public event UserDeleted userDeleted;
	public delegate void ViewIntro();
	public event ViewIntro viewIntro;
	
	// exposed editor variables
	[SerializeField] private ChooseGamePanel _chooseGamePanel;
	[SerializeField] private NewGamePanel _newGamePanel;
	
	// local variables
	private DataManager _dm;
	private string _pendingNameToDelete;
	private DialogBoxController _dialogBox;
	private bool _haveDeletedCurrentUser;
	/// <summary>
	/// Every SetMode pushes onto this stack, so its top is always the mode currently shown;
	/// OnCancel and OnNameDeleteConfirm both read or rewrite that top entry.
	/// </summary>
	private List<UserManagementMode> _modeStack;
	
	// called on awake
	private void Awake(){
		_newGamePanel.gameNameEntered += OnNameEntered;
		_newGamePanel.newGameCancelled += OnCancel;
		_newGamePanel.viewIntroSelected += OnViewIntro;
		_chooseGamePanel.gameNameSelected += OnNameSelected;
		_chooseGamePanel.newGameSelected += OnNewGameSelected;
		_chooseGamePanel.chooseGameCancelled += OnCancel;
		_chooseGamePanel.gameNameDeleted += OnNameDeleteRequest;
		_chooseGamePanel.viewIntroSelected += OnViewIntro;
		_dm = DataManager.Instance;
	}
	
	// show and set mode
	public void Show(UserManagementMode mode = UserManagementMode.LOAD){
		// A fresh stack on each Show drops any cancel history and the deleted-current-user flag
		// left over from an earlier showing.
		_modeStack = new List<UserManagementMode>();
		_haveDeletedCurrentUser = false;
		gameObject.SetActive(true);
		SetMode(mode);
	}
	
	// hide
	public void Hide(){
		_newGamePanel.Hide();
		_chooseGamePanel.Hide();
		gameObject.SetActive(false);
	}
	
	// set mode
	public void SetMode(UserManagementMode mode){
		_modeStack.Add(mode);
		switch(mode){
			case UserManagementMode.LOAD:
			case UserManagementMode.LOAD_REQUIRED:
				// The second argument is true only for LOAD, so the required variant shows the
				// same panel with that option off.
				_chooseGamePanel.Show(_dm.GetUserNames(), (mode == UserManagementMode.LOAD));
				_newGamePanel.Hide();
				break;
			case UserManagementMode.SAVE:
			case UserManagementMode.SAVE_REQUIRED:
				_newGamePanel.Show((mode == UserManagementMode.SAVE));
				_chooseGamePanel.Hide();
				break;
		}	
	}
	
	// new name entered
	private void OnNameEntered(string newName){
		// check if name is taken
		bool isNewName = _dm.AddNewUsername(newName);
		// When AddNewUsername returns false, no event is raised and the player stays on the
		// new-game panel behind the dialog.
		if (isNewName)
		{
			if (newUserCreated != null) newUserCreated();
		}
		else
		{
			// duplicated name > show pop-up
			var dialogMessage = string.Format("{0}\n\n{1}", newName, _dm.GetGameString("Duplicate_Game_Name").ToUpper());
			List<string> buttons = new List<string>(){
				_dm.GetGameString("OK_Btn").ToUpper()
			};
			
			_dialogBox = HUDController.Instance.ShowDialog(dialogMessage, buttons);
			// The dialog handler is kept in _dialogBox so OnDuplicateNameConfirm can unsubscribe
			// from the same instance.
			_dialogBox.dialogBoxButtonEvent += OnDuplicateNameConfirm;
		}	
		
		MainController.Instance.PlayUIClick();
	}


	private void OnDuplicateNameConfirm(int buttonIndex)
	{
		// Unsubscribing first keeps this handler from firing again for a later dialog shown
		// through the same box.
		_dialogBox.dialogBoxButtonEvent -= OnDuplicateNameConfirm;
		HUDController.Instance.HideDialog();
		MainController.Instance.PlayUIClick();
	}
	
	// cancel
	private void OnCancel(){
		// Trace: with stack [LOAD, SAVE], SAVE is removed, LOAD is read and removed, and
		// SetMode(LOAD) pushes it back, leaving [LOAD]. With stack [LOAD], the stack empties and
		// userCancelled is raised instead.
		_modeStack.RemoveAt(_modeStack.Count-1);
		if (_modeStack.Count > 0){
			UserManagementMode mode = _modeStack[_modeStack.Count-1];
			_modeStack.RemoveAt(_modeStack.Count-1);
			SetMode(mode);
		}else if (userCancelled != null){
			userCancelled();	
		}	
		MainController.Instance.PlayUIClick();
	}
	
	// name selected
	private void OnNameSelected(string newName){
		_dm.SetCurrentUser(newName, false);
		if (userSelected != null) userSelected();
		MainController.Instance.PlayUIClick();
	}
	
	// new game selected
	private void OnNewGameSelected(){
		SetMode(UserManagementMode.SAVE);
		MainController.Instance.PlayUIClick();
	}
	
	// on delete request
	private void OnNameDeleteRequest(string nameToDelete){
		_pendingNameToDelete = nameToDelete;
		
		var dialogMessage = string.Format("{0}\n\n{1}", nameToDelete, _dm.GetGameString("Delete_Confirmation").ToUpper());
		List<string> buttons = new List<string>(){
			_dm.GetGameString("Yes_Btn").ToUpper(),
			_dm.GetGameString("No_Btn").ToUpper()
		};
		
		_dialogBox = HUDController.Instance.ShowDialog(dialogMessage, buttons);
		_dialogBox.dialogBoxButtonEvent += OnNameDeleteConfirm;
		MainController.Instance.PlayUIClick();
		
	}
	
	// on delete confirm
	private void OnNameDeleteConfirm(int buttonIndex){
		
		// Detaching before anything else means a second dialog cannot route its buttons into this
		// delete handler.
		_dialogBox.dialogBoxButtonEvent -= OnNameDeleteConfirm;
		HUDController.Instance.HideDialog();
		
		// Button 0 is the first entry in the list, the Yes button built in OnNameDeleteRequest.
		if (buttonIndex == 0){
			
			if (_pendingNameToDelete == _dm.CurrentUserName){
				_haveDeletedCurrentUser = true;
				// Rewriting the top entry means that if the player later opens the new-game panel
				// and cancels, OnCancel returns to LOAD_REQUIRED rather than LOAD.
				_modeStack[_modeStack.Count-1] = UserManagementMode.LOAD_REQUIRED;
			}
			
			_dm.DeleteUserData(_pendingNameToDelete);
			if (userDeleted != null) userDeleted();
			_chooseGamePanel.Hide();
			// Hiding and reshowing refreshes the name list after the deletion. The flag passed
			// here stays false for the rest of this showing, because only Show resets it.
			_chooseGamePanel.Show(_dm.GetUserNames(), !_haveDeletedCurrentUser);
		}else{
			// do nothing but retain choose game panel
		}
		
		MainController.Instance.PlayUIClick();
	}
	
	// view intro
	private void OnViewIntro(){
		if (viewIntro != null) viewIntro();
		MainController.Instance.PlayUIClick();
	}
}

/*
 * Runs one player interaction with an NPC: it blocks the HUD and input, shows the conversation's
 * dialog box, and then either opens an optional contextual menu or ends. Start calls
 * StartInteraction and then HandleDialog. When the dialog closes, or when there is no dialog,
 * OnNpcDialogClose runs and subclasses choose the next menu. _menuWanted holds the menu that must
 * stay open, and Update calls Stop once that menu is gone. Stop undoes the blocking, sends sync
 * events to the server and detaches the menu-instantiation handlers.
 */
using System;
using System.Collections.Generic;
using A2m.Server;

/// <summary>
/// After the dialog closes, the base override reports "Once" dialogs as done, and then the
/// contextual menu opens or the interaction stops.
/// </summary>
public class DialogInteraction : INPCInteraction
{
	public DialogInteraction(NPCController npcController, Conversation conversation)
	: base(npcController, conversation)
	{
	}
	
	public override void OnNpcDialogClose()
	{
		base.OnNpcDialogClose();
		PlayCustomIteractionEnding();
	}
}

public abstract class INPCInteraction
{
	protected NPCController _npcController;
	protected Conversation _conversation;
	/// <summary>
	/// Names the menu this interaction waits on; an empty value means Update watches nothing.
	/// </summary>
	protected string _menuWanted;
	
	/// <summary>
	/// Set through NPCController.QueueInteraction; when true, Stop pushes a second sync event.
	/// </summary>
	protected bool _queuedInteration;
	public bool QueuedInteration			{ get { return _queuedInteration; } set { _queuedInteration = value; } }
	
	public INPCInteraction(NPCController npcController, Conversation conversation)
	{
		_npcController = npcController;
		_conversation = conversation;
		_menuWanted = string.Empty;
	}
	
	public void ClearMenuWanted()	{ _menuWanted = string.Empty; }
	
	public virtual void OnNpcDialogClose()
	{
		// Only dialogs typed "Once" are reported to the NPC handler, and a null conversation is
		// skipped.
		if(_conversation != null && _conversation.DialogType == "Once")
			GameGlobals.NpcHandler.DialogDone(_npcController.ObjectId, _conversation.DialogId);
	}
	
	public virtual void OnNpcInteractionMenuClose()
	{
	}
	
	public virtual void OnNpcInteractionMenuClose(int data)
	{
	}

	/// <summary>
	/// Starts this interaction. This should opens the first menu with opaque background, dialog box or quest asker
	/// </summary>
	public virtual void Start()
	{
		// StartInteraction calls Stop itself when it fails, so the dialog opens only after the HUD
		// is blocked.
		if(StartInteraction())
			HandleDialog();
	}

	/// <summary>
	/// return true if the interaction has started
	/// </summary>
	/// <returns></returns>
	protected bool StartInteraction()
	{
		bool started = false;
		// The level-up UI must be stable, and either no menu is open or ResolveBlockInput returns
		// false; because of short-circuiting, ResolveBlockInput is evaluated here only while a
		// menu is open.
		if (GameFlow.HUDWindow.UILevelUp.InAStableState() &&
		    (!GameFlow.HUDWindow.IsMenuOpen() || !GameFlow.HUDWindow.ResolveBlockInput()))
		{
			GameFlow.HUDWindow.OpenLoadingTimer(false);
			GameFlow.HUDWindow.ResolveBlockInput();

			// Each flag set here is cleared again by Stop, so the two must stay in step.
			GameFlow.HUDWindow.BlockHud(this, true);
			_npcController.SetIsInteracting(true);
			GameFlow.HUDWindow.SetEventIconsInteractionBlocked(true);
			started = true;
		}
		else
		{
			// Stop sets the NPC back to not interacting, so NPCController.Update drops this
			// interaction and dequeues the next one on a later frame.
			Stop();
		}
		return started;
	}

	/// <summary>
	/// This opens a menu after the dialog box or dialog box not opened. Otherwise it directly calls this.ContextualInteractionEnded()
	/// </summary>
	public virtual void PlayCustomIteractionEnding()
	{
		if(_conversation != null && _conversation.ContextualDialogPrefab != string.Empty)
		{
			// Registers an empty UIMenu under the prefab name so that OpenMenu can find it by that
			// name.
			if(!GameFlow.HUDWindow.MenuExist(_conversation.ContextualDialogPrefab))
			{
				GameFlow.HUDWindow.Menus.Add(_conversation.ContextualDialogPrefab, new UIMenu());
				GameFlow.HUDWindow.Menus[_conversation.ContextualDialogPrefab].MenuName = _conversation.ContextualDialogPrefab;
			}
			
			_menuWanted = _conversation.ContextualDialogPrefab;
			// Removing the handler before adding it keeps a single subscription when this runs
			// more than once.
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_ContextualDialog;
			GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated_ContextualDialog;
			
			if(!GameFlow.HUDWindow.OpenMenu(_menuWanted))
				Stop();
		}
		else
		{
			ContextualInteractionEnded();
		}
	}
	
	public void OnMenuInstantiated_ContextualDialog(string menuName, object data)
	{
		if(menuName == _conversation.ContextualDialogPrefab)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_ContextualDialog;
			// The handler detaches at the first menu with this name and hands it the NPC's game
			// object through SendMessage.
			GameFlow.HUDWindow.Menus[menuName].Menu.SendMessage("SetCallbackOnMenuQuit",
			                                            _npcController.gameObject);
		}
	}
	
	public virtual void ContextualInteractionEnded()
	{
		Stop();
	}
	
	public virtual void Stop()
	{
		_menuWanted = string.Empty;
		_npcController.SetIsInteracting(false);
		GameFlow.HUDWindow.BlockHud(this, false);
		GameFlow.HUDWindow.OpenLoadingTimer(false);
		GameFlow.HUDWindow.ResolveBlockInput();
		
		// The event icons stay blocked while another interaction waits in the NPC's queue.
		if(!_npcController.HasAnotherQuest())
			GameFlow.HUDWindow.SetEventIconsInteractionBlocked(false);
		
		Trigger_SyncEvent stopEvent = new Trigger_SyncEvent(_npcController.ObjectId, Clock.time, false, string.Empty, false);
		GameFlow.RoomManager.PushEventInServerQueue(stopEvent);

		if(_queuedInteration)
		{
			stopEvent = new Trigger_SyncEvent(_npcController.ObjectId, Clock.time, false, string.Empty, true);
			GameFlow.RoomManager.PushEventInServerQueue(stopEvent);
		}
						
		// Both handlers are detached here in case Stop runs before the menu was instantiated.
		GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_ContextualDialog;
		GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_Dialog;
	}
	
	public virtual void Update()
	{		
		// For example, if the dialog box is closed by other means while the NPC is still
		// interacting, the interaction stops.
		if(!string.IsNullOrEmpty(_menuWanted) && _npcController.IsInteracting && !GameFlow.HUDWindow.IsMenuOpen(_menuWanted))
			Stop();
	}
	
	protected void HandleDialog()
	{
		bool dialogOpen = false;
		
		if(_conversation != null)
		{
			List<ConversationLine> dialog = GameFlow.DialogXML.GetDialog(_conversation.DialogId, _conversation.ConversationId);
			_conversation.Lines = dialog;
			
			if(_conversation.Lines.Count > 0)
			{
				// A conversation with one line of only whitespace counts as no dialog, for example
				// a single line "  "; two lines always open the box.
				if(_conversation.Lines.Count != 1 ||
				   !string.IsNullOrEmpty(_conversation.Lines[0].Text.Trim()))
				{
					dialogOpen = true;
					_menuWanted = GameFlow.HUDWindow.DialogBox.MenuName;
					// Quitting the dialog box first makes a box that is already shown reopen with
					// this conversation.
					GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.DialogBox);
					GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_Dialog;
					GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated_Dialog;
					// If opening fails, the wanted menu and the handler are rolled back and the
					// code falls through to the no-dialog path.
					if(!GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.DialogBox))
					{
						dialogOpen = false;
						_menuWanted = string.Empty;
						GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_Dialog;
					}
				}
			}
		}
		
		// With no dialog shown, the code continues as if the dialog had closed, so subclasses
		// still open their next menu.
		if(!dialogOpen)
			OnNpcDialogClose();		
	}
	
	protected void OnMenuInstantiated_Dialog(string menuName, object data)
	{
		if(menuName == GameFlow.HUDWindow.DialogBox.MenuName)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_Dialog;
			GameFlow.HUDWindow.DialogBox.Menu.GetComponent<UIDialogBox>().InitializeDialogBox(
				_npcController.gameObject, _npcController.NpcName, _conversation, true,VoiceOverController.VOContext.diag,_conversation.ConversationId);
		}
	}
}

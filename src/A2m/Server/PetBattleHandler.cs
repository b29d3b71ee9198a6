/*
 * Sends pet battle invitations, match making requests and each battle action, and raises an event
 * for every turn step the server reports. Every action names the character it is for. The server
 * answers with damage, heals, shields, knockouts and turn ends as separate messages. A static flag
 * records whether a PvP opponent is being searched for: a request sets it, and it is cleared by a
 * cancel from either side or when a battle starts. The player's and the enemy's pet lists are
 * padded to three with -1 before they are raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Pet battles: invitations, match making, and the turns of a battle as the server plays them.
	public class PetBattleHandler : Handler
	{
		public delegate void OnPetBattleInitBattleDelegate(bool isChallenger, string challengerName, string challengedName);
		public delegate void OnPetBattleEndBattleDelegate();
		public delegate void OnPetBattleEndTurnDelegate(bool myTurn);
		public delegate void OnPetBattlePetsDelegate(bool challengerTurn, int myPet1, int myPet2, int myPet3, int enemyPet1, int enemyPet2, int enemyPet3);
		public delegate void OnPetBattlePetDamagedDelegate(int pet, int damage, int health, int stunDuration, bool outOfSequence);
		public delegate void OnPetBattlePetKnockedOutDelegate(int pet, bool outOfSequence);
		public delegate void OnPetBattleCompleteDelegate(bool winner, int wins, int losses, bool surrendered, int petEggItemId, int bananas, int xp, int bp, int trophy, int totalTrophy);
		public delegate void OnPetBattleCooldownDelegate(int pet, int target, int cooldownRounds);
		public delegate void OnPetBattleMissedDelegate(int pet, int target);
		public delegate void OnPetBattlePetHealedDelegate(int pet, int healed, int health, bool outOfSequence);
		public delegate void OnPetBattlePetHideDelegate(int pet, int duration);
		public delegate void OnPetBattlePetShieldedDelegate(int pet, int duration, int mitigation, int damage, int castingPet, bool damageBlocked);
		public delegate void OnPetBattlePetPreAttackResponseDelegate(int pet, int attack, int target, bool team);
		public delegate void OnPetBattleInviteDelegate(string senderCharacName);
		public delegate void OnPetBattleAcceptInviteDelegate(string senderCharacName, string receiverCharacName);
		public delegate void OnPetBattleDeclineInviteDelegate(string decliner, int status);

		public event OnPetBattleInitBattleDelegate OnPetBattleInitBattle;
		public event OnPetBattleEndBattleDelegate OnPetBattleEndBattle;
		public event OnPetBattleEndTurnDelegate OnPetBattleEndTurn;
		public event OnPetBattlePetsDelegate OnPetBattlePets;
		public event OnPetBattlePetDamagedDelegate OnPetBattlePetDamaged;
		public event OnPetBattlePetKnockedOutDelegate OnPetBattlePetKnockedOut;
		public event OnPetBattleCompleteDelegate OnPetBattleComplete;
		public event OnPetBattleCooldownDelegate OnPetBattleCooldown;
		public event OnPetBattleMissedDelegate OnPetBattleMissed;
		public event OnPetBattlePetHealedDelegate OnPetBattlePetHealed;
		public event OnPetBattlePetHideDelegate OnPetBattlePetHide;
		public event OnPetBattlePetShieldedDelegate OnPetBattlePetShielded;
		public event OnPetBattlePetPreAttackResponseDelegate OnPetBattlePetPreAttackResponse;
		public event OnPetBattleInviteDelegate OnPetBattleInvite;
		public event OnPetBattleAcceptInviteDelegate OnPetBattleAcceptInvite;
		public event OnPetBattleDeclineInviteDelegate OnPetBattleDeclineInvite;

		// Whether a PvP opponent is being searched for (one player per client).
		private static bool _waitingForMatchMaking;

		public PetBattleHandler(GameClient client) : base(client)
		{
			// The flag is cleared before listeners run, so they already see match making as over.
			On(Commands.PetBattleInit, d => { _waitingForMatchMaking = false; if (OnPetBattleInitBattle != null) OnPetBattleInitBattle(Fields.Bool(d, "challenger"), Fields.Str(d, "challengerName"), Fields.Str(d, "challengedName")); });
			On(Commands.PetBattleEnd, d => { if (OnPetBattleEndBattle != null) OnPetBattleEndBattle(); });
			// myTurn is read from the server's message, not tracked here.
			On(Commands.PetBattleEndTurn, d => { if (OnPetBattleEndTurn != null) OnPetBattleEndTurn(Fields.Bool(d, "myTurn")); });
			On(Commands.PetBattlePets, OnPetsAnswer);
			On(Commands.PetBattleDamaged, d => { if (OnPetBattlePetDamaged != null) OnPetBattlePetDamaged(Fields.Int(d, "pet"), Fields.Int(d, "damage"), Fields.Int(d, "health"), Fields.Int(d, "stun"), Fields.Bool(d, "outOfSequence")); });
			On(Commands.PetBattleKnockedOut, d => { if (OnPetBattlePetKnockedOut != null) OnPetBattlePetKnockedOut(Fields.Int(d, "pet"), Fields.Bool(d, "outOfSequence")); });
			On(Commands.PetBattleComplete, OnCompleteAnswer);
			On(Commands.PetBattleCooldown, d => { if (OnPetBattleCooldown != null) OnPetBattleCooldown(Fields.Int(d, "pet"), Fields.Int(d, "target"), Fields.Int(d, "rounds")); });
			On(Commands.PetBattleMissed, d => { if (OnPetBattleMissed != null) OnPetBattleMissed(Fields.Int(d, "pet"), Fields.Int(d, "target")); });
			On(Commands.PetBattleHealed, d => { if (OnPetBattlePetHealed != null) OnPetBattlePetHealed(Fields.Int(d, "pet"), Fields.Int(d, "healed"), Fields.Int(d, "health"), Fields.Bool(d, "outOfSequence")); });
			On(Commands.PetBattleHide, d => { if (OnPetBattlePetHide != null) OnPetBattlePetHide(Fields.Int(d, "pet"), Fields.Int(d, "duration")); });
			On(Commands.PetBattleShielded, d => { if (OnPetBattlePetShielded != null) OnPetBattlePetShielded(Fields.Int(d, "pet"), Fields.Int(d, "duration"), Fields.Int(d, "mitigation"), Fields.Int(d, "damage"), Fields.Int(d, "castingPet"), Fields.Bool(d, "blocked")); });
			On(Commands.PetBattlePreAttack, d => { if (OnPetBattlePetPreAttackResponse != null) OnPetBattlePetPreAttackResponse(Fields.Int(d, "pet"), Fields.Int(d, "attack"), Fields.Int(d, "target"), Fields.Bool(d, "team")); });
			On(Commands.PetBattleInvite, d => { if (OnPetBattleInvite != null) OnPetBattleInvite(Fields.Str(d, "from")); });
			On(Commands.PetBattleInviteResponse, OnInviteResponseAnswer);
			// A server-side cancel only clears the flag; no event is raised for it.
			On(Commands.PetBattleCancelPvP, d => _waitingForMatchMaking = false);
		}

		public static bool IsWaitingForMatchMaking()
		{
			// Reads the flag without needing a handler instance.
			return _waitingForMatchMaking;
		}

		public void sendPetBattleInvitation(string characterName)
		{
			// Invites by character name; the other player's answer arrives as an invite response.
			Send(Commands.PetBattleInvite, "to", characterName);
		}

		// status: 0 accepted, otherwise why it was declined.
		public void sendPetBattleInvitationResponse(string senderName, bool accept, int status)
		{
			// Goes back to the inviter named by senderName.
			Send(Commands.PetBattleInviteResponse, "to", senderName, "accept", accept, "status", status);
		}

		public void SendPetBattleRequestPvPOpponent(int waitSeconds)
		{
			// The flag is set before sending and stays set until a battle starts or either side
			// cancels, even if the server never answers.
			_waitingForMatchMaking = true;
			Send(Commands.PetBattleRequestPvP, "wait", waitSeconds);
		}

		public void SendPetBattleCancelPvPOpponent()
		{
			// Cleared at once, without waiting for the server to confirm.
			_waitingForMatchMaking = false;
			Send(Commands.PetBattleCancelPvP);
		}

		public void SendPetBattleRequestAiOpponent(Difficulty difficulty)
		{
			// Difficulty goes out as its integer value.
			Send(Commands.PetBattleRequestAi, "difficulty", (int)difficulty);
		}

		public void SendStartBattle(string characterName)
		{
			Send(Commands.PetBattleStart, "name", characterName);
		}

		public void SentPetBattleSelectedPets(string characterName, string pets1, string pets2)
		{
			// Both pet lists are sent as the text the caller built.
			Send(Commands.PetBattleSelectPets, "name", characterName, "pets1", pets1, "pets2", pets2);
		}

		public void SendPetBattlePreAttack(string characterName, int pet, int attack, int target, bool team)
		{
			Send(Commands.PetBattlePreAttack, "name", characterName, "pet", pet, "attack", attack, "target", target, "team", team);
		}

		public void SendPetBattleAttack(string characterName, int attack, int pet, int target)
		{
			// Unlike SendPetBattlePreAttack, the attack comes before the pet here; the field names
			// keep the sent data right, but callers must pass arguments in this order.
			Send(Commands.PetBattleAttack, "name", characterName, "attack", attack, "pet", pet, "target", target);
		}

		public void SendPetBattleSkipTurn(string characterName)
		{
			Send(Commands.PetBattleSkipTurn, "name", characterName);
		}

		public void SendPetBattleQuit(string characterName)
		{
			Send(Commands.PetBattleQuit, "name", characterName);
		}

		public void SendPetBattleResultsComplete(string characterName)
		{
			Send(Commands.PetBattleResultsComplete, "name", characterName);
		}

		public void SendPetBattleEvolve(int itemId)
		{
			Send(Commands.PetBattleEvolve, "itemId", itemId);
		}

		private void OnPetsAnswer(Hashtable d)
		{
			List<int> mine = Fields.Ints(d, "mine");
			List<int> enemy = Fields.Ints(d, "enemy");
			while (mine.Count < 3) mine.Add(-1);
			while (enemy.Count < 3) enemy.Add(-1);
			if (OnPetBattlePets != null) OnPetBattlePets(Fields.Bool(d, "challengerTurn"), mine[0], mine[1], mine[2], enemy[0], enemy[1], enemy[2]);
		}

		private void OnCompleteAnswer(Hashtable d)
		{
			if (OnPetBattleComplete != null)
			{
				// The egg field is passed as petEggItemId, in the delegate's order from winner to
				// totalTrophy.
				OnPetBattleComplete(Fields.Bool(d, "winner"), Fields.Int(d, "wins"), Fields.Int(d, "losses"), Fields.Bool(d, "surrendered"), Fields.Int(d, "egg"),
					Fields.Int(d, "bananas"), Fields.Int(d, "xp"), Fields.Int(d, "bp"), Fields.Int(d, "trophy"), Fields.Int(d, "totalTrophy"));
			}
		}

		private void OnInviteResponseAnswer(Hashtable d)
		{
			if (Fields.Bool(d, "accept"))
			{
				// On accept, the listener gets the inviter (from) and the invited player (to).
				if (OnPetBattleAcceptInvite != null) OnPetBattleAcceptInvite(Fields.Str(d, "from"), Fields.Str(d, "to"));
			}
			else if (OnPetBattleDeclineInvite != null)
			{
				OnPetBattleDeclineInvite(Fields.Str(d, "to"), Fields.Int(d, "status"));   // the invited player declined
			}
		}
	}
}

/*
 * Logs the player in and keeps the returned player and clan. When there is a clan, it also loads
 * the chat history and starts a poll that asks for the clan feed about once a second. Answers from
 * both the poll and the history requests go through Dispatch, which hands each message to the clan
 * hub method for its type. SendClanMessage marks a request as pending until its answer arrives,
 * and ClanChatIsAvailable reports that flag. The clan, chest and chat calls read player and
 * playerClan, so they depend on the login answer having arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Holds the player and the clan from the server, and hands the clan feed's messages to the clan hub.
	/// </summary>
	public class PlayerModelCoordinator : MonoBehaviour
	{
		public Player player;

		public Clan playerClan;

		public MainMenu mainMenu;

		private bool chatRequestPending;

		private Coroutine pollCoroutine;

		private ClanHubUI clanHub
		{
			get { return mainMenu.clanScreen.clanHub; }
		}

		public void Login(string id)
		{
			new LoginWebRequest().Send(id, delegate(LoginPayload payload)
			{
				player = payload.player;
				playerClan = payload.clan;
				mainMenu.Initialize(this);
				if (playerClan != null)
				{
					clanHub.ClearOldMessages();
					// The target id is empty, so when this answer arrives, SendClanMessage sets
					// snapToTopFlag to false.
					SendClanMessage(new SiegeMessage { messageType = SiegeMessageType.LoadMoreChatHistory, targetSiegeMessageId = string.Empty });
					// Stops a poll left over from an earlier login before starting a new one.
					if (pollCoroutine != null)
					{
						StopCoroutine(pollCoroutine);
					}
					pollCoroutine = StartCoroutine(PollClan());
				}
			});
		}

		private IEnumerator PollClan()
		{
			while (true)
			{
				yield return new WaitForSeconds(1f);
				// The next request is sent without waiting for this one's answer, so answers can
				// overlap.
				new ClanPollWebRequest().Send(delegate(List<SiegeMessage> messages)
				{
					messages.ForEach(Dispatch);
				});
			}
		}

		/// <summary>
		/// The answer to a history request (older messages, newest first) goes to the hub, which is then ready
		/// again; live messages come through the poll.
		/// </summary>
		public void SendClanMessage(SiegeMessage message)
		{
			// The flag is cleared only inside the answer. A failed call never answers, because
			// SiegeWebRequest only logs it, so after a failure the flag stays set and
			// ClanChatIsAvailable keeps returning false.
			chatRequestPending = true;
			new ClanMessageWebRequest().Send(message, delegate(List<SiegeMessage> answer)
			{
				chatRequestPending = false;
				// Answers to every other message type are discarded.
				if (message.messageType == SiegeMessageType.LoadMoreChatHistory)
				{
					answer.ForEach(Dispatch);
					// Snap to top only when the history request named a target message.
					clanHub.snapToTopFlag = !string.IsNullOrEmpty(message.targetSiegeMessageId);
					clanHub.SetReadyForMessages(true);
				}
			});
		}

		private void Dispatch(SiegeMessage message)
		{
			// LoadMoreChatHistory, and any type not listed here, is dropped without notice.
			switch (message.messageType)
			{
				case SiegeMessageType.Chat:
					clanHub.ClanMessageReceived(message);
					break;
				case SiegeMessageType.ClanActivity:
					clanHub.ClanActivityMessageReceived(message);
					break;
				case SiegeMessageType.Replay:
					clanHub.ClanReplayMessageReceived(message);
					break;
				case SiegeMessageType.DonationRequest:
					clanHub.DonationSentMessageReceived(message);
					break;
				case SiegeMessageType.FriendlyBattle:
					clanHub.JoinFriendlyBattleReceived(message);
					break;
			}
		}

		public void GetUpdatedClan()
		{
			// Needs a clan: when playerClan is null, reading playerClan.id throws.
			new ClanInfoWebRequest().Send(playerClan.id, delegate(ClanInfoPayload payload)
			{
				playerClan = payload.clan;
				clanHub.UpdateOnlineLabel(payload);
				clanHub.RefreshInfo(payload);
				// The clan chest view is refreshed only while it is active in the hierarchy.
				if (mainMenu.clanScreen.clanChest.gameObject.activeInHierarchy)
				{
					mainMenu.clanScreen.clanChest.RefreshInfo(payload);
				}
			});
		}

		public bool ClanChatIsAvailable()
		{
			// False when the player has no clan or while a SendClanMessage answer is still
			// pending.
			return playerClan != null && !chatRequestPending;
		}

		public TimeSpan TimeToOpenChestSlot(int index)
		{
			// Throws for an index past the end of ChestSlots. An empty slot is a null entry, so
			// calling this for an empty slot throws too.
			return player.ChestSlots[index].TimeToOpen(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC());
		}
	}
}

/*
 * Tracks one duel against a target and drives the HUD countdown and timer labels each frame.
 * Before the duel starts, Update shows a pre-start countdown. Once the target is on the player's
 * hate list, it shows a minutes:seconds timer toward the server end time. After DuelEnded records
 * the end condition, it shows the result text. ReadyToBeDestroyed turns true five seconds after
 * the client saw the end, or five seconds past the server end time, whichever comes first.
 */
using UnityEngine;

public class CDuelTarget
{
	internal enum DUEL_END_CONDITIONS
	{
		DEC_NONE = 0,
		DEC_DRAW,
		DEC_VICTORY,
		DEC_DEFEAT,
		DEC_TIME_OUT,
		DEC_RANGE_OUT,
		DEC_UNKNOWN
	}

	/// <summary>
	/// Grace period added in both checks of ReadyToBeDestroyed, so the result text stays on screen
	/// for this long.
	/// </summary>
	private const int DUEL_COMPLETION_REMAIN_ALIVE_TIME = 5; // seconds

	private uint m_targetID;
	private int m_endCondition;
	/// <summary>
	/// Stays null unless a game is given and it has a named character with the target's ID.
	/// </summary>
	private string m_targetName;
	private double m_serverStartTime;
	private double m_serverEndTime;
	private double m_clientDuelEndedTime;
	private bool m_hasStarted;
	private bool m_hasEnded;

	internal CDuelTarget(uint targetID, double serverStartTime, double serverEndTime, CGame game)
	{
		m_targetID = targetID;
		m_endCondition = (int)DUEL_END_CONDITIONS.DEC_NONE;
		m_serverStartTime = serverStartTime;
		m_serverEndTime = serverEndTime;
		m_clientDuelEndedTime = 0;
		m_hasStarted = false;
		m_hasEnded = false;

		if (game != null)
		{
			CBasicPC aValuePC = game.getBasicPC((int)targetID);
			if (aValuePC != null)
			{
				if (aValuePC.m_name != null)
				{
					m_targetName = aValuePC.m_name;
				}
			}
		}
	}

	/// <summary>
	/// Also sets m_hasStarted, so Update goes straight to the end-condition branch even if the
	/// start was never detected; characterID and controller are not used.
	/// </summary>
	internal void DuelEnded(int endCondition, uint characterID, CController controller, double currentTime)
	{
		m_endCondition = endCondition;
		m_hasEnded = true;
		m_clientDuelEndedTime = currentTime;
		m_hasStarted = true;
	}

	internal bool ReadyToBeDestroyed(double currentTime, CController controller)
	{
		// Uses client time against the client time stored by DuelEnded; for example, ending at
		// 100.0 gives true once currentTime passes 105.0.
		if (m_hasEnded && (currentTime > m_clientDuelEndedTime + DUEL_COMPLETION_REMAIN_ALIVE_TIME))
		{
			return true;
		}

		// Does not depend on DuelEnded: an end that is never reported still expires 5 seconds
		// after the scheduled server end time.
		if (controller.m_networkManager.getServerTime() > m_serverEndTime + DUEL_COMPLETION_REMAIN_ALIVE_TIME)
		{
			// out of time, we're done
			return true;
		}

		return false;
	}

	internal void Update(CController controller, double serverTime, double currentTime, CPlayableCharacter thePlayer)
	{
		// Both labels are activated and cleared on every call, so each branch below only sets the
		// text it needs.
		controller.m_game.m_hud.m_lblCountdownToStart.SetActive(true);
		controller.m_game.m_hud.m_lblTimer.SetActive(true);
		controller.m_game.m_hud.m_lblTimer.GetComponent<UILabel>().text = string.Empty;
		controller.m_game.m_hud.m_lblCountdownToStart.GetComponent<UILabel>().text = string.Empty;

		// only show on hud durig action mode.
		if (!m_hasStarted && (thePlayer.IsOnHateList((int)(m_targetID))))
		{
			// Once set, m_hasStarted never resets, so the switch to HUD action mode happens a
			// single time.
			m_hasStarted = true;
			controller.m_game.m_hud.SetHudActionMode();
		}

		if (!m_hasStarted)
		{
			// Seconds left before the scheduled start. Above 3 a fixed message is shown; otherwise
			// the value is rounded up, so 2.2 shows "3" and -0.5 shows "0".
			double serversTiem = m_serverStartTime - serverTime;
			string prepLine = string.Empty;
			if (serversTiem > 3)
			{
				prepLine = "Preparing To Duel";
			}
			else
			{
				int number = Mathf.CeilToInt((float)serversTiem);
				prepLine = "" + number;
			}

			controller.m_game.m_hud.m_lblCountdownToStart.GetComponent<UILabel>().text = prepLine;
		}
		else if (m_hasEnded)
		{
			// we've ended, just show endCodition
			string endline = string.Empty;
			// Any code other than draw, victory or defeat, including values outside the enum,
			// shows the default text.
			switch (m_endCondition)
			{
				case (int)DUEL_END_CONDITIONS.DEC_DRAW:
					endline = "Draw!";
					break;

				case (int)DUEL_END_CONDITIONS.DEC_VICTORY:
					endline = "Victory!";
					break;

				case (int)DUEL_END_CONDITIONS.DEC_DEFEAT:
					endline = "Defeated!";
					break;

				case (int)DUEL_END_CONDITIONS.DEC_NONE:
				case (int)DUEL_END_CONDITIONS.DEC_TIME_OUT:
				case (int)DUEL_END_CONDITIONS.DEC_RANGE_OUT:
				case (int)DUEL_END_CONDITIONS.DEC_UNKNOWN:
				default:
					endline = "Duel Ended";
					break;
			}

			controller.m_game.m_hud.m_lblCountdownToStart.GetComponent<UILabel>().text = endline;
		}
		else
		{
			// update countdown time to go
			double serversTiem = m_serverEndTime - serverTime;
			if (serversTiem > 0)
			{
				// Remaining time is rounded up to whole seconds and then split; for example, 125.3
				// becomes 126, which shows as "2:06".
				int number = Mathf.CeilToInt((float)serversTiem);
				int mins = number / 60;
				int secs = number % 60;

				string secfirst = null;
				string minfirst = null;

				if (mins < 10)
				{
					minfirst = "" + mins;
				}
				else
				{
					minfirst = "" + mins;
				}

				// Only seconds are zero-padded to two digits; minutes are shown as-is.
				if (secs < 10)
				{
					secfirst = "0" + secs;
				}
				else
				{
					secfirst = "" + secs;
				}

				controller.m_game.m_hud.m_lblTimer.GetComponent<UILabel>().text = minfirst + ":" + secfirst;
			}
			else
			{
				// At or past the end time the timer stays blank until DuelEnded is called or the
				// object is destroyed.
				controller.m_game.m_hud.m_lblTimer.GetComponent<UILabel>().text = string.Empty;
			}

			controller.m_game.m_hud.m_lblCountdownToStart.GetComponent<UILabel>().text = string.Empty;
		}
	}
}

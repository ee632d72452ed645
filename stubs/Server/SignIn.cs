// Stand-in for the game's servers (not a rebuilt server): the world server's sign-in and account messages.
using System;
using System.Text;
using Lidgren.Network;

namespace StandInServer
{
	public partial class WorldServer
	{
		/// <summary>AccountOptionsAction of the client's NetworkManager.</summary>
		private enum AccountAction
		{
			None = 0,
			LinkEmail = 1,
			ChangePassword = 2,
			ResetPassword = 3,
			Reply = 4,
		}

		private const string BadLogin = "Incorrect user name or password.";

		/// <summary>
		/// Login: user name, issue hash (Hash(name + Hash(password))), a byte, device string, patch version,
		/// signature, device id. LoginAdvanced (guest, social) adds the registration type; its issue hash is
		/// Hash(name + device password), which the account keeps from its first sign-in.
		/// Answer LoginReply: Accepted, session id, e-mail registered; or Rejected, reason, force world select.
		/// </summary>
		private void OnLogin(Session s, NetIncomingMessage m, bool advanced)
		{
			string name = m.ReadString().ToLowerInvariant();
			string issueHash = m.ReadString();
			m.ReadByte();
			m.ReadString();
			m.ReadVariableInt32();
			m.ReadString();
			m.ReadString();
			RegistrationType type = advanced ? (RegistrationType)m.ReadVariableInt32() : RegistrationType.Normal;

			Account account = Accounts.Find(name);
			bool accepted = false;
			if (account != null && !advanced) {
				accepted = Accounts.PasswordMatches(account, issueHash);
			} else if (account != null && type != RegistrationType.Normal && account.Type == type) {
				if (account.DeviceKey == null) {
					account.DeviceKey = issueHash;
				}
				accepted = account.DeviceKey == issueHash;
			}

			NetOutgoingMessage o = Reply(CommandType.LoginReply);
			if (accepted) {
				s.Account = account;
				s.SessionId = NewSessionId();
				s.Character = null;
				o.Write((byte)1);
				o.Write(s.SessionId);
				o.Write((byte)(account.Email != null ? 1 : 0));
			} else {
				o.Write((byte)0);
				o.Write(BadLogin);
				o.Write((byte)0);
			}
			Send(s, o);
			Log("login " + name + (accepted ? " accepted" : " refused"));
		}

		/// <summary>
		/// ClearGuestAccount: guest name, Hash(guest name + device password). Sent once the device signed in with a
		/// real account: the guest account and its characters go. No answer.
		/// </summary>
		private void OnClearGuestAccount(Session s, NetIncomingMessage m)
		{
			string name = m.ReadString().ToLowerInvariant();
			string key = m.ReadString();
			Account guest = Accounts.Find(name);
			if (guest != null && guest.Type == RegistrationType.Guest && (guest.DeviceKey == null || guest.DeviceKey == key)) {
				Accounts.Remove(guest);
				Log("guest account " + name + " cleared");
			}
		}

		private void OnLogout(Session s)
		{
			Log("logout " + s.Account.Name);
			LeaveWorld(s);
			s.Account = null;
			s.SessionId = 0;
			s.Character = null;
		}

		/// <summary>
		/// AccountOptionsChange, sent without signing in: ResetPassword, user name, base-64 e-mail. When the
		/// e-mail is the one registered with the account, the account gets a new password, "mailed" to it
		/// (written to this server's output). Answer AccountOptionsChange: Reply, success, message.
		/// </summary>
		private void OnAccountOptionsChange(Session s, NetIncomingMessage m)
		{
			AccountAction action = (AccountAction)m.ReadVariableInt32();
			if (action != AccountAction.ResetPassword) {
				Log("no handler for account action " + action);
				return;
			}
			string name = m.ReadString().ToLowerInvariant();
			string email = FromBase64(m.ReadString());
			Account account = Accounts.Find(name);
			bool success = false;
			string message;
			if (account == null || account.Type == RegistrationType.Guest) {
				message = "There is no account with that user name.";
			} else if (account.Email == null) {
				message = "No e-mail address is registered with that account.";
			} else if (!string.Equals(account.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)) {
				message = "That e-mail address is not the one registered with the account.";
			} else {
				string password = NewPassword();
				account.PasswordHash = Accounts.Hash(password);
				Log("mail to " + account.Email + ": the new password of " + account.Name + " is " + password);
				success = true;
				message = "A new password has been sent to " + account.Email + ".";
			}
			SendAccountReply(s, CommandType.AccountOptionsChange, success, message);
			Log("reset password " + name + (success ? " done" : " refused"));
		}

		/// <summary>
		/// AccountOptionsChangeConnected (after the session id): LinkEmail, user name, issue hash, base-64 e-mail,
		/// base-64 name; or ChangePassword, user name, issue hash, Hash(new password), a byte, patch version. The
		/// issue hash proves the current password. On a signed-in connection the answer is
		/// AccountOptionsChangeConnected and the connection stays; on one that is not signed in it is
		/// AccountOptionsChange, after which the client closes the connection.
		/// </summary>
		private void OnAccountOptionsChangeConnected(Session s, NetIncomingMessage m)
		{
			AccountAction action = (AccountAction)m.ReadVariableInt32();
			string name = m.ReadString().ToLowerInvariant();
			string issueHash = m.ReadString();
			Account account = Accounts.Find(name);
			bool passwordOk = account != null && Accounts.PasswordMatches(account, issueHash);
			bool success = false;
			string message;
			switch (action) {
				case AccountAction.LinkEmail: {
					string email = FromBase64(m.ReadString()).Trim();
					string realName = FromBase64(m.ReadString()).Trim();
					if (!passwordOk) {
						message = BadLogin;
					} else if (email.IndexOf('@') <= 0 || email.IndexOf('@') == email.Length - 1) {
						message = "Please enter a valid e-mail address.";
					} else {
						account.Email = email;
						account.RealName = realName;
						success = true;
						message = "Your e-mail address " + email + " is now registered.";
					}
					break;
				}
				case AccountAction.ChangePassword: {
					string newPasswordHash = m.ReadString();
					m.ReadByte();
					m.ReadVariableInt32();
					if (!passwordOk) {
						message = "Your current password is not correct.";
					} else {
						account.PasswordHash = newPasswordHash;
						success = true;
						message = "Your password has been changed.";
					}
					break;
				}
				default:
					Log("no handler for account action " + action);
					return;
			}
			SendAccountReply(s, s.Account != null ? CommandType.AccountOptionsChangeConnected : CommandType.AccountOptionsChange, success, message);
			Log(action + " " + name + (success ? " done" : " refused"));
		}

		private void SendAccountReply(Session s, CommandType type, bool success, string message)
		{
			NetOutgoingMessage o = Reply(type);
			o.WriteVariableInt32((int)AccountAction.Reply);
			o.Write((byte)(success ? 1 : 0));
			o.Write(message);
			Send(s, o);
		}

		private static string FromBase64(string text)
		{
			try {
				return Encoding.UTF8.GetString(Convert.FromBase64String(text));
			} catch (FormatException) {
				return string.Empty;
			}
		}

		private string NewPassword()
		{
			const string letters = "abcdefghijkmnpqrstuvwxyz23456789";
			char[] password = new char[8];
			for (int i = 0; i < password.Length; ++i) {
				password[i] = letters[m_random.Next(letters.Length)];
			}
			return new string(password);
		}
	}
}

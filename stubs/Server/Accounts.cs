// Stand-in for the game's servers (not a rebuilt server): the accounts and characters, kept in memory.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace StandInServer
{
	/// <summary>How an account signs in: the numbers of the client's CController.Registration_Type.</summary>
	public enum RegistrationType
	{
		Normal = 0,
		Guest = 1,
		Facebook = 2,
	}

	public class Account
	{
		/// <summary>The user name, lower case (the client lower-cases it before it sends it).</summary>
		public string Name;
		public RegistrationType Type;
		/// <summary>Hash(password) as the client sends it when the account is made or its password changed; null for a guest.</summary>
		public string PasswordHash;
		/// <summary>For guest and social accounts: Hash(name + device password) of their first sign-in; later ones must match it.</summary>
		public string DeviceKey;
		public string Email;
		public string RealName;
		public int Platinum;
		/// <summary>The character last played on each world (world id, character id).</summary>
		public readonly Dictionary<int, uint> LastCharacter = new Dictionary<int, uint>();
	}

	/// <summary>
	/// All the state of the stand-in: accounts and their characters. The patch server's threads and the world
	/// servers' threads take the lock Sync around every use.
	/// </summary>
	public static class Accounts
	{
		public static readonly object Sync = new object();
		public const int MaxCharactersPerWorld = 5;

		private static readonly Dictionary<string, Account> s_accounts = new Dictionary<string, Account>();
		private static readonly List<Character> s_characters = new List<Character>();
		private static uint s_nextCharacterId = 1;
		private static int s_nextGuest = 1;

		/// <summary>Forgets everything (a fresh start of the stand-in).</summary>
		public static void Reset()
		{
			lock (Sync) {
				s_accounts.Clear();
				s_characters.Clear();
				s_nextCharacterId = 1;
				s_nextGuest = 1;
			}
		}

		/// <summary>The MD5 hash that the client's NetworkManager.hashString makes: salted, upper-case hex.</summary>
		public static string Hash(string s)
		{
			byte[] digest = MD5.HashData(Encoding.UTF8.GetBytes("HASH_SALT_PLACEHOLDER" + s));
			return Convert.ToHexString(digest);
		}

		public static Account Find(string name)
		{
			Account account;
			s_accounts.TryGetValue((name ?? string.Empty).ToLowerInvariant(), out account);
			return account;
		}

		public static Account Create(string name, RegistrationType type, string passwordHash, string email)
		{
			Account account = new Account {
				Name = name.ToLowerInvariant(),
				Type = type,
				PasswordHash = passwordHash,
				Email = string.IsNullOrEmpty(email) ? null : email,
			};
			s_accounts[account.Name] = account;
			return account;
		}

		/// <summary>A new guest account with the first free name guestN; its device key is set by its first sign-in.</summary>
		public static Account CreateGuest()
		{
			string name;
			do {
				name = "guest" + s_nextGuest++;
			} while (s_accounts.ContainsKey(name));
			return Create(name, RegistrationType.Guest, null, null);
		}

		/// <summary>The first free name made of the wanted one and a number, offered when the wanted one is taken.</summary>
		public static string FreeNameLike(string name)
		{
			for (int n = 1; ; ++n) {
				if (!s_accounts.ContainsKey(name + n)) {
					return name + n;
				}
			}
		}

		public static void Rename(Account account, string newName)
		{
			s_accounts.Remove(account.Name);
			account.Name = newName.ToLowerInvariant();
			s_accounts[account.Name] = account;
		}

		/// <summary>Removes the account and its characters.</summary>
		public static void Remove(Account account)
		{
			s_accounts.Remove(account.Name);
			s_characters.RemoveAll(c => c.Owner == account);
		}

		/// <summary>True when the issue hash that a sign-in sends, Hash(name + Hash(password)), fits the account's password.</summary>
		public static bool PasswordMatches(Account account, string issueHash)
		{
			return account.PasswordHash != null && Hash(account.Name + account.PasswordHash) == issueHash;
		}

		public static List<Character> CharactersOf(Account account, int worldId)
		{
			return s_characters.FindAll(c => c.Owner == account && c.WorldId == worldId);
		}

		public static bool CharacterNameTaken(int worldId, string name)
		{
			return s_characters.Exists(c => c.WorldId == worldId && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public static Character AddCharacter(Character character)
		{
			character.Id = s_nextCharacterId++;
			s_characters.Add(character);
			return character;
		}

		public static void RemoveCharacter(Character character)
		{
			s_characters.Remove(character);
		}

		/// <summary>The character of this id in the world; null for none.</summary>
		public static Character FindCharacter(int worldId, uint id)
		{
			return s_characters.Find(c => c.WorldId == worldId && c.Id == id);
		}

		/// <summary>The character of this name (any case) in the world; null for none.</summary>
		public static Character FindCharacter(int worldId, string name)
		{
			return s_characters.Find(c => c.WorldId == worldId && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}
}

/// <summary>
/// One game world of the patch server's list: its ID, name and the address of its world server,
/// whether it is blocked to this account, its population, the patch version it runs, and how many
/// characters the account has there. The patch server is asked with the account's name, so its
/// list tells whether the account has characters on each world; the world select page updates the
/// population from the world servers' discovery answers.
/// </summary>
class CWorldData
{
	//! characters an account may have on a world until a world server tells otherwise
	internal const int DEFAULT_MAX_CHARACTERS = 5;

	private readonly int m_worldID;
	private readonly string m_name;
	private readonly string m_ip;
	private readonly int m_portNo;
	private readonly bool m_blocked;
	internal int m_population;
	internal int m_patchVersion;

	internal int m_numCharacters;
	internal int m_numMaxCharacters;

	/// <summary>
	/// From one line of the patch server's world list: "id,name,address,port,characters,blocked,
	/// ...[,population]" where characters and blocked are 1 or 0.
	/// </summary>
	internal CWorldData(int worldID, string name, string ip, int portNo, bool hasCharacters, bool blocked, int population, int patchVersion)
	{
		m_worldID = worldID;
		m_name = name;
		m_ip = ip;
		m_portNo = portNo;
		m_blocked = blocked;
		m_population = population;
		m_patchVersion = patchVersion;

		m_numCharacters = hasCharacters ? 1 : 0;
		m_numMaxCharacters = DEFAULT_MAX_CHARACTERS;
	}

	internal int GetWorldID()
	{
		return m_worldID;
	}

	internal string GetName()
	{
		return m_name;
	}

	internal string GetIP()
	{
		return m_ip;
	}

	internal int GetPortNo()
	{
		return m_portNo;
	}

	internal bool GetBlocked()
	{
		return m_blocked;
	}
}

using System.IO;
using StandInServer;
using Xunit;

/// <summary>
/// Friends, party, clan, the social page, the social networking page and duels, in the world with a
/// warrior at the start point of zone 1, where the stand-in's second player, Rowan, stands 3 ahead and 1.5 to the left
/// (on screen at 335 330).
/// </summary>
public class SocialTests
{
	const string Hud = "Hud/Hud Camera/Anchor/pnlHud";
	const string Page = "SocialPage/pnlMain";
	const string Buttons = Page + "/ButtonHolder";
	const string Row = Page + "/pnlScrolling/tmpSocialItem(Clone)";
	const string Popup = "ControllerObject/ControllerOverlaysCamera/ControllerOverlaysAnchor/pnlConfirmPopup(Clone)";
	/// <summary>
	/// Prefix of the floating text label; the asserts append the quoted text they expect.
	/// </summary>
	const string Said = "Switch/Switch Camera/Anchor/floatingTextRoot/lblFloatingText: label ";

	/// <summary>An account on the stand-in with a level 1 warrior on world 2 at the start point of zone 1, carrying a Clan Banner.</summary>
	static void NewPlayer()
	{
		lock (Accounts.Sync)
		{
			Account a = Accounts.Create("alice", RegistrationType.Normal, Accounts.Hash("secret1"), null);
			Character c = new Character { WorldId = 2, Owner = a, Name = "Bran", Race = 1, Face = 1, Hair = 1, Scale = 1f, Gender = 1, Class = 1 };
			c.SetUpNew(1, 0f, 0f, 0f);
			Accounts.AddCharacter(c);
			WorldServer.BelongingsOf(c).Add(6, 1);
		}
	}

	/// <summary>Sign in, play the character, open the social page on the area list, then the lines.</summary>
	static string[] OnSocialPage(params string[] then)
	{
		// Every test starts on the area list. From there each right arrow steps to the next list:
		// clan, then friends, then group, as SocialPageListsSwitch checks, and a fourth step wraps
		// back to the area list.
		string[] first = { "frames 50", "click btnSocial", "frames 5", "click btnArea", "frames 60" };
		string[] lines = new string[first.Length + then.Length];
		first.CopyTo(lines, 0);
		then.CopyTo(lines, first.Length);
		// SignedIn adds the sign-in lines for "alice", so NewPlayer must have made that account
		// first.
		return GameSession.SignedIn("alice", lines);
	}

	/// <summary>The part of the output after the n-th "show" of the lines (0 the first).</summary>
	static string Shown(string output, int n)
	{
		// Run separates each show's printout with a blank line, so splitting on "\n\n" gives one
		// part per show. An index past the end returns an empty string, so an assert on it fails
		// instead of throwing. For example, three shows give parts 0 to 2, and Shown(output, 3) is
		// empty.
		string[] parts = output.Split("\n\n");
		return n < parts.Length ? parts[n] : string.Empty;
	}

	[Fact]
	public void FriendAddedListedOnLineAndRemoved()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer();
			// Rowan is added from the area list; two right arrows then reach the friends list for
			// show 0. Removing him from that list leaves it empty in show 1.
			string output = session.Run(OnSocialPage(
				"click " + Row, "frames 5", "click " + Buttons + "/btnAddFriend", "frames 30",
				"click btnNavRightArrow", "frames 10", "click btnNavRightArrow", "frames 30", "show",
				"click " + Row, "frames 5", "click " + Buttons + "/btnRemoveFriend", "frames 30", "show"));
			Assert.Contains("Rowan accepted your friend request", Shown(output, 0));
			Assert.Contains(Page + "/imgBannerFriends/lbl: label \"Friends\"", Shown(output, 0));
			Assert.Contains(Row + "/nameContainer/lblName: label \"Rowan, 1\"", Shown(output, 0));
			Assert.Contains(Row + "/chkOnline: toggle on", Shown(output, 0));
			Assert.Contains(Page + "/lblEmpty: label \"You have not added any friends yet.\"", Shown(output, 1));
			Assert.DoesNotContain(Row + "/nameContainer/lblName: label \"Rowan, 1\"", Shown(output, 1));
		}
	}

	[Fact]
	public void PartyJoinedShownWithHealthLeftAndOnceDeclined()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer();
			// Show 0 is the world after the invite, with Rowan's frame in the compass hub. The
			// group tab's leave empties the group for show 1. A right arrow from the group list
			// wraps to the area list; Rowan is picked again after 150 frames and invited a second
			// time, which he rejects in show 2, leaving no frame.
			string output = session.Run(OnSocialPage(
				"click " + Row, "frames 5", "click " + Buttons + "/btnInviteGroup", "frames 30",
				"click " + Page + "/btnBack", "frames 30", "show",
				"click btnSocial", "frames 5", "click btnGroup", "frames 30",
				"click " + Buttons + "/btnLeaveGroup", "frames 30", "show",
				"click btnNavRightArrow", "frames 30", "click " + Row, "frames 150",
				"click " + Buttons + "/btnInviteGroup", "frames 30", "click " + Page + "/btnBack", "frames 10", "show"));
			string frame = Hud + "/compassHub/compassIcons/tmpPartyMember(Clone)";
			// The two messages share one floating label; its line break is printed escaped and is
			// matched here as a literal backslash followed by n.
			Assert.Contains(Said + "\"Group request sent to Rowan\\nRowan accepted your party request\"", Shown(output, 0));
			Assert.Contains(frame + "/lbl_partyMember: label \"Rowan\"", Shown(output, 0));
			Assert.Contains(frame + "/pbHealth: bar 1.00", Shown(output, 0));
			Assert.Contains(Page + "/lblEmpty: label \"You are not in a group.\"", Shown(output, 1));
			Assert.Contains("Rowan rejected your party request", Shown(output, 2));
			Assert.DoesNotContain(frame, Shown(output, 2));
		}
	}

	[Fact]
	public void ClanCreatedMemberInvitedListedAndLeft()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer();
			// One right arrow opens the clan list to create clan Oak. A left arrow goes back to
			// the area list to invite Rowan, and a right arrow returns to the clan list for show
			// 0. Four demotes and a confirmed leave follow before show 1.
			string output = session.Run(OnSocialPage(
				"click btnNavRightArrow", "frames 30",
				"click " + Buttons + "/btnCreateClan", "frames 20", "click " + Popup + "/OkButton", "frames 5",
				"type " + Page + "/pnlCreateClanInput/inputInsertClan Oak", "frames 30",
				"click btnNavLeftArrow", "frames 30", "click " + Row, "frames 5",
				"click " + Buttons + "/btnInviteClan", "frames 30", "click btnNavRightArrow", "frames 30", "show",
				"click " + Buttons + "/btnDemote", "frames 15", "click " + Buttons + "/btnDemote", "frames 15",
				"click " + Buttons + "/btnDemote", "frames 15", "click " + Buttons + "/btnDemote", "frames 15",
				"click " + Buttons + "/btnLeaveClan", "frames 15", "click " + Popup + "/OkButton", "frames 30", "show"));
			Assert.Contains(Page + "/lblClanName: label \"Clan Oak\"", Shown(output, 0));
			Assert.Contains(Page + "/lblClanOnline: label \"Online: 2\"", Shown(output, 0));
			// Only the end of the rank path is matched, so these two asserts do not depend on
			// which row carries each rank.
			Assert.Contains("/rankContainer/lblRank: label \"Chieftain\"", Shown(output, 0));
			Assert.Contains(Row + "/nameContainer/lblName: label \"Rowan, 1\"", Shown(output, 0));
			Assert.Contains("/rankContainer/lblRank: label \"Recruit\"", Shown(output, 0));
			Assert.Contains(Page + "/lblEmpty: label \"You are not in a clan.\"", Shown(output, 1));
		}
	}

	[Fact]
	public void SocialPageListsSwitch()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer();
			// Four shows, one after each step of the list cycle; parts 0 to 3 are area, clan,
			// friends and group.
			string output = session.Run(OnSocialPage("show",
				"click btnNavRightArrow", "frames 30", "show",
				"click btnNavRightArrow", "frames 30", "show",
				"click btnNavRightArrow", "frames 30", "show"));
			Assert.Contains(Page + "/imgBannerArea/lbl: label \"Area\"", Shown(output, 0));
			Assert.Contains(Row + "/nameContainer/lblName: label \"Rowan, 1\"", Shown(output, 0));
			// The class label's line break is printed escaped, matched as a backslash and n.
			Assert.Contains(Row + "/classContainer/lblClass: label \"Warrior -\\nVillage\"", Shown(output, 0));
			Assert.Contains(Page + "/lblEmpty: label \"You are not in a clan.\"", Shown(output, 1));
			Assert.Contains(Page + "/lblEmpty: label \"You have not added any friends yet.\"", Shown(output, 2));
			Assert.Contains(Page + "/lblEmpty: label \"You are not in a group.\"", Shown(output, 3));
		}
	}

	[Fact]
	public void SocialNetworkPageShowsNobodySignedInAndPostsNothing()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer();
			// a device on which tweeting level-ups was turned on earlier: the level-up offers the page
			string dataDir = session.DataDir;
			// The prefs file is written before Run, so the client finds it at start. Its one line
			// sets the tweet-level key to 1, which the page later shows as chkTweetLevel on.
			Directory.CreateDirectory(dataDir);
			File.WriteAllText(Path.Combine(dataDir, "playerprefs.txt"), "i\tTWITTER_TWEET_LEVEL\t1\n");
			string net = "SocialNetworkPage/pnlMain";
			// After the back button returns to the world, the pointed click, the skill and a
			// 420-frame wait come before objNotifySocial opens the social networking page. Show 0
			// is that page and show 1 comes after the post attempt.
			string output = session.Run(OnSocialPage("click " + Page + "/btnBack", "frames 30",
				"point 783 311", "click clickableLayer", "frames 5", "click skill_rend/ImageObject", "frames 420",
				"click objNotifySocial", "frames 60", "show",
				"type " + net + "/inptPost Hello", "click " + net + "/btnPostFacebook", "frames 10", "show"));
			Assert.Contains(net + "/btnFacebook/lblFacebook: label \"Sign in to Facebook\"", Shown(output, 0));
			Assert.Contains(net + "/chkTweetLevel: toggle on", Shown(output, 0));
			// Posting without a network sign-in is refused with a message, and the typed text
			// stays in the entry.
			Assert.Contains("Please sign in to Facebook first.", Shown(output, 1));
			Assert.Contains(net + "/inptPost: input \"Hello\"", Shown(output, 1));
		}
	}

	[Fact]
	public void DuelAcceptedRunsToItsEndThenRefused()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer();
			// 335 330 is where Rowan stands on screen. Show 0 follows the duel request, show 1
			// follows an attack 90 frames later, and show 2 comes after 240 more frames. The same
			// request is then repeated for show 3.
			string output = session.Run(OnSocialPage("click " + Page + "/btnBack", "frames 30",
				"point 335 330", "click clickableLayer", "frames 10", "click btnInspect", "frames 60",
				"click ExamineHUD/pnlRight/btnDuel", "frames 30", "show", "frames 90", "click btnAttack", "frames 60", "show", "frames 240", "show",
				"point 335 330", "click clickableLayer", "frames 10", "click btnInspect", "frames 60",
				"click ExamineHUD/pnlRight/btnDuel", "frames 30", "show"));
			Assert.Contains(Said + "\"Rowan duel succeded\"", Shown(output, 0));
			// The regex accepts a timer from 0:01 to 0:09, so the duel is still running at show 1.
			Assert.Matches(Hud + "/pnlDuel/lblTimer: label \"0:0[1-9]\"", Shown(output, 1));
			// his blows fell on Rowan, not on the boar of the same id
			Assert.Matches(Hud + "/npcStatusRoot/pbNPCHealth: bar 0\\.[0-8]", Shown(output, 1));
			Assert.Contains(Hud + "/pnlDuel/lblCountdownToStart: label \"Victory!\"", Shown(output, 2));
			// A duel asked for straight after the finished one is refused while Rowan rests.
			Assert.Contains("Rowan duel failed: Rowan is resting after a duel.", Shown(output, 3));
		}
	}
}

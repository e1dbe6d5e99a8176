/*
 * Runs SurrealDORRANOLogin's coroutines against RewardsServer and checks what they leave behind.
 * RewardsServer.Profile seeds per-player values under "player/key", and Kept records each request
 * the server accepted. Each test signs a player in first. It then runs a coroutine to completion
 * with Run, or polls with RunUntil for effects that land later. Finally it checks PlayerPrefs
 * keys, static fields on SurrealDORRANOLogin, the log and the recorded requests.
 * DetermineDORRANOStatus runs before UpdateAllGifts wherever gifts depend on the player's status.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ServerRequestTests : GameTest
{
    [Fact]
    public void ChatPostReachesTheServer()
    {
        SignIn("alice");
        Run(SurrealDORRANOLogin.PostChatMessage("hello"));

        // Kept filters the recorded requests by action name, and Last takes the newest chat post.
        Assert.Equal("hello", (string)Kept("sendChat").Last()["message"]);
        Assert.Contains("Updated chat for alice", Logged());
    }

    [Fact]
    public void LookupOfListedPlayerLoadsRoundAndGender()
    {
        // Seeding "bob/CrossMy" with "2" is what later reads back as PossessionRound 2.
        RewardsServer.Profile["bob/CrossMy"] = "2";
        SignIn("bob");
        Run(SurrealDORRANOLogin.DetermineDORRANOStatus());

        Assert.True(SurrealDORRANOLogin.DORRANOPlayer);
        Assert.Equal(2, SurrealDORRANOLogin.PossessionRound);
        Assert.Equal("male", SurrealDORRANOLogin.gender);
    }

    [Fact]
    public void UnlistedPlayerGetsNoPetAndIsNoDORRANOPlayer()
    {
        SignIn("zed");
        // "zed" was never seeded as a listed player, so the award fails: nothing is saved under
        // the pet name and no request is recorded.
        Run(SurrealDORRANOLogin.AwardDORRANOPet("rat", 0f, login));
        Assert.Contains("pet award for rat failed", Logged());
        Assert.False(PlayerPrefs.HasKey("rat"));
        Assert.Empty(RewardsServer.Kept);

        Run(SurrealDORRANOLogin.DetermineDORRANOStatus());
        Assert.False(SurrealDORRANOLogin.DORRANOPlayer);
        Assert.Null(SurrealDORRANOLogin.gender);
    }

    [Fact]
    public void ProfileValueIsSetAndGotAndZeroMeansRoundZero()
    {
        SignIn("alice");
        Run(SurrealDORRANOLogin.UserProfileSet("CrossMy", "3"));
        Run(SurrealDORRANOLogin.UserProfileGet("CrossMy"));
        Assert.Equal(3, SurrealDORRANOLogin.PossessionRound);
        Assert.True(SurrealDORRANOLogin.PrestigeLevelConfirmed);

        // With the profile emptied the key is absent. Resetting the flag first proves the second
        // get sets it again and falls back to round 0.
        RewardsServer.Profile.Clear();
        SurrealDORRANOLogin.PrestigeLevelConfirmed = false;
        Run(SurrealDORRANOLogin.UserProfileGet("CrossMy"));
        Assert.Equal(0, SurrealDORRANOLogin.PossessionRound);
        Assert.True(SurrealDORRANOLogin.PrestigeLevelConfirmed);
    }

    [Fact]
    public void LevelGiftsAreAwardedOnceBeforePrestige()
    {
        SignIn("bob");
        Run(SurrealDORRANOLogin.DetermineDORRANOStatus());
        // At level 20 in round 0, one trophy and one possession are expected. RunUntil waits
        // because the possession's PlayerPrefs key appears after the coroutine returns.
        Run(SurrealDORRANOLogin.UpdateAllGifts(20, login));
        Assert.True(RunUntil(() => PlayerPrefs.HasKey("background-B01236")));

        Assert.True(PlayerPrefs.HasKey("CgkI2q6W1OkLEAIQAQ"));
        Social.Active.LoadAchievements(all => Assert.Equal(100, all.Single(a => a.id == "CgkI2q6W1OkLEAIQAQ").percentCompleted));
        Assert.Equal("cmh-1", (string)Assert.Single(Kept("awardTrophy"))["trophyCodes"]);
        Assert.Equal("background-B01236", (string)Assert.Single(Kept("awardPossession"))["possessionCode"]);

        // A repeat call for the same level must add no possession. RunFor(3f) gives any late award
        // time to arrive before the count is checked.
        Run(SurrealDORRANOLogin.UpdateAllGifts(20, login));
        EngineHost.RunFor(3f);
        Assert.Single(Kept("awardPossession"));
    }

    [Fact]
    public void PrestigeGiftsAreOneRandomPossessionPerMilestoneOncePerRound()
    {
        // Round 1 triggers the prestige path, where each milestone up to level 40 grants a random
        // possession. Each is saved under a "round.group" key, for example "1.crossheart20".
        RewardsServer.Profile["alice/CrossMy"] = "1";
        SignIn("alice");
        Run(SurrealDORRANOLogin.DetermineDORRANOStatus());
        Run(SurrealDORRANOLogin.UpdateAllGifts(40, login));
        Assert.True(RunUntil(() => PlayerPrefs.HasKey("1.crossheart20") && PlayerPrefs.HasKey("1.crossheart40")));

        Assert.Equal(new[] { "crossheart20", "crossheart40" },
            Kept("awardRandomPossession").Select(r => (string)r["possessionGroup"]).OrderBy(g => g));
        Assert.Empty(Kept("awardPossession"));

        // Within the same round the milestones are already saved, so the count stays at 2.
        Run(SurrealDORRANOLogin.UpdateAllGifts(40, login));
        EngineHost.RunFor(3f);
        Assert.Equal(2, Kept("awardRandomPossession").Length);
    }

    [Fact]
    public void HiddenLevelGivesThePuzzleAndTheBlackSwanAtRoundZero()
    {
        // Subscriber is set before the status lookup. iHiddenLevel is filled in later, so the test
        // polls until it is nonzero.
        SurrealDORRANOLogin.Subscriber = true;
        SignIn("alice");
        Run(SurrealDORRANOLogin.DetermineDORRANOStatus());
        Assert.True(RunUntil(() => SurrealDORRANOLogin.iHiddenLevel != 0));
        SurrealDORRANOLogin.LastCompletedLevel = SurrealDORRANOLogin.iHiddenLevel;

        Run(SurrealDORRANOLogin.UpdateAllGifts(1, login));
        Assert.True(RunUntil(() => PlayerPrefs.HasKey("blackswan") && PlayerPrefs.HasKey("vehicle-V02056")));
        Assert.Equal("blackswan", (string)Assert.Single(Kept("awardPet"))["pet"]);
    }

    [Fact]
    public void DirectAwardsKeepWhatWasGranted()
    {
        SignIn("alice");
        Run(SurrealDORRANOLogin.AwardDORRANOPet("guineapig", 0f, login));
        Assert.True(PlayerPrefs.HasKey("guineapig"));

        Run(SurrealDORRANOLogin.AwardPossession("cosplay-F02036", 0f, login));
        Assert.True(PlayerPrefs.HasKey("cosplay-F02036"));

        // The random possession is saved under the third argument, "sub", not under the group
        // name.
        Run(SurrealDORRANOLogin.AwardRandomPossession("crossheartsub", "sub", 0f, login));
        Assert.True(PlayerPrefs.HasKey("sub"));

        // An unknown group saves nothing and logs the failure.
        Run(SurrealDORRANOLogin.AwardRandomPossession("nogroup", "none", 0f, login));
        Assert.False(PlayerPrefs.HasKey("none"));
        Assert.Contains("failed to grant possession nogroup", Logged());

        // The first post is started without waiting and the second is run to completion. Both
        // requests are recorded, in that order.
        login.StartCoroutine(SurrealDORRANOLogin.PostTrophies("cmh-1", 0f));
        Run(SurrealDORRANOLogin.PostTrophies("cmh-2", 0f));
        Assert.Equal(new[] { "cmh-1", "cmh-2" }, Kept("awardTrophy").Select(r => (string)r["trophyCodes"]));

        // The chat posts come in after the awards finish, so the test waits until three have been
        // recorded.
        Assert.True(RunUntil(() => Kept("sendChat").Length == 3));
        Assert.Contains(Kept("sendChat"), chat => ((string)chat["message"]).StartsWith("earned a trophy and a new gift"));
        Assert.Contains(Kept("sendChat"), chat => Regex.IsMatch((string)chat["message"], "^earned a (Secret Garden Foreground|Starlit Sky Background) for"));
    }

    [Fact]
    public void AdvanceRoundRaisesTheRoundReadNext()
    {
        SignIn("bob");
        Run(SurrealDORRANOLogin.UserProfileSet("CrossMy", "1"));

        // Starting the coroutine directly lets the test see ResettingLevels set before it
        // completes.
        login.StartCoroutine(SurrealDORRANOLogin.AdvanceRound());
        Assert.True(SurrealDORRANOLogin.ResettingLevels);
        Assert.True(RunUntil(() => !SurrealDORRANOLogin.ResettingLevels));
        Assert.Contains("resetting the levels", Logged());

        // The round read after advancing is one more than the stored 1.
        Run(SurrealDORRANOLogin.UserProfileGet("CrossMy"));
        Assert.Equal(2, SurrealDORRANOLogin.PossessionRound);
    }

    [Fact]
    public void ServerDownIsLoggedAndClearsThePostingFlags()
    {
        SignIn("alice");
        // Binding to port 0 picks a free port, and stopping the listener leaves nothing there.
        // Every request routed through that proxy then fails to connect.
        IWebProxy server = HttpClient.DefaultProxy;
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
        closed.Stop();
        try
        {
            // Clearing the record first means the final Empty check covers only these three calls.
            RewardsServer.Kept.Clear();
            Run(SurrealDORRANOLogin.PostChatMessage("hello"));
            Run(SurrealDORRANOLogin.PostTrophies("cmh-1", 0f));
            Run(SurrealDORRANOLogin.UserProfileGet("CrossMy"));
        }
        finally { HttpClient.DefaultProxy = server; }

        // Each failed request is logged and its posting flag is cleared, so later posts are not
        // blocked. PrestigeLevelConfirmed stays false because the get never succeeded.
        Assert.Contains("www error code was", Logged());
        Assert.False(SurrealDORRANOLogin.InChatPosting);
        Assert.False(SurrealDORRANOLogin.InTrophyPosting);
        Assert.False(SurrealDORRANOLogin.PrestigeLevelConfirmed);
        Assert.Empty(RewardsServer.Kept);
    }
}

/*
 * Tests how SurrealDORRANOLogin starts up when run on EngineHost with the RewardsServer and
 * PlayGamesPlatform classes. Signing in must list and reveal the achievements and post one
 * start-up chat, while an empty player name leaves the game unauthenticated and sends the server
 * nothing. The daily hidden level stays 0 until Subscriber is set, is then stored under today's
 * date in PlayerPrefs and reused on later sign-ins, except that the chesstest player gets 1.
 * UpdateAllGifts must switch on the prestige control at level 100 but not at 99.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartUpSignInListsAndRevealsAchievementsAndPostsTheChat()
    {
        SignIn("alice");

        Assert.True(SurrealDORRANOLogin.GooglePlayAuthenticated);
        Assert.Contains("name is alice", Logged());
        // One match for each achievement that PlayGamesPlatform lists.
        Assert.Equal(5, Regex.Matches(Logged(), "achieven: Level").Count);
        Assert.Contains("achievement revealed with True", Logged());
        Assert.Equal(" started Cross My Heart adventure", (string)Assert.Single(Kept("sendChat"))["message"]);
    }

    [Fact]
    public void StartUpWithoutPlayerIsNotAuthenticated()
    {
        SignIn("");
        EngineHost.RunFor(2f);

        Assert.Contains("Not sure if authenticated", Logged());
        Assert.False(SurrealDORRANOLogin.GooglePlayAuthenticated);
        Assert.Empty(RewardsServer.Kept);
    }

    [Fact]
    public void DailyHiddenLevelWaitsForSubscriberThenIsKeptAndReused()
    {
        string today = DateTime.Now.ToString("MMddyyyy");
        SignIn("alice");
        EngineHost.RunFor(1f);
        Assert.Equal(0, SurrealDORRANOLogin.iHiddenLevel);
        Assert.False(PlayerPrefs.HasKey(today));

        SurrealDORRANOLogin.Subscriber = true;
        Assert.True(RunUntil(() => SurrealDORRANOLogin.iHiddenLevel != 0));
        Assert.InRange(SurrealDORRANOLogin.iHiddenLevel, 1, 100);
        Assert.Equal(SurrealDORRANOLogin.iHiddenLevel, PlayerPrefs.GetInt(today));

        // Overwriting today's key shows that the next sign-in reads the stored level instead of
        // drawing a new one.
        PlayerPrefs.SetInt(today, 77);
        SignIn("bob");
        Assert.True(RunUntil(() => SurrealDORRANOLogin.iHiddenLevel == 77));

        SignIn("chesstest");
        Assert.True(RunUntil(() => SurrealDORRANOLogin.iHiddenLevel == 1));
    }

    [Fact]
    public void PrestigeUnlocksAtLevel100Only()
    {
        SignIn("alice");
        GameObject control = new GameObject("prestige");
        control.SetActive(false);
        new GameObject("level").AddComponent<PrestigeSetter>().PrestigeControl = control;
        SurrealDORRANOLogin.gender = "female";
        SurrealDORRANOLogin.PossessionRound = 1;
        SurrealDORRANOLogin.DORRANOPlayer = false;

        Run(SurrealDORRANOLogin.UpdateAllGifts(99, login));
        Assert.False(control.activeSelf);

        Run(SurrealDORRANOLogin.UpdateAllGifts(100, login));
        Assert.True(control.activeSelf);
    }
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

/// <summary>Starts the rewards server stand-in on a loopback port, where api.rewards.example is sent.</summary>
public class ServerFixture : IDisposable
{
    readonly WebApplication server = RewardsServer.Build(new[] { "--urls", "http://127.0.0.1:0" });

    public ServerFixture()
    {
        server.StartAsync().Wait();
        HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
    }

    public void Dispose() { server.StopAsync().Wait(); }
}

[CollectionDefinition("game", DisableParallelization = true)]
public class GameCollection : ICollectionFixture<ServerFixture> { }

/// <summary>Each test starts from a fresh scene, empty PlayerPrefs, an empty server and the game's first statics.</summary>
[Collection("game")]
public abstract class GameTest
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console;
    protected SurrealDORRANOLogin login;

    protected GameTest()
    {
        EngineHost.Reset();
        PlayerPrefs.DeleteAll();
        RewardsServer.Kept.Clear();
        RewardsServer.Profile.Clear();
        SurrealDORRANOLogin.DORRANOPlayer = true;
        SurrealDORRANOLogin.GooglePlayAuthenticated = false;
        SurrealDORRANOLogin.Subscriber = false;
        SurrealDORRANOLogin.iHiddenLevel = 0;
        SurrealDORRANOLogin.LastCompletedLevel = -1;
        SurrealDORRANOLogin.PossessionRound = 0;
        SurrealDORRANOLogin.PrestigeLevelConfirmed = false;
        SurrealDORRANOLogin.gender = null;
        console = TextWriter.Synchronized(log);
        Console.SetOut(console);
    }

    protected string Logged()
    {
        lock (console) { return log.ToString(); }
    }

    /// <summary>The scene starts with SurrealDORRANOLogin, signed in as the player; runs until the start-up chat is answered.</summary>
    protected void SignIn(string player)
    {
        Environment.SetEnvironmentVariable("PLAY_GAMES_USER", player);
        login = new GameObject("login").AddComponent<SurrealDORRANOLogin>();
        Assert.True(EngineHost.RunUntil(() => Logged().Contains("chat for " + player) || Logged().Contains("Not sure"), 10f));
    }

    /// <summary>Starts the coroutine as the game's scripts do and runs frames until it has ended.</summary>
    protected void Run(IEnumerator coroutine)
    {
        bool done = false;
        login.StartCoroutine(Then(coroutine, () => done = true));
        Assert.True(EngineHost.RunUntil(() => done, 20f));
    }

    static IEnumerator Then(IEnumerator coroutine, Action done)
    {
        yield return coroutine;
        done();
    }

    protected static JsonObject[] Kept(string route)
    {
        return RewardsServer.Kept.Where(k => k.Route == route).Select(k => k.Request).ToArray();
    }

    protected static bool RunUntil(Func<bool> done) { return EngineHost.RunUntil(done, 30f); }
}

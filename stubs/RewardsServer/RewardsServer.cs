// Stand-in of the game's rewards server: not the real server. It serves the routes that SurrealDORRANOLogin
// calls, reads its players and possession groups from players.tsv and possessions.tsv beside it, decrypts
// each POST body with the client's key, keeps what it is given in memory and prints one line a request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class RewardsServer
{
    const string ClientKey = "ENCRYPTION_KEY_PLACEHOLDER";

    static readonly string[][] players = Read("players.tsv");       // Google Play name, screen name, gender
    static readonly string[][] possessions = Read("possessions.tsv"); // group, code, description

    /// <summary>What the server was given: each request's route and its decrypted body.</summary>
    public static readonly ConcurrentQueue<(string Route, JsonObject Request)> Kept = new ConcurrentQueue<(string, JsonObject)>();
    /// <summary>Profile values by "player/key".</summary>
    public static readonly ConcurrentDictionary<string, string> Profile = new ConcurrentDictionary<string, string>();

    public static void Main(string[] args) { Build(args).Run(); }

    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        WebApplication app = builder.Build();
        app.MapGet("/rewards/screenNameFromGPN/{name}", (string name) =>
        {
            string[] player = Player(name);
            JsonObject answer = player == null ? new JsonObject { ["result"] = "not found" }
                : new JsonObject { ["result"] = "success", ["screenName"] = player[1], ["gender"] = player[2] };
            return Answer("screenNameFromGPN/" + name, name, answer);
        });
        app.MapPost("/rewards/{route}", async (string route, HttpRequest http) =>
        {
            string form = await new StreamReader(http.Body).ReadToEndAsync();
            using TripleDES des = TripleDES.Create();
            des.Key = MD5.HashData(Encoding.UTF8.GetBytes(ClientKey));
            des.Mode = CipherMode.ECB;
            byte[] body = Convert.FromBase64String(WebUtility.UrlDecode(form));
            byte[] plain = des.CreateDecryptor().TransformFinalBlock(body, 0, body.Length);
            JsonObject request = JsonNode.Parse(plain).AsObject();
            string player = (string)request["deviceID"];
            if (Player(player) == null)
            { return Answer(route, request.ToJsonString(), new JsonObject { ["result"] = "user not found" }); }
            JsonObject answer = new JsonObject { ["result"] = "success" };
            switch (route)
            {
                case "sendChat":
                case "awardTrophy":
                case "awardPet":
                case "awardPossession":
                    break;
                case "awardRandomPossession":
                    string group = (string)request["possessionGroup"];
                    string[][] inGroup = possessions.Where(p => p[0] == group).ToArray();
                    if (inGroup.Length == 0)
                    {
                        answer["result"] = "possession group not found";
                        return Answer(route, request.ToJsonString(), answer);
                    }
                    string[] possession = inGroup[Random.Shared.Next(inGroup.Length)];
                    answer["possessionGroup"] = group;
                    answer["possessionCode"] = possession[1];
                    answer["possessionDescription"] = possession[2];
                    break;
                case "userProfileSet":
                    Profile[player + "/" + request["key"]] = (string)request["value"];
                    break;
                case "userProfileGet":
                    answer["key"] = (string)request["key"];
                    answer["value"] = Profile.GetValueOrDefault(player + "/" + request["key"], "0");
                    break;
                case "mprAdvanceRound":
                    Profile.AddOrUpdate(player + "/CrossMy", "1", (key, round) => (int.Parse(round) + 1).ToString());
                    break;
                default:
                    return Results.NotFound();
            }
            Kept.Enqueue((route, request));
            return Answer(route, request.ToJsonString(), answer);
        });
        return app;
    }

    static string[] Player(string googlePlayName) { return players.FirstOrDefault(p => p[0] == googlePlayName); }

    static IResult Answer(string route, string got, JsonObject answer)
    {
        Console.WriteLine(route + " got " + got + " answered " + answer.ToJsonString());
        return Results.Text(answer.ToJsonString(), "application/json");
    }

    static string[][] Read(string file)
    {
        return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, file)).Select(line => line.Split('\t')).ToArray();
    }
}

// Stand-in of the Google Play Games plug-in (a sign-in service): not the plug-in. The signed-in player is the
// one named by the setting PLAY_GAMES_USER; sign-in fails when it is unset or empty. The game's achievements
// are this file's data, at 0% when the program starts; progress is kept while the program runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        class Achievement : IAchievementDescription, IAchievement
        {
            public string id { get; set; }
            public string title { get; set; }
            public double percentCompleted { get; set; }
        }

        static readonly Achievement[] achievements =
        {
            new Achievement { id = "CgkI2q6W1OkLEAIQAQ", title = "Level 20" },
            new Achievement { id = "CgkI2q6W1OkLEAIQAg", title = "Level 40" },
            new Achievement { id = "CgkI2q6W1OkLEAIQAw", title = "Level 60" },
            new Achievement { id = "CgkI2q6W1OkLEAIQBA", title = "Level 80" },
            new Achievement { id = "CgkI2q6W1OkLEAIQBQ", title = "Level 100" },
        };

        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get; private set; }

        public string userName { get; private set; } = string.Empty;
        public ILocalUser localUser { get { return this; } }

        /// <summary>
        /// The configuration is ignored in this stub, unlike the plug-in, which builds its client
        /// from it.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Instance = new PlayGamesPlatform(); }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void Authenticate(Action<bool> callback)
        {
            userName = Environment.GetEnvironmentVariable("PLAY_GAMES_USER") ?? string.Empty;
            callback(userName != string.Empty);
        }

        /// <summary>
        /// Only the highest percentage reported is kept and the callback runs at once, unlike the
        /// plug-in, which reveals an achievement on 0, unlocks it on 100 and calls back when the
        /// service answers.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Achievement achievement = achievements.FirstOrDefault(a => a.id == achievementID);
            if (achievement != null)
            { achievement.percentCompleted = Math.Max(achievement.percentCompleted, progress); }
            callback(achievement != null);
        }

        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { callback(achievements.ToArray<IAchievementDescription>()); }

        public void LoadAchievements(Action<IAchievement[]> callback) { callback(achievements.ToArray<IAchievement>()); }
    }
}

namespace GooglePlayGames.OurUtils
{
    public class PlayGamesHelperObject : MonoBehaviour
    {
        static PlayGamesHelperObject instance;

        /// <summary>Runs the action on the loop's next frame.</summary>
        public static void RunOnGameThread(Action action)
        {
            if (instance == null)
            { instance = new GameObject("PlayGamesHelperObject").AddComponent<PlayGamesHelperObject>(); }
            instance.StartCoroutine(NextFrame(action));
        }

        static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }
    }
}

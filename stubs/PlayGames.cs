// Stand-in for the Google Play Games sign-in service, written for this project: sign-in succeeds for a
// local player; reports are kept per id (for tests to read) and logged; the UI calls log what they would show.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi {
    public class PlayGamesClientConfiguration {
        public class Builder {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames {
    public class PlayGamesPlatform : ISocialPlatform {
        class LocalUser : ILocalUser {
            public bool authenticated { get; set; }
            /// <summary>
            /// Sign-in always succeeds here and the callback always gets true, unlike the real
            /// service, where sign-in can fail or be cancelled by the player.
            /// </summary>
            public void Authenticate(Action<bool> callback) {
                authenticated = true;
                Debug.Log("PlayGames: signed in");
                callback?.Invoke(true);
            }
        }

        static PlayGamesPlatform instance;
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();

        readonly LocalUser user = new LocalUser();
        public readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        public readonly Dictionary<string, long> scores = new Dictionary<string, long>();

        public ILocalUser localUser => user;

        // A fresh platform, signed out and with no reports.
        public static void InitializeInstance(PlayGamesClientConfiguration config) => instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate() {
            Social.Active = Instance;
            return Instance;
        }

        void Report(string what, Action<bool> callback) {
            Debug.Log("PlayGames: " + what + (user.authenticated ? "" : " refused (signed out)"));
            callback?.Invoke(user.authenticated);
        }

        /// <summary>
        /// Steps are only logged and never added to progress in this stub, whereas the real service
        /// advances the achievement by them.
        /// </summary>
        public void IncrementAchievement(string id, int steps, Action<bool> callback) {
            Report("increment " + id + " by " + steps, callback);
        }

        public void ReportProgress(string id, double value, Action<bool> callback) {
            if (user.authenticated) progress[id] = Math.Max(value, progress.TryGetValue(id, out double p) ? p : 0);
            Report("progress " + id + " " + value, callback);
        }

        // The leaderboard keeps the best score.
        public void ReportScore(long score, string board, Action<bool> callback) {
            if (user.authenticated) scores[board] = Math.Max(score, scores.TryGetValue(board, out long b) ? b : long.MinValue);
            Report("score " + score + " on " + board, callback);
        }

        public void ShowLeaderboardUI(string id) => Debug.Log("PlayGames: shows leaderboard " + id);

        public void ShowAchievementsUI() => Debug.Log("PlayGames: shows achievements");

        public void SignOut() {
            user.authenticated = false;
            Debug.Log("PlayGames: signed out");
        }
    }
}

// Stand-in for the engine's Social API, written for this project: it hands every call to Social.Active,
// which a sign-in service (here the Play Games stand-in) sets.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface ILocalUser {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
    }
}

namespace UnityEngine {
    public static class Social {
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser => Active?.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            if (Active != null) Active.ReportProgress(achievementID, progress, callback);
            else callback?.Invoke(false);
        }

        public static void ReportScore(long score, string board, Action<bool> callback) {
            if (Active != null) Active.ReportScore(score, board, callback);
            else callback?.Invoke(false);
        }
    }
}

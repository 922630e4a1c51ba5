/// <summary>
/// Play Games achievement and leaderboard ids (placeholders; the real ones come from the Play Console).
/// </summary>
public static class GPGSIds
{
    public const string achievement_car_destroyer = "achievement_car_destroyer";
    public const string achievement_pro_telolet = "achievement_pro_telolet";
    public const string achievement_secret_skill = "achievement_secret_skill";
    public const string achievement_air_traveller = "achievement_air_traveller";
    public const string achievement_nice_drive = "achievement_nice_drive";
    public const string achievement_just_gotta_have_more = "achievement_just_gotta_have_more";
    public const string achievement_its_worth_the_wait = "achievement_its_worth_the_wait";
    public const string leaderboard_high_score = "leaderboard_high_score";
}

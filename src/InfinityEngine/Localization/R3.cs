/*
 * Gathers localization keys into one static catalog. The nested strings class pairs a single
 * comma-separated Names constant with one public static ISIString field per key, each built from
 * the key text it is named after. Names lists the keys in the same order as the fields are
 * declared, so splitting it on commas gives the keys field by field. The compiler never checks
 * that the two agree: a key exists only as text in Names and as the constructor argument, so both
 * must be edited together. The audios and sprites classes follow the same shape with a Names
 * constant and declare no fields.
 */
namespace InfinityEngine.Localization
{
    /// <summary>
    /// Has no members of its own and only scopes the three nested classes, so every key is reached
    /// through a path such as R3.strings.settings. Being static, it cannot be instantiated or
    /// passed around as an object.
    /// </summary>
    public static class R3
    {

        /// <summary>
        /// Holds the text keys. All fields are static initializers, so C# runs them in textual
        /// order, settings first and xp_booster_already_active last, at or before the first read of
        /// any field. Because they are plain static fields rather than const, each read returns the
        /// object built during that initialization. Adding a key means appending its name to Names
        /// and declaring a matching field in the same relative position, so the two sequences stay
        /// parallel.
        /// </summary>
        public static class strings
        {
            /// <summary>
            /// Because this is a const, the compiler copies its text into every assembly that reads
            /// it. Reading it does not run the static field initializers of this class, and a
            /// change here reaches other assemblies only when they are rebuilt. Entries are
            /// separated by bare commas with no spaces, so a plain split on ',' yields exact keys.
            /// For example, the first three pieces are "settings", "language" and "sound", which
            /// match the first three fields below. A stray space after a comma would become part of
            /// the next key.
            /// </summary>
            public const string Names = "settings,language,sound,notification,vibration,ON,OFF,OK,CANCEL,RETRY,ERROR,Yes,No,active,inactive,unavailable,decline,not_now,CONNECTION_ERROR,QUIT,confirm_exit,collect,fb_bonus_msg,bad_luck,guest_login,google_play,game_center,facebook,fb_bonus,fb_login,fb_logout,fb_reqd_title,fb_reqd_message,like_us,rate_us,Reconnecting,privacy_policy,player,player_info,stat_player_id,stat_total_earn,stat_gem,stat_gold,stat_games_played,stat_games_won,stat_win_rate,stat_2_player_win,stat_4_player_win,stat_tem_win,stat_win_streak,enter_name,SELECT_VARIATION,Classic,Master,Quick,game_rules,rule_classic,rule_master,rule_quick,rule_team,CLASSIC,MASTER,QUICK,TEAM,CHOOSE_BET,TEAM_PLAY,PLAYER_INFO,bet_amount,join,WIN,win_amount,RANK_1,RANK_2,Variation,Team_Up,GAME_RULES,Resume,Exit_to_lobby,msg_private,private_table_heading,private_table_placeholder,shareCodeTitle,TableCode,ShareVia,privatecode_share_subject,privatecode_share_message,custom_chat_placeholder,P2,P3,P4,PLAY,BACK,mode_title,mode_vs,mode_team,mode_4_players,mode_private,mode_offline,mode_computer,mode_online,mode_local,LEAGUE,friends,lucky_dice,daily_bonus,lucky_spin,free_coins,free_gold,free_gems,lobby,share,link_share_message,select_share_app,congratulation,loading,loading_settings,loading_config,logging_in,thank_you,purchase_msg,purchase_fail,gold,gems,xp_booster,SPIN,BUY_SPIN,spin_msg,spin_buy_msg,level_up,level_up_msg,challenge,add,Invite_Friends,invite,fb_custom_invite_title,fb_custom_invite_message,fb_custom_invite_error_message,fb_custom_invite_success_message,search_friends,no_friends,getting_friends,connect_with_facbook,play_with_friends,shop,hot,multiplier_percent,popular,INFORMATION,xp_booster_active_label,xp_booster_time_label,xp_boost_how,xp_boost_details,maintenance_title,maintenance,err_generic,err_app_invalid_id,err_app_old_version,free_gold_ttl,ad_reward_msg,ad_reward_fail_msg,rate_title_android,rate_title_ios,rate_message_android,rate_message_ios,rate_thanks_title,rate_thanks_message,later,sure,ch_hi,ch_hello,ch_gg,ch_sad,ch_wp,ch_nice,ch_lucky,ch_fast,ch_eatu,auto_notif_message,auto_notif_title,auto_notif_join_message,join_table_message,auto_notif_invite_ttl,notif_invite_ttl,right_now,second_ago,seconds_ago,minute_ago,minutes_ago,hour_ago,hours_ago,yesterday,days_ago,month_ago,months_ago,year_ago,years_ago,table_full,table_not_found,table_kick_inactive,insufficient_funds_ttl,insufficient_funds_message,buy_gold,medalBronze,medalSilver,medalGold,medalElite,medalDiamond,medalKing,medalScreenTitle,medalScreenHeadding,medalScreenSubHeadding,medalUnlockInfo,medalFirstInfo,searching,searching_for_players,setting_up_game,ref_inventory_error,spin_error,login_error,nickname_change_error,avatar_change_error,langugae_download_error,connect_to_game_error,xp_booster_already_active";
            /// <summary>
            /// Each field passes its own name as the key text. That match is a convention the
            /// compiler does not enforce, so renaming a field leaves its key unchanged unless the
            /// string argument is edited too.
            /// </summary>
            public static ISIString settings = new ISIString("settings");
            public static ISIString language = new ISIString("language");
            public static ISIString sound = new ISIString("sound");
            public static ISIString notification = new ISIString("notification");
            public static ISIString vibration = new ISIString("vibration");
            /// <summary>
            /// Keys keep the exact case of their field names, here all capitals, so ON and OFF are
            /// separate keys from any lower-case spelling.
            /// </summary>
            public static ISIString ON = new ISIString("ON");
            public static ISIString OFF = new ISIString("OFF");
            public static ISIString OK = new ISIString("OK");
            public static ISIString CANCEL = new ISIString("CANCEL");
            public static ISIString RETRY = new ISIString("RETRY");
            public static ISIString ERROR = new ISIString("ERROR");
            /// <summary>
            /// Mixed-case keys such as Yes and No are stored with a capital first letter, in both
            /// Names and the constructor argument.
            /// </summary>
            public static ISIString Yes = new ISIString("Yes");
            public static ISIString No = new ISIString("No");
            public static ISIString active = new ISIString("active");
            public static ISIString inactive = new ISIString("inactive");
            public static ISIString unavailable = new ISIString("unavailable");
            public static ISIString decline = new ISIString("decline");
            public static ISIString not_now = new ISIString("not_now");
            /// <summary>
            /// Capitalised and lower-case keys sit side by side in one list. Nothing here
            /// normalises case, so the spelling of each entry is the key itself.
            /// </summary>
            public static ISIString CONNECTION_ERROR = new ISIString("CONNECTION_ERROR");
            public static ISIString QUIT = new ISIString("QUIT");
            public static ISIString confirm_exit = new ISIString("confirm_exit");
            public static ISIString collect = new ISIString("collect");
            public static ISIString fb_bonus_msg = new ISIString("fb_bonus_msg");
            public static ISIString bad_luck = new ISIString("bad_luck");
            public static ISIString guest_login = new ISIString("guest_login");
            public static ISIString google_play = new ISIString("google_play");
            public static ISIString game_center = new ISIString("game_center");
            /// <summary>
            /// The Facebook-related keys share the fb_ prefix, apart from facebook itself. The
            /// prefix is only part of the key text and groups nothing in code.
            /// </summary>
            public static ISIString facebook = new ISIString("facebook");
            public static ISIString fb_bonus = new ISIString("fb_bonus");
            public static ISIString fb_login = new ISIString("fb_login");
            public static ISIString fb_logout = new ISIString("fb_logout");
            public static ISIString fb_reqd_title = new ISIString("fb_reqd_title");
            public static ISIString fb_reqd_message = new ISIString("fb_reqd_message");
            public static ISIString like_us = new ISIString("like_us");
            public static ISIString rate_us = new ISIString("rate_us");
            public static ISIString Reconnecting = new ISIString("Reconnecting");
            public static ISIString privacy_policy = new ISIString("privacy_policy");
            public static ISIString player = new ISIString("player");
            public static ISIString player_info = new ISIString("player_info");
            public static ISIString stat_player_id = new ISIString("stat_player_id");
            public static ISIString stat_total_earn = new ISIString("stat_total_earn");
            public static ISIString stat_gem = new ISIString("stat_gem");
            public static ISIString stat_gold = new ISIString("stat_gold");
            public static ISIString stat_games_played = new ISIString("stat_games_played");
            public static ISIString stat_games_won = new ISIString("stat_games_won");
            public static ISIString stat_win_rate = new ISIString("stat_win_rate");
            public static ISIString stat_2_player_win = new ISIString("stat_2_player_win");
            public static ISIString stat_4_player_win = new ISIString("stat_4_player_win");
            /// <summary>
            /// The key text is stat_tem_win, spelled as shown. Any lookup table this feeds must use
            /// the same spelling, because changing it on one side only would leave the two out of
            /// step.
            /// </summary>
            public static ISIString stat_tem_win = new ISIString("stat_tem_win");
            public static ISIString stat_win_streak = new ISIString("stat_win_streak");
            public static ISIString enter_name = new ISIString("enter_name");
            public static ISIString SELECT_VARIATION = new ISIString("SELECT_VARIATION");
            /// <summary>
            /// Classic here and CLASSIC further down are two distinct keys that differ only by
            /// case. Both appear separately in Names, so any consumer that compared keys without
            /// regard to case would merge them into one.
            /// </summary>
            public static ISIString Classic = new ISIString("Classic");
            public static ISIString Master = new ISIString("Master");
            public static ISIString Quick = new ISIString("Quick");
            /// <summary>
            /// game_rules and GAME_RULES are likewise two separate keys, each with its own field
            /// and its own Names entry.
            /// </summary>
            public static ISIString game_rules = new ISIString("game_rules");
            public static ISIString rule_classic = new ISIString("rule_classic");
            public static ISIString rule_master = new ISIString("rule_master");
            public static ISIString rule_quick = new ISIString("rule_quick");
            public static ISIString rule_team = new ISIString("rule_team");
            /// <summary>
            /// This all-capitals group (CLASSIC, MASTER, QUICK, TEAM) stands apart from the
            /// mixed-case Classic, Master and Quick above it. Each of the seven has its own field.
            /// </summary>
            public static ISIString CLASSIC = new ISIString("CLASSIC");
            public static ISIString MASTER = new ISIString("MASTER");
            public static ISIString QUICK = new ISIString("QUICK");
            public static ISIString TEAM = new ISIString("TEAM");
            public static ISIString CHOOSE_BET = new ISIString("CHOOSE_BET");
            public static ISIString TEAM_PLAY = new ISIString("TEAM_PLAY");
            /// <summary>
            /// PLAYER_INFO differs from player_info only by case and is kept as a separate key.
            /// </summary>
            public static ISIString PLAYER_INFO = new ISIString("PLAYER_INFO");
            public static ISIString bet_amount = new ISIString("bet_amount");
            public static ISIString join = new ISIString("join");
            public static ISIString WIN = new ISIString("WIN");
            public static ISIString win_amount = new ISIString("win_amount");
            /// <summary>
            /// RANK_1 and RANK_2 are fixed keys, one per rank. Nothing here builds a key from a
            /// number, so any further rank would need its own entry and field.
            /// </summary>
            public static ISIString RANK_1 = new ISIString("RANK_1");
            public static ISIString RANK_2 = new ISIString("RANK_2");
            public static ISIString Variation = new ISIString("Variation");
            public static ISIString Team_Up = new ISIString("Team_Up");
            public static ISIString GAME_RULES = new ISIString("GAME_RULES");
            public static ISIString Resume = new ISIString("Resume");
            public static ISIString Exit_to_lobby = new ISIString("Exit_to_lobby");
            public static ISIString msg_private = new ISIString("msg_private");
            public static ISIString private_table_heading = new ISIString("private_table_heading");
            public static ISIString private_table_placeholder = new ISIString("private_table_placeholder");
            /// <summary>
            /// The camel-case keys shareCodeTitle, TableCode and ShareVia use a different naming
            /// style from their snake_case neighbours. The key text still matches each field name
            /// character for character.
            /// </summary>
            public static ISIString shareCodeTitle = new ISIString("shareCodeTitle");
            public static ISIString TableCode = new ISIString("TableCode");
            public static ISIString ShareVia = new ISIString("ShareVia");
            public static ISIString privatecode_share_subject = new ISIString("privatecode_share_subject");
            public static ISIString privatecode_share_message = new ISIString("privatecode_share_message");
            public static ISIString custom_chat_placeholder = new ISIString("custom_chat_placeholder");
            /// <summary>
            /// P2, P3 and P4 start at 2 and appear in that order in Names as well. There is no P1
            /// key in this class.
            /// </summary>
            public static ISIString P2 = new ISIString("P2");
            public static ISIString P3 = new ISIString("P3");
            public static ISIString P4 = new ISIString("P4");
            public static ISIString PLAY = new ISIString("PLAY");
            public static ISIString BACK = new ISIString("BACK");
            /// <summary>
            /// The mode_ keys are grouped only by their shared prefix. Their order in Names follows
            /// their order here.
            /// </summary>
            public static ISIString mode_title = new ISIString("mode_title");
            public static ISIString mode_vs = new ISIString("mode_vs");
            public static ISIString mode_team = new ISIString("mode_team");
            public static ISIString mode_4_players = new ISIString("mode_4_players");
            public static ISIString mode_private = new ISIString("mode_private");
            public static ISIString mode_offline = new ISIString("mode_offline");
            public static ISIString mode_computer = new ISIString("mode_computer");
            public static ISIString mode_online = new ISIString("mode_online");
            public static ISIString mode_local = new ISIString("mode_local");
            public static ISIString LEAGUE = new ISIString("LEAGUE");
            public static ISIString friends = new ISIString("friends");
            public static ISIString lucky_dice = new ISIString("lucky_dice");
            public static ISIString daily_bonus = new ISIString("daily_bonus");
            public static ISIString lucky_spin = new ISIString("lucky_spin");
            public static ISIString free_coins = new ISIString("free_coins");
            public static ISIString free_gold = new ISIString("free_gold");
            public static ISIString free_gems = new ISIString("free_gems");
            public static ISIString lobby = new ISIString("lobby");
            public static ISIString share = new ISIString("share");
            public static ISIString link_share_message = new ISIString("link_share_message");
            public static ISIString select_share_app = new ISIString("select_share_app");
            public static ISIString congratulation = new ISIString("congratulation");
            public static ISIString loading = new ISIString("loading");
            public static ISIString loading_settings = new ISIString("loading_settings");
            public static ISIString loading_config = new ISIString("loading_config");
            public static ISIString logging_in = new ISIString("logging_in");
            public static ISIString thank_you = new ISIString("thank_you");
            public static ISIString purchase_msg = new ISIString("purchase_msg");
            public static ISIString purchase_fail = new ISIString("purchase_fail");
            public static ISIString gold = new ISIString("gold");
            public static ISIString gems = new ISIString("gems");
            /// <summary>
            /// xp_booster appears here, and the related keys xp_booster_active_label,
            /// xp_booster_time_label, xp_boost_how, xp_boost_details and xp_booster_already_active
            /// appear later as separate entries. Some use the shorter xp_boost_ prefix, so a prefix
            /// search for xp_booster would not find all of them.
            /// </summary>
            public static ISIString xp_booster = new ISIString("xp_booster");
            public static ISIString SPIN = new ISIString("SPIN");
            public static ISIString BUY_SPIN = new ISIString("BUY_SPIN");
            public static ISIString spin_msg = new ISIString("spin_msg");
            public static ISIString spin_buy_msg = new ISIString("spin_buy_msg");
            public static ISIString level_up = new ISIString("level_up");
            public static ISIString level_up_msg = new ISIString("level_up_msg");
            public static ISIString challenge = new ISIString("challenge");
            public static ISIString add = new ISIString("add");
            public static ISIString Invite_Friends = new ISIString("Invite_Friends");
            public static ISIString invite = new ISIString("invite");
            public static ISIString fb_custom_invite_title = new ISIString("fb_custom_invite_title");
            public static ISIString fb_custom_invite_message = new ISIString("fb_custom_invite_message");
            public static ISIString fb_custom_invite_error_message = new ISIString("fb_custom_invite_error_message");
            public static ISIString fb_custom_invite_success_message = new ISIString("fb_custom_invite_success_message");
            public static ISIString search_friends = new ISIString("search_friends");
            public static ISIString no_friends = new ISIString("no_friends");
            public static ISIString getting_friends = new ISIString("getting_friends");
            /// <summary>
            /// The key is spelled connect_with_facbook, and that exact text is what Names and the
            /// constructor carry.
            /// </summary>
            public static ISIString connect_with_facbook = new ISIString("connect_with_facbook");
            public static ISIString play_with_friends = new ISIString("play_with_friends");
            public static ISIString shop = new ISIString("shop");
            public static ISIString hot = new ISIString("hot");
            public static ISIString multiplier_percent = new ISIString("multiplier_percent");
            public static ISIString popular = new ISIString("popular");
            public static ISIString INFORMATION = new ISIString("INFORMATION");
            public static ISIString xp_booster_active_label = new ISIString("xp_booster_active_label");
            public static ISIString xp_booster_time_label = new ISIString("xp_booster_time_label");
            public static ISIString xp_boost_how = new ISIString("xp_boost_how");
            public static ISIString xp_boost_details = new ISIString("xp_boost_details");
            public static ISIString maintenance_title = new ISIString("maintenance_title");
            public static ISIString maintenance = new ISIString("maintenance");
            /// <summary>
            /// The three err_ keys are separate entries. Nothing here maps error conditions to
            /// keys, so that choice is made by the code that reads these fields.
            /// </summary>
            public static ISIString err_generic = new ISIString("err_generic");
            public static ISIString err_app_invalid_id = new ISIString("err_app_invalid_id");
            public static ISIString err_app_old_version = new ISIString("err_app_old_version");
            public static ISIString free_gold_ttl = new ISIString("free_gold_ttl");
            public static ISIString ad_reward_msg = new ISIString("ad_reward_msg");
            public static ISIString ad_reward_fail_msg = new ISIString("ad_reward_fail_msg");
            /// <summary>
            /// Android and iOS variants exist as parallel keys for title and message. Both are
            /// always initialised, because picking the platform is not done here.
            /// </summary>
            public static ISIString rate_title_android = new ISIString("rate_title_android");
            public static ISIString rate_title_ios = new ISIString("rate_title_ios");
            public static ISIString rate_message_android = new ISIString("rate_message_android");
            public static ISIString rate_message_ios = new ISIString("rate_message_ios");
            public static ISIString rate_thanks_title = new ISIString("rate_thanks_title");
            public static ISIString rate_thanks_message = new ISIString("rate_thanks_message");
            public static ISIString later = new ISIString("later");
            public static ISIString sure = new ISIString("sure");
            /// <summary>
            /// The ch_ keys run from ch_hi to ch_eatu in this order, both here and in Names.
            /// </summary>
            public static ISIString ch_hi = new ISIString("ch_hi");
            public static ISIString ch_hello = new ISIString("ch_hello");
            public static ISIString ch_gg = new ISIString("ch_gg");
            public static ISIString ch_sad = new ISIString("ch_sad");
            public static ISIString ch_wp = new ISIString("ch_wp");
            public static ISIString ch_nice = new ISIString("ch_nice");
            public static ISIString ch_lucky = new ISIString("ch_lucky");
            public static ISIString ch_fast = new ISIString("ch_fast");
            public static ISIString ch_eatu = new ISIString("ch_eatu");
            /// <summary>
            /// auto_notif_invite_ttl and notif_invite_ttl are two different keys a few lines apart,
            /// not duplicates, because their texts differ.
            /// </summary>
            public static ISIString auto_notif_message = new ISIString("auto_notif_message");
            public static ISIString auto_notif_title = new ISIString("auto_notif_title");
            public static ISIString auto_notif_join_message = new ISIString("auto_notif_join_message");
            public static ISIString join_table_message = new ISIString("join_table_message");
            public static ISIString auto_notif_invite_ttl = new ISIString("auto_notif_invite_ttl");
            public static ISIString notif_invite_ttl = new ISIString("notif_invite_ttl");
            /// <summary>
            /// The relative-time keys come in singular and plural pairs, for example second_ago and
            /// seconds_ago, plus right_now and yesterday. Choosing between singular and plural for
            /// a given count is left to callers, since nothing here takes a number.
            /// </summary>
            public static ISIString right_now = new ISIString("right_now");
            public static ISIString second_ago = new ISIString("second_ago");
            public static ISIString seconds_ago = new ISIString("seconds_ago");
            public static ISIString minute_ago = new ISIString("minute_ago");
            public static ISIString minutes_ago = new ISIString("minutes_ago");
            public static ISIString hour_ago = new ISIString("hour_ago");
            public static ISIString hours_ago = new ISIString("hours_ago");
            public static ISIString yesterday = new ISIString("yesterday");
            public static ISIString days_ago = new ISIString("days_ago");
            public static ISIString month_ago = new ISIString("month_ago");
            public static ISIString months_ago = new ISIString("months_ago");
            public static ISIString year_ago = new ISIString("year_ago");
            public static ISIString years_ago = new ISIString("years_ago");
            /// <summary>
            /// The three table_ keys are independent entries. Adding another one means adding both
            /// a Names entry and a field, in matching positions.
            /// </summary>
            public static ISIString table_full = new ISIString("table_full");
            public static ISIString table_not_found = new ISIString("table_not_found");
            public static ISIString table_kick_inactive = new ISIString("table_kick_inactive");
            public static ISIString insufficient_funds_ttl = new ISIString("insufficient_funds_ttl");
            public static ISIString insufficient_funds_message = new ISIString("insufficient_funds_message");
            public static ISIString buy_gold = new ISIString("buy_gold");
            /// <summary>
            /// The six medal tier keys run Bronze, Silver, Gold, Elite, Diamond, King, in that
            /// order both here and in Names. Code that walks Names by position therefore sees the
            /// tiers in this sequence.
            /// </summary>
            public static ISIString medalBronze = new ISIString("medalBronze");
            public static ISIString medalSilver = new ISIString("medalSilver");
            public static ISIString medalGold = new ISIString("medalGold");
            public static ISIString medalElite = new ISIString("medalElite");
            public static ISIString medalDiamond = new ISIString("medalDiamond");
            public static ISIString medalKing = new ISIString("medalKing");
            public static ISIString medalScreenTitle = new ISIString("medalScreenTitle");
            /// <summary>
            /// The key texts medalScreenHeadding and medalScreenSubHeadding are spelled exactly as
            /// shown, so renaming either field alone would split the field name from its key.
            /// </summary>
            public static ISIString medalScreenHeadding = new ISIString("medalScreenHeadding");
            public static ISIString medalScreenSubHeadding = new ISIString("medalScreenSubHeadding");
            public static ISIString medalUnlockInfo = new ISIString("medalUnlockInfo");
            public static ISIString medalFirstInfo = new ISIString("medalFirstInfo");
            public static ISIString searching = new ISIString("searching");
            public static ISIString searching_for_players = new ISIString("searching_for_players");
            public static ISIString setting_up_game = new ISIString("setting_up_game");
            /// <summary>
            /// The error keys from here to the end keep the same field-name-equals-key rule as the
            /// rest of the class.
            /// </summary>
            public static ISIString ref_inventory_error = new ISIString("ref_inventory_error");
            public static ISIString spin_error = new ISIString("spin_error");
            public static ISIString login_error = new ISIString("login_error");
            public static ISIString nickname_change_error = new ISIString("nickname_change_error");
            public static ISIString avatar_change_error = new ISIString("avatar_change_error");
            /// <summary>
            /// The key is spelled langugae_download_error, matching its Names entry.
            /// </summary>
            public static ISIString langugae_download_error = new ISIString("langugae_download_error");
            public static ISIString connect_to_game_error = new ISIString("connect_to_game_error");
            /// <summary>
            /// This is the last field and also the last entry in Names. A new key appended after it
            /// should be appended to the end of Names as well, so the positional pairing holds.
            /// </summary>
            public static ISIString xp_booster_already_active = new ISIString("xp_booster_already_active");
        }

        /// <summary>
        /// Keeps the same shape as strings, a nested static class with a Names constant, but
        /// declares no ISIString fields next to it.
        /// </summary>
        public static class audios
        {
            /// <summary>
            /// As a const, its text is copied into every caller at compile time, exactly like
            /// strings.Names. No fields here are paired with it.
            /// </summary>
            public const string Names = "";
        }

        /// <summary>
        /// Mirrors audios: a static class holding only a Names constant and no fields.
        /// </summary>
        public static class sprites
        {
            /// <summary>
            /// This is a const like the other two Names members, so readers get its compiled-in
            /// text without triggering any static initialisation.
            /// </summary>
            public const string Names = "";
        }
    }
}

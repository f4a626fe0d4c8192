namespace Steamworks { class SteamStandIn { } }

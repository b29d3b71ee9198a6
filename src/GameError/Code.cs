using System;

namespace GameError
{
	/// <summary>
	/// Each code pairs a category with a number. The numbers leave gaps so related codes stay
	/// grouped, and existing values must not be renumbered.
	/// </summary>
	public class Code
	{
		// Codes are converted to numerical constant when packaged, the index order
		// should remain the same to have console support between version

		// === Connection Errors ===

		// Unspecified connection issue
		public static readonly TNNWCode CONNECTION_UNKNOWN = new TNNWCode(TNNWCode.ErrorType.Connection, 0);

		// Client has been disconnected but received no error
		public static readonly TNNWCode CONNECTION_DISCONNECT = new TNNWCode(TNNWCode.ErrorType.Connection, 2);

		/// <summary>
		/// 11 to 16 are failures while connecting; the reads (20s), writes (30s) and disconnect
		/// (40) follow.
		/// </summary>
		public static readonly TNNWCode CONNECTION_CONNECT_SECURITY = new TNNWCode(TNNWCode.ErrorType.Connection, 11);

		public static readonly TNNWCode CONNECTION_CONNECT_REFUSED = new TNNWCode(TNNWCode.ErrorType.Connection, 12);

		// Network too busy, recommend trying again later
		public static readonly TNNWCode CONNECTION_CONNECT_TIMEOUT = new TNNWCode(TNNWCode.ErrorType.Connection, 13);

		public static readonly TNNWCode CONNECTION_CONNECT_EXCEPTION = new TNNWCode(TNNWCode.ErrorType.Connection, 14);

		public static readonly TNNWCode CONNECTION_CONNECT_DNS = new TNNWCode(TNNWCode.ErrorType.Connection, 15);

		// Network too busy and client stopped waiting for connection
		public static readonly TNNWCode CONNECTION_CONNECT_ABORT = new TNNWCode(TNNWCode.ErrorType.Connection, 16);

		public static readonly TNNWCode CONNECTION_READ_MESSAGE = new TNNWCode(TNNWCode.ErrorType.Connection, 20);

		public static readonly TNNWCode CONNECTION_READ_EXCEPTION = new TNNWCode(TNNWCode.ErrorType.Connection, 21);

		public static readonly TNNWCode CONNECTION_READ_DISPOSE = new TNNWCode(TNNWCode.ErrorType.Connection, 22);

		public static readonly TNNWCode CONNECTION_WRITE_MESSAGE = new TNNWCode(TNNWCode.ErrorType.Connection, 30);

		public static readonly TNNWCode CONNECTION_WRITE_EXCEPTION = new TNNWCode(TNNWCode.ErrorType.Connection, 31);

		public static readonly TNNWCode CONNECTION_DISCONNECT_EXCEPTION = new TNNWCode(TNNWCode.ErrorType.Connection, 40);

		// Server takes too long to retrive loading info in DB, disconnect and suggest retry
		public static readonly TNNWCode CONNECTION_LOADING_TIMEOUT = new TNNWCode(TNNWCode.ErrorType.Connection, 50);




		// === Asset Error ===

		// Could not connect to asset provider
		public static readonly TNNWCode ASSET_CDN_UNAVAILABLE = new TNNWCode(TNNWCode.ErrorType.Asset, 1);

		// Version mismatch, client is out-dated
		public static readonly TNNWCode ASSET_VERSION = new TNNWCode(TNNWCode.ErrorType.Asset, 10);

		// Issue downloading the asset bundle
		public static readonly TNNWCode ASSET_BUNDLE_DOWNLOAD = new TNNWCode(TNNWCode.ErrorType.Asset, 20);

		// Downloaded asset bundle is not referenced
		public static readonly TNNWCode ASSET_BUNDLE_INVALID = new TNNWCode(TNNWCode.ErrorType.Asset, 30);




		// === Service Error ===

		// E-Wallet pop-up error is going to display an error message
		public static readonly TNNWCode SERVICE_EWALLET = new TNNWCode(TNNWCode.ErrorType.Service, 1);

		// E-Wallet pop-up, defaulting error
		public static readonly TNNWCode SERVICE_EWALLET_DEFAULT_ERROR = new TNNWCode(TNNWCode.ErrorType.Service, 2);

		/// <summary>
		/// Failures of single backend services use steps of 10 apart.
		/// </summary>
		public static readonly TNNWCode SERVICE_SHARDER = new TNNWCode(TNNWCode.ErrorType.Service, 10);

		public static readonly TNNWCode SERVICE_CHAT = new TNNWCode(TNNWCode.ErrorType.Service, 20);

		public static readonly TNNWCode SERVICE_DATABASE = new TNNWCode(TNNWCode.ErrorType.Service, 30);

		// Server fail to download all information from achievements and cannot continue
		public static readonly TNNWCode SERVICE_ACHIEVEMENTS_DOWNLOAD = new TNNWCode(TNNWCode.ErrorType.Service, 40);

		// Server fail to download all information from leaderboard and cannot continue
		public static readonly TNNWCode SERVICE_LEADERBOARDS_DOWNLOAD = new TNNWCode(TNNWCode.ErrorType.Service, 50);




		// === Admin Action ===

		// Admin kicked the player, requesting a disconnect
		public static readonly TNNWCode ADMIN_PLAYER_KICKED = new TNNWCode(TNNWCode.ErrorType.Admin, 1);

		// Admin has blocked the account, requesting a disconnect and a prevention of login
		public static readonly TNNWCode ADMIN_PLAYER_BANNED = new TNNWCode(TNNWCode.ErrorType.Admin, 2);

		// Admin asked for the session to be closed 
		public static readonly TNNWCode ADMIN_PLAYER_ENDSESSION = new TNNWCode(TNNWCode.ErrorType.Admin, 3);

		// Behavior warning
		public static readonly TNNWCode ADMIN_PLAYER_BHVRWARN = new TNNWCode(TNNWCode.ErrorType.Admin, 4);

		// Admin silenced the player, can no longer Chat
		public static readonly TNNWCode ADMIN_PLAYER_SILENCED = new TNNWCode(TNNWCode.ErrorType.Admin, 5);

		// Admin allows a silenced player to chat again
		public static readonly TNNWCode ADMIN_PLAYER_UNSILENCED = new TNNWCode(TNNWCode.ErrorType.Admin, 6);

		/// <summary>
		/// The numbers within each ErrorType restart, so a code is unique only with its type.
		/// </summary>
		public static readonly TNNWCode ADMIN_PLAYER_SUSPENDED = new TNNWCode(TNNWCode.ErrorType.Admin, 7);

		// Admin sends a notification to all player of an upcoming update
		public static readonly TNNWCode ADMIN_UPGRADE_NOTIFY = new TNNWCode(TNNWCode.ErrorType.Admin, 10);

		// Admin force all players to teleport to a specific zone
		public static readonly TNNWCode ADMIN_UPGRADE_TELEPORT = new TNNWCode(TNNWCode.ErrorType.Admin, 11);

		// Admin force close the server, and prevents any login at the moment
		public static readonly TNNWCode ADMIN_UPGRADE_CLOSURE = new TNNWCode(TNNWCode.ErrorType.Admin, 12);

		// Admin force close a specific zone, forcing all player to change zones
		public static readonly TNNWCode ADMIN_UPGRADE_ZONE = new TNNWCode(TNNWCode.ErrorType.Admin, 13);

		// Admin trigger mass kick, forcing disconnect on all players connected.
		public static readonly TNNWCode ADMIN_UPGRADE_KICK = new TNNWCode(TNNWCode.ErrorType.Admin, 14);

		// Admin has closed a level and forced restoration as a  safeguard,  message  should  indicate  wich level and
		// that the player was properly moved to the right location
		public static readonly TNNWCode ADMIN_LIVETOOLS_CLOSELEVEL = new TNNWCode(TNNWCode.ErrorType.Admin, 20);

		// Admin has closed a level that the player is not authorized to enter, prompting with a message indicating which
		// level was closed for the player to try another one.
		public static readonly TNNWCode ADMIN_LIVETOOLS_RESTARTNORIGHTS = new TNNWCode(TNNWCode.ErrorType.Admin, 21);

		// Admin has closed a level that the player was in and requires the player to logback to the last-valid spot.
		public static readonly TNNWCode ADMIN_LIVETOOLS_RESTARTNOLIFE = new TNNWCode(TNNWCode.ErrorType.Admin, 22);

		// Admin has closed levels required for trading, prevents player from completing their request
		public static readonly TNNWCode ADMIN_LIVETOOLS_CLOSETRADE = new TNNWCode(TNNWCode.ErrorType.Admin, 23);




		// === User Check ===

		// Server kicked the player for inactivity, requesting the client to disconnect for being away too long
		public static readonly TNNWCode USER_AFK_KICK = new TNNWCode(TNNWCode.ErrorType.User, 1);

		// Server sends a warning to the player for being away too long
		public static readonly TNNWCode USER_AFK_WARN = new TNNWCode(TNNWCode.ErrorType.User, 2);

		// Player has been connected elswhere, indicating that they should logout of the game
		public static readonly TNNWCode USER_LOGIN_AGAIN = new TNNWCode(TNNWCode.ErrorType.User, 10);

		// When sleeping and player decides to reconnect chasing individual errors
		public static readonly TNNWCode USER_SLEEP_AWAKE = new TNNWCode(TNNWCode.ErrorType.User, 20);

		// Cannot disconnect from server while sleeping, retrying disconnection
		public static readonly TNNWCode USER_SLEEP_DISCONNECT = new TNNWCode(TNNWCode.ErrorType.User, 21);

		// Connection to the server may have been lost, cannot reconnect individually, logout
		public static readonly TNNWCode USER_SLEEP_CONNECTION = new TNNWCode(TNNWCode.ErrorType.User, 22);

		// Various asset downloads were not completed for an unknown reason, prevents from playing, logout
		// Allows various description to be passed to hint at causes for failure
		public static readonly TNNWCode USER_SLEEP_ASSET = new TNNWCode(TNNWCode.ErrorType.User, 23);

	}
}

using UnityEngine;

public class Config {

	/// <summary>
	/// Also sets the camera-independent movement rate; changing it shifts how far a player travels
	/// between server updates.
	/// </summary>
	public const float GLOBAL_SPEED = 6f; // Speed of the player in blocks per second

	public const int VIEWPORT_RADIUS = 30; // Amount of blocks loaded around the observer

	public const int SKIN_BLOCK_COUNT = 13; // Number of colors

	public const int SKIN_PATTERN_COUNT = 28; // Number of patterns

	public const int COMPATIBLE_CLIENT_VERSION = 1; // The version of the client that is compatible with this server
}

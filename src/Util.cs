using UnityEngine;
using System.Collections.Generic;

public class Util {
	/// <summary>
	/// Reads a big-endian integer of 1 to 4 bytes, as the packets carry them.
	/// </summary>
	public static int BytesToInt(byte[] bytes) {
		int value = 0;
		foreach(byte b in bytes) {
			value = (value << 8) | b;
		}
		return value;
	}

	/// <summary>
	/// Writes the lowest length bytes of value, big-endian.
	/// </summary>
	public static byte[] IntToBytes(int value, int length) {
		byte[] bytes = new byte[length];
		for(int i = length - 1; i >= 0; i--) {
			bytes[i] = (byte)value;
			value >>= 8;
		}
		return bytes;
	}

	/// <summary>
	/// Moves a toward b by t of the way per frame at 60 fps, whatever the frame rate.
	/// </summary>
	public static float LerpT(float a, float b, float t) {
		return Mathf.Lerp(a, b, 1 - Mathf.Pow(1 - t, Time.deltaTime * 60));
	}
	public static Vector2 LerpT(Vector2 a, Vector2 b, float t) {
		return Vector2.Lerp(a, b, 1 - Mathf.Pow(1 - t, Time.deltaTime * 60));
	}

	/// <summary>
	/// Keeps small vectors nearly as they are and caps the length smoothly below 1.
	/// </summary>
	public static Vector2 SmoothLimit(Vector2 v) {
		return v / Mathf.Sqrt(1 + v.magnitude * v.magnitude);
	}

	/// <summary>
	/// A duration in words, e.g. 75 gives "1 minute 15 seconds".
	/// </summary>
	public static string ParseTimeToString(float seconds) {
		int total = (int)seconds;
		string text = TimePart(total / 3600, "hour") + TimePart(total / 60 % 60, "minute") + TimePart(total % 60, "second");
		return text == string.Empty ? "0 seconds" : text.Trim();
	}
	static string TimePart(int count, string unit) {
		return count > 0 ? " " + count + " " + unit + (count == 1 ? string.Empty : "s") : string.Empty;
	}

	public static T RandFromArray<T>(T[] array) {
		return array[Random.Range(0, array.Length)];
	}
	public static T RandFromArray<T>(List<T> list) {
		return RandFromArray(list.ToArray());
	}

	/// <summary>
	/// Afterwards a holds the smaller x and y, b the larger.
	/// </summary>
	public static void OrderTwoPos(ref Vector2 a, ref Vector2 b) {
		Vector2 min = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
		b = new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
		a = min;
	}

	/// <summary>
	/// Block ids 1 to SKIN_BLOCK_COUNT are the skin colours in the order Colors declares them; 0 is
	/// the empty block and has none.
	/// </summary>
	public static ColorGroup GetColorForBlockSkinId(int id) {
		ColorGroup[] groups = {
			Colors.red, Colors.red2, Colors.pink, Colors.pink2, Colors.purple, Colors.blue, Colors.blue2,
			Colors.green, Colors.green2, Colors.leaf, Colors.yellow, Colors.orange, Colors.gold
		};
		return id >= 1 && id <= Config.SKIN_BLOCK_COUNT ? groups[id - 1] : null;
	}
}

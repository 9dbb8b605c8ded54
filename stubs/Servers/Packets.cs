// Stand-in for the game's servers: building, reading and describing the binary packets.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace StandInServers {
	// Builds a packet: action byte, then big-endian unsigned numbers and UTF-8 text.
	public class PacketWriter {
		readonly List<byte> bytes = new List<byte>();

		public PacketWriter(object action) {
			bytes.Add(Convert.ToByte(action));
		}

		public PacketWriter Int(long value, int size) {
			for (int i = size - 1; i >= 0; i--) {
				bytes.Add((byte)(value >> (8 * i)));
			}
			return this;
		}
		public PacketWriter U8(long value) { return Int(value, 1); }
		public PacketWriter U16(long value) { return Int(value, 2); }
		public PacketWriter U32(long value) { return Int(value, 4); }
		public PacketWriter Text(string text) { return Bytes(Encoding.UTF8.GetBytes(text ?? "")); }
		public PacketWriter Bytes(IEnumerable<byte> data) { bytes.AddRange(data); return this; }
		public byte[] ToArray() { return bytes.ToArray(); }
	}

	public static class Packet {
		public static int ReadInt(byte[] data, int at, int size) {
			int value = 0;
			for (int i = 0; i < size; i++) {
				value = (value << 8) | data[at + i];
			}
			return value;
		}

		public static string ReadText(byte[] data, int at) {
			return at < data.Length ? Encoding.UTF8.GetString(data, at, data.Length - at) : "";
		}

		// Layout letters: 1/2/4 = number of that many bytes, s = text to the end,
		// p / l = text after a 1 / 2 byte length, * = repeat what follows.
		public static string Describe(Type actions, string[] layouts, byte[] data) {
			if (data.Length == 0) {
				return "(empty)";
			}
			int action = data[0];
			var sb = new StringBuilder(Enum.GetName(actions, action) ?? "UNKNOWN_" + action);
			string layout = action < layouts.Length ? layouts[action] : "";
			int i = 0, pos = 1, repeat = -1;
			while (pos < data.Length) {
				if (i == layout.Length) {
					if (repeat < 0 || repeat == layout.Length) {
						break;
					}
					i = repeat;
				}
				char c = layout[i++];
				if (c == '*') {
					repeat = i;
				} else if (c == 's') {
					sb.Append(" \"").Append(ReadText(data, pos)).Append('"');
					pos = data.Length;
				} else if (c == 'p' || c == 'l') {
					int n = c == 'p' ? 1 : 2;
					if (pos + n > data.Length) {
						break;
					}
					int len = Math.Min(ReadInt(data, pos, n), data.Length - pos - n);
					sb.Append(" \"").Append(Encoding.UTF8.GetString(data, pos + n, len)).Append('"');
					pos += n + len;
				} else {
					int n = c - '0';
					if (pos + n > data.Length) {
						break;
					}
					sb.Append(' ').Append(ReadInt(data, pos, n));
					pos += n;
				}
			}
			if (pos < data.Length) {
				sb.Append(" +").Append(data.Length - pos).Append(" bytes");
			}
			return sb.ToString();
		}

		static readonly Regex number = new Regex(@"^(\d+)(?::([124]))?$");

		// Parses a console line: ACTION field... where a field is N (2 bytes), N:1, N:2, N:4,
		// "quoted text" or any other word as text. Returns null and sets error on mistakes.
		public static byte[] ParseLine(Type actions, string line, out string error) {
			error = null;
			var tokens = Tokenize(line);
			if (tokens.Count == 0) {
				error = "empty line";
				return null;
			}
			string name = tokens[0].text.ToUpperInvariant();
			if (tokens[0].quoted || !Enum.IsDefined(actions, name)) {
				error = "unknown action " + tokens[0].text + " (one of: " + string.Join(" ", Enum.GetNames(actions)) + ")";
				return null;
			}
			var packet = new PacketWriter(Enum.Parse(actions, name));
			for (int i = 1; i < tokens.Count; i++) {
				Match m = number.Match(tokens[i].text);
				if (tokens[i].quoted || !m.Success) {
					packet.Text(tokens[i].text);
					continue;
				}
				int size = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 2;
				long value;
				if (!long.TryParse(m.Groups[1].Value, out value) || value >= 1L << (8 * size)) {
					error = tokens[i].text + " does not fit in " + size + " byte(s)";
					return null;
				}
				packet.Int(value, size);
			}
			return packet.ToArray();
		}

		static List<(string text, bool quoted)> Tokenize(string line) {
			var tokens = new List<(string, bool)>();
			int i = 0;
			while (i < line.Length) {
				if (char.IsWhiteSpace(line[i])) {
					i++;
				} else if (line[i] == '"') {
					int end = line.IndexOf('"', i + 1);
					if (end < 0) {
						end = line.Length;
					}
					tokens.Add((line.Substring(i + 1, end - i - 1), true));
					i = end + 1;
				} else {
					int end = i;
					while (end < line.Length && !char.IsWhiteSpace(line[end])) {
						end++;
					}
					tokens.Add((line.Substring(i, end - i), false));
					i = end;
				}
			}
			return tokens;
		}
	}
}

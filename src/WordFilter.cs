using System.Text.RegularExpressions;

/// <summary>
/// Filters out swear words: each word of the list is masked with '*', in any case.
/// </summary>
public class WordFilter {
	static readonly string[] words = { "fuck", "shit", "bitch", "cunt", "asshole", "dick", "pussy", "bastard", "whore", "slut" };

	public static string Filter(string text) {
		foreach(string word in words) {
			text = Regex.Replace(text, Regex.Escape(word), new string('*', word.Length), RegexOptions.IgnoreCase);
		}
		return text;
	}
}

/*
 * Turns a leaderboard packet into three newline-separated columns of rank, name and score. Entries
 * start at byte 3; each is a 4-byte score, a 1-byte name length and that many UTF-8 name bytes,
 * run through WordFilter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class Leaderboard : MonoBehaviour {

	public UnityEngine.UI.Text noText;
	public UnityEngine.UI.Text nameText;
	public UnityEngine.UI.Text scoreText;

	public void ParseData(byte[] data){
		int position = 1;
		int offset = 3;

		string no = string.Empty;
		string name = string.Empty;
		string score = string.Empty;
		
		while(offset < data.Length){
			
			int score2 = Util.BytesToInt(new byte[]{ data[offset], data[offset + 1], data[offset + 2], data[offset + 3] });
			
			int nameLength = data[offset + 4];
			
			string name2 = string.Empty;
			
			try {

				name2 = Encoding.UTF8.GetString(data, offset + 5, nameLength);

			} catch (System.Exception e) {
				// A bad name is logged and left empty, and the offset still advances so later
				// entries parse.
				if(e is System.ArgumentException || e is DecoderFallbackException){ // Unknown character / Unicode wants to read beyond the buffer
					Debug.Log("error decoding player name " + e);
				}else throw;
			}

			name2 = WordFilter.Filter(name2); // Filter out swear words	
			   
			offset += 5 + nameLength;
			
			// No newline after the last entry, so the columns end without a blank line.
			string nextLine = offset >= data.Length ? string.Empty : "\n";

			no += "#" + position + nextLine;
			name += name2 + nextLine;
			score += score2 + nextLine;
			
			position++;
		}
		
		noText.text = no;
		nameText.text = name;
		scoreText.text = score;
		
	}
	
}

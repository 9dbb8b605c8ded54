using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour {
    Text text;

    [HideInInspector]
    public int kills;
    [HideInInspector]
    public int blocks;
    float renderedBlocks;

    [HideInInspector]
    public int score;
    float renderedScore;

    [HideInInspector]
    public int rank;
    [HideInInspector]
    public bool myRankSent = false;//the rank is only send every 2 seconds.
    //this variable is used to test if a rank has been send before totalplayers
    //is sent. for more info look at the set totalplayers packet.
    [HideInInspector]
    public int totalPlayers;

    void Awake() {
        text = GetComponent<Text>();
    }

    void Update() {
        // Rounding away from the shown value, up when it rises and down when it falls, moves it
        // toward its target every frame and keeps it from stopping just short of it.
        float nextScore = Util.LerpT(renderedScore, score, 0.1f);
        float nextBlocks = Util.LerpT(renderedBlocks, blocks, 0.1f);
        renderedScore = score > renderedScore ? Mathf.Ceil(nextScore) : Mathf.Floor(nextScore);
        renderedBlocks = blocks > renderedBlocks ? Mathf.Ceil(nextBlocks) : Mathf.Floor(nextBlocks);
        
        // A rank that arrives before the total is counted as the total, so the display never reads
        // "rank 5 of 3".
        if(rank > totalPlayers && myRankSent){//I send a packet if the rank changes
            //and the totalplayers haven't been sent yet.
            //usually because someone else initiated a leaderboard update.
            //because of this the rank wont be lowered in the ui, because totalplayers wont be equal to rank
            totalPlayers = rank;
        }else if (totalPlayers < rank || (rank == 0 && totalPlayers > 0)) {
            rank = totalPlayers;
        }
        
        text.text = "Kills: <size=14>" + kills.ToString() + "</size>\nBlocks captured: <size=14>" + renderedBlocks + "</size>\nScore: <size=16>" + renderedScore + "</size>\nYour rank: <size=14>" + rank + "</size> of <size=14>" + totalPlayers + "</size>";
    }
}

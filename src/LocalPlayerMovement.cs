using UnityEngine;
using System.Collections.Generic;

public class LocalPlayerMovement : MonoBehaviour {

	public static LocalPlayerMovement self{ get; private set; }
	
	public static Player myPlayer{ get{
			if(self == null)
				return null;
			
			return self._myPlayer;
		} set{
			self._myPlayer = value;
		}
	}
	Player _myPlayer;

	public static int myNextDir{ get { return self._myNextDir; } set { self._myNextDir = value; } }
	public static bool changeDirAtIsHorizontal{ get { return self._changeDirAtIsHorizontal; } set { self._changeDirAtIsHorizontal = value; } }
	public static int changeDirAt{ get { return self._changeDirAt; } set { self._changeDirAt = value; } }

	int _myNextDir = 0;
	bool _changeDirAtIsHorizontal = false;
	int _changeDirAt = 0;

	public static List<SendDirQueueItem> sendDirQueue = new List<SendDirQueueItem>();
	public static List<ClientSideMove> lastClientsideMoves{ get { return self._lastClientsideMoves; } set { self._lastClientsideMoves = value; } }
	List<ClientSideMove> _lastClientsideMoves = new List<ClientSideMove>();
	
	Vector2 lastChangeMyDirPos;
	public bool didSendSecondReady = false;

	void Awake () {
		self = this;
	}

	void Start(){

		sendDirQueue = new List<SendDirQueueItem>();
	}

	public static void ChangeMyDir(int dir, Vector2 pos, bool extendTrail = true, bool isClientSide = true){
		
		self.ChangeMyDirSelf(dir, pos, extendTrail, isClientSide);
	}

	/// <summary>
	/// Changes the local players direction to whatever the server has told it we should go.
	/// The client sets its own direction and position based on the data sent by the server.
	/// </summary>
	/// <param name="dir">New direction</param>
	/// <param name="pos">New position</param>
	/// <param name="extendTrail">If the trail should be extended after a new direction point</param>
	/// <param name="isClientSide">If the client itself created this change and its not from the server</param>
	void ChangeMyDirSelf(int dir, Vector2 pos, bool extendTrail = true, bool isClientSide = true){
		
		if(myPlayer != null){
			
			// The next direction is kept in step, cancelling any pending timed change.
			myPlayer.dir = myNextDir = dir;
			
			lastChangeMyDirPos = myPlayer.pos = pos;
			
			if(extendTrail)
				myPlayer.trail.AddCoord(pos);
			
			// Only local moves are recorded, so they can be rolled back when the server reports a
			// different path.
			if(isClientSide) {
				
				// Add a client side move to the client side move list
				//   Client side moves are moves that were made by our own client and not a server message
				//   We need to rollback all client side moves after we receive a server message from the trail skipping that can happen
				
				lastClientsideMoves.Add(new ClientSideMove(dir, pos));
				
			}
			
		}
		
	}

	/// <summary>
	/// Tries to set the local players direction locally AND also sends this new direction update to the server so the rest of the players see the change as well
	/// </summary>
	/// <param name="dir">New direction</param>
	public static bool SendDir(int dir, bool skipQueue = false){
		
		return self.SendDirSelf(dir, skipQueue);
	}

	/// <summary>
	/// Direction codes: 0 right, 1 down, 2 left, 3 up, 4 sent by P.
	/// </summary>
	bool SendDirSelf(int dir, bool skipQueue = false){
		
		if(!Socket.IsAlive || myPlayer == null)
			return false;
		
		// Didnt change dir, return false
		if(myPlayer.dir == dir)
			return false;
		
		// Return false if trying to go the opposite direction but is possible next millisecond
		if((
				dir == 0 && myPlayer.dir == 2 ||
				dir == 2 && myPlayer.dir == 0 ||
				dir == 1 && myPlayer.dir == 3 ||
				dir == 3 && myPlayer.dir == 1
			)
		){
			
			AddSendDirQueue(dir, skipQueue);
			
			return false; // Dont change our direction right now. Gotta wait until the milliseconds get to 1
		}
		
		// Find where the trail and the sent direction cross paths
		bool isHorizontal = dir == 0 || dir == 2;
		
		// The coordinate across the new direction, rounded to the nearest block line.
		float unrounded = myPlayer.pos[isHorizontal ? 1 : 0];
		Vector2 posInNewDir = myPlayer.pos;
		int newDirCoord = Mathf.RoundToInt(unrounded);
		posInNewDir[isHorizontal ? 1 : 0] = newDirCoord; // Get where the players trail meets changes direction to the new direction
		
		// Return false if our players current coordinates are lower or higher than the next directions coordinates and the user wants to go into the other direction
		// This means that for example the player is going right and wants to go up but his current position is already after the new direction coordinates. He has to wait after lagging or pinging the server
		
		if((
				myPlayer.dir == 0 && posInNewDir.x <= lastChangeMyDirPos.x ||
				myPlayer.dir == 1 && posInNewDir.y <= lastChangeMyDirPos.y ||
				myPlayer.dir == 2 && posInNewDir.x >= lastChangeMyDirPos.x ||
				myPlayer.dir == 3 && posInNewDir.y >= lastChangeMyDirPos.y
			)
		){

			AddSendDirQueue(dir, skipQueue);
			
			return false; // Return false and wait until lag is gone
		}

		bool isClientSide = false;
		
		// Fraction through the current block, e.g. 12.3 gives 0.3.
		float progress = unrounded - Mathf.Floor(unrounded);
		
		// Directions 0 and 1 increase coordinates, so a fraction under 0.45 means the rounded turn
		// point is still ahead.
		if(myPlayer.dir <= 1) {
			if(progress < 0.45f){ // Dir change happens in the future so just set the direction now
				isClientSide = true;
			}
			
		}else if(myPlayer.dir <= 3){
			
			if(progress > 0.55f){ // Dir change happens in the future so just set the direction now
				isClientSide = true;
			}
		}else{
			// Any other current direction turns immediately.
			isClientSide = true;
		}
		
		if(isClientSide){ // Change instantly
			
			ChangeMyDir(dir, posInNewDir); // Change the local players direction locally
			
		}else{ // Change in specific time
			
			myNextDir = dir;
			// Otherwise the turn is deferred until the player reaches this coordinate.
			changeDirAt = newDirCoord;
			changeDirAtIsHorizontal = isHorizontal;
			
			lastChangeMyDirPos = posInNewDir;
		}
		
		// Send the new direction to the server
		Socket.Send(Socket.SendAction.UPDATE_DIR, new SendDataItem(dir, 1), new SendDataItem(Mathf.RoundToInt(posInNewDir.x), 2), new SendDataItem(Mathf.RoundToInt(posInNewDir.y), 2));
		
		return true;
	}

	void AddSendDirQueue(int dir, bool skip){
		
		// The queue holds at most three items; extra presses and retried items are not re-added.
		if(!skip && sendDirQueue.Count < 3){
			sendDirQueue.Add(new SendDirQueueItem(dir));
		}
		
	}
	
	void Update(){

		// Send the direction update to the server 
		
		if(Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)){
			SendDir(3);
		}
		
		if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S)){
			SendDir(1);
		}
		
		if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)){
			SendDir(2);
		}
		
		if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)){
			SendDir(0);
		}

		if(Input.GetKeyDown(KeyCode.Space)){
			
			Honk.HonkStart();
			
		}
		
		if(Input.GetKeyUp(KeyCode.Space)){
			
			Honk.HonkEnd();
			
		}
		
		if(Input.GetKeyUp(KeyCode.P)){
			
			SendDir(4);
		}

		if(sendDirQueue.Count > 0){
			
			SendDirQueueItem sendDirQueueItem = sendDirQueue[0];

			// Items older than 200 ms are dropped unsent; otherwise retried once per frame until
			// accepted.
			if(System.DateTime.Now.Subtract(sendDirQueueItem.addTime).TotalMilliseconds > 200 || SendDir(sendDirQueueItem.dir, true)){ // Test if SendDir accepted
				
				sendDirQueue.RemoveAt(0);
			}
			
		}
		
	}
	
}

/// <summary>
/// Client side moves are moves that were made by our own client and not a server message
/// We need to rollback all client side moves after we receive a server message from the trail skipping that can happen
/// </summary>
public class ClientSideMove {
	
	public int dir;
	public Vector2 pos;
	
	public ClientSideMove(int dir, Vector2 pos){
		
		this.dir = dir;
		this.pos = pos;
	}

}

public class SendDirQueueItem {

	public int dir;
	public System.DateTime addTime;
	
	public SendDirQueueItem(int dir){
		
		this.dir = dir;
		this.addTime = System.DateTime.Now;
	}

}

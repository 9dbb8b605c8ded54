using UnityEngine;
using WebSocketSharp;
using System;
using System.Collections.Generic;

/// <summary>
/// One team-server websocket, connecting on construction. websocket-sharp raises its events off the
/// main thread, so they are queued and handled in Update, as Socket does.
/// </summary>
public class TeamWs {
	public Action<byte[]> OnMessage;
	public bool isAlive { get; private set; }
	public bool hasFailed { get; private set; }
	public bool connectionEstablishedOnce { get; private set; }

	WebSocket ws;
	object messagesLock = new object();
	List<SocketMessage> messages = new List<SocketMessage>();

	public TeamWs(string url) {
		ws = new WebSocket(url);
		ws.Log.Output = (data, msg) => {
			Debug.Log(data.Message);
		};
		ws.OnOpen += (sender, e) => Queue(new SocketMessage(SocketMessage.Types.CONNECT));
		ws.OnMessage += (sender, e) => Queue(new SocketMessage(SocketMessage.Types.MESSAGE, e.RawData));
		ws.OnError += (sender, e) => {
			Debug.Log("team ws error: " + e.Message);
		};
		ws.OnClose += (sender, e) => Queue(new SocketMessage(SocketMessage.Types.DISCONNECT));
		ws.ConnectAsync();
	}

	void Queue(SocketMessage message) {
		lock(messagesLock) {
			messages.Add(message);
		}
	}

	public void Update() {
		List<SocketMessage> messagesToProcess;
		lock(messagesLock) {
			messagesToProcess = messages;
			messages = new List<SocketMessage>();
		}
		foreach(var m in messagesToProcess) {
			if(m.type == SocketMessage.Types.CONNECT) {
				isAlive = true;
				connectionEstablishedOnce = true;
			}
			if(m.type == SocketMessage.Types.DISCONNECT) {
				Close();
			}
			if(m.type == SocketMessage.Types.MESSAGE && isAlive && OnMessage != null) {
				OnMessage(m.message);
			}
		}
		// A connect that fails may end without a close event.
		if(!isAlive && ws.ReadyState == WebSocketState.Closed) {
			hasFailed = true;
		}
	}

	/// <summary>
	/// Frames the packet as Socket.Send does; false without sending while the socket is not open.
	/// </summary>
	public bool Send(TeamSockets.SendAction action, params SendDataItem[] data) {
		if(!isAlive || ws.ReadyState != WebSocketState.Open) {
			return false;
		}
		List<byte> bytes = new List<byte>();
		bytes.Add((byte)action);
		foreach(var d in data) {
			if(!d.skip) {
				bytes.AddRange(d.ToBytes());
			}
		}
		ws.Send(bytes.ToArray());
		return true;
	}

	public void Close() {
		isAlive = false;
		hasFailed = true;
		if(ws.ReadyState == WebSocketState.Open || ws.ReadyState == WebSocketState.Connecting) {
			ws.CloseAsync();
		}
	}
}

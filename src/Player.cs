/*
 * Simulates and draws one player on the grid. Update advances pos along dir at the global speed,
 * eases drawPos toward it, checks the map border and the player's own trail for a death, and for
 * the local player takes the turn queued by LocalPlayerMovement and feeds the camera and minimap.
 * A death is certain or uncertain: both break the body into DeadPart slices that fly out and fade,
 * but an uncertain one is undone after a short time. Create must run first, since the other
 * methods use the renderers and trail it builds.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour {

	//values
	public Vector2 pos;
	/// <summary>
	/// Lets SetDrawPos copy pos only on the first call, so later calls do not snap the smoothed
	/// position.
	/// </summary>
	public bool drawPosSet;
	public Vector2 drawPos;
	public int dir = 0;

	/// <summary>
	/// Moved in Update only for the local player, where it slows movement when pos runs ahead of
	/// it.
	/// </summary>
	public Vector2 serverPos;
	public int serverDir = 0;
	public int skinBlock {
		get;
		private set;
	}
	/// <summary>
	/// Set by MoveRelativeToServerPosNextFrame; the next frame then moves by all the time elapsed
	/// since that call instead of one frame's delta.
	/// </summary>
	public float lastServerPosSentTime {
		get;
		private set;
	}

	//other
	public int id {get;private set;}
	public bool isMyPlayer {
		get;
		private set;
	}
	public bool isDead {
		get;
		private set;
	}
	/// <summary>
	/// An uncertain death keeps drawing at uncertainDeathPosition and is undone in Update once
	/// isDeadTimer passes 1.5; a certain death is never undone there.
	/// </summary>
	bool deathWasCertain = false;
	/// <summary>
	/// Set by an uncertain Die and cleared on the first frame Update finds no collision, so
	/// repeated uncertain deaths are ignored until then.
	/// </summary>
	bool didUncertainDeathLastFrame = false;
	float isDeadTimer = 0;
	Vector2 uncertainDeathPosition;
	bool moveRelativeToServerPosNextFrame = false;
	/// <summary>
	/// Shared with DeadPart so the slices start where the body circle was.
	/// </summary>
	public static readonly Vector3 PLAYER_LOCAL_POS = new Vector3(-0.03f, 0.03f, -2.05f);

	//components
	MeshRenderer frontRenderer;
	MeshRenderer shadowRenderer;
	public Color brightColor {
		get {
			Color color = Color.white;
			if (frontRenderer != null) {
				color = frontRenderer.material.color;
			}
			return color;
		}
	}

	public Trail trail {
		get;
		private set;
	}

	bool nameSet = false;
	TextMesh textMeshFront;
	TextMesh textMeshShadow;
	
	List<DeadPart> deadParts = new List<DeadPart>();
	public Material deadMat {
		get;
		private set;
	}

	/// <summary>
	/// While fading, hideNameTimer is also the name's alpha, going from 1 to 0 over one second;
	/// myHideNameTimer hides the local player's own name after 8 seconds.
	/// </summary>
	bool doHideName = false;
	float hideNameTimer = 1;
	float myHideNameTimer = 8;

	/// <summary>
	/// Id 0 is the local player. The trail object gets no parent, so it stays in world space apart
	/// from the player.
	/// </summary>
	public void Create (int id) {
		this.id = id;
		isMyPlayer = id == 0;

		GameObject frontHolder = new GameObject("front");
		frontHolder.transform.parent = transform;
		frontRenderer = frontHolder.AddComponent<MeshRenderer>();
		MeshFilter frontMeshFilter = frontHolder.AddComponent<MeshFilter>();
		frontMeshFilter.mesh = Meshes.circleMesh;
		frontHolder.transform.localScale = Vector3.one * 1.2f;
		frontHolder.transform.localPosition = PLAYER_LOCAL_POS;

		GameObject shadowHolder = new GameObject("shadow");
		shadowHolder.transform.parent = transform;
		shadowRenderer = shadowHolder.AddComponent<MeshRenderer>();
		MeshFilter shadowMeshFilter = shadowHolder.AddComponent<MeshFilter>();
		shadowMeshFilter.mesh = Meshes.circleMesh;
		shadowHolder.transform.localScale = Vector3.one * 1.2f;
		shadowHolder.transform.localPosition = new Vector3(0.03f, -0.03f, -2);

		GameObject trailObject = new GameObject("trail");
		trailObject.transform.position = Vector3.zero;
		trail = trailObject.AddComponent<Trail>();
		trail.player = this;

	}

	public void DoHonk (float time) {
		Color color = Color.white;
		if (frontRenderer != null) {
			color = frontRenderer.material.color;
		}
		Honk.Create(gameObject, time, color);
	}

	public void MoveRelativeToServerPosNextFrame () {
		moveRelativeToServerPosNextFrame = true;
		lastServerPosSentTime = Time.time;
	}

	public void SetDrawPos () {
		if (!drawPosSet) {
			drawPos = pos;
			drawPosSet = true;
		}
	}

	public void Remove () {
		trail.Remove(true, false);
		Destroy(gameObject);
	}

	/// <summary>
	/// An id with no color group still updates skinBlock but leaves the materials unchanged.
	/// </summary>
	public void SetSkin (int id) {
		ColorGroup colorGroup = Util.GetColorForBlockSkinId(id);
		skinBlock = id;
		if (colorGroup != null) {
			shadowRenderer.material = colorGroup.darker;
			frontRenderer.material = colorGroup.brighter;
			trail.SetMaterials(true);
			if (textMeshFront != null) {
				textMeshFront.color = colorGroup.brighter.color;
			}
			if (textMeshShadow != null) {
				textMeshShadow.color = colorGroup.darker.color;
			}
		}
	}

	/// <summary>
	/// Only the first call builds the name meshes, so later names are ignored; the colors come from
	/// the current materials and SetSkin recolors them afterwards.
	/// </summary>
	public void SetName (string name) {
		if (!nameSet) {
			nameSet = true;
			GameObject frontHolder = new GameObject("nameFront");
			GameObject shadowHolder = new GameObject("nameShadow");
			frontHolder.transform.parent = shadowHolder.transform.parent = transform;
			frontHolder.transform.localPosition = new Vector3(0, 0.8f, -3);
			shadowHolder.transform.localPosition = new Vector3(0.033f, 0.75f, -2.9f);
			textMeshFront = frontHolder.AddComponent<TextMesh>();
			textMeshShadow = shadowHolder.AddComponent<TextMesh>();
			textMeshFront.characterSize = textMeshShadow.characterSize = 0.3f;
			textMeshShadow.anchor = textMeshFront.anchor = TextAnchor.LowerCenter;
			textMeshFront.fontSize = textMeshShadow.fontSize = 30;
			textMeshFront.richText = textMeshShadow.richText = false;
			textMeshFront.color = frontRenderer.material.color;
			textMeshShadow.color = shadowRenderer.material.color;
			textMeshFront.text = textMeshShadow.text = name;
		}
	}

	/// <summary>
	/// On an already dead player this only upgrades the death to certain and never rebuilds the
	/// slices. A new uncertain death records where to keep drawing and passes that uncertainty to
	/// trail.Remove, which RevertDeath later undoes with trail.RevertRemove.
	/// </summary>
	public void Die (bool deathWasCertain = false) {
		if (isDead) {
			this.deathWasCertain = this.deathWasCertain || deathWasCertain;
			return;
		}
		if (deathWasCertain == false && didUncertainDeathLastFrame) {
			return;
		}
		if (!deathWasCertain) {
			didUncertainDeathLastFrame = true;
			uncertainDeathPosition = pos;
		}
		this.deathWasCertain = deathWasCertain;
		if (isMyPlayer) {
			CamControls.DoCamShakeDir(dir, 6, true);
		}
		SetupDeath();
		trail.Remove(pos, true, !deathWasCertain);
		HideName();
	}

	public void UndoDie () {
		isDead = false;
		RevertDeath();
	}

	void HideName () {
		doHideName = true;
	}
	void RevertHideName () {
		hideNameTimer = 1;
		doHideName = false;
		SetNameAlpha(1);
	}
	void SetNameAlpha (float alpha) {
		if (textMeshFront != null && textMeshShadow != null) {
			Color colorFront = textMeshFront.color;
			Color colorShadow = textMeshShadow.color;
			colorFront.a = colorShadow.a = alpha;
			textMeshFront.color = colorFront;
			textMeshShadow.color = colorShadow;
		}
	}

	void SetupDeath () {
		isDead = true;
		isDeadTimer = 0;
		if (deadMat == null) {
			deadMat = new Material(Materials.self.transparentUnlit);
		}
		Color color = frontRenderer.material.color;
		color.a = 1;
		deadMat.color = color;
		// Turns dir into radians less a quarter turn, e.g. dir 1 gives 0 and dir 0 gives -π/2.
		float dirF = dir * Mathf.PI/2 - Mathf.PI/2;
		float curAngle = 0;
		// Cuts the full circle into slices of 30 to 50 degrees; the last slice takes the
		// remainder, e.g. at 340 degrees a roll of 35 is cut to 20.
		while (true) {
			float angle = Random.Range(30.0f, 50.0f);
			bool stop = false;
			if (curAngle + angle >= 360) {
				angle = 360 - curAngle;
				stop = true;
			}
			DeadPart newDeadPart = new DeadPart(curAngle, angle, dirF, this);
			curAngle += angle;
			deadParts.Add(newDeadPart);
			if (stop) {
				break;
			}
		}
		frontRenderer.gameObject.SetActive(false);
		shadowRenderer.gameObject.SetActive(false);
	}
	/// <summary>
	/// The local player's name is not restored, since it hides itself on a timer.
	/// </summary>
	void RevertDeath () {
		frontRenderer.gameObject.SetActive(true);
		shadowRenderer.gameObject.SetActive(true);
		foreach (DeadPart deadPart in deadParts) {
			deadPart.Remove();
		}
		deadParts = new List<DeadPart>();
		trail.RevertRemove();
		if (!isMyPlayer) {
			RevertHideName();
		}
	}

	public void AddPosForDir (float offset) {
		switch (dir) {
			case 0:
				pos += Vector2.right * offset;
				break;
			case 1:
				pos += Vector2.up * offset;
				break;
			case 2:
				pos -= Vector2.right * offset;
				break;
			case 3:
				pos -= Vector2.up * offset;
				break;
		}
	}

	void Update () {

		//do movement
		if (!isDead || !deathWasCertain) {
			// The local player does not move until LocalPlayerMovement reports didSendSecondReady.
			if (LocalPlayerMovement.self.didSendSecondReady || !isMyPlayer) {
				float moveOffset = Time.deltaTime * Config.GLOBAL_SPEED;

				//serverPos
				if (moveRelativeToServerPosNextFrame) {
					moveOffset = (Time.time - lastServerPosSentTime) * Config.GLOBAL_SPEED;
					moveRelativeToServerPosNextFrame = false;
				}
				if (isMyPlayer) {
					switch (serverDir) {
						case 0:
							serverPos += Vector2.right * moveOffset;
							break;
						case 1:
							serverPos += Vector2.up * moveOffset;
							break;
						case 2:
							serverPos -= Vector2.right * moveOffset;
							break;
						case 3:
							serverPos -= Vector2.up * moveOffset;
							break;
					}
					// When pos leads serverPos on the same exact row or column, the step shrinks
					// from full at no lead to half at a lead of 5 or more, e.g. a lead of 2.5
					// gives 0.75 of the step.
					if (serverDir == dir) {
						float serverPosDist = 0;
						if (dir == 0 || dir == 2) {
							if (pos.y == serverPos.y) {
								if (dir == 0) {
									serverPosDist = pos.x - serverPos.x;
								}
								else {
									serverPosDist = serverPos.x - pos.x;
								}
							}
						}
						else {
							if (pos.x == serverPos.x) {
								if (dir == 1) {
									serverPosDist = pos.y - serverPos.y;
								}
								else {
									serverPosDist = serverPos.y - pos.y;
								}
							}
						}
						serverPosDist = Mathf.Max(0, serverPosDist);
						moveOffset *= Mathf.Lerp(0.5f, 1, Mathf.InverseLerp(5, 0, serverPosDist));
					}
				}

				AddPosForDir(moveOffset);

			}
		}

		//draw positioning 
		Vector2 drawPosTarget;
		if (isDead && !deathWasCertain) {
			drawPosTarget = uncertainDeathPosition;
		}
		else {
			drawPosTarget = pos;
		}
		drawPos = Util.LerpT(drawPos, drawPosTarget, 0.23f);
		// World y is negated, so grid y grows downward on screen.
		transform.position = new Vector2(drawPos.x, -drawPos.y);

		//collisions
		bool shouldDie = false;
		// Reaching the outer ring of the map, e.g. x <= 0 or x >= mapSize-1, counts as a
		// collision.
		if (drawPos.x <= 0 || drawPos.y <= 0 || drawPos.x >= BlockManager.mapSize-1 || drawPos.y >= BlockManager.mapSize-1) {
			shouldDie = true;
		}
		else if (trail.Length > 0) {
			List<Vector2> trailCorners = trail.corners;
			// The trail is only checked when drawPos is within 0.2 of a grid point, and then
			// against that rounded point.
			Vector2 posPlayerAt = new Vector2(Mathf.Round(drawPos.x), Mathf.Round(drawPos.y));
			if ((Mathf.Abs(posPlayerAt.x - drawPos.x) < 0.2) && (Mathf.Abs(posPlayerAt.y - drawPos.y) < 0.2)) {
				bool lineDidMatch = true; //this is so when multiple lines match in a row you can only die once (think 2 lines making a corner)
				// Starting at Count-3 skips the final segment. A hit kills only when the segment
				// checked just before it missed, so a run of hits that begins at the newest
				// checked segment never kills.
				for (int i = trailCorners.Count - 3; i >= 0; i--) {
					Vector2 lineStart = trailCorners[i];
					Vector2 lineEnd = trailCorners[i+1];
					Util.OrderTwoPos(ref lineStart, ref lineEnd);
					if (posPlayerAt.x >= lineStart.x && posPlayerAt.x <= lineEnd.x && posPlayerAt.y >= lineStart.y && posPlayerAt.y <= lineEnd.y) {
						if (!lineDidMatch) {
							shouldDie = true;
						}
						lineDidMatch = true;
					}
					else {
						lineDidMatch = false;
					}
				}
			}
		}
		if (shouldDie) {
			if (!isDead) {
				// Collision deaths use the default and are always uncertain.
				Die();
			}
		}
		else {
			didUncertainDeathLastFrame = false;
		}

		// isDeadTimer grows at three times real time, so 1.5 is half a second.
		if (isDead && !deathWasCertain && isDeadTimer > 1.5) {
			UndoDie();
		}

		if (isMyPlayer) {
			Minimap.self.PlayerPos(pos);
			CamControls.self.SetTarget(pos);

			// A queued turn on the other axis is taken once pos passes changeDirAt along the
			// current axis, beyond it when moving right or up and below it when moving left or
			// down. The player is placed exactly at the turn point through ChangeMyDir, then moved
			// by the overshoot, e.g. 0.3 for x 10.3 against changeDirAt 10, along dir as
			// ChangeMyDir leaves it.
			if (LocalPlayerMovement.myNextDir != dir) {
				bool isHorizontal = dir == 0 || dir == 2;

				if (LocalPlayerMovement.changeDirAtIsHorizontal != isHorizontal) {

					bool ableToTurn = false;
					float myDirrVal = pos[isHorizontal ? 0 : 1];
					if (dir == 0 || dir == 1) {
						if (LocalPlayerMovement.changeDirAt < myDirrVal) {
							ableToTurn = true;
						}
					}
					else {
						if (LocalPlayerMovement.changeDirAt > myDirrVal) {
							ableToTurn = true;
						}
					}

					if (ableToTurn) {
						Vector2 posWith = pos;
						float offset = Mathf.Abs(LocalPlayerMovement.changeDirAt - myDirrVal);
						posWith[isHorizontal ? 0 : 1] = LocalPlayerMovement.changeDirAt;
						LocalPlayerMovement.ChangeMyDir(LocalPlayerMovement.myNextDir, posWith, true, true);
						switch (dir) {
							case 0:
								pos.x += offset;
								break;
							case 1:
								pos.y += offset;
								break;
							case 2:
								pos.x -= offset;
								break;
							case 3:
								pos.y -= offset;
								break;
						}
					}

				}

			}

			if (myHideNameTimer > 0) {
				myHideNameTimer -= Time.deltaTime;
				if (myHideNameTimer <= 0) {
					HideName();
				}
			}
		}

		//dying
		if (isDead) {
			// Alpha falls from 1 at timer 0 to 0 at timer 5, so the slices are gone after about
			// 1.7 seconds of a certain death.
			isDeadTimer += Time.deltaTime * 3;
			Color color = deadMat.color;
			color.a = Mathf.Clamp01(1 - (isDeadTimer*0.2f));
			deadMat.color = color;
			foreach (DeadPart deadPart in deadParts) {
				deadPart.Animate(isDeadTimer);
			}
		}

		if (doHideName) {
			hideNameTimer -= Time.deltaTime;
			SetNameAlpha(hideNameTimer);
			if (hideNameTimer <= 0) {
				doHideName = false;
			}
		}

	}

}

/// <summary>
/// One pie slice of a dead player's body; all slices share the player's deadMat, so fading that
/// material fades every slice at once.
/// </summary>
public class DeadPart {

	float thisPieceRandomDist;
	Transform obj;
	Vector2 pOffset;

	public DeadPart (float startAngle, float angle, float dirF, Player player) {

		GameObject objGO = new GameObject("deadpart");
		MeshRenderer objMr = objGO.AddComponent<MeshRenderer>();
		objMr.material = player.deadMat;
		MeshFilter objMf = objGO.AddComponent<MeshFilter>();
		objMf.mesh = Meshes.GenerateCircleWithAngle(angle, 5);
		obj = objGO.transform;
		obj.parent = player.transform;
		obj.localPosition = Player.PLAYER_LOCAL_POS;
		obj.localScale = Vector3.one * 1.2f;
		obj.rotation = Quaternion.Euler(0, 0, -startAngle);

		thisPieceRandomDist = Random.value;

		//set pOffset
		float angleM = startAngle + angle/2;
		angleM *= Mathf.Deg2Rad;
		// angleFromDir is the smallest gap between the slice's middle angle and dirF, trying
		// shifts of 2π for wraparound; the offset grows with that gap and a random factor from 1
		// to 2.
		float angleFromDir = Mathf.Min(Mathf.Abs(dirF - angleM), Mathf.Abs(dirF - Mathf.PI*2 - angleM), Mathf.Abs(dirF + Mathf.PI*2 - angleM));
		pOffset = new Vector2(Mathf.Sin(angleM), Mathf.Cos(angleM)) * angleFromDir * 0.5f * (thisPieceRandomDist + 1);

	}

	public void Animate (float time) {
		// Eases from 0 toward 1, e.g. time 0.5 gives 0.5 and time 1 gives 0.75.
		float progress = 1 - Mathf.Pow(2, -2*time);
		obj.localPosition = Player.PLAYER_LOCAL_POS + (Vector3)(pOffset * progress);
	}

	public void Remove () {
		Object.Destroy(obj.gameObject);
	}

}

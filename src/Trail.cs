/*
 * Draws a player's trail as a chain of segments, each a half-circle corner plus a stretched
 * square, both with a shadow copy. Trail keeps the corner list and the live TrailPart list.
 * AddCoord closes the last segment at a new corner and opens a zero-length one there, and every
 * frame the last segment is stretched to the player's drawn position. An animated removal hands
 * the parts and corners to an OldTrail, which fades and then destroys them. If the removal came
 * from an uncertain death, they instead wait for RevertRemove to restore them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Trail : MonoBehaviour {
    /// <summary>
    /// While my trail is being requested, corners added to my player are collected in
    /// trailPushesDuringRequest. StartRequestMyTrail resets that list before sending the request.
    /// </summary>
    public static bool isRequestingMyTrail = false;
    public static List<Vector2> trailPushesDuringRequest = new List<Vector2> ();
    public static bool skipTrailRequestResponse = false;

    public Player player;
    public List<Vector2> corners = new List<Vector2> ();
    List<TrailPart> trailParts = new List<TrailPart> ();
    List<OldTrail> oldTrails = new List<OldTrail> ();

    Material lineMat;
    Material shadowMat;

    public static void StartRequestMyTrail () {
        isRequestingMyTrail = true;
        trailPushesDuringRequest = new List<Vector2> ();
        Socket.Send (Socket.SendAction.REQUEST_MY_TRAIL);
    }

    public int Length {
        get {
            return corners.Count;
        }
    }

    /// <summary>
    /// Does nothing when no segment exists, so a trail must first be built through SetCorners.
    /// Example: a last segment starting at (2,5) with coord (2,8) is neither left nor down but up,
    /// giving a fallback angle of -90.
    /// </summary>
    public void AddCoord (Vector2 coord) {
        SetMaterials ();

        if (trailParts.Count > 0) {
            TrailPart lastPart = trailParts [trailParts.Count - 1];
            lastPart.SetEndPos (coord);

            float fallbackAngle = 0f;
            if (lastPart.startPos.x > coord.x) {
                fallbackAngle = 180f; // left
            } else if (lastPart.startPos.y > coord.y) {
                fallbackAngle = 90f; // down
            } else if (lastPart.startPos.y < coord.y) {
                fallbackAngle = -90f; // up
            }

            TrailPart part = new TrailPart (coord, coord, this, fallbackAngle, lineMat, shadowMat);
            trailParts.Add (part);
            corners.Add (coord);

            if (player.isMyPlayer && isRequestingMyTrail) {
                trailPushesDuringRequest.Add (coord);
            }
        }
    }

    public void Remove (bool animate = true, bool causedByUncertainDeath = false) {
        Remove (Vector2.zero, false, animate, causedByUncertainDeath);
    }
    public void Remove (Vector2 lastPos, bool animate = true, bool causedByUncertainDeath = false) {
        Remove (lastPos, true, animate, causedByUncertainDeath);
    }
    /// <summary>
    /// With useLastPos, the final corner is added first so the trail ends where the player stopped.
    /// An animated removal gives the parts and corners to an OldTrail fading at speed 0.6 if the
    /// player is dead, else 2: about 1.7 or 0.5 seconds. Otherwise the objects are destroyed at
    /// once and the corner list is kept.
    /// </summary>
    void Remove (Vector2 lastPos, bool useLastPos, bool animate, bool causedByUncertainDeath) {
        if (useLastPos) {
            AddCoord (lastPos);
        }

        if (animate) {
            SetMaterials ();
            oldTrails.Add (new OldTrail (trailParts, corners, lineMat, shadowMat, player.isDead ? 0.6f : 2f, causedByUncertainDeath));
            corners = new List<Vector2> ();
        } else {
            foreach (TrailPart part in trailParts) {
                part.Remove ();
            }
        }
        trailParts = new List<TrailPart> ();
    }

    /// <summary>
    /// Restores, without animation, the corners of each fading trail flagged as an uncertain death,
    /// and destroys that old trail's objects.
    /// </summary>
    public void RevertRemove () {
        foreach (OldTrail oldTrail in oldTrails) {
            if (oldTrail.causedByUncertainDeath) {
                SetCorners (oldTrail.oldCorners, false);
                oldTrail.Remove ();
            }
        }
    }

    public void SetCorners (Vector2[] corners, bool animate = true) {
        SetCorners (corners.ToList (), animate);
    }
    /// <summary>
    /// The given list becomes the trail's own corner list, not a copy. The current trail is removed
    /// first; then one segment is built per corner and the last one is stretched to the player.
    /// </summary>
    public void SetCorners (List<Vector2> corners, bool animate = true) {
        Remove (animate, false);
        this.corners = corners;
        SetMaterials ();
        GenerateTrailParts ();
        UpdateLastPosWithPlayerPos ();
    }

    /// <summary>
    /// Each corner starts a segment ending at the next corner, and the last segment has zero
    /// length. Example: three corners give three segments, the third stretched later by
    /// UpdateLastPosWithPlayerPos.
    /// </summary>
    void GenerateTrailParts () {
        for (int i = 0; i < corners.Count; i++) {
            Vector2 startPos = corners [i];
            Vector2 endPos;
            if (i < corners.Count - 1) {
                endPos = corners [i + 1];
            } else {
                endPos = startPos;
            }
            TrailPart part = new TrailPart (startPos, endPos, this, 0f, lineMat, shadowMat);
            trailParts.Add (part);
        }
    }

    /// <summary>
    /// Loads the materials lazily from the player's block skin; force reapplies them to every live
    /// segment. When no color group is found, the old materials stay.
    /// </summary>
    public void SetMaterials (bool force = false) {
        if (force || lineMat == null || shadowMat == null) {
            ColorGroup colorGroup = Util.GetColorForBlockSkinId (this.player.skinBlock);
            if (colorGroup != null) {
                lineMat = colorGroup.line;
                shadowMat = colorGroup.darker;

                foreach (TrailPart part in trailParts) {
                    part.SetMaterials (lineMat, shadowMat);
                }
            }
        }
    }

    void UpdateLastPosWithPlayerPos () {
        if (trailParts.Count > 0) {
            TrailPart lastPart = trailParts [trailParts.Count - 1];
            lastPart.SetEndPos (player.drawPos);
        }
    }

    void Update () {
        UpdateLastPosWithPlayerPos ();

        // Runs backwards so RemoveAt does not skip the next entry.
        for (int i = oldTrails.Count - 1; i >= 0; i--) {
            OldTrail oldTrail = oldTrails [i];
            bool done = oldTrail.DoTimer ();
            if (done) {
                oldTrails.RemoveAt (i);
            }
        }
    }
}
public class TrailPart {
    public GameObject corner;
    public GameObject line;
    public GameObject cornerShadow;
    public GameObject lineShadow;

    public Vector2 startPos { get; private set; }

    public Vector2 endPos { get; private set; }

    public int lastFallbackDir { get; private set; }

    Trail parent;
    float fallbackAngle = 0f;

    public TrailPart (Vector2 startPos, Vector2 endPos, Trail parent, float fallbackAngle = 0f, Material lineMat = null, Material shadowMat = null) {
        this.startPos = startPos;
        this.endPos = endPos;
        this.parent = parent;
        this.fallbackAngle = fallbackAngle;

        corner = CreateObj ("trailCorner", Meshes.halfCircleMesh, lineMat);
        // Game positions map to world space with y flipped and z at -1.5. The visible copies sit
        // (-0.1, 0.1, -0.05) away from their shadows, so each shadow shows beside its copy.
        Vector3 worldPos = startPos;
        worldPos.z = -1.5f;
        worldPos.y *= -1f;
        Vector3 realScale = Vector3.one * 0.6f;
        corner.transform.position = worldPos + new Vector3 (-0.1f, 0.1f, -0.05f);
        corner.transform.localScale = realScale;

        cornerShadow = CreateObj ("trailCornerShadow", Meshes.halfCircleMesh, shadowMat);
        cornerShadow.transform.position = worldPos;
        cornerShadow.transform.localScale = realScale;

        line = CreateObj ("trailLine", Meshes.squareMesh, lineMat);
        lineShadow = CreateObj ("trailLineShadow", Meshes.squareMesh, shadowMat);

        SetLineTransform ();
    }

    GameObject CreateObj (string name, Mesh mesh = null, Material material = null) {
        GameObject obj = new GameObject (name);
        obj.transform.parent = this.parent.transform;
        MeshRenderer renderer = obj.AddComponent<MeshRenderer> ();
        renderer.material = material;
        MeshFilter filter = obj.AddComponent<MeshFilter> ();
        filter.mesh = mesh;
        return obj;
    }

    public void Remove () {
        GameObject.Destroy (corner);
        GameObject.Destroy (cornerShadow);
        GameObject.Destroy (line);
        GameObject.Destroy (lineShadow);
    }

    public void SetEndPos (Vector2 endPos) {
        this.endPos = endPos;
        SetLineTransform ();
    }

    /// <summary>
    /// Scales the square to the segment length by 0.6 thick and rotates it. Vector2.Angle gives 0
    /// to 180 degrees from up, so leftward segments become 360 minus that, and then 90 is added.
    /// Example: (0,0) to (3,0) gives 90, then 180. Corners get the same rotation as the line.
    /// </summary>
    public void SetLineTransform () {
        float distance = Vector2.Distance (startPos, endPos);

        Vector2 localScale;
        float angle;
        if (distance > 0) {
            localScale = new Vector2 (distance, 0.6f);
            angle = Vector2.Angle (endPos - startPos, Vector2.up); // rotating up as a reference
            if (startPos.x > endPos.x) {
                angle = 360f - angle;
            }
            angle += 90f;
        } else {
            // A zero-length segment hides its line and only orients the corner. The angle comes
            // from the player's dir when the trail has at most one corner, otherwise from the
            // fallback angle given at creation.
            localScale = Vector2.zero;
            if (parent.Length <= 1) {
                Player player = this.parent.player;
                angle = 0f;
                switch (player.dir) {
                    case 0:
                        angle = 180;
                        break;
                    case 1:
                        angle = 90;
                        break;
                    case 2:
                        angle = 0f;
                        break;
                    case 3:
                        angle = -90f;
                        break;
                }
            } else {
                angle = fallbackAngle;
            }
        }
        Quaternion rotation = Quaternion.Euler (0f, 0f, angle);
        Vector2 midpoint = Vector2.Lerp (startPos, endPos, 0.5f);
        Vector3 worldPos = midpoint;
        worldPos.z = -1.5f;
        worldPos.y *= -1f;
        line.transform.position = worldPos + new Vector3 (-0.1f, 0.1f, -0.05f);
        lineShadow.transform.position = worldPos;
        line.transform.localScale = localScale;
        lineShadow.transform.localScale = localScale;
        lineShadow.transform.rotation = rotation;
        line.transform.rotation = rotation;
        cornerShadow.transform.rotation = rotation;
        corner.transform.rotation = rotation;
    }

    public void SetMaterials (Material lineMat, Material shadowMat) {
        corner.GetComponent<MeshRenderer> ().material = lineMat;
        line.GetComponent<MeshRenderer> ().material = lineMat;
        cornerShadow.GetComponent<MeshRenderer> ().material = shadowMat;
        lineShadow.GetComponent<MeshRenderer> ().material = shadowMat;
    }
}
/// <summary>
/// Holds a removed trail while it fades. It works on its own material copies, so setting the hide
/// property leaves the live trail's materials unchanged.
/// </summary>
public class OldTrail {
    List<TrailPart> trailParts;
    Material lineMat;
    Material shadowMat;
    float timer = 0f;
    float speed;

    public List<Vector2> oldCorners { get; private set; }

    public bool causedByUncertainDeath { get; private set; }

    public OldTrail (List<TrailPart> oldParts, List<Vector2> oldCorners, Material oldLineMat, Material oldShadowMat, float speed, bool causedByUncertainDeath) {
        trailParts = oldParts;
        lineMat = new Material (oldLineMat);
        // The shadow copy is also built from the line material, then takes the shadow color and
        // has line darkening set to 0.
        shadowMat = new Material (oldLineMat);
        shadowMat.color = oldShadowMat.color;
        shadowMat.SetFloat (Materials.self.lineDarkenId, 0f);

        foreach (TrailPart trailPart in oldParts) {
            trailPart.SetMaterials (lineMat, shadowMat);
        }

        this.oldCorners = oldCorners;
        this.speed = speed;
        this.causedByUncertainDeath = causedByUncertainDeath;
    }

    /// <summary>
    /// Advances the fade by deltaTime times speed and returns true once it passes 1, after
    /// destroying the objects. Uncertain-death trails stay hidden and listed, returning false, so
    /// RevertRemove can still find them.
    /// </summary>
    public bool DoTimer () {
        timer += Time.deltaTime * speed;
        lineMat.SetFloat (Materials.self.lineHideId, timer);
        shadowMat.SetFloat (Materials.self.lineHideId, timer);

        if (timer > 1f) {
            if (causedByUncertainDeath) {
                return false;
            } else {
                Remove ();
                // The copies made for the fade go with it.
                Object.Destroy (lineMat);
                Object.Destroy (shadowMat);
                return true;
            }
        }
        return false;
    }

    public void Remove () {
        foreach (TrailPart trailPart in trailParts) {
            trailPart.Remove ();
        }
    }
}

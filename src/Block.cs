using UnityEngine;

/// <summary>
/// One block of the field: a square at (x, -y) like the other world objects, with a shadow behind.
/// </summary>
public class Block {
	public int x { get; private set; }
	public int y { get; private set; }
	public int id { get; private set; }
	public GameObject obj { get; private set; }
	MeshRenderer front;
	MeshRenderer shadow;

	public Block(int x, int y) {
		this.x = x;
		this.y = y;
		obj = new GameObject("block");
		obj.transform.position = new Vector3(x, -y, 0);
		front = CreatePart("front", new Vector3(0, 0, -0.1f));
		shadow = CreatePart("shadow", new Vector3(0.1f, -0.1f, 0));
	}

	MeshRenderer CreatePart(string name, Vector3 localPosition) {
		GameObject part = new GameObject(name);
		part.transform.parent = obj.transform;
		part.transform.localPosition = localPosition;
		part.AddComponent<MeshFilter>().mesh = Meshes.squareMesh;
		return part.AddComponent<MeshRenderer>();
	}

	/// <summary>
	/// Block ids are skin ids + 1; 0 is the empty grey block. The delay and the alerted player are
	/// not shown here.
	/// </summary>
	public void SetBlockId(int id, float delay, int playerIdAlert) {
		this.id = id;
		ColorGroup colorGroup = Util.GetColorForBlockSkinId(id);
		front.material = colorGroup != null ? colorGroup.brighter : Colors.emptyBlock;
		shadow.material = colorGroup != null ? colorGroup.darker : Colors.emptyShadow;
	}

	public void Remove() {
		Object.Destroy(obj);
	}
}

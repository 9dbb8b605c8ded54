using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the blocks around my player: made on demand, filled from the server's packets and dropped
/// outside the viewport.
/// </summary>
public class BlockManager : MonoBehaviour {
	public enum BlockFields {
		Game,
	}

	/// <summary>
	/// Positions are 2-byte values, so until MAP_SIZE arrives no position lies outside the map.
	/// </summary>
	public static int mapSize = 65535;
	static Dictionary<long, Block> blocks = new Dictionary<long, Block>();

	public static BlockManager self { get; private set; }

	void Awake() {
		self = this;
	}

	/// <summary>
	/// Finds the block at x, y or makes it; a block whose object went with its scene is made anew.
	/// </summary>
	public static Block GetBlock(int x, int y, BlockFields field) {
		long key = ((long)field << 40) | ((long)(x & 0xfffff) << 20) | (long)(y & 0xfffff);
		Block block;
		if(!blocks.TryGetValue(key, out block) || block.obj == null) {
			block = new Block(x, y);
			blocks[key] = block;
		}
		return block;
	}

	/// <summary>
	/// Fills the rectangle between both corners, both included, with the block id color.
	/// </summary>
	public static void FillArea(int x1, int y1, int x2, int y2, int playerIdAlert, int color, BlockFields field) {
		for(int x = Mathf.Min(x1, x2); x <= Mathf.Max(x1, x2); x++) {
			for(int y = Mathf.Min(y1, y2); y <= Mathf.Max(y1, y2); y++) {
				GetBlock(x, y, field).SetBlockId(color, 0, playerIdAlert);
			}
		}
	}

	/// <summary>
	/// Layout: x, y, width and height as 2-byte values at 1..8, then one block id a block, row by row.
	/// Shorter packets are ignored.
	/// </summary>
	public void ParseReceivedChunk(byte[] data) {
		if(data.Length < 9) {
			return;
		}
		int x = Util.BytesToInt(new byte[]{data[1], data[2]});
		int y = Util.BytesToInt(new byte[]{data[3], data[4]});
		int width = Util.BytesToInt(new byte[]{data[5], data[6]});
		int height = Util.BytesToInt(new byte[]{data[7], data[8]});
		if(data.Length < 9 + width * height) {
			return;
		}
		for(int i = 0; i < width * height; i++) {
			GetBlock(x + i % width, y + i / width, BlockFields.Game).SetBlockId(data[9 + i], 0, -1);
		}
	}

	/// <summary>
	/// Drops the blocks more than VIEWPORT_RADIUS away from pos on either axis.
	/// </summary>
	public static void RemoveBlocksOutsideViewport(Vector2 pos) {
		foreach(var pair in blocks.ToList()) {
			if(Mathf.Abs(pair.Value.x - pos.x) > Config.VIEWPORT_RADIUS || Mathf.Abs(pair.Value.y - pos.y) > Config.VIEWPORT_RADIUS) {
				pair.Value.Remove();
				blocks.Remove(pair.Key);
			}
		}
	}

	public static void ClearBlockLists() {
		foreach(Block block in blocks.Values) {
			block.Remove();
		}
		blocks = new Dictionary<long, Block>();
	}
}

/*
 * Draws the map's filled blocks into a 160 by 160 texture shown as a sprite. Each cell takes 2 by
 * 2 pixels, making the map 80 cells tall. A player marker is placed by anchoring it at the
 * player's fraction of the map size.
 */
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour {
    public static Minimap self { get; private set; }
    Texture2D tex;
    static Color nonFilled = new Color(0, 0, 0, 0);
    static Color filledColor = new Color(0, 0, 0, .4f);

    public Image img;
    public RectTransform player;

    void Awake() {
        self = this;
        tex = new Texture2D(160, 160, TextureFormat.ARGB32, false);
        for (int x = 0; x < 160; x++) {
            for (int y = 0; y < 160; y++) {
                tex.SetPixel(x, y, nonFilled);
            }
        }
        tex.Apply();

        int w = 160;
        int h = 160;
        img.sprite = Sprite.Create(tex, new Rect(0, 0f, w, h), new Vector2(w / 2, h / 2));
    }

    public void PlayerPos(Vector2 pos) {
        float mapSize = BlockManager.mapSize;
        // y is flipped: pos.y = 0 gives anchor y 1, the top of the marker's parent.
        Vector2 anchor = new Vector2(pos.x / mapSize, 1f - pos.y / mapSize);
        player.anchorMax = player.anchorMin = anchor;
        player.anchoredPosition = Vector2.zero;
    }

    public void ParseData(byte[] data) {
        int strip = data[1];
        int minX = strip * 20;
        // Bits are read low bit first, 80 per column, with columns starting at strip * 20.
        // Example: strip 2, data[12] bit 3 gives index 83, column 41, row 76, and pixels 82–83 by
        // 152–153.
        for (int i = 2; i < data.Length; i++) {
            for (int j = 0; j < 8; j++) {
                bool value = ((data[i] & (1 << j)) != 0);
                int index = (((i - 2) * 8) + j);
                float x = Mathf.Floor(index / 80) % 80 + minX;
                // Rows are counted from the top, so index 0 lands on y 79 and index 79 on y 0.
                float y = 79 - index % 80;

                x *= 2;
                y *= 2;

                tex.SetPixel((int)x, (int)y, value ? filledColor : nonFilled);
                tex.SetPixel((int)x + 1, (int)y, value ? filledColor : nonFilled);
                tex.SetPixel((int)x, (int)y + 1, value ? filledColor : nonFilled);
                tex.SetPixel((int)x + 1, (int)y + 1, value ? filledColor : nonFilled);
            }
        }
        tex.Apply();
    }
}

/*
 * Opens the block select scene through a transition, writes the chosen skin into a block at start,
 * and sets its own height around the ad banner.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BlockSelectButton : MonoBehaviour {
	public void ClickButton() {
		Transition.DoTransition(() => {
			Transition.Pause();
			SceneManager.LoadScene("BlockSelect");
		}, null);
	}

	void Awake() {
		BlockManager.GetBlock(0,0,BlockManager.BlockFields.Game).SetBlockId(BlockSelect.skinColor + 1, 0, -1);
	}

	public void SetDisplayingBanner(bool isDisplaying) {//should move upwards
		RectTransform self = GetComponent<RectTransform>();
		Vector2 pos = self.anchoredPosition;
		pos.y = isDisplaying ? 200 : 30;
		self.anchoredPosition = pos;
	}
}

/*
 * Copies the team share link built from TeamsUI.shareUrl to the clipboard.
 */
using UnityEngine;

public class TeamUrlCopyButton : MyUIButton {
    public override void OnClick() {
        MobileNatives.CopyStringToClipboard("http://blockgame.example/#team-" + TeamsUI.shareUrl);
    }
}

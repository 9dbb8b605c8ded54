using System.Collections.Generic;
using UnityEngine;

public class TouchControls : MonoBehaviour {
    /// <summary>
    /// Keyed by fingerId so each finger keeps its own swipe state across frames.
    /// </summary>
    Dictionary<int, MyTouch> myTouches = new Dictionary<int, MyTouch>();
    float maxMag;

    float lastPauseTime;

    void Update() {
        List<int> destroyFingers = new List<int>();
        foreach (Touch touch in Input.touches) {
            MyTouch myTouch;
            if (myTouches.ContainsKey(touch.fingerId)) {
                myTouch = myTouches[touch.fingerId];
            }else{
                myTouch = new MyTouch();
                myTouches[touch.fingerId] = myTouch;
                myTouch.startTime = Time.time;
                myTouch.startPos = myTouch.prevPos = touch.position;

                // The peak movement is shared by all fingers, so a new finger resets it.
                maxMag = 0;
            }
            myTouch.frames++;

            // nt scales the movement to 326 dpi, so the 30 unit threshold is the same physical
            // distance on every screen.
            Vector2 movedBy = nt(touch.position - myTouch.prevPos);
            myTouch.prevPos = touch.position;
            // Vector2.Angle only returns 0 to 180, so the x sign is used to widen it to 0 to 360.
            float angle = Vector2.Angle(movedBy, Vector2.up);
            if (movedBy.x < 0)//for some reason it's always 
            //positive, while angles larger than 180 are counter clockwise, thus negative.
                angle = 360 - angle;

            maxMag = Mathf.Max(maxMag, movedBy.magnitude);
            // The first frame is skipped and the direction is sent again on every frame the finger
            // keeps moving fast.
            if (myTouch.frames > 1 && movedBy.magnitude > 30) {
                //the delta can be small and thus unreliable when there
                //are only few frames available, so wait a bit (for some reason there can be more than
                //1 frame available, while the delta is way off)
                int wantedDir;
                // The direction codes are 0 right, 1 down, 2 left, 3 up.
                if (angle < 45 || angle > 315) {//up
                    wantedDir = 3;
                }else if (angle < 135) {//right
                    wantedDir = 0;
                }else if (angle < 225) {//down
                    wantedDir = 1;
                }else{//left
                    wantedDir = 2;
                }
                LocalPlayerMovement.SendDir(wantedDir, false);
                myTouch.hasDoneSwipe = true;
            }

            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {    
                // A tap counts only when no swipe happened, and the half second cooldown keeps a
                // two finger tap from sending pause twice.
                if(!myTouch.hasDoneSwipe && Time.time - lastPauseTime > 0.5f){
                    if(Input.touchCount >= 2){
                        lastPauseTime = Time.time;
                        // A two finger tap sends code 4, the pause code.
                        LocalPlayerMovement.SendDir(4, false);
                    }else{
                        float heldFor = Time.time - myTouch.startTime;
                        // A one finger tap honks, and the honk depends on how long the finger was
                        // held.
                        Honk.HonkEnd(heldFor);
                    }
                }
                destroyFingers.Add(touch.fingerId);
            }
        }

        // Fingers are removed after the loop because the dictionary cannot change while its
        // touches are being read.
        foreach (int item in destroyFingers) {
	        myTouches.Remove(item);
        }
    }

    public static Vector2 nt(Vector2 x) {//transform a value to a dpi independant one (strange name because I'm lazy)
        return (x / dpi) * 326;
    }
    /// <summary>
    /// Screen.dpi is 0 when the device does not report it, so 96 is used to avoid dividing by zero.
    /// </summary>
    public static float dpi { get { return Screen.dpi == 0 ? 96 : Screen.dpi; } }
}
public class MyTouch{
    public float startTime;
    public int frames;
    public Vector2 startPos;
    public Vector2 prevPos;
    public bool hasDoneSwipe;
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MyDeath : MonoBehaviour {
    public static bool closedBecauseOfDeath;
    public static bool allowSkipDeathTransition;//when you want to have an awesome screen to show the killer,
    //but don't want to wait for the closure of the websocket.

    bool doSkipTransition = false;

    public static MyDeath self { get; private set; }

    void Awake() { 
        self = this;
    }
    
    public static void StartDeathTransitionTimeout() {
        self.StartCoroutine(self.DeathTransitionTimeout());
    }
    /// <summary>
    /// Runs one second after death so the player is never stuck on the game screen if the socket
    /// close message does not arrive.
    /// </summary>
    IEnumerator DeathTransitionTimeout() {//sometimes the 'close' message doesn't arrive, causing the player to be locked at
        //the game screen
        yield return new WaitForSeconds(1f);
        // When skipping, the socket is not closed here and no "GAME OVER" text is shown.
        if (doSkipTransition) {
            Transition.DoTransition(() => {
                Transition.Pause();
                GameEnd.OnGameEnd();
            }, null);
        }else{
            Transition.DoTransition("GAME OVER", null, () => {
                Transition.Pause();
                Socket.self.Close();
                GameEnd.OnGameEnd();
            });
        }
    }

    /// <summary>
    /// Only takes effect if it is called before the one second wait ends.
    /// </summary>
    public static void SkipDeathTransition() {
        self.doSkipTransition = true;
    }
}

/*
 * Holds shared materials and a font on a static instance. Awake caches the shader property IDs for
 * _Darken, _Hide and _Progress so callers can set them by ID; the IDs are only filled once Awake
 * has run.
 */
using UnityEngine;

public class Materials : MonoBehaviour {
    public Material blockMat;
    public Material lineMat;
    [HideInInspector]
	public int lineDarkenId;
    [HideInInspector]
    public int lineHideId;
    [HideInInspector]
	public int progressId;
    public Material transparentUnlit;
    public Font arial;
    public Material wallMat;
    public Material hitLineMat;
    public Material honkMat;
    public Material transitionTextClip;

    public static Materials self { get; private set; }

    void Awake() {
        self = this;
        lineDarkenId = Shader.PropertyToID("_Darken");
        lineHideId = Shader.PropertyToID("_Hide");
        progressId = Shader.PropertyToID("_Progress");
    }
}

/*
 * Spawns a short-lived hit effect: Create builds a quad with its own copy of the hit-line material
 * tinted circleColor, plus a "+500" text with a darker shadow copy. Update runs a timer at four
 * times real time, feeds timer/2 to the shader's progress property, raises and fades the text, and
 * destroys the object past 4 (one second); OnDestroy then frees the material.
 */
using UnityEngine;

public class HitLine : MonoBehaviour {

	public Material mat;
	
	float timer = 0;
	
	Transform text;
	TextMesh tMesh1, tMesh2; // Text to display how many points were awarded
	
	public static void Create(Vector2 pos, Color circleColor, ColorGroup pointsColor){
		
		GameObject g = new GameObject("HitLine");
		g.transform.localScale = Vector3.one * 3.6f;
		
		Vector3 p = pos;
		p.z = -4;
		// Negates y to turn the game coordinate into world space, as the camera does.
		p.y *= -1;
		g.transform.position = p;
		
		HitLine h = g.AddComponent<HitLine>();
		
		GameObject textObj = new GameObject("+500");
		h.text = textObj.transform;
		
		textObj.transform.parent = g.transform;
		
		TextMesh tMesh = textObj.AddComponent<TextMesh>();
		h.tMesh1 = tMesh;
		
		tMesh.characterSize = 0.3f;
		
		tMesh.anchor = TextAnchor.LowerCenter;
		
		tMesh.fontSize = 30;
		tMesh.richText = false;
		
		tMesh.color = pointsColor.brighter.color;
		tMesh.text = "+500";
		
		// The clone keeps the text settings and sits under the original so it moves and scales
		// with it.
		GameObject textObj2 = (GameObject)Instantiate(textObj);
		textObj2.transform.parent = textObj.transform;

		textObj2.name = "shadow";
		
		textObj2.transform.localScale = Vector3.one;
		// Shifted down-right and 0.1 farther from the camera so it reads as a shadow.
		textObj2.transform.localPosition = new Vector3(0.042f, -0.036f, 0.1f);
		
		TextMesh tMesh2 = textObj2.GetComponent<TextMesh>();
		h.tMesh2 = tMesh2;
			
		tMesh2.color = pointsColor.darker.color;
		
		textObj.transform.localPosition = new Vector3(0, 0, 0.5f);
		
		
		MeshFilter filter = g.AddComponent<MeshFilter>();
		filter.mesh = Meshes.squareMesh;
		
		MeshRenderer rend = g.AddComponent<MeshRenderer>();
		rend.material = h.mat = new Material(Materials.self.hitLineMat); // Add a material
		
		h.mat.color = circleColor;
	}
	
	void Update(){
		timer += Time.deltaTime * 4;
		
		float t = timer;
		
		if(t > 4){ // Remove line
			Destroy(gameObject);
		}

		float alpha, yPos;

		// t runs 0..4: fade in over 0..0.5, full until 3.5, then fade out by 4.
		if(t < 0.5){ // Fade in
			alpha = Mathf.InverseLerp(0, 0.5f, t);
		}else if(t < 3.5){
			alpha = 1;
		}else{
			alpha = Mathf.InverseLerp(4, 3.5f, t);
		}

		alpha = Mathf.Clamp01(alpha);
		
		if(t < 2){
			yPos = Ease.Out(t / 2); // Grow animation
		}else{
			yPos = 1;
		}

		text.localPosition = new Vector3(0, yPos * 0.5f, 0.5f);
		
		mat.SetFloat(Materials.self.progressId, t / 2);
		
		// Set the text colors' alphas
		
		Color tc1 = tMesh1.color;
		tc1.a = alpha;
		
		Color tc2 = tMesh2.color;
		tc2.a = alpha;
		
		tMesh1.color = tc1;
		tMesh2.color = tc2;
		
	}
	
	void OnDestroy(){
		Destroy(mat); // The material was made for this hit line alone
	}
	
}

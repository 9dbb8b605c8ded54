/*
 * Builds the procedural meshes once in Awake and keeps them in static fields. Each is centred on
 * the origin, and at its widest spans one unit.
 */
using UnityEngine;

public class Meshes : MonoBehaviour {
    public static Mesh squareMesh;
    public static Mesh hideMesh;
    public static Mesh circleMesh;
    public static Mesh halfCircleMesh;

    void Awake() {
        squareMesh = GenerateSquareMesh();
        hideMesh = GenerateHideMesh();
        circleMesh = GenerateCircleMesh();
        halfCircleMesh = GenerateHalfCircleMesh();
    }

    static Mesh GenerateSquareMesh() {
        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] { 
            new Vector3(-.5f, -.5f, 0), 
            new Vector3(.5f, -.5f, 0), 
            new Vector3(.5f, .5f, 0), 
            new Vector3(-.5f, .5f, 0) 
        };
        // u follows the corner's y and v its x: vertex 1 (right, bottom) gets (0, 1) and vertex 3
        // (left, top) gets (1, 0).
        mesh.uv = new Vector2[]{ //texcoords
            new Vector3(0, 0),
            new Vector3(0, 1f),
            new Vector3(1f, 1f), 
            new Vector3(1f, 0)
            //upside down, otherwise textures would have been rendered upside down
            //(guessing that's because of the default opengl -> unity view transform,
            //where y = -y or something, entirely dependent on the paths taken in most-likely the
            //GPU core of the unity engine)
        };
        // Two triangles split the quad along the diagonal from vertex 0 to vertex 2.
        mesh.triangles = new int[]{ 
            2, 1, 0,
            0, 3, 2 
        };
        mesh.name = "square";
        return mesh;
    }

    static Mesh GenerateHideMesh() {//GalvaroIo hit hide mesh
        Mesh mesh = new Mesh();
        // Same corners as the square, but z falls from .5 at bottom left to -.5 at top right, so
        // the quad is tilted; it has no texture coordinates.
        mesh.vertices = new Vector3[] { 
            new Vector3(-.5f, -.5f, .5f), 
            new Vector3(.5f, -.5f, 0), 
            new Vector3(.5f, .5f, -.5f), 
            new Vector3(-.5f, .5f, 0) 
        };
        mesh.triangles = new int[]{ 
            2, 1, 0,
            0, 3, 2 
        };
        mesh.name = "hideMesh";
        return mesh;
    }

    static Mesh GenerateCircleMesh() {
        //vertices
        Vector3[] vertices = new Vector3[32 + 1];//32 segments + 1 for center
        vertices[0] = Vector3.zero;

        int[] triangles = new int[32 * 3];
        // Vertex i + 1 sits at i/32 of a turn. With x = sin and y = cos it starts at the top (0,
        // .5) and goes clockwise, so i = 8 lands at (.5, 0). Each triangle joins the centre to two
        // neighbouring rim points, and the last one wraps back to vertex 1.
        for (int i = 0; i < 32; i++) {
            float angle = (2 * Mathf.PI) * ((float)i / 32);
            vertices[i + 1] = new Vector3(Mathf.Sin(angle) * .5f, Mathf.Cos(angle) * .5f, 0f);

            //triangles
            triangles[(i * 3) + 0] = 0;//center
            triangles[(i * 3) + 1] = (i + 1); //current point
            triangles[(i * 3) + 2] = (i == 31) ? 1 : i + 2; //next point
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.name = "circle";
        return mesh;
    }

    static Mesh GenerateHalfCircleMesh() {
        return GenerateCircleWithAngle(180, 12);
    }

	/// <summary>
	/// Builds a fan from the top point clockwise through angle degrees, with detail rim points that
	/// include both ends and detail - 1 triangles. For the half circle, 180 and 12 put points every
	/// 180/11 ≈ 16.4 degrees, from (0, .5) over the right side to (0, -.5).
	/// </summary>
	public static Mesh GenerateCircleWithAngle(float angle, int detail = 5) {
		//vertices
        Vector3[] vertices = new Vector3[detail + 1];
        vertices[0] = Vector3.zero;

		int[] triangles = new int[3 * (detail - 1)];
        for (int i = 0; i < detail; i++) {
            float angleRad = (Mathf.PI * (angle / 180)) * (i / (detail - 1f));
            vertices[i + 1] = new Vector3(Mathf.Sin(angleRad) * .5f, Mathf.Cos(angleRad) * .5f, 0f);
            //triangles
            if (i < detail - 1) {
                triangles[(i * 3) + 0] = 0;//center
	            triangles[(i * 3) + 1] = (i + 1); //current point
	            triangles[(i * 3) + 2] = (i == detail - 1) ? 1 : i + 2; //next point
            }
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.name = "half circle";
        return mesh;
    }
}

/*
 * Builds quad meshes with different pivots, loads materials by type, and creates GameObjects that
 * hold a Camera or a syvelinEdenUnityClient. Every quad uses four vertices in the order
 * bottom-left, bottom-right, top-left, top-right, with normals along -z and UVs that map each
 * corner to the matching texture corner. Its triangles 0,2,1 and 2,3,1 are clockwise and therefore
 * front-facing when seen from -z.
 */
using UnityEngine;

/// <summary>
/// @Brief base class and factory to fabric GUI items in run-time. @n
/// Static functions are in charge of produce the different objects ready to be used. 
/// These objects are fully configurable by client based on the corresponding object class (MeshRenderer, BoxCollider, Syvelin..., etc)
/// </summary>
public class syvelinFactory : MonoBehaviour 
{
	public enum EMeshType
	{
		Mesh_Quad = 1
	}

	public enum EMaterialType
	{
		Material_RGBA_UV = 1
	}
	
	/// <summary>
	/// Quad with its pivot at the top-left corner, spanning x 0 to width and y -height to 0, the
	/// same area that the builder's offset colliders cover.
	/// </summary>
	public static Mesh CreateQuadMesh(float width, float height)
	{
		Vector3[] v3 = new Vector3[4];
		v3[0] = new Vector3(0.0f, -height, 0);
		v3[1] = new Vector3(width, -height, 0);
		v3[2] = new Vector3(0, 0, 0);
		v3[3] = new Vector3(width, 0, 0);
		
		Vector3[] normals = new Vector3[4];
		normals[0] = -Vector3.forward;
		normals[1] = -Vector3.forward;
		normals[2] = -Vector3.forward;
		normals[3] = -Vector3.forward;
		
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(1, 0);
		uv[2] = new Vector2(0, 1);
		uv[3] = new Vector2(1, 1);
		
		int[] tris = new int[6]
		{
			0, 2, 1, // lower left triangle				
			2, 3, 1  // upper right triangle
		};
		
		Mesh m = new Mesh();
		m.Clear();
		m.name = "syvelinMeshQuad";
		// Vertices are set before triangles because Unity rejects triangle indices beyond the
		// current vertex array.
		m.vertices = v3;
		m.normals = normals;
		m.triangles = tris;
		m.uv = uv;
		return m;
	}
	
	/// <summary>
	/// Only Mesh_Quad is handled; any other value, including the unnamed default 0, returns null.
	/// </summary>
	public static Mesh CreateMesh(EMeshType eType)
	{
		switch(eType)
		{
		case EMeshType.Mesh_Quad:
			return create_quad();
		}
		return null;
	}

	public static Material CreateMaterial(EMaterialType eType = EMaterialType.Material_RGBA_UV)
	{
		switch(eType)
		{
			case EMaterialType.Material_RGBA_UV:
				// Returns the loaded asset itself rather than a copy, so changes to it reach every
				// user of that material; the result is null if the resource is missing or is not a
				// Material.
				return Resources.Load("Materials/syvelin_rgba_uv") as Material;
		}
		return null;
	}

	/// <summary>
	/// Only bounds.size is read: the quad is centered on the origin whatever bounds.center is, and
	/// it lies at z equal to size.z. Size (2,1,0) gives x -1 to 1 and y -0.5 to 0.5.
	/// </summary>
	public static Mesh CreateQuadMesh(Bounds oBounds)
	{
		Vector3[] v3 = new Vector3[4];
		v3[0] = new Vector3(oBounds.size.x * - 0.5f, oBounds.size.y * - 0.5f, oBounds.size.z);
		v3[1] = new Vector3(oBounds.size.x *  0.5f, v3[0].y, oBounds.size.z);
		v3[2] = new Vector3(v3[0].x, oBounds.size.y * 0.5f, oBounds.size.z);
		v3[3] = new Vector3(v3[1].x, v3[2].y, oBounds.size.z);
		
		Vector3[] normals = new Vector3[4];
		normals[0] = -Vector3.forward;
		normals[1] = -Vector3.forward;
		normals[2] = -Vector3.forward;
		normals[3] = -Vector3.forward;
		
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(1, 0);
		uv[2] = new Vector2(0, 1);
		uv[3] = new Vector2(1, 1);
		
		int[] tris = new int[6]
		{
			0, 2, 1, // lower left triangle				
			2, 3, 1  // upper right triangle
		};
		
		Mesh m = new Mesh();
		m.Clear();
		m.name = "syvelinMeshQuad";
		m.vertices = v3;
		m.normals = normals;
		m.triangles = tris;
		m.uv = uv;
		return m;
	}

	/// <summary>
	/// Unit quad around center; center (0.5,-0.5,0) gives x 0 to 1 and y -1 to 0, the top-left
	/// pivot that the builder's icons use.
	/// </summary>
	public static Mesh CreateQuadMesh(Vector3 center)
	{
		Vector3[] v3 = new Vector3[4];
		v3[0] = new Vector3(center.x + -0.5f, center.y + -0.5f, center.z);
		v3[1] = new Vector3(center.x +  0.5f, center.y + -0.5f, center.z);
		v3[2] = new Vector3(center.x + -0.5f, center.y + 0.5f, center.z);
		v3[3] = new Vector3(center.x +  0.5f, center.y + 0.5f, center.z);
		
		Vector3[] normals = new Vector3[4];
		normals[0] = -Vector3.forward;
		normals[1] = -Vector3.forward;
		normals[2] = -Vector3.forward;
		normals[3] = -Vector3.forward;
		
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(1, 0);
		uv[2] = new Vector2(0, 1);
		uv[3] = new Vector2(1, 1);
		
		int[] tris = new int[6]
		{
			0, 2, 1, // lower left triangle				
			2, 3, 1  // upper right triangle
		};
		
		Mesh m = new Mesh();
		m.Clear();
		m.name = "syvelinMeshQuad";
		m.vertices = v3;
		m.normals = normals;
		m.triangles = tris;
		m.uv = uv;
		return m;
	}
	
	/// <summary>
	/// Unit quad centered on the origin with white vertex colors, used by CreateMesh.
	/// </summary>
	private static Mesh create_quad()
	{
		Mesh m = new Mesh();
		m.Clear();
		m.name = "syvelinMesh";
		
		Vector3[] v3 = new Vector3[4];
		v3[0] = new Vector3(-0.5f, -0.5f, 0);
		v3[1] = new Vector3(0.5f, -0.5f, 0);
		v3[2] = new Vector3(-0.5f, 0.5f, 0);
		v3[3] = new Vector3(0.5f, 0.5f, 0);
		
		Vector3[] normals = new Vector3[4];
		normals[0] = -Vector3.forward;
		normals[1] = -Vector3.forward;
		normals[2] = -Vector3.forward;
		normals[3] = -Vector3.forward;
		
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(1, 0);	
		uv[2] = new Vector2(0, 1);
		uv[3] = new Vector2(1, 1);
		
		Color32[] colors = new Color32[4];
		colors[0] = new Color32(255, 255, 255, 255);
		colors[1] = new Color32(255, 255, 255, 255);
		colors[2] = new Color32(255, 255, 255, 255);
		colors[3] = new Color32(255, 255, 255, 255);
		
		int[] tris = new int[6]
		{
			0, 2, 1, // lower left triangle 				
			2, 3, 1  // upper right triangle
		};
		
		m.vertices = v3;
		m.normals = normals;
		m.triangles = tris;
		m.uv = uv;
		m.colors32 = colors;
		return m;
	}

	/// <summary>
	/// Creates the camera.
	/// </summary>
	/// <returns>The camera.</returns>
	public static Camera CreateCamera()
	{
		GameObject oGameObject = new GameObject();
		Camera oCamera = oGameObject.AddComponent<Camera>();
		return oCamera;
	}

	/// <summary>
	/// Creates the eden client.
	/// </summary>
	/// <returns>The eden client.</returns>
	public static syvelinEdenUnityClient CreateEdenClient()
	{
		// The client component lives on its own GameObject named syvelinEdenClient, and the
		// component, not the object, is returned.
		GameObject oGameObject = new GameObject("syvelinEdenClient");
		syvelinEdenUnityClient oEden = oGameObject.AddComponent<syvelinEdenUnityClient>();

		return oEden;
	}
}

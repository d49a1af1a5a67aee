/*
 * Creates GUI pieces, icons, maps and textures at runtime as new GameObjects. Most builders
 * combine a quad mesh from syvelinFactory, a per-object Instantiate copy of the syvelin_color_uv
 * material, a BoxCollider and a syvelinSelectable with parentNotify set, then return the object or
 * the component added last. Colliders are offset by half their size so they cover the area right
 * of and below the pivot, matching the top-left-pivot quads.
 */
using UnityEngine;

/// <summary>
/// @Brief Builder class. @n
/// This class create elements in runtime. Primitive elements, tools to design interactive GUI or resources
/// </summary>
public class syvelinBuilder : MonoBehaviour 
{
	public static syvelinGuiList BuildGuiList(float width, float height)
	{
		GameObject oContainer = new GameObject("syvelinList");
		BoxCollider oBC = oContainer.AddComponent<BoxCollider>();
		oBC.isTrigger = true;
		oBC.size = new Vector3(width, height, 0);
		// Centering at (width/2, -height/2) makes the box span from the pivot to width rightward
		// and height downward; e.g. 4 by 2 gives center (2, -1).
		oBC.center = new Vector3(width * 0.5f, -height * 0.5f, 0);
		syvelinSelectable oSelectable = oContainer.AddComponent<syvelinSelectable>();
		oSelectable.parentNotify = true;
		syvelinGuiList oGuiList = oContainer.AddComponent<syvelinGuiList>();
		return oGuiList;
	}
	
	public static syvelinGuiButton BuildGuiButton(Color color, float width, float height)
	{
		GameObject oContainer = new GameObject("syvelinButton");
		Mesh oMesh = syvelinFactory.CreateQuadMesh(width, height);
		MeshFilter oMF = oContainer.AddComponent<MeshFilter>();
		oMF.mesh = oMesh;
		MeshRenderer oMR = oContainer.AddComponent<MeshRenderer>();
		oMR.castShadows = false;
		oMR.receiveShadows = false;
		oMR.enabled = true;

		Material material = Instantiate(Resources.Load("Materials/syvelin_color_uv")) as Material;
		material.color = color;
		material.SetTexture("_Texture0", null);

		oContainer.renderer.material = material;

		BoxCollider oBC = oContainer.AddComponent<BoxCollider>();
		oBC.isTrigger = true;
		oBC.size = new Vector3(width, height, 0);
		oBC.center = new Vector3(width * 0.5f, -height * 0.5f, 0);
		syvelinSelectable oSelectable = oContainer.AddComponent<syvelinSelectable>();
		oSelectable.parentNotify = true;
		syvelinGuiButton oButton = oContainer.AddComponent<syvelinGuiButton>();
		return oButton;
	}

	public static syvelinWindow BuildWindow(float w, float h)
	{
		GameObject oContainer = new GameObject("syvelinWindow");
		GameObject oWCD = new GameObject("syvelinWindowChildrenDriver");
		oWCD.transform.parent = oContainer.transform;

		BoxCollider oBC = oContainer.AddComponent<BoxCollider>();
		oBC.isTrigger = true;
		oBC.size = new Vector3(w, h, 0);
		oBC.center = new Vector3(w* 0.5f, -h * 0.5f, 0);
		syvelinSelectable oSelectable = oContainer.AddComponent<syvelinSelectable>();
		oSelectable.parentNotify = true;
		syvelinWindow oWindow = oContainer.AddComponent<syvelinWindow>();
		// The empty child created above becomes the window's ChildrenDriver; because it is
		// parented under the container, it moves with it.
		oWindow.ChildrenDriver = oWCD;
		return oWindow;
	}

	public static GameObject BuildSlider(out syvelinSlider oSlider, Vector3 position, Vector2 size, Vector2 interactiveSize, Color oColor)
	{
		oSlider = null;
		Vector3 meshSize = new Vector3(size.x, size.y, 1);
		// The clickable area is the visible size plus the interactiveSize margin; e.g. size (4,1)
		// and margin (0.5,0.5) give a 4.5 by 1.5 collider centered at x 2.25, spanning x 0 to 4.5
		// and centered on y.
		Vector3 colliderSize = new Vector3(meshSize.x + interactiveSize.x, meshSize.y + interactiveSize.y, 0);
		Vector3 colliderCenter = new Vector3(colliderSize.x * 0.5f, 0, 0);


		GameObject oContainer = new GameObject("syvelinSliderContainer");
		syvelinSelectable oSelectable = BuildSelectableZone(colliderCenter, colliderSize);
		oSelectable.parentNotify = true;
		oSelectable.gameObject.transform.parent = oContainer.transform;

		// Icon
		GameObject oMesh = BuildGeneralIconMesh(oColor, new Vector3(0.5f, 0, 0), meshSize, null, null);
		// The mesh is a unit quad centered at (0.5,0,0), spanning x 0 to 1, so scaling by meshSize
		// stretches it from the pivot to size.x.
		oMesh.transform.localScale = meshSize;
		oMesh.name = "syvelinSliderMesh";
		oMesh.transform.parent = oContainer.transform;

		oSlider = oSelectable.gameObject.AddComponent<syvelinSlider>();
		oSlider.SliderMesh = oMesh;
		oSlider.SetInitPosition();
		oSlider.SetPosition(0.5f);
		// The container is moved last, after both children are parented, so they keep their local
		// offsets and travel with it.
		oContainer.transform.position = position;
		return oContainer;
	}

	public static syvelinSelectable BuildSelectableZone(Vector3 colliderCenter, Vector3 colliderSize)
	{
		GameObject oSelectableZone = new GameObject("syvelinSelectableZone");
		BoxCollider oBC = oSelectableZone.AddComponent<BoxCollider>();
		oBC.center = colliderCenter;
		oBC.size = colliderSize;
		syvelinSelectable oSelectable = oSelectableZone.AddComponent<syvelinSelectable>();
		return oSelectable;
	}

	public static GameObject BuildGeneralIconMesh(Color oColor, Vector3 center, Vector3 size, Texture2D oTexture = null, Vector2[] uv_v4 = null)
	{
		GameObject oIcon = new GameObject();
		
		Mesh mesh = syvelinFactory.CreateQuadMesh(center);
		MeshFilter meshFilter = oIcon.AddComponent<MeshFilter>();
		if (uv_v4 != null)
		{
			// Replaces the quad's four UVs, so uv_v4 needs exactly four entries in the quad's
			// vertex order: bottom-left, bottom-right, top-left, top-right.
			mesh.uv = uv_v4;
		}
		
		meshFilter.mesh = mesh;
		
		MeshRenderer oMR = oIcon.AddComponent<MeshRenderer>();
		oMR.castShadows = false;
		oMR.receiveShadows = false;
		oMR.enabled = true;
		
		Material material = Instantiate(Resources.Load("Materials/syvelin_color_uv")) as Material;
		material.color = oColor;
		material.SetTexture("_Texture0", oTexture);
		
		oIcon.renderer.material = material;

		return oIcon;
	}

	public static Vector2[] BuildQuadUVCoordinatesFromEveManagerData(float canvasWidth, float canvasHeight, Vector2 pos, Vector2 size)
	{
		Vector2[] v = new Vector2[4];
		// The expression reduces to -(pos.x % canvasWidth), and likewise for y. Example with a 100
		// by 100 canvas, pos (20,30) and size (10,10): p0 (-20,-30) and p1 (-10,-20); after
		// flipping y, p0.y is 130 and p1.y is 120; after normalizing, p0 is (-0.2,1.3) and p1 is
		// (-0.1,1.2).
		Vector2 p0 = new Vector2((canvasWidth - (canvasWidth - pos.x)) % canvasWidth * -1.0f, (canvasHeight - (canvasHeight - pos.y)) % canvasHeight * -1.0f);
		Vector2 p1 = new Vector2(p0.x + (size.x), p0.y + (size.y));
		
		p0.y = canvasHeight - p0.y;
		p1.y = canvasHeight - p1.y;
		
		p0.x /= canvasWidth;
		p0.y /= canvasHeight;
		p1.x /= canvasWidth;
		p1.y /= canvasHeight;
		
		// The lower vertices 0 and 1 take p1.y and the upper vertices 2 and 3 take p0.y, matching
		// the quad's vertex order.
		v[0] = new Vector2(p0.x, p1.y);
		v[1] = new Vector2(p1.x, p1.y);
		v[2] = new Vector2(p0.x, p0.y);
		v[3] = new Vector2(p1.x, p0.y);

		return v;
	}
	
	public static GameObject BuildMap(float canvasWidth, float canvasHeight, Texture2D oTexture)
	{
		float w = canvasWidth;
		float h = canvasHeight;

		if (oTexture != null)
		{
			w = oTexture.width;
			h = oTexture.height;
		}

		Vector3 targetSize = new Vector3(w, h, 1);
		float f0 = canvasWidth / canvasHeight;
		float f1 = targetSize.x / targetSize.y;

		// Divides by the texture side that is relatively wider than the canvas, so that side
		// becomes 1 and the other keeps the aspect ratio. A 4:3 canvas with a 200 by 100 texture
		// gives (1, 0.5); a 100 by 200 texture gives (0.5, 1).
		if (f1 >= f0)
		{
			targetSize /= w;
		}
		else
		{
			targetSize /= h;
		}
		// The division also shrank z, so it is set back to 1.
		targetSize.z = 1;

		GameObject oIcon = new GameObject();
		
		// Center (0.5,-0.5) places the unit quad from x 0 to 1 and y -1 to 0, so the pivot is its
		// top-left corner.
		Mesh mesh = syvelinFactory.CreateQuadMesh(new Vector3(0.5f, -0.5f, 0));
		MeshFilter meshFilter = oIcon.AddComponent<MeshFilter>();
		meshFilter.mesh = mesh;
		MeshRenderer oMR = oIcon.AddComponent<MeshRenderer>();
		oMR.castShadows = false;
		oMR.receiveShadows = false;
		oMR.enabled = true;
		
		Material material = Instantiate(Resources.Load("Materials/syvelin_color_uv")) as Material;
		material.color = Color.white;
		material.SetTexture("_Texture0", oTexture);
		
		oIcon.renderer.material = material;
		
		oIcon.transform.localPosition = Vector3.zero;
		oIcon.transform.localScale = targetSize;

		oIcon.AddComponent<BoxCollider>();

		syvelinSelectable oSelectable = oIcon.AddComponent<syvelinSelectable>();
		oSelectable.parentNotify = true;
		
		return oIcon;
	}

	public static GameObject BuildGeneralIcon(Color oColor, Vector3 size, Texture2D oTexture, Vector2[] uv_v4 = null)
	{
		GameObject oIcon = new GameObject();

		Mesh mesh = syvelinFactory.CreateQuadMesh(new Vector3(0.5f, -0.5f, 0));
		MeshFilter meshFilter = oIcon.AddComponent<MeshFilter>();
		if (uv_v4 != null)
		{
			mesh.uv = uv_v4;
		}

		meshFilter.mesh = mesh;

		MeshRenderer oMR = oIcon.AddComponent<MeshRenderer>();
		oMR.castShadows = false;
		oMR.receiveShadows = false;
		oMR.enabled = true;

		Material material = Instantiate(Resources.Load("Materials/syvelin_color_uv")) as Material;
		material.color = oColor;
		material.SetTexture("_Texture0", oTexture);

		oIcon.renderer.material = material;

		oIcon.transform.localPosition = Vector3.zero;
		oIcon.transform.localScale = size;
		oIcon.AddComponent<BoxCollider>();

		syvelinSelectable oSelectable = oIcon.AddComponent<syvelinSelectable>();
		oSelectable.parentNotify = true;

		return oIcon;
	}

	public static Texture2D BuildTexture2D(byte[] aData)
	{
		// The 2 by 2 size and the format are placeholders that LoadImage replaces with those of
		// the decoded PNG or JPG data. Apply(false, true) skips mipmap updates and frees the CPU
		// copy, so the pixels cannot be read afterwards.
		Texture2D oText2D = new Texture2D(2, 2, TextureFormat.PVRTC_RGBA4, false);
		oText2D.LoadImage(aData);
		oText2D.Apply(false, true);
		return oText2D;
	}

	/// <summary>
	/// Builds eden client.
	/// </summary>
	/// <returns>The eden client.</returns>
	public static syvelinEdenUnityClient BuildEdenClient()
	{
		syvelinEdenUnityClient oEdenClient = syvelinFactory.CreateEdenClient();
		return oEdenClient;
	}
}

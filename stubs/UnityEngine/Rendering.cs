// Stand-in for the Unity engine (UnityEngine): Mesh, MeshFilter, Renderer, MeshRenderer, Material, Texture2D. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Bounds bounds { get; set; }

		public void Clear()
		{
			_vertices = new Vector3[0]; normals = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors32 = new Color32[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 lo = _vertices[0], hi = _vertices[0];
			foreach (Vector3 v in _vertices)
			{
				lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
				hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
			}
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		/// <summary>
		/// Returns the assigned material itself here; Unity's getter makes a per-renderer copy on
		/// first access and returns that copy.
		/// </summary>
		public Material material { get; set; }

		// World AABB of the mesh of the MeshFilter beside it.
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null || mf.mesh == null) return new Bounds(transform.position, Vector3.zero);
				return Bounds.OfBox(transform, mf.mesh.bounds.center, mf.mesh.bounds.size);
			}
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public class Material : Object
	{
		readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		public Color color { get; set; } = Color.white;

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			_textures = new Dictionary<string, Texture>(source._textures);
		}
		internal Material(string name) { this.name = name; }
		internal override Object Copy() { return new Material(this); }

		public void SetTexture(string propertyName, Texture texture) { _textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return _textures.TryGetValue(propertyName, out Texture t) ? t : null; }
	}

	public enum TextureFormat { PVRTC_RGBA4 = 33 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		/// <summary>
		/// Only the size is kept here; format and mipmap are ignored, whereas Unity allocates
		/// storage to match them.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }

		/// <summary>
		/// Does nothing here; Unity uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		// Reads the size from the PNG IHDR or the JPEG SOF; false (size unchanged) for anything else.
		public bool LoadImage(byte[] data)
		{
			// No pixels are decoded or kept here, whereas Unity decodes the whole PNG or JPEG into
			// the texture.
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (int)BE(data, 16, 4); height = (int)BE(data, 20, 4);
				return true;
			}
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
			int i = 2;
			while (i + 3 < data.Length)
			{
				if (data[i] != 0xFF) return false;
				byte m = data[i + 1];
				if (m == 0xFF) { ++i; continue; }
				if (m == 0x01 || (m >= 0xD0 && m <= 0xD8)) { i += 2; continue; }
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					if (i + 8 >= data.Length) return false;
					height = (int)BE(data, i + 5, 2); width = (int)BE(data, i + 7, 2);
					return true;
				}
				i += 2 + (int)BE(data, i + 2, 2);
			}
			return false;
		}

		static uint BE(byte[] d, int at, int n)
		{
			uint v = 0;
			for (int k = 0; k < n; ++k) v = (v << 8) | d[at + k];
			return v;
		}
	}
}

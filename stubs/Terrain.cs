// Stand-in for Unity's terrain: heightmap, alphamaps, detail layers, trees; maps are [row (z), column (x)].
using System.Collections.Generic;

namespace UnityEngine {
	public struct TreeInstance {
		public Vector3 position;
	}

	public class Terrain : Behaviour {
		internal static Terrain found;
		public TerrainData terrainData;

		public static Terrain activeTerrain {
			get {
				if(found != null && found.gameObject != null && found.enabled && found.gameObject.activeInHierarchy) return found;
				return found = Physics.All<Terrain>().Find(t => t.enabled && t.terrainData != null);
			}
		}

		public float SampleHeight(Vector3 worldPos) {
			Vector3 o = transform.position, s = terrainData.size;
			return terrainData.GetInterpolatedHeight((worldPos.x - o.x) / s.x, (worldPos.z - o.z) / s.z);
		}

		/// <summary>
		/// Empty here, while Unity's Flush pushes pending terrain changes to rendering.
		/// </summary>
		public void Flush() { }

		// The world height of the surface under p, -infinity off the terrain.
		internal float Ground(Vector3 p) {
			Vector3 o = transform.position, s = terrainData.size;
			return p.x < o.x || p.x > o.x + s.x || p.z < o.z || p.z > o.z + s.z ? float.NegativeInfinity : o.y + SampleHeight(p);
		}

		// Distance along the unit ray down to the surface (1 m steps, then bisection); -1 if none.
		internal float Ray(Vector3 o, Vector3 d, float max) {
			float prev = -1;
			max = Mathf.Min(max, 100000);
			for(float t = 0; ; t = Mathf.Min(t + 1, max)) {
				Vector3 p = o + d * t;
				float g = Ground(p);
				if(float.IsNegativeInfinity(g)) prev = -1;
				else if(p.y >= g) prev = t;
				else if(prev >= 0) {
					float a = prev, b = t;
					for(int i = 0; i < 24; i++) {
						float m = (a + b) / 2;
						if((o + d * m).y >= Ground(o + d * m)) a = m;
						else b = m;
					}
					return b;
				}
				if(t >= max) return -1;
			}
		}
	}

	public class TerrainData : Object {
		public Vector3 size = new Vector3(1000, 600, 1000);
		public TreeInstance[] treeInstances = new TreeInstance[0];
		int hres = 513, ares = 512, layers = 1, dres = 1024;
		float[,] heights;
		float[,,] alphas;
		Dictionary<int, int[,]> details = new();

		public int heightmapResolution { get => hres; set { hres = value; heights = null; } }
		public int heightmapWidth => hres;
		public int heightmapHeight => hres;
		public int alphamapResolution { get => ares; set { ares = value; alphas = null; } }
		public int alphamapWidth => ares;
		public int alphamapHeight => ares;
		public int alphamapLayers { get => layers; set { layers = value; alphas = null; } }
		public int detailResolution => dres;

		float[,] H => heights ?? (heights = new float[hres, hres]);

		float[,,] A {
			get {
				if(alphas == null) {
					alphas = new float[ares, ares, layers];
					for(int r = 0; r < ares; r++) for(int c = 0; c < ares; c++) alphas[r, c, 0] = 1;
				}
				return alphas;
			}
		}

		int[,] D(int layer) {
			if(!details.TryGetValue(layer, out int[,] d)) details[layer] = d = new int[dres, dres];
			return d;
		}

		public void SetHeights(int xBase, int yBase, float[,] heights) {
			for(int r = 0; r < heights.GetLength(0); r++) for(int c = 0; c < heights.GetLength(1); c++) H[yBase + r, xBase + c] = heights[r, c];
		}

		public float GetHeight(int x, int y) => H[System.Math.Clamp(y, 0, hres - 1), System.Math.Clamp(x, 0, hres - 1)] * size.y;

		public float GetInterpolatedHeight(float x, float y) {
			float fx = Mathf.Clamp01(x) * (hres - 1), fy = Mathf.Clamp01(y) * (hres - 1);
			int x0 = Mathf.Min((int)fx, hres - 2), y0 = Mathf.Min((int)fy, hres - 2);
			float a = Mathf.Lerp(H[y0, x0], H[y0, x0 + 1], fx - x0), b = Mathf.Lerp(H[y0 + 1, x0], H[y0 + 1, x0 + 1], fx - x0);
			return Mathf.Lerp(a, b, fy - y0) * size.y;
		}

		internal Vector3 Normal(float x, float y) {
			float e = 1f / (hres - 1);
			float gx = (GetInterpolatedHeight(x + e, y) - GetInterpolatedHeight(x - e, y)) / (2 * e * size.x);
			float gz = (GetInterpolatedHeight(x, y + e) - GetInterpolatedHeight(x, y - e)) / (2 * e * size.z);
			return new Vector3(-gx, 1, -gz).normalized;
		}

		public float GetSteepness(float x, float y) => Mathf.Acos(Mathf.Min(Normal(x, y).y, 1)) * Mathf.Rad2Deg;

		// Indices clamped (Unity throws): TerrainSurface may ask off the map.
		public float[,,] GetAlphamaps(int x, int y, int width, int height) {
			var m = new float[height, width, layers];
			for(int r = 0; r < height; r++) for(int c = 0; c < width; c++) for(int l = 0; l < layers; l++)
				m[r, c, l] = A[System.Math.Clamp(y + r, 0, ares - 1), System.Math.Clamp(x + c, 0, ares - 1), l];
			return m;
		}

		public void SetAlphamaps(int x, int y, float[,,] map) {
			for(int r = 0; r < map.GetLength(0); r++) for(int c = 0; c < map.GetLength(1); c++) for(int l = 0; l < map.GetLength(2); l++)
				A[y + r, x + c, l] = map[r, c, l];
		}

		public void SetDetailResolution(int detailResolution, int resolutionPerPatch) {
			// resolutionPerPatch is ignored, and every detail layer set so far is dropped.
			dres = detailResolution;
			details.Clear();
		}

		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details) {
			for(int r = 0; r < details.GetLength(0); r++) for(int c = 0; c < details.GetLength(1); c++) D(layer)[yBase + r, xBase + c] = details[r, c];
		}

		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer) {
			var m = new int[height, width];
			for(int r = 0; r < height; r++) for(int c = 0; c < width; c++) m[r, c] = D(layer)[yBase + r, xBase + c];
			return m;
		}
	}
}

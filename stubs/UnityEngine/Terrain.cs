// Stands in for the Unity engine: a terrain that holds its heightmap, the downward raycast that
// meets it, and meshes. Nothing is rendered.
using System;

namespace UnityEngine
{
    public class Terrain : Component
    {
        public static Terrain activeTerrain;
        public TerrainData terrainData;

        // The last terrain created is the active one.
        public Terrain()
        {
            activeTerrain = this;
        }

        public Vector3 GetPosition() => transform.position;

        // Pushes the heights to the renderer; there is none.
        public void Flush()
        {
        }

        // The surface height under a world point, bilinear between the samples; false off the terrain.
        internal bool SurfaceHeight(Vector3 point, out float height)
        {
            Vector3 local = point - transform.position;
            float u = local.x / terrainData.size.x * (terrainData.heightmapResolution - 1);
            float v = local.z / terrainData.size.z * (terrainData.heightmapResolution - 1);
            height = 0f;
            if (u < 0f || v < 0f || u > terrainData.heightmapResolution - 1 || v > terrainData.heightmapResolution - 1)
            {
                return false;
            }
            int x0 = Math.Min((int)u, terrainData.heightmapResolution - 2);
            int z0 = Math.Min((int)v, terrainData.heightmapResolution - 2);
            float fx = u - x0;
            float fz = v - z0;
            float[,] h = terrainData.GetHeights(x0, z0, 2, 2);
            float near = h[0, 0] + (h[0, 1] - h[0, 0]) * fx;
            float far = h[1, 0] + (h[1, 1] - h[1, 0]) * fx;
            height = (near + (far - near) * fz) * terrainData.size.y + transform.position.y;
            return true;
        }
    }

    public class TerrainData
    {
        private float[,] heights = new float[0, 0];
        private int resolution;

        public Vector3 size = new Vector3(1000f, 600f, 1000f);

        // Setting the resolution clears the heights.
        public int heightmapResolution
        {
            get => resolution;
            set
            {
                resolution = value;
                heights = new float[value, value];
            }
        }

        public int heightmapWidth => resolution;
        public int heightmapHeight => resolution;
        public Vector3 heightmapScale => new Vector3(size.x / (resolution - 1), size.y, size.z / (resolution - 1));

        // Heights 0..1 of size.y, indexed [row along z, column along x].
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            CheckRange(xBase, yBase, width, height);
            float[,] block = new float[height, width];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    block[j, i] = heights[yBase + j, xBase + i];
                }
            }
            return block;
        }

        public void SetHeights(int xBase, int yBase, float[,] block)
        {
            CheckRange(xBase, yBase, block.GetLength(1), block.GetLength(0));
            for (int j = 0; j < block.GetLength(0); j++)
            {
                for (int i = 0; i < block.GetLength(1); i++)
                {
                    heights[yBase + j, xBase + i] = block[j, i];
                }
            }
        }

        private void CheckRange(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > resolution || yBase + height > resolution)
            {
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        // Only a ray straight down is cast: it hits the active terrain's surface when the terrain's
        // layer is in the mask.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Terrain terrain = Terrain.activeTerrain;
            if (terrain == null || (layerMask & (1 << terrain.gameObject.layer)) == 0 || direction.x != 0f || direction.z != 0f || direction.y >= 0f)
            {
                return false;
            }
            if (!terrain.SurfaceHeight(origin, out float height) || height > origin.y || origin.y - height > maxDistance)
            {
                return false;
            }
            hitInfo.point = new Vector3(origin.x, height, origin.z);
            return true;
        }
    }

    public class Mesh
    {
        private Vector3[] vertexArray = new Vector3[0];

        // A copy, as the engine gives.
        public Vector3[] vertices
        {
            get => (Vector3[])vertexArray.Clone();
            set => vertexArray = (Vector3[])value.Clone();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
